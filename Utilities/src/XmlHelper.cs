using System;
using System.Xml;
using System.Xml.Linq;

namespace Utilities
{
    public static class XmlHelper
    {
        /// <summary>
        /// Gets the line number of <see cref="XObject"/>. The <code>XObject</code> object must be loaded from a file, 
        /// otherwise there will be no line info. Tested with <code>XAttribute</code>, <code>XElement</code>.
        /// </summary>
        /// <returns>The line number of the object in the XML file, or -1 if can't get it from the object.</returns>
        public static int GetLineNumber(XObject xObject)
        {
            try
            {
                // Every XObject implements IXmlLineInfo, but line info exists only when loaded
                // with LoadOptions.SetLineInfo. A null argument lands in the catch and yields -1.
                return ((IXmlLineInfo)xObject).HasLineInfo() ? ((IXmlLineInfo)xObject).LineNumber : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
