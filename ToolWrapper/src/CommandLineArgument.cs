/*
 * Quotes a string as one Windows-style command-line argument: embedded double quotes are escaped,
 * and backslashes are doubled only where they come before a quote.
 */
using System.Text;

namespace ToolWrapper
{
    internal static class CommandLineArgument
    {
        public static string Quote(string value)
        {
            if (value == null)
                return "\"\"";

            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1 of them, e.g. a\"b turns
                    // into a\\\"b.
                    builder.Append('\\', backslashes * 2 + 1);
                    builder.Append('"');
                }
                else
                {
                    builder.Append('\\', backslashes);
                    builder.Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they don't escape the closing quote, e.g.
            // C:\dir\ gives "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }
}
