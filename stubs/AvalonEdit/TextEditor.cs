// Stand-in for the AvalonEdit text editor (not served here): it shows a document's text in a
// read-only rich text box and applies the line colourizers' changes; nothing more. Only the members
// this project calls.
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public TextEditor()
        {
            Document = new TextDocument();
            TextArea = new TextArea(Document);
            Content = TextArea.TextView;
        }

        public TextDocument Document { get; private set; }

        public TextArea TextArea { get; private set; }

        /// <summary>
        /// Replaces the document's text and shows it.
        /// </summary>
        public string Text
        {
            get { return Document.Text; }
            set
            {
                Document.Text = value;
                TextArea.TextView.Redraw();
            }
        }

        public bool IsReadOnly
        {
            get { return TextArea.TextView.IsReadOnly; }
            set { TextArea.TextView.IsReadOnly = value; }
        }

        /// <summary>
        /// Accepted from XAML; this stand-in draws no line numbers.
        /// </summary>
        public bool ShowLineNumbers { get; set; }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return TextArea.TextView.HorizontalScrollBarVisibility; }
            set { TextArea.TextView.HorizontalScrollBarVisibility = value; }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return TextArea.TextView.VerticalScrollBarVisibility; }
            set { TextArea.TextView.VerticalScrollBarVisibility = value; }
        }

        public void ScrollToEnd()
        {
            TextArea.TextView.ScrollToEnd();
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    using System.Windows.Media;
    using ICSharpCode.AvalonEdit.Rendering;

    public class TextArea
    {
        internal TextArea(TextDocument document)
        {
            TextView = new TextView(document);
        }

        public TextView TextView { get; private set; }

        public Brush SelectionBrush
        {
            get { return TextView.SelectionBrush; }
            set { TextView.SelectionBrush = value; }
        }

        /// <summary>
        /// Kept only; the rich text box draws no selection border or rounded corners.
        /// </summary>
        public Pen SelectionBorder { get; set; }

        public double SelectionCornerRadius { get; set; }
    }
}
