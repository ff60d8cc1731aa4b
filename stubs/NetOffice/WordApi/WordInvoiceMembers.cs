// Stand-in part of NetOffice's WordApi (see WordApi.cs): the Word objects and members the invoice
// add-in (008) uses, over the in-memory document of WordDocumentModel.cs. Collections are 1-based
// as in Word. Documents.Add(template) reads the template's content (WordTemplateReader.cs);
// ExportAsFixedFormat writes the document's text as a PDF (WordPdfExport.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    public delegate void Application_DocumentChangeEventHandler();
    public delegate void Application_DocumentBeforeCloseEventHandler(Document doc, ref bool cancel);
    public delegate void Document_ContentControlOnEnterEventHandler(ContentControl contentControl);

    public partial class Application
    {
        /// <summary>Starts a Word of its own.</summary>
        public Application() : this(string.Empty) { }

        /// <summary>Wraps the Application a host handed over; both share documents and events.</summary>
        public Application(ICOMObject parentObject, object comProxy) : this((comProxy as Application)?.Path ?? string.Empty)
        {
            if (comProxy is Application host)
            {
                Documents = host.Documents;
                Options = host.Options;
                Selection = host.Selection;
                host.DocumentChangeEvent += () => DocumentChangeEvent?.Invoke();
                host.DocumentBeforeCloseEvent += (Document doc, ref bool cancel) => DocumentBeforeCloseEvent?.Invoke(doc, ref cancel);
                host.DocumentBeforeSaveEvent += (Document doc, ref bool saveAsUI, ref bool cancel) => DocumentBeforeSaveEvent?.Invoke(doc, ref saveAsUI, ref cancel);
            }
        }

        public event Application_DocumentChangeEventHandler DocumentChangeEvent;
        public event Application_DocumentBeforeCloseEventHandler DocumentBeforeCloseEvent;

        public string Version => "16.0";
        public Options Options { get; } = new Options();
        public Selection Selection { get; } = new Selection();

        /// <summary>The window of the active document, null without documents.</summary>
        public Window ActiveWindow => ActiveDocument == null ? null : new Window(ActiveDocument);

        public float CentimetersToPoints(float centimeters) => centimeters * 72f / 2.54f;

        internal void RaiseDocumentChange() => DocumentChangeEvent?.Invoke();

        internal bool RaiseBeforeClose(Document doc)
        {
            bool cancel = false;
            DocumentBeforeCloseEvent?.Invoke(doc, ref cancel);
            return cancel;
        }
    }

    public class Window : COMObject
    {
        internal Window(Document document) => Hwnd = document.GetHashCode() & 0x7FFFFFFF;
        public int Hwnd { get; }
    }

    public class Options : COMObject
    {
        public bool PrintHiddenText { get; set; } = true;
    }

    public class Selection : COMObject
    {
        internal Range Range;

        public Rows Rows => Range?.Rows;

        public void InsertRowsAbove(object numRows) => InsertRows(Convert.ToInt32(numRows), false);

        public void InsertRowsBelow(object numRows) => InsertRows(Convert.ToInt32(numRows), true);

        /// <summary>Inserts empty rows like the selection's first (or last) row, and selects them.</summary>
        private void InsertRows(int count, bool below)
        {
            var rows = Range.Rows.Items;
            var anchor = below ? rows.Last() : rows.First();
            var table = (TableNode)anchor.Parent;
            int index = table.Children.IndexOf(anchor) + (below ? 1 : 0);
            var added = new List<RowNode>();
            for (int i = 0; i < count; i++)
            {
                var row = DocumentModel.NewRow(anchor.Children.Count);
                table.Insert(index + i, row);
                added.Add(row);
            }
            var model = Range.Model;
            Range = new Range(Range.Document, model.StartOf(added[0]), model.StartOf(added.Last()) + added.Last().Length);
        }
    }

    public partial class Documents
    {
        public Document this[object index]
        {
            get
            {
                lock (Items)
                    return index is string name ? Items.First(d => d.Name == name || d.FullName == name) : Items[Convert.ToInt32(index) - 1];
            }
        }

        /// <summary>Creates a new document from a template file (.dotx), with the template's content.</summary>
        public Document Add(object template)
        {
            var doc = Add();
            WordTemplateReader.Read((string)template, doc.Model);
            application.RaiseDocumentChange();
            return doc;
        }
    }

    /// <summary>The object behind a document for late-bound calls: its custom XML parts.</summary>
    public class NativeDocument
    {
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLParts();
    }

    public partial class Document
    {
        private DocumentModel model;
        internal DocumentModel Model => model ??= new DocumentModel(this);
        internal readonly List<Variable> VariableList = new List<Variable>();
        private readonly NativeDocument native = new NativeDocument();

        public event Document_ContentControlOnEnterEventHandler ContentControlOnEnterEvent;

        public override object UnderlyingObject => native;

        public string FullName => string.IsNullOrEmpty(Path) ? Name : Path + "\\" + Name;
        public Variables Variables => new Variables(this);
        public ContentControls ContentControls => new ContentControls(Model.Controls().Select(ContentControl.For).ToList(), this);
        public Tables Tables => new Tables(Model.TopTables().Select(t => Table.For(this, t)).ToList());
        public Fields Fields { get; } = new Fields();
        public Sections Sections => new Sections(this);
        public PageSetup PageSetup { get; } = new PageSetup();
        public Characters Characters => new Characters(Model.Body.Length);

        public Range Range(object start = null, object end = null)
            => new Range(this, start == null ? 0 : Convert.ToInt32(start), end == null ? Model.Body.Length : Convert.ToInt32(end));

        public ContentControls SelectContentControlsByTag(string tag)
            => new ContentControls(Model.Controls().Where(c => c.Tag == tag).Select(ContentControl.For).ToList(), this);

        public ContentControls SelectContentControlsByTitle(string title)
            => new ContentControls(Model.Controls().Where(c => c.Title == title).Select(ContentControl.For).ToList(), this);

        /// <summary>Closes the document: DocumentBeforeCloseEvent first, then DocumentChangeEvent.</summary>
        public void Close(object saveChanges)
        {
            if (Application.RaiseBeforeClose(this)) return;
            Close();
            Application.RaiseDocumentChange();
        }

        /// <summary>Writes the document's text as a PDF; hidden text only when Options.PrintHiddenText.</summary>
        public void ExportAsFixedFormat(string outputFileName, WdExportFormat exportFormat)
            => WordPdfExport.Write(outputFileName, Model.GetText(!Application.Options.PrintHiddenText));
    }

    public class Characters : COMObject
    {
        internal Characters(int count) => Count = count;
        public int Count { get; }
    }

    public class Variables : COMObject
    {
        private readonly Document document;
        internal Variables(Document document) => this.document = document;

        public int Count => document.VariableList.Count;

        public Variable this[object index] => index is string name
            ? document.VariableList.First(v => v.Name == name)
            : document.VariableList[Convert.ToInt32(index) - 1];

        public Variable Add(string name, object value)
        {
            var variable = new Variable { Name = name, Value = Convert.ToString(value) };
            document.VariableList.Add(variable);
            return variable;
        }
    }

    public class Variable : COMObject
    {
        public string Name { get; internal set; }
        public string Value { get; set; }
    }

    public class ContentControl : COMObject
    {
        internal readonly ControlNode Node;
        private ContentControl(ControlNode node) => Node = node;

        internal static ContentControl For(ControlNode node) => node.Wrapper ??= new ContentControl(node);

        public string Tag { get => Node.Tag; set => Node.Tag = value; }
        public string Title { get => Node.Title; set => Node.Title = value; }
        public WdContentControlType Type => Node.Type;
        public bool LockContents { get => Node.LockContents; set => Node.LockContents = value; }
        public bool LockContentControl { get => Node.LockContentControl; set => Node.LockContentControl = value; }
        public bool MultiLine { get => Node.MultiLine; set => Node.MultiLine = value; }
        public WdContentControlAppearance Appearance { get => Node.Appearance; set => Node.Appearance = value; }

        /// <summary>The control's content; its owner is found by walking up to the document body.</summary>
        public Range Range => WordApi.Range.Of(Node);

        /// <summary>Removes the control; its content stays when deleteContents is false.</summary>
        public void Delete(bool deleteContents = false)
        {
            var parent = Node.Parent;
            int index = parent.Children.IndexOf(Node);
            parent.Children.RemoveAt(index);
            if (!deleteContents)
                foreach (var child in Node.Children.AsEnumerable().Reverse()) parent.Insert(index, child);
        }
    }

    public class ContentControls : COMObject, IEnumerable<ContentControl>
    {
        private readonly List<ContentControl> items;
        private readonly Document document;

        internal ContentControls(List<ContentControl> items, Document document)
        {
            this.items = items;
            this.document = document;
        }

        public int Count => items.Count;
        public ContentControl this[object index] => items[Convert.ToInt32(index) - 1];

        /// <summary>Wraps the range's content in a new content control.</summary>
        public ContentControl Add(object type, object range)
        {
            var r = (Range)range;
            var node = new ControlNode { Type = (WdContentControlType)type };
            r.Model.Replace(r.Start, r.End, removed =>
            {
                foreach (var piece in removed) node.Add(piece);
                if (node.Children.Count == 0) node.Add(new TextNode(string.Empty));
                return node;
            });
            return ContentControl.For(node);
        }

        public IEnumerator<ContentControl> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class Range : COMObject
    {
        internal readonly Document Document;
        internal Range(Document document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
        }

        internal static Range Of(Container node)
        {
            var document = DocumentOf(node);
            var (start, end) = document.Model.ContentSpan(node);
            return new Range(document, start, end);
        }

        internal static Document DocumentOf(Node node)
        {
            while (node.Parent != null) node = node.Parent;
            return (node as BodyNode)?.Owner ?? throw new InvalidOperationException("The object is no longer part of a document.");
        }

        internal DocumentModel Model => Document.Model;

        public int Start { get; set; }
        public int End { get; set; }

        public string Text
        {
            get => Model.GetText().Substring(Start, Math.Max(0, End - Start));
            set
            {
                int end = End;
                var cell = DocumentModel.Ancestor<CellNode>(Model.Innermost(Start, Start));
                if (cell != null && end == Model.StartOf(cell) + cell.Length) end--;
                string text = value ?? string.Empty;
                Model.Replace(Start, end, _ => new TextNode(text));
                End = Start + text.Length;
            }
        }

        public Font Font => new Font(Model.Innermost(Start, End).Format);
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(Model.Innermost(Start, End).Format);

        public ContentControls ContentControls => new ContentControls(
            Model.Controls().Where(c => Inside(Model.ContentSpan(c))).Select(ContentControl.For).ToList(), Document);

        /// <summary>Tables that overlap the range, or the table the range lies in.</summary>
        public Tables Tables => new Tables(Model.TopTables().Where(t => Overlaps(t)).Select(t => Table.For(Document, t)).ToList());

        /// <summary>The rows the range touches, in the innermost table that holds or overlaps it.</summary>
        public Rows Rows
        {
            get
            {
                var table = Model.Innermost<TableNode>(Start, End) ?? Model.Body.Descendants().OfType<TableNode>().FirstOrDefault(Overlaps);
                var rows = table == null ? new List<RowNode>() : table.Rows.Where(Overlaps).ToList();
                return new Rows(Document, table, rows);
            }
        }

        public Cells Cells
        {
            get
            {
                var cells = Rows.Items.SelectMany(r => r.Cells).Where(Overlaps).ToList();
                return new Cells(Document, cells);
            }
        }

        public Paragraphs Paragraphs
        {
            get
            {
                var list = new List<Paragraph>();
                string text = Text;
                int from = 0;
                for (int i = 0; i <= text.Length; i++)
                {
                    if (i == text.Length || text[i] == '\r' || text[i] == Container.EndMark)
                    {
                        if (i > from || list.Count == 0) list.Add(new Paragraph(new Range(Document, Start + from, Start + i)));
                        from = i + 1;
                    }
                }
                return new Paragraphs(list);
            }
        }

        public Sections Sections => Document.Sections;

        public int MoveEnd(object unit = null, object count = null)
        {
            int n = count == null ? 1 : Convert.ToInt32(count);
            End = Math.Max(Start, Math.Min(Model.Body.Length, End + n));
            return n;
        }

        /// <summary>The previous cell (wdCell) or character before the range; null at the start.</summary>
        public Range Previous(object unit = null, object count = null)
        {
            if (unit is WdUnits u && u == WdUnits.wdCell)
            {
                var cell = DocumentModel.Ancestor<CellNode>(Model.Innermost(Start, Start));
                var table = DocumentModel.Ancestor<TableNode>(cell);
                if (cell == null) return null;
                var cells = table.Rows.SelectMany(r => r.Cells).ToList();
                int index = cells.IndexOf(cell) - (count == null ? 1 : Convert.ToInt32(count));
                if (index < 0) return null;
                int start = Model.StartOf(cells[index]);
                return new Range(Document, start, start + cells[index].Length);
            }
            return Start == 0 ? null : new Range(Document, Start - 1, Start);
        }

        public void Select() => Document.Application.Selection.Range = this;

        internal bool Overlaps(Node node)
        {
            int start = Model.StartOf(node), end = start + node.Length;
            return start < End && Start < end || start <= Start && End <= end;
        }

        private bool Inside((int Start, int End) span) => Start <= span.Start && span.End <= End;
    }

    public class Font : COMObject
    {
        private readonly Formatting format;
        internal Font(Formatting format) => this.format = format;
        public int Bold { get => format.Bold; set => format.Bold = value; }
        public int Italic { get => format.Italic; set => format.Italic = value; }
        public int Hidden { get => format.Hidden; set => format.Hidden = value; }
        public float Size { get => format.Size; set => format.Size = value; }
        public string Name { get => format.FontName; set => format.FontName = value; }
        public WdColorIndex ColorIndex { get => format.ColorIndex; set => format.ColorIndex = value; }
    }

    public class ParagraphFormat : COMObject
    {
        private readonly Formatting format;
        internal ParagraphFormat(Formatting format) => this.format = format;
        public WdParagraphAlignment Alignment { get => format.Alignment; set => format.Alignment = value; }
        public float SpaceBefore { get => format.SpaceBefore; set => format.SpaceBefore = value; }
        public float SpaceAfter { get => format.SpaceAfter; set => format.SpaceAfter = value; }
        public WdLineSpacing LineSpacingRule { get; set; }
    }

    public class Paragraphs : COMObject
    {
        private readonly List<Paragraph> items;
        internal Paragraphs(List<Paragraph> items) => this.items = items;
        public int Count => items.Count;
        public Paragraph this[int index] => items[index - 1];
    }

    public class Paragraph : COMObject
    {
        internal Paragraph(Range range) => Range = range;
        public Range Range { get; }
        public float SpaceAfter { get => Range.ParagraphFormat.SpaceAfter; set => Range.ParagraphFormat.SpaceAfter = value; }
    }

    public class Tables : COMObject
    {
        private readonly List<Table> items;
        internal Tables(List<Table> items) => this.items = items;
        public int Count => items.Count;
        public Table this[int index] => items[index - 1];
    }

    public class Table : COMObject
    {
        private readonly Document document;
        internal readonly TableNode Node;

        private Table(Document document, TableNode node)
        {
            this.document = document;
            Node = node;
        }

        internal static Table For(Document document, TableNode node) => node.Wrapper ??= new Table(document, node);

        public Range Range
        {
            get
            {
                int start = document.Model.StartOf(Node);
                return new Range(document, start, start + Node.Length);
            }
        }

        public Rows Rows => new Rows(document, Node, Node.Rows.ToList());
        public Columns Columns => new Columns(document, Node);
        public Borders Borders { get; } = new Borders();

        public Cell Cell(int row, int column) => new Cell(document, Node.Rows.ElementAt(row - 1).Cells.ElementAt(column - 1));

        public void AutoFitBehavior(WdAutoFitBehavior behavior) { }
        public bool AllowAutoFit { get; set; }
        public WdPreferredWidthType PreferredWidthType { get; set; }
        public float PreferredWidth { get; set; }
        public float LeftPadding { get; set; }
        public float RightPadding { get; set; }
        public float TopPadding { get; set; }
        public float BottomPadding { get; set; }
    }

    public class Rows : COMObject
    {
        private readonly Document document;
        private readonly TableNode table;
        internal readonly List<RowNode> Items;

        internal Rows(Document document, TableNode table, List<RowNode> items)
        {
            this.document = document;
            this.table = table;
            Items = items;
        }

        public int Count => Items.Count;
        public Row this[int index] => new Row(document, Items[index - 1]);
        public WdRowAlignment Alignment { get; set; }
        public float LeftIndent { get; set; }

        /// <summary>Appends an empty row with as many cells as the last row.</summary>
        public Row Add()
        {
            var row = DocumentModel.NewRow(table.Rows.Last().Children.Count);
            table.Add(row);
            Items.Add(row);
            return new Row(document, row);
        }
    }

    public class Row : COMObject
    {
        private readonly Document document;
        private readonly RowNode node;

        internal Row(Document document, RowNode node)
        {
            this.document = document;
            this.node = node;
        }

        public Cells Cells => new Cells(document, node.Cells.ToList());
        public int Index => node.Parent.Children.IndexOf(node) + 1;

        public Range Range
        {
            get
            {
                int start = document.Model.StartOf(node);
                return new Range(document, start, start + node.Length);
            }
        }

        public void Select() => Range.Select();
        public void Delete() => node.Parent.Children.Remove(node);
    }

    public class Cells : COMObject
    {
        private readonly Document document;
        private readonly List<CellNode> items;

        internal Cells(Document document, List<CellNode> items)
        {
            this.document = document;
            this.items = items;
        }

        public int Count => items.Count;
        public Cell this[int index] => new Cell(document, items[index - 1]);

        public WdCellVerticalAlignment VerticalAlignment { set { } }
    }

    public class Cell : COMObject
    {
        private readonly Document document;
        internal readonly CellNode Node;

        internal Cell(Document document, CellNode node)
        {
            this.document = document;
            Node = node;
        }

        /// <summary>The cell's content with its end-of-cell mark.</summary>
        public Range Range
        {
            get
            {
                int start = document.Model.StartOf(Node);
                return new Range(document, start, start + Node.Length);
            }
        }

        public Borders Borders { get; } = new Borders();
        public WdCellVerticalAlignment VerticalAlignment { get; set; }

        /// <summary>Merges this cell with the cells up to mergeTo in the same row; their content is appended.</summary>
        public void Merge(Cell mergeTo)
        {
            var row = (RowNode)Node.Parent;
            int from = row.Children.IndexOf(Node), to = row.Children.IndexOf(mergeTo.Node);
            foreach (var cell in row.Children.Skip(from + 1).Take(to - from).Cast<CellNode>().ToList())
            {
                foreach (var child in cell.Children) Node.Add(child);
                row.Children.Remove(cell);
            }
        }
    }

    public class Columns : COMObject
    {
        private readonly Document document;
        private readonly TableNode table;

        internal Columns(Document document, TableNode table)
        {
            this.document = document;
            this.table = table;
        }

        public int Count => table.Rows.Max(r => r.Children.Count);
        public Column this[int index] => new Column(document, table, index);
    }

    public class Column : COMObject
    {
        private readonly Document document;
        private readonly TableNode table;
        private readonly int index;

        internal Column(Document document, TableNode table, int index)
        {
            this.document = document;
            this.table = table;
            this.index = index;
        }

        private IEnumerable<CellNode> CellNodes => table.Rows.Where(r => r.Children.Count >= index).Select(r => (CellNode)r.Children[index - 1]);

        public float Width
        {
            get => CellNodes.FirstOrDefault()?.Width ?? 0f;
            set { foreach (var cell in CellNodes) cell.Width = value; }
        }

        public Cells Cells => new Cells(document, CellNodes.ToList());
    }

    public class Borders : COMObject
    {
        private readonly Dictionary<WdBorderType, Border> items = new Dictionary<WdBorderType, Border>();
        public int Enable { get; set; }
        public Border this[WdBorderType index] => items.TryGetValue(index, out var b) ? b : items[index] = new Border();
    }

    public class Border : COMObject
    {
        public WdLineStyle LineStyle { get; set; }
    }

    public class Sections : COMObject
    {
        private readonly Document document;
        internal Sections(Document document) => this.document = document;
        public int Count => 1;
        public Section this[int index] => index == 1 ? new Section(document) : throw new ArgumentOutOfRangeException(nameof(index));
        public Section First => this[1];
    }

    public class Section : COMObject
    {
        private readonly Document document;
        internal Section(Document document) => this.document = document;
        public PageSetup PageSetup => document.PageSetup;
    }

    /// <summary>An A4 page with Word's default margins (points).</summary>
    public class PageSetup : COMObject
    {
        public float PageWidth { get; set; } = 595.3f;
        public float LeftMargin { get; set; } = 70.85f;
        public float RightMargin { get; set; } = 70.85f;
        public float FooterDistance { get; set; } = 35.4f;
    }

    public class Fields : COMObject
    {
        internal readonly List<Field> Items = new List<Field>();

        /// <summary>Adds a field at the range; the stand-in keeps it and shows no result text.</summary>
        public Field Add(Range range, object type = null, object text = null, object preserveFormatting = null)
        {
            var field = new Field { Type = type == null ? 0 : Convert.ToInt32(type), Start = range.Start };
            Items.Add(field);
            return field;
        }
    }

    public class Field : COMObject
    {
        public int Type { get; internal set; }
        internal int Start;
        public bool Update() => true;
    }
}
