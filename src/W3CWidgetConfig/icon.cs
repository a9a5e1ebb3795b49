/*
 * Holds a W3C widget icon, given by its source and its size, and writes it as an icon element.
 */
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    class icon : W3CWidgetConfig
    {
        private int width = 0;
        private int height = 0;
        private string src = string.Empty;

        internal icon(string src, int width, int height)
        {
            this.src = src;
            this.width = width;
            this.height = height;
        }

        internal void toXML(ref XmlDocument doc, XmlElement el)
        {
            XmlElement curEl = writeElement(ref doc, el, "icon");
            writeAttribute(ref doc, curEl, "src", src);
            // Width and height go through the base helper positivIntToString before being written
            // as attributes.
            writeAttribute(ref doc, curEl, "width", positivIntToString(width));
            writeAttribute(ref doc, curEl, "height", positivIntToString(height));
        }
     }
}
