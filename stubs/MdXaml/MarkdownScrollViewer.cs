// Stand-in for MdXaml's MarkdownScrollViewer (MdXaml is not served), written from 008_GarriNia's
// help view: a FlowDocumentScrollViewer that shows the Markdown text it is given, rendered by
// Markdig.Wpf, with MarkdownStyle as the style of the rendered document.
using System.Windows;
using System.Windows.Controls;

namespace MdXaml
{
    public class MarkdownScrollViewer : FlowDocumentScrollViewer
    {
        public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(
            nameof(Markdown), typeof(string), typeof(MarkdownScrollViewer), new PropertyMetadata(null, (d, _) => ((MarkdownScrollViewer)d).Render()));

        public static readonly DependencyProperty MarkdownStyleProperty = DependencyProperty.Register(
            nameof(MarkdownStyle), typeof(Style), typeof(MarkdownScrollViewer), new PropertyMetadata(null, (d, _) => ((MarkdownScrollViewer)d).Render()));

        public string Markdown
        {
            get => (string)GetValue(MarkdownProperty);
            set => SetValue(MarkdownProperty, value);
        }

        public Style MarkdownStyle
        {
            get => (Style)GetValue(MarkdownStyleProperty);
            set => SetValue(MarkdownStyleProperty, value);
        }

        private void Render()
        {
            var document = Markdig.Wpf.Markdown.ToFlowDocument(Markdown ?? string.Empty);
            if (MarkdownStyle != null) document.Style = MarkdownStyle;
            Document = document;
        }
    }
}
