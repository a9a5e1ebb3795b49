using System.Collections.Generic;
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    class author : W3CWidgetConfig
    {
        private List<span> spanList = new List<span>();
        private string href = string.Empty;
        private string email = string.Empty;
        private string content = string.Empty;

        // Constructors

        internal author(string href, string email, string content)
        {
            this.href = href;
            this.email = email;
            this.content = content;
        }

        internal void toXML(ref XmlDocument doc, XmlElement el)
        {
            // element start
            XmlElement a = writeElement(ref doc, el, "author");
            // write node
            writeContentTextNode(ref doc, a, this.content);
            writeAttribute(ref doc, a, "href", href);
            writeAttribute(ref doc, a, "email", email);
            //children

            foreach (span span in spanList)
            {
                span.toXML(ref doc, a);
            }

        }
    }
}
