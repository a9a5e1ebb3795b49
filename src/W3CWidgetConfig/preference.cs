/*
 * Holds a W3C widget preference and writes it as a preference element with name, value and an
 * optional readonly flag.
 */
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    class preference : W3CWidgetConfig
    {
        private bool isreadonly;
        private string name = string.Empty;
        private string value = string.Empty;

        internal preference(string name,string value,bool isreadonly)
        {
            this.name = name;
            this.value = value;
            this.isreadonly = isreadonly;
        }

        internal void toXML(ref XmlDocument doc, XmlElement el)
        {
            XmlElement currEl = writeElement(ref doc, el, "preference");
            writeAttribute(ref doc, currEl, "name", this.name);
            // The WookieAdaptation setting switches the value attribute to
            // writeAttributeWookieCompatible. readonly is written only when it is true, so a false
            // flag leaves the attribute out.
            if (Properties.Settings.Default.WookieAdaptation)
            {
                writeAttributeWookieCompatible(ref doc, currEl, "value", this.value);
            }
            else
            {
                writeAttribute(ref doc, currEl, "value", this.value);
            }
            if (isreadonly)
            {
                writeAttribute(ref doc, currEl, "readonly", this.isreadonly);
            }            
        }
    }
}
