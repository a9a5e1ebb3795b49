/*
 * Holds the widget name element of a W3C widget config, with its language, direction and short
 * form. It writes itself under a parent element using the helpers inherited from W3CWidgetConfig.
 */
using System.Collections.Generic;
using System.Xml;
using HtmlAgilityPack;
namespace Galnodex.Colorado.W3CWidgetConfig {
    internal class name : W3CWidgetConfig {
        private List<span> spanList = new List<span>();
        private string xml_lang = string.Empty;
        private dirValues dir = dirValues.undef;
        private string shortName = string.Empty;
        private string content = string.Empty;
        /// <summary>
        /// The content-only form leaves the language and short name empty and the direction undef.
        /// </summary>
        internal name(string content) {
            this.content = content;
        }
        internal name(string xml_lang, dirValues dir, string shortName, string content) {
            this.xml_lang = xml_lang;
            this.dir = dir;
            this.shortName = shortName;
            this.content = content;
        }
        /// <summary>
        /// Writes the name element, then its text, then the xml:lang, dir and short attributes,
        /// then each span in list order.
        /// </summary>
        internal void toXML(ref XmlDocument doc, XmlElement el) {
            XmlElement nameEl = writeElement(ref doc, el, "name");
            writeContentTextNode(ref doc, nameEl, this.content);
            writeAttribute(ref doc, nameEl, "xml:lang", xml_lang);
            writeAttribute(ref doc, nameEl, "dir", dirValuesToString(dir));
            writeAttribute(ref doc, nameEl, "short", shortName);
            foreach(span mySpan in spanList) {
                mySpan.toXML(ref doc, nameEl);
            }
        }
    }
}
