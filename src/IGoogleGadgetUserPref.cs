/*
 * Turns one user preference XML element into a plain record of its settings, filling in defaults
 * where attributes are missing. Each attribute is read through GetNamedItem and null-checked
 * before use, except the name attribute. The datatype text is mapped onto the iGoogleUserPrefType
 * enum, and EnumValue child elements are gathered into a value-to-label dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Galnodex.Colorado
{
    class IGoogleGadgetUserPref
    {
        internal string name { get; set; }
        internal string display_name { get; set; }
        internal string default_value { get; set; }
        internal string urlparam { get; set; }
        internal iGoogleUserPrefType datatype { get; set; }
        internal bool required { get; set; }
        internal Dictionary<string, string> enumvalues { get; set; }

        /// <summary>
        /// The element must carry a name attribute, because GetNamedItem returns null when it is
        /// absent and the following .Value would then throw.
        /// </summary>
        internal IGoogleGadgetUserPref(XmlNode userprefEl)
        {
            // retrieving values from userpref element
            name = userprefEl.Attributes.GetNamedItem("name").Value;
            // A missing or empty display_name falls back to name, so the label is never empty
            // unless name is.
            if((userprefEl.Attributes.GetNamedItem("display_name") != null) && (userprefEl.Attributes.GetNamedItem("display_name").Value != string.Empty))
            {
                display_name = userprefEl.Attributes.GetNamedItem("display_name").Value;
            }
            else
            {
                display_name = name;
            }

            urlparam = string.Empty;
            if ((userprefEl.Attributes.GetNamedItem("urlparam") != null) && (userprefEl.Attributes.GetNamedItem("urlparam").Value != string.Empty))
            {
                urlparam = userprefEl.Attributes.GetNamedItem("urlparam").Value;
            }

            // Stays upstring for a missing, empty or unrecognised datatype; only list, enum, bool
            // and hidden change it.
            datatype = iGoogleUserPrefType.upstring;
            if ((userprefEl.Attributes.GetNamedItem("datatype") != null) && (userprefEl.Attributes.GetNamedItem("datatype").Value != string.Empty))
            {
                string datatypestr = userprefEl.Attributes.GetNamedItem("datatype").Value;
                switch (datatypestr)
                {
                    case "list":
                        datatype = iGoogleUserPrefType.uplist;
                        break;
                    case "enum":
                        datatype = iGoogleUserPrefType.upenum;
                        break;
                    case "bool":
                        datatype = iGoogleUserPrefType.upbool;
                        break;
                    case "hidden":
                        datatype = iGoogleUserPrefType.uphidden;
                        break;
                }
            }

            required = false;
            // The match is exact and case-sensitive, so "True" or "1" leave required false.
            if ((userprefEl.Attributes.GetNamedItem("required") != null) && (userprefEl.Attributes.GetNamedItem("required").Value == "true"))
            {
                required = true;
            }

            default_value = string.Empty;
            if ((userprefEl.Attributes.GetNamedItem("default_value") != null) && (userprefEl.Attributes.GetNamedItem("default_value").Value != string.Empty))
            {
                default_value = userprefEl.Attributes.GetNamedItem("default_value").Value;
            }

            enumvalues = new Dictionary<string, string>();
            if (userprefEl.HasChildNodes)
            {
                foreach (XmlNode enumvalue in userprefEl.ChildNodes)
                {
                    // Text, comment and other child nodes are skipped, as are EnumValue elements
                    // without a value attribute.
                    if ((enumvalue.Name == "EnumValue") && (enumvalue.Attributes.GetNamedItem("value") != null))
                    {                        
                        string value = enumvalue.Attributes.GetNamedItem("value").Value;
                        string display_value = string.Empty;
                        if (enumvalue.Attributes.GetNamedItem("display_value") != null)
                        {
                            display_value = enumvalue.Attributes.GetNamedItem("display_value").Value;
                        }
                        else
                        {
                            // Unlike display_name, an EnumValue whose display_value attribute is
                            // present but empty keeps the empty label.
                            display_value = value;
                        }

                        // Dictionary.Add throws on a repeated value, so duplicate EnumValue values
                        // make the constructor fail.
                        enumvalues.Add(value, display_value);
                    }
                }
            }
        }
    }
}
