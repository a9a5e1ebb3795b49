/*
 * Holds a W3C widget feature request with its name, required flag and params, and writes it as a
 * feature element.
 */
using System.Collections.Generic;
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    class feature : W3CWidgetConfig
    {
        private List<param> paramList = new List<param>();
        private string name = string.Empty;
        private bool required = true;

        /// <summary>
        /// Keeps a reference to the caller's param list rather than a copy, so later changes to
        /// that list show up when toXML writes each param inside the feature element.
        /// </summary>
        internal feature(string name, bool required, List<param> paramList)
        {
            this.name = name;
            this.required = required;
            this.paramList = paramList;
        }

        internal void toXML(ref XmlDocument doc, XmlElement el)
        {
            XmlElement currEl = writeElement(ref doc, el, "feature");
            writeAttribute(ref doc, currEl, "name", this.name);
            writeAttribute(ref doc, currEl, "required", this.required);

            foreach (param myParam in paramList)
            {
                myParam.toXML(ref doc, currEl);
            }
        }
    }
}
