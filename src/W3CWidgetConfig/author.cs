/*
 * Holds an author's href, email and text content, and serializes them into a new author element
 * under a given parent element using the base class writing helpers. Each span in its list then
 * writes itself beneath that author element.
 */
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
            XmlElement authorEl = writeElement(ref doc, el, "author");
            // write node
            writeContentTextNode(ref doc, authorEl, this.content);
            writeAttribute(ref doc, authorEl, "href", href);
            writeAttribute(ref doc, authorEl, "email", email);
            //children

            foreach (span span in spanList)
            {
                // Spans are written after the text and attributes, so they become children of the
                // author element.
                span.toXML(ref doc, authorEl);
            }

        }
    }
}
