/*
 * Holds one access entry of a W3C widget config and writes it through the base helpers as an
 * access element carrying origin and subdomains.
 */
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    class access : W3CWidgetConfig
    {
        private bool subdomains = false;
        private string origin = string.Empty;

        internal access(string origin, bool subdomains)
        {
            this.origin = origin;
            this.subdomains = subdomains;
        }

        /// <summary>
        /// This constructor leaves subdomains false; toXML passes it to writeAttribute either way.
        /// </summary>
        internal access(string origin)
        {
            this.origin = origin;
        }

        internal void toXML(ref XmlDocument doc, XmlElement el)
        {
            XmlElement currEl = writeElement(ref doc, el, "access");
            writeAttribute(ref doc, currEl, "origin", origin);
            writeAttribute(ref doc, currEl, "subdomains", subdomains);
        }
    }
}
