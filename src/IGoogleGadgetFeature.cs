/*
 * Holds one feature requirement read from an iGoogle gadget XML element: its name, whether it is
 * required, and its child params as a dictionary from name to text.
 */
using System.Collections.Generic;
using System.Xml;

namespace Galnodex.Colorado
{
    class IGoogleGadgetFeature
    {
        internal string Name { get; set; }

        internal Dictionary<string, string> Params { get; set; }

        internal bool Required { get; set; }

        /// <summary>
        /// The element must carry a feature attribute. Children with a non-empty name attribute
        /// become params, valued by their single text child or by an empty string otherwise. A
        /// repeated name makes Dictionary.Add throw.
        /// </summary>
        internal IGoogleGadgetFeature(XmlNode featureEl, bool required)
        {        
            Required = required;
            Name = featureEl.Attributes.GetNamedItem("feature").Value;

            Params = new Dictionary<string, string>();
            if (featureEl.HasChildNodes)
            {
                foreach (XmlNode feature in featureEl.ChildNodes)
                {
                    if (feature.Attributes.GetNamedItem("name") != null && feature.Attributes.GetNamedItem("name").Value != string.Empty)
                    {
                        if (feature.ChildNodes.Count == 1 && feature.FirstChild.NodeType == XmlNodeType.Text)
                        {
                            Params.Add(feature.Attributes.GetNamedItem("name").Value, feature.FirstChild.Value);
                        }
                        else
                        {
                            Params.Add(feature.Attributes.GetNamedItem("name").Value, string.Empty);
                        }

                    }
                }
            }
        }
    }
}
