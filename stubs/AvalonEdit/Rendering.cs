// Stand-in for AvalonEdit's rendering (see TextEditor.cs): the view that draws the document's lines
// as coloured runs, and the line colourizer base class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView : RichTextBox
    {
        private readonly TextDocument TextDocument;

        internal TextView(TextDocument document)
        {
            TextDocument = document;
            IsUndoEnabled = false;
        }

        public IList<DocumentColorizingTransformer> LineTransformers { get; } = new List<DocumentColorizingTransformer>();

        /// <summary>
        /// Draws the document again, each line split into the parts the colourizers changed.
        /// </summary>
        public void Redraw()
        {
            var paragraph = new Paragraph();
            foreach (var line in TextDocument.Lines)
            {
                var elements = new List<VisualLineElement> { new VisualLineElement(line.Offset, line.Length, new VisualLineElementTextRunProperties()) };
                foreach (var transformer in LineTransformers)
                {
                    transformer.Colorize(line, elements);
                }
                foreach (var element in elements.Where(e => e.Length > 0))
                {
                    var run = new Run(TextDocument.GetText(element.Offset, element.Length)) { Background = element.TextRunProperties.BackgroundBrush };
                    if (element.TextRunProperties.ForegroundBrush != null)
                    {
                        run.Foreground = element.TextRunProperties.ForegroundBrush;
                    }
                    paragraph.Inlines.Add(run);
                }
                paragraph.Inlines.Add(new LineBreak());
            }
            // A wide page keeps long lines from wrapping.
            Document = new FlowDocument(paragraph) { PageWidth = 10000 };
        }
    }

    /// <summary>
    /// Colours the lines of a document; ColorizeLine is called for each line on every redraw.
    /// </summary>
    public abstract class DocumentColorizingTransformer
    {
        private List<VisualLineElement> Elements;

        protected abstract void ColorizeLine(DocumentLine line);

        internal void Colorize(DocumentLine line, List<VisualLineElement> elements)
        {
            Elements = elements;
            ColorizeLine(line);
            Elements = null;
        }

        /// <summary>
        /// Applies action to the part of the current line between the two document offsets.
        /// </summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            SplitAt(startOffset);
            SplitAt(endOffset);
            foreach (var element in Elements.Where(e => e.Offset >= startOffset && e.Offset + e.Length <= endOffset))
            {
                action(element);
            }
        }

        private void SplitAt(int offset)
        {
            var index = Elements.FindIndex(e => e.Offset < offset && offset < e.Offset + e.Length);
            if (index >= 0)
            {
                Elements.Insert(index + 1, Elements[index].SplitAt(offset));
            }
        }
    }

    /// <summary>
    /// A part of a drawn line with its own colours.
    /// </summary>
    public class VisualLineElement
    {
        internal VisualLineElement(int offset, int length, VisualLineElementTextRunProperties properties)
        {
            Offset = offset;
            Length = length;
            TextRunProperties = properties;
        }

        internal int Offset { get; private set; }

        internal int Length { get; private set; }

        public VisualLineElementTextRunProperties TextRunProperties { get; private set; }

        /// <summary>
        /// Ends this element at offset and returns the rest, with the same colours.
        /// </summary>
        internal VisualLineElement SplitAt(int offset)
        {
            var rest = new VisualLineElement(offset, Offset + Length - offset, TextRunProperties.Copy());
            Length = offset - Offset;
            return rest;
        }
    }

    public class VisualLineElementTextRunProperties
    {
        public Brush ForegroundBrush { get; private set; }

        public Brush BackgroundBrush { get; private set; }

        public void SetForegroundBrush(Brush brush)
        {
            ForegroundBrush = brush;
        }

        public void SetBackgroundBrush(Brush brush)
        {
            BackgroundBrush = brush;
        }

        internal VisualLineElementTextRunProperties Copy()
        {
            return new VisualLineElementTextRunProperties { ForegroundBrush = ForegroundBrush, BackgroundBrush = BackgroundBrush };
        }
    }
}
