/*
 * Holds the data of one W3C widget config license element and writes it under a parent element,
 * using the writing helpers and direction conversion inherited from W3CWidgetConfig.
 */
using System.Collections.Generic;
using System.Xml;
using HtmlAgilityPack;
namespace Galnodex.Colorado.W3CWidgetConfig {
    internal class license: W3CWidgetConfig {
        private List<span> spanList = new List<span>();
        private string xml_lang = string.Empty;
        private dirValues dir = dirValues.undef;
        private string href = string.Empty;
        private string content = string.Empty;
        internal license(string xml_lang, dirValues dir, string href, string content) {
            this.xml_lang = xml_lang;
            this.dir = dir;
            this.href = href;
            this.content = content;
        }
        /// <summary>
        /// Creates the license element first, because the text, the attributes and any span
        /// children are all attached to it, in that order.
        /// </summary>
        internal void toXML(ref XmlDocument doc, XmlElement el) {
            XmlElement licenseEl = writeElement(ref doc, el, "license");
            writeContentTextNode(ref doc, licenseEl, this.content);
            writeAttribute(ref doc, licenseEl, "xml:lang", xml_lang);
            writeAttribute(ref doc, licenseEl, "dir", dirValuesToString(dir));
            writeAttribute(ref doc, licenseEl, "href", href);
            foreach(span mySpan in spanList) {
                mySpan.toXML(ref doc, licenseEl);
            }
        } 
    }
}
