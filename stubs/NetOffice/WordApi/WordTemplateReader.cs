// Stand-in part of NetOffice's WordApi (see WordApi.cs): reads a Word template (.dotx) into a
// new document's content, as Documents.Add(template) does in Word: the text of the body and the
// footers, with their content controls (tag, title, plain or rich text) and tables.
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    internal static class WordTemplateReader
    {
        internal static void Read(string path, DocumentModel model)
        {
            using var package = WordprocessingDocument.Open(path, false);
            var main = package.MainDocumentPart;
            ReadBlocks(main.Document.Body, model.Body);
            foreach (var footer in main.FooterParts)
                ReadBlocks(footer.Footer, model.Body);
        }

        /// <summary>Paragraphs end with "\r"; in a cell the last paragraph's mark is the cell's end mark.</summary>
        private static void ReadBlocks(OpenXmlElement parent, Container target, bool inCell = false)
        {
            var blocks = parent.ChildElements.Where(e => e is W.Paragraph || e is W.Table || e is W.SdtBlock).ToList();
            for (int i = 0; i < blocks.Count; i++)
            {
                bool last = inCell && i == blocks.Count - 1;
                switch (blocks[i])
                {
                    case W.Paragraph p:
                        ReadInline(p, target);
                        if (!last) target.Add(new TextNode("\r"));
                        break;
                    case W.Table t:
                        target.Add(ReadTable(t));
                        break;
                    case W.SdtBlock sdt:
                        var control = NewControl(sdt.SdtProperties);
                        if (sdt.SdtContentBlock != null) ReadBlocks(sdt.SdtContentBlock, control, true);
                        target.Add(control);
                        if (!last) target.Add(new TextNode("\r"));
                        break;
                }
            }
        }

        private static void ReadInline(OpenXmlElement parent, Container target)
        {
            foreach (var element in parent.ChildElements)
            {
                switch (element)
                {
                    case W.Run run:
                        foreach (var part in run.ChildElements)
                        {
                            if (part is W.Text text) target.Add(new TextNode(text.Text));
                            else if (part is W.TabChar) target.Add(new TextNode("\t"));
                            else if (part is W.Break) target.Add(new TextNode("\v"));
                        }
                        break;
                    case W.SdtRun sdt:
                        var control = NewControl(sdt.SdtProperties);
                        if (sdt.SdtContentRun != null) ReadInline(sdt.SdtContentRun, control);
                        target.Add(control);
                        break;
                    case W.Hyperlink _:
                    case W.SimpleField _:
                        ReadInline(element, target);
                        break;
                }
            }
        }

        private static TableNode ReadTable(W.Table table)
        {
            var node = new TableNode();
            foreach (var row in table.Elements<W.TableRow>())
            {
                var rowNode = new RowNode();
                foreach (var cell in row.Elements<W.TableCell>())
                {
                    var cellNode = new CellNode();
                    ReadBlocks(cell, cellNode, true);
                    rowNode.Add(cellNode);
                }
                foreach (var sdt in row.Elements<W.SdtCell>())
                    foreach (var cell in sdt.Descendants<W.TableCell>())
                    {
                        var cellNode = new CellNode();
                        ReadBlocks(cell, cellNode, true);
                        rowNode.Add(cellNode);
                    }
                node.Add(rowNode);
            }
            return node;
        }

        private static ControlNode NewControl(W.SdtProperties properties) => new ControlNode
        {
            Tag = properties?.GetFirstChild<W.Tag>()?.Val?.Value,
            Title = properties?.GetFirstChild<W.SdtAlias>()?.Val?.Value,
            Type = properties?.GetFirstChild<W.SdtContentText>() != null
                ? Enums.WdContentControlType.wdContentControlText
                : Enums.WdContentControlType.wdContentControlRichText,
            MultiLine = properties?.GetFirstChild<W.SdtContentText>()?.MultiLine?.Value ?? false
        };
    }
}
