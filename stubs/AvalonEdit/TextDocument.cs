// Stand-in for AvalonEdit's document (see TextEditor.cs): the text and its lines.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private string _Text = "";

        public TextDocument()
        {
            Lines = new List<DocumentLine> { new DocumentLine(0, 0) };
        }

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value ?? "";
                var lines = new List<DocumentLine>();
                var start = 0;
                for (var i = 0; i < _Text.Length; i++)
                {
                    if (_Text[i] == '\r' || _Text[i] == '\n')
                    {
                        lines.Add(new DocumentLine(start, i - start));
                        if (_Text[i] == '\r' && i + 1 < _Text.Length && _Text[i + 1] == '\n')
                        {
                            i++;
                        }
                        start = i + 1;
                    }
                }
                lines.Add(new DocumentLine(start, _Text.Length - start));
                Lines = lines;
            }
        }

        /// <summary>
        /// The lines without their line breaks; the text after the last break is a line too.
        /// </summary>
        public IList<DocumentLine> Lines { get; private set; }

        public string GetText(int offset, int length)
        {
            return _Text.Substring(offset, length);
        }
    }

    public class DocumentLine
    {
        internal DocumentLine(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; private set; }

        /// <summary>
        /// The length without the line break.
        /// </summary>
        public int Length { get; private set; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }
    }
}
