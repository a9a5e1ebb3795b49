/*
 * A span element of a W3C widget config: content text plus language and direction, written under a
 * parent element.
 */
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig {
    internal class span: W3CWidgetConfig {
        private string xml_lang = string.Empty;
        private dirValues dir = dirValues.undef;
        private string content = string.Empty;
        internal span(string xml_lang, dirValues dir, string content) {
            this.xml_lang = xml_lang;
            this.dir = dir;
            this.content = content;
        }
        /// <summary>
        /// Child element of license and name; it nests no further elements of its own.
        /// </summary>
        internal void toXML(ref XmlDocument doc, XmlElement el) {
            XmlElement spanEl = writeElement(ref doc, el, "span");
            writeContentTextNode(ref doc, spanEl, this.content);
            writeAttribute(ref doc, spanEl, "xml:lang", xml_lang);
            writeAttribute(ref doc, spanEl, "dir", dirValuesToString(dir));
        }
    }
}
