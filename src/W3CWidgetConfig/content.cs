/*
 * Stores a content entry's src, type and encoding, and writes them as attributes of a new content
 * element under a given parent through the base class helpers; returnSrcAttr exposes src.
 */
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    class content : W3CWidgetConfig
    {
        private string src = string.Empty;
        private string type = string.Empty;
        private string encoding = string.Empty;

        // constructors
        internal content(string src, string type, string encoding) 
        {
            this.src = src;
            this.type = type;
            this.encoding = encoding;
        }

        /// <summary>
        /// Type and encoding keep their empty-string initializers here, and toXML still passes them
        /// to writeAttribute.
        /// </summary>
        internal content(string src)
        {
            this.src = src;
        }

        internal string returnSrcAttr()
        {
            return src;
        }

        internal void toXML(ref XmlDocument doc, XmlElement el) 
        {
            // element start
            XmlElement contentElement = writeElement(ref doc, el, "content");
            writeAttribute(ref doc, contentElement, "src", src);
            writeAttribute(ref doc, contentElement, "type", type);
            writeAttribute(ref doc, contentElement, "encoding", encoding);
        }
    }
}
