// Stand-in part of NetOffice's WordApi (see WordApi.cs): the in-memory content of a document, for
// the invoice add-in (008). A document is a tree of text, content controls and tables; every
// piece has a character position as in Word: a cell ends with one end-of-cell mark, a row with
// one end-of-row mark, a paragraph with "\r". Ranges are character spans over this tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NetOffice.WordApi
{
    internal abstract class Node
    {
        internal Container Parent;
        internal abstract int Length { get; }
        internal abstract void Write(StringBuilder text, bool skipHidden);
    }

    internal sealed class TextNode : Node
    {
        internal string Text;
        internal TextNode(string text) => Text = text ?? string.Empty;
        internal override int Length => Text.Length;
        internal override void Write(StringBuilder text, bool skipHidden) => text.Append(Text);
    }

    /// <summary>Holds the formatting set through a Range's Font or ParagraphFormat.</summary>
    internal sealed class Formatting
    {
        internal int Bold, Italic, Hidden;
        internal float Size;
        internal string FontName;
        internal Enums.WdColorIndex ColorIndex;
        internal Enums.WdParagraphAlignment Alignment;
        internal float SpaceBefore, SpaceAfter;
    }

    internal class Container : Node
    {
        internal const char EndMark = '\a';
        internal readonly List<Node> Children = new List<Node>();
        internal readonly Formatting Format = new Formatting();

        /// <summary>1 for cells and rows, whose content is followed by an end mark.</summary>
        internal virtual int MarkLength => 0;

        internal override int Length => Children.Sum(c => c.Length) + MarkLength;

        internal override void Write(StringBuilder text, bool skipHidden)
        {
            bool hidden = skipHidden && Format.Hidden != 0;
            foreach (var child in Children)
            {
                if (hidden) text.Append(' ', child.Length); else child.Write(text, skipHidden);
            }
            if (MarkLength == 1) text.Append(EndMark);
        }

        internal void Add(Node node)
        {
            node.Parent = this;
            Children.Add(node);
        }

        internal void Insert(int index, Node node)
        {
            node.Parent = this;
            Children.Insert(index, node);
        }

        internal void SetText(string text)
        {
            Children.Clear();
            Add(new TextNode(text));
        }

        internal IEnumerable<Node> Descendants()
        {
            foreach (var child in Children)
            {
                yield return child;
                if (child is Container c)
                    foreach (var d in c.Descendants()) yield return d;
            }
        }
    }

    internal sealed class ControlNode : Container
    {
        internal string Tag, Title;
        internal Enums.WdContentControlType Type;
        internal bool LockContents, LockContentControl, MultiLine;
        internal Enums.WdContentControlAppearance Appearance;
        internal ContentControl Wrapper;
    }

    internal sealed class TableNode : Container
    {
        internal Table Wrapper;
        internal IEnumerable<RowNode> Rows => Children.Cast<RowNode>();
    }

    internal sealed class RowNode : Container
    {
        internal override int MarkLength => 1;
        internal IEnumerable<CellNode> Cells => Children.Cast<CellNode>();
    }

    internal sealed class CellNode : Container
    {
        internal override int MarkLength => 1;
        internal float Width;
    }

    /// <summary>The top of a document's content.</summary>
    internal sealed class BodyNode : Container
    {
        internal Document Owner;
    }

    internal sealed class DocumentModel
    {
        internal readonly BodyNode Body;

        internal DocumentModel(Document owner) => Body = new BodyNode { Owner = owner };

        internal string GetText(bool skipHidden = false)
        {
            var text = new StringBuilder();
            Body.Write(text, skipHidden);
            return text.ToString();
        }

        internal int StartOf(Node node)
        {
            if (node.Parent == null) return 0;
            int start = StartOf(node.Parent);
            foreach (var sibling in node.Parent.Children)
            {
                if (sibling == node) return start;
                start += sibling.Length;
            }
            throw new InvalidOperationException("The object is no longer part of the document.");
        }

        /// <summary>Start and end of a container's content, without its end mark.</summary>
        internal (int Start, int End) ContentSpan(Container c)
        {
            int start = StartOf(c);
            return (start, start + c.Length - c.MarkLength);
        }

        /// <summary>The innermost container whose content holds the span.</summary>
        internal Container Innermost(int start, int end)
        {
            Container current = Body;
            while (true)
            {
                Container next = null;
                foreach (var child in current.Children.OfType<Container>())
                {
                    var (cs, ce) = ContentSpan(child);
                    if (cs <= start && end <= ce)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return current;
                current = next;
            }
        }

        internal T Innermost<T>(int start, int end) where T : Container
        {
            for (Node n = Innermost(start, end); n != null; n = n.Parent)
                if (n is T t) return t;
            return null;
        }

        /// <summary>
        /// Replaces the span by the node that <paramref name="replace"/> makes of the pieces it
        /// covers: text is cut at the span's edges, containers wholly inside it are taken along.
        /// </summary>
        internal void Replace(int start, int end, Func<List<Node>, Node> replace)
        {
            var container = Innermost(start, end);
            var (cs, ce) = ContentSpan(container);
            var kept = new List<Node>();
            var removed = new List<Node>();
            int position = cs, insertAt = -1;
            foreach (var child in container.Children)
            {
                int childStart = position, childEnd = position + child.Length;
                position = childEnd;
                if (childEnd <= start)
                {
                    kept.Add(child);
                }
                else if (childStart >= end)
                {
                    if (insertAt < 0) insertAt = kept.Count;
                    kept.Add(child);
                }
                else if (child is TextNode text)
                {
                    int cutFrom = Math.Max(start, childStart) - childStart, cutTo = Math.Min(end, childEnd) - childStart;
                    if (cutFrom > 0) kept.Add(new TextNode(text.Text.Substring(0, cutFrom)));
                    removed.Add(new TextNode(text.Text.Substring(cutFrom, cutTo - cutFrom)));
                    if (insertAt < 0) insertAt = kept.Count;
                    if (cutTo < text.Text.Length) kept.Add(new TextNode(text.Text.Substring(cutTo)));
                }
                else if (childStart >= start && childEnd <= end)
                {
                    if (insertAt < 0) insertAt = kept.Count;
                    removed.Add(child);
                }
                else
                {
                    kept.Add(child);
                }
            }
            if (insertAt < 0) insertAt = kept.Count;
            var replacement = replace(removed);
            container.Children.Clear();
            foreach (var node in kept) container.Add(node);
            if (replacement != null) container.Insert(insertAt, replacement);
        }

        internal IEnumerable<ControlNode> Controls() => Body.Descendants().OfType<ControlNode>();

        /// <summary>Tables not nested in another table, in document order.</summary>
        internal IEnumerable<TableNode> TopTables() => Body.Descendants().OfType<TableNode>().Where(t => Ancestor<TableNode>(t.Parent) == null);

        internal static T Ancestor<T>(Node node) where T : class
        {
            for (; node != null; node = node.Parent)
                if (node is T t) return t;
            return null;
        }

        internal static RowNode NewRow(int cells)
        {
            var row = new RowNode();
            for (int i = 0; i < cells; i++)
            {
                var cell = new CellNode();
                cell.Add(new TextNode(string.Empty));
                row.Add(cell);
            }
            return row;
        }
    }
}
