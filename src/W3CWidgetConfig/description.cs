/*
 * Holds a W3C widget description, made of text content with an optional language and direction,
 * and writes it as a description element.
 */
using System.Collections.Generic;
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    class description : W3CWidgetConfig
    {
        private List<span> spanList = new List<span>();
        private string xml_lang = string.Empty;
        private dirValues dir = dirValues.undef;
        private string content = string.Empty;

        internal description(string content, string xml_lang, dirValues dir)
        {
            this.xml_lang = xml_lang;
            this.dir = dir;
            this.content = content;
        }

        internal description(string content)
        {
            this.content = content;            
        }

        /// <summary>
        /// Writes the content text first, then xml:lang and dir, then each span nested inside. The
        /// one-argument constructor leaves xml:lang empty and dir as undef, and how those are
        /// written is up to the base helpers.
        /// </summary>
        internal void toXML(ref XmlDocument doc, XmlElement el)
        {
            XmlElement currEl = writeElement(ref doc, el, "description");
            writeContentTextNode(ref doc, currEl, this.content);
            writeAttribute(ref doc, currEl, "xml:lang", xml_lang);
            writeAttribute(ref doc, currEl, "dir", dirValuesToString(dir));

            foreach (span mySpan in spanList)
            {
                mySpan.toXML(ref doc, currEl);
            }
        }
    }
}
