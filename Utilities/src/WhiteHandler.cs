/*
 * Attaches the White UI automation library to a running process and reports success.
 */
using White.Core;

namespace Utilities
{
    public class WhiteHandler
    {
        public bool Connect(System.Diagnostics.Process process)
        {
            var app = Application.Attach(process);
            return app != null;
        }
    }
}
