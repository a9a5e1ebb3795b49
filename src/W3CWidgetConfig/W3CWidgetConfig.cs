using System;
using System.Linq;
using System.Xml;

namespace Galnodex.Colorado.W3CWidgetConfig
{
    // General class for creating the xml output with all necessary function
    class W3CWidgetConfig
    {
        // Constant for unified error message on the image download failure
        internal const string downloadErrorText = "The Converter can´t download the file at the following uri. Please check that the uri is valid. ";

        // Helperfunction for writing a unquoted attribute to xml element
        internal void writeAttribute(ref XmlDocument doc, XmlElement el, string name, string value)
        {
            // An empty value drops the attribute entirely, so optional fields left at string.Empty
            // never reach the output.
            if (value != string.Empty)
            {
                XmlAttribute attr = doc.CreateAttribute(name);
                attr.Value = value;
                el.Attributes.SetNamedItem(attr);
            }
        }

        // Helperfunction for writing a unquoted attribute to xml element, the attribute will be added anyway with a not empty string.
        // That´s necessary because the W3C Widget parser of the Wookie engine insists that the attribute is not empty.
        internal void writeAttributeWookieCompatible(ref XmlDocument doc, XmlElement el, string name, string value)
        {
            // Unlike writeAttribute, an empty value still produces the attribute, carrying a
            // placeholder text instead.
            if (value != string.Empty)
            {
                XmlAttribute attr = doc.CreateAttribute(name);
                attr.Value = value;
                el.Attributes.SetNamedItem(attr);
            }
            else
            {
                XmlAttribute attr = doc.CreateAttribute(name);
                attr.Value = "change pls";
                el.Attributes.SetNamedItem(attr);
            }
        }

        // Helperfunction for writing a quoted attribute to xml element
        internal void writeAttribute(ref XmlDocument doc, XmlElement el, string name, bool value)
        {
            // Always emitted, as "true" or "false", because a bool has no empty state to skip.
            XmlAttribute attr = doc.CreateAttribute(name);
            if (value)
            {
                attr.Value = "true";
            }
            else
            {
                attr.Value = "false";
            }
            el.Attributes.SetNamedItem(attr);
        }

        // Helperfunction for creating an xml element and append it to the given element
        internal XmlElement writeElement(ref XmlDocument doc, XmlElement el, string name)
        {
            // The new element is appended after any existing children, so sibling order in the
            // output follows call order.
            XmlElement subEl = doc.CreateElement(name);
            el.AppendChild(subEl);
            return subEl;
        }

        // Helperfunction for writing the content string to an xml element
        internal void writeContentTextNode(ref XmlDocument doc, XmlElement el, string content)
        {
            // Empty content adds no text node and leaves the element without text.
            if (content != string.Empty)
            {
                XmlText contentTextNode = doc.CreateTextNode(content);
                el.AppendChild(contentTextNode);
            }
        }

        // Returns the directional string which belongs to the dirValue, otherwise returns string.Empty
        internal string dirValuesToString(dirValues value)
        {
            // undef and any unlisted value map to an empty string, which writeAttribute then
            // omits.
            switch (value)
            {
                case dirValues.lro:
                    return "lro";
                case dirValues.ltr:
                    return "ltr";
                case dirValues.rlo:
                    return "rlo";
                case dirValues.rtl:
                    return "rtl";
                case dirValues.undef:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        // Returns the dirValues which belongs to the given input string
        public dirValues stringToDirValues(string value)
        {
            // Matching is exact and case-sensitive, so "LTR" or an empty string yields undef.
            switch (value)
            {
                case "lro":
                    return dirValues.lro;
                case "ltr":
                    return dirValues.ltr;
                case "rlo":
                    return dirValues.rlo;
                case "rtl":
                    return dirValues.rtl;
                default:
                    return dirValues.undef;
            }
        }

        // Helperfunction for returning the string representation of a positiv integer
        // Returns an empty string for values <= 0
        internal string positivIntToString(int value)
        {
            // Zero and negatives become empty, so an unset size of 0 is left out of the output.
            // 300 gives "300".
            if (value > 0)
            {
                return value.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        // Helperfunction for downloading a file from the specified uri and saving it to the given path
        internal bool downloadFile(string url, string path)
        {
            // An existing file counts as success without downloading again. Two URLs ending in the
            // same file name therefore share the first download.
            if (!System.IO.File.Exists(path))
            {
                try
                {
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        wc.DownloadFile(url, path);
                    }
                }
                catch (System.Net.WebException)
                {
                    // Only WebException becomes false. Any other exception reaches the caller.
                    return false;
                }
            }

            return true;
        }
    }

    // class for handling the <param> element in widget config
    class param : W3CWidgetConfig
    {
        // member
        string name = string.Empty;
        string value = string.Empty;

        /// <summary>
        /// An empty name or value leaves that attribute out of the param element.
        /// </summary>
        internal param(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        // translate to xml <param> element
        internal void toXML(ref XmlDocument doc, XmlElement el)
        {
            XmlElement paramEl = writeElement(ref doc, el, "param");

            writeAttribute(ref doc, paramEl, "name", name);
            writeAttribute(ref doc, paramEl, "value", value);
        }
    }
}
