using System.Text.RegularExpressions;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace SharedElements.LogcatViewer
{
    /// <summary>
    /// Colours every document line by its logcat priority prefix, then highlights matches of
    /// FilterText on top.
    /// </summary>
    public class LogcatColorizerLineTransformer : DocumentColorizingTransformer 
    {
        /// <summary>
        /// The document
        /// </summary>
        private readonly TextDocument Document;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogcatColorizerLineTransformer"/> class.
        /// </summary>
        /// <param name="doc">The document.</param>
        public LogcatColorizerLineTransformer(TextDocument doc)
        {
            Document = doc;
        }

        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        /// <value>
        /// The filter text.
        /// </value>
        public string FilterText { private get; set; }

        protected override void ColorizeLine(DocumentLine line)
        {
            string text = Document.GetText(line.Offset, line.Length);
            // Each line is a LogcatEntry.ToString(): the 11-character "[HH:mm:ss] " time stamp,
            // then the priority. Only lines longer than both are coloured, so a bare "E/" after the
            // time stamp keeps the default colour.
            if (text.Length > 13)
            {
                string type = text.Substring(11, 2);
                // Unknown prefixes fall back to black; D and V share blue.
                Brush brush = Brushes.Black;
                switch (type)
                {
                    case "A/":
                        brush = Brushes.Green;
                        break;
                    case "D/":
                        brush = Brushes.Blue;
                        break;
                    case "E/":
                        brush = Brushes.Red;
                        break;
                    case "I/":
                        brush = Brushes.Black;
                        break;
                    case "V/":
                        brush = Brushes.Blue;
                        break;
                    case "W/":
                        brush = Brushes.Orange;
                        break;
                }

                ChangeLinePart(line.Offset, line.EndOffset,
                               e => { e.TextRunProperties.SetForegroundBrush(brush); });
            }
            
            // Highlight filtered words
            if (!string.IsNullOrEmpty(FilterText))
            {
                // Escaped so the filter is matched literally, ignoring case. The regex is built
                // again for each line.
                Regex regex = new Regex(Regex.Escape(FilterText), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                MatchCollection matches = regex.Matches(text);
                foreach (Match match in matches)
                {
                    // Match positions are relative to the line text, so the line offset is added:
                    // line offset 120, match at 5 with length 3 gives 125 to 128.
                    int startOffset = line.Offset + match.Index;
                    int endOffset = line.Offset + match.Index + match.Length;
                    // Applied after the line colour, so matches override the severity foreground.
                    ChangeLinePart(startOffset, endOffset, e =>
                    {
                        e.TextRunProperties.SetBackgroundBrush(Brushes.DarkGray);
                        e.TextRunProperties.SetForegroundBrush(Brushes.White);
                    });
                }
            }
        }
    }
}
