using System.IO;
using System.Text;

namespace Utilities
{
    // A StringWriter that reports UTF-8 as its encoding
    public sealed class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter(StringBuilder sb) : base(sb)
        {
        }

        /// <summary>
        /// XmlWriter takes this for the declaration, so it writes utf-8 instead of utf-16.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;
    }
}
