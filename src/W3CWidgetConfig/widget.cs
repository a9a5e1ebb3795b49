namespace Galnodex.Colorado.W3CWidgetConfig
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using HtmlAgilityPack;
    
    /// <summary>
    /// Represents a widget acording to the W3C specification.
    /// </summary>
    internal class widget : W3CWidgetConfig
    {
        /// <summary>
        /// Request text for the image type of a base64 encoded icon.
        /// </summary>
        private const string igBase64Image = "The converter needs the image type (file extension) of the base64 encoded image, which is stored in the IGoogle Gadget file as icon element.";

        /// <summary>
        /// Additional request text if an image type was detected.
        /// </summary>
        private const string igBase64ImageDetected = " The following value was detected by the converter. Please check it.";

        /// <summary>
        /// The size distance for comparing icon and thumbnail images.
        /// </summary>
        private const int imgSizeDist = 40;

        /// <summary>
        /// The list of all name elements.
        /// </summary>
        private List<name> nameList = new List<name>();

        /// <summary>
        /// The author information of the widget.
        /// </summary>
        private author myAuthor;

        /// <summary>
        /// The list of all description elements.
        /// </summary>
        private List<description> descrList = new List<description>();
        
        /// <summary>
        /// The list of all License information of the widget.
        /// </summary>
        private List<license> licenseList = new List<license>();

        /// <summary>
        /// The list of all icon elements.
        /// </summary>
        private List<icon> iconList = new List<icon>();

        /// <summary>
        /// The content element, which is the entry point for the widget.
        /// </summary>
        private content myContent;

        /// <summary>
        /// The list of all feature elements.
        /// </summary>
        private List<feature> featureList = new List<feature>();

        /// <summary>
        /// The list of all preference elements.
        /// </summary>
        private List<preference> preferenceList = new List<preference>();

        /// <summary>
        /// The list of all access elements.
        /// </summary>
        private List<access> accessList = new List<access>();

        #region ElementProperties
        /// <summary>
        /// Root attributes. Each empty string, undef dir or non-positive size is omitted from the
        /// widget element by getXML.
        /// </summary>
        private string xml_lang = string.Empty;
        
        private dirValues dir = dirValues.undef;

        private string id = string.Empty;

        private string version = string.Empty;

        /// <summary>
        /// Stays 0 until a converter sets it. The Opera path falls back to 300, the others to the
        /// settings defaults or a user entry.
        /// </summary>
        private int height;

        private int width;

        private string viewmodes = string.Empty;

        private string defaultlocale = string.Empty;
        #endregion ElementProperties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="widget" /> class from a xml document and a opera converter.
        /// </summary>
        /// <param name="doc">
        /// The document of an opera widget (config.xml).
        /// </param>
        /// <param name="currentConverter">
        /// The converter.
        /// </param>
        public widget(XmlDocument doc, OperaWidgetConverter currentConverter)
        {
            // Runs the whole Opera conversion. An exception from it (bad root, missing widgetname,
            // non-numeric size) escapes the constructor, so no instance is returned.
            this.operaToW3C(doc, currentConverter);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="widget" /> class from a xml document and a igoogle converter.
        /// </summary>
        /// <param name="doc">
        /// The document of a igoogle gadget.
        /// </param>
        /// <param name="currentConverter">
        /// The converter.
        /// </param>
        public widget(XmlDocument doc, IGoogleGadgetConverter currentConverter)
        {
            // Runs the IGoogle conversion, which may open dialogs unless the converter is in
            // silent mode.
            this.igoogleToW3C(doc, currentConverter);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="widget" /> class from a html document and a uwa converter.
        /// </summary>
        /// <param name="doc">
        /// The document of an uwa widget (index.html).
        /// </param>
        /// <param name="currentConverter">
        /// The converter.
        /// </param>
        public widget(HtmlAgilityPack.HtmlDocument doc, UWAWidgetConverter currentConverter)
        {
            // Runs the UWA conversion, which downloads linked images into the converter's work
            // directory and may prompt for sizes.
            this.uwaToW3C(doc, currentConverter);
        }
        #endregion Constructors

        /// <summary>
        /// Returns the value of the src-element in the content element. This is the name of the html-file which is the entry point for the widget.
        /// </summary>
        public string getIndexHTML()
        {
            // myContent stays null in the IGoogle and UWA paths, which never set it. It is also
            // null in the Opera path when there is no widgetfile and index.html is UTF-8. In those
            // cases the caller gets an empty string.
            if (this.myContent != null)
            {
                return this.myContent.returnSrcAttr();
            }

            // else
            return string.Empty;
        }
       
        #region WriteOutput
        /// <summary>
        /// Builds the XmlDocument for the config.xml file of the W3C acording to the converted file.
        /// </summary>
        /// <returns>
        /// The xml document for the config.xml file of the W3C acording to the converted file.
        /// </returns>
        public XmlDocument getXML()
        {
            // A new document is built on every call, so repeated calls give independent documents
            // reflecting the current fields.
            XmlDocument doc = new XmlDocument();
            XmlElement widget = doc.CreateElement("widget");
            doc.AppendChild(widget);
            this.writeAttribute(ref doc, widget, "xmlns", "http://www.w3.org/ns/widgets");
            this.writeAttribute(ref doc, widget, "xml:lang", this.xml_lang);
            this.writeAttribute(ref doc, widget, "dir", this.dirValuesToString(this.dir));
            this.writeAttribute(ref doc, widget, "id", this.id);
            this.writeAttribute(ref doc, widget, "version", this.version);
            this.writeAttribute(ref doc, widget, "height", this.positivIntToString(this.height));
            this.writeAttribute(ref doc, widget, "width", this.positivIntToString(this.width));
            this.writeAttribute(ref doc, widget, "viewmodes", this.viewmodes);
            this.writeAttribute(ref doc, widget, "defaultlocale", this.defaultlocale);

            // Children are appended in a fixed order: names, descriptions, author, licenses,
            // icons, content, features, preferences, access. Moving a loop moves that group in the
            // output.
            foreach (name tmpName in this.nameList)
            {
                tmpName.toXML(ref doc, widget);
            }

            foreach (description tmpDescription in this.descrList)
            {
                tmpDescription.toXML(ref doc, widget);
            }

            // Author and content are single and optional. Null means the element is left out.
            if (this.myAuthor != null)
            {
                this.myAuthor.toXML(ref doc, widget);
            }

            foreach (license lic in this.licenseList)
            {
                lic.toXML(ref doc, widget);
            }

            foreach (icon tmpIcon in this.iconList)
            {
                tmpIcon.toXML(ref doc, widget);
            }

            if (this.myContent != null)
            {
                this.myContent.toXML(ref doc, widget);
            }

            foreach (feature f in this.featureList)
            {
                f.toXML(ref doc, widget);
            }

            foreach (preference pref in this.preferenceList)
            {
                pref.toXML(ref doc, widget);
            }

            foreach (access a in this.accessList)
            {
                a.toXML(ref doc, widget);
            }

            return doc;
        }
        #endregion WriteOutput

        /// <summary>
        /// Converts an opera widget to W3C widget.
        /// </summary>
        /// <param name="doc">
        /// The opera document (config.xml).
        /// </param>
        /// <param name="myConverter">
        /// The opera converter.
        /// </param>
        private void operaToW3C(XmlDocument doc, OperaWidgetConverter myConverter)
        {
            // Exactly one widget element is allowed, and it must be the document element, so a
            // nested or second widget fails. Every ow step below indexes
            // GetElementsByTagName("widget")[0] on the strength of this check.
            if (doc.GetElementsByTagName("widget").Count != 1
                 || doc.GetElementsByTagName("widget")[0].ParentNode != doc)
            {
                throw new Exception("Invalid config.xml. Please check that the root element is \"widget\".");
            }

            // Each step reads the source on its own. A step that throws (widgetname, width,
            // height, widgetfile, icons, features, access ports) stops all the later ones.
            this.owDefaultToViewMode(doc);
            this.owWidgetnameToName(doc);
            this.owConvertWidth(doc);
            this.owConvertHeight(doc);
            // Reads the HTML entry file from the converter's work directory, so that file has to
            // be there when the conversion runs.
            this.owWidgetfileToContent(doc, myConverter);
            this.owConvertAuthor(doc);
            this.owConvertDescription(doc);
            this.owConvertIcons(doc);

            this.owConvertFeatures(doc);
            this.owConvertId(doc);
            this.owConvertAccess(doc);
        }

        /// <summary>
        /// Opera widget convert method for the default attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owDefaultToViewMode(XmlDocument doc)
        {
            // standard setting is transparent
            bool transparent = true;
            // Transparency defaults to true. A present value counts as transparent only if it is
            // exactly "yes", "true" or "transparent", so "no" or "True" makes it opaque.
            if (doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("transparent") != null)
            {
                if (doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("transparent").Value != null)
                {
                    string transp = doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("transparent").Value;
                    if (transp != "yes" && transp != "true" && transp != "transparent")
                    {
                        transparent = false;
                    }
                }
            }

            // standard setting is just float or windowed floating
            if (doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("defaultmode") != null)
            {
                // "application" always gives "windowed fullscreen floating". "fullscreen" gives
                // "fullscreen floating", plus windowed when opaque. "widget" or any other value
                // gives "floating", or "windowed floating" when opaque.
                string defaultmode = doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("defaultmode").Value;
                switch (defaultmode)
                {
                    case "application":
                        this.viewmodes = "windowed fullscreen floating";
                        break;
                    case "fullscreen":
                        if (transparent)
                        {
                            this.viewmodes = "fullscreen floating";
                        }
                        else
                        {
                            this.viewmodes = "fullscreen windowed floating";
                        }

                        break;
                    case "widget":
                        if (transparent)
                        {
                            this.viewmodes = "floating";
                        }
                        else
                        {
                            this.viewmodes = "windowed floating";
                        }

                        break;
                    default:
                        if (transparent)
                        {
                            this.viewmodes = "floating";
                        }
                        else
                        {
                            this.viewmodes = "windowed floating";
                        }

                        break;
                }
            }
            else
            {
                // Without defaultmode the result matches the "widget" case.
                if (transparent)
                {
                    this.viewmodes = "floating";
                }
                else
                {
                    this.viewmodes = "windowed floating";
                }
            }
        }

        /// <summary>
        /// Opera widget convert method for the widgetname attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owWidgetnameToName(XmlDocument doc)
        {
            // Requires a widgetname with exactly one child node. An empty element, or text mixed
            // with a comment or child element, throws.
            if (doc.GetElementsByTagName("widgetname").Count > 0 && doc.GetElementsByTagName("widgetname")[0].ChildNodes.Count == 1)
            {
                // The name carries only its text. xml:lang, dir and short stay empty.
                name newName = new name(doc.GetElementsByTagName("widgetname")[0].FirstChild.Value);
                this.nameList.Add(newName);
            }
            else
            {
                throw new Exception("Invalid widgetname element. Please check it and its content");
            }
        }

        /// <summary>
        /// Opera widget convert method for the width attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertWidth(XmlDocument doc)
        {
            // A missing element, an empty element or a value of 0 or less all give 300.
            if (doc.GetElementsByTagName("width").Count > 0 && doc.GetElementsByTagName("width")[0].ChildNodes.Count > 0)
            {
                // Non-numeric text such as "300px" throws and aborts the conversion. An element
                // child has a null Value, which converts to 0 and so ends up as 300.
                int tmpWidth = Convert.ToInt32(doc.GetElementsByTagName("width")[0].FirstChild.Value);
                if (tmpWidth > 0)
                {
                    this.width = tmpWidth;
                }
                else
                {
                    this.width = 300;
                }
            }
            else
            {
                this.width = 300;
            }
        }

        /// <summary>
        /// Opera widget convert method for the height attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertHeight(XmlDocument doc)
        {
            // Same rules as width: missing, empty or non-positive gives 300, and non-numeric text
            // throws.
            if (doc.GetElementsByTagName("height").Count > 0 && doc.GetElementsByTagName("height")[0].ChildNodes.Count > 0)
            {
                int tmpHeight = Convert.ToInt32(doc.GetElementsByTagName("height")[0].FirstChild.Value);
                if (tmpHeight > 0)
                {
                    this.height = tmpHeight;
                }
                else
                {
                    this.height = 300;
                }
            }
            else
            {
                this.height = 300;
            }
        }

        /// <summary>
        /// Opera widget convert method for the widgetfile attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        /// <param name="myConverter">
        /// The opera converter.
        /// </param>
        private void owWidgetfileToContent(XmlDocument doc, OperaWidgetConverter myConverter)
        {
            // Here the HTML document serves to detect the encoding of the entry file.
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();

            // Widget-File-Name
            if (doc.GetElementsByTagName("widgetfile").Count > 0 && doc.GetElementsByTagName("widgetfile")[0].ChildNodes.Count > 0)
            {
                htmlDoc.Load(Path.Combine(myConverter.myWorkDir, doc.GetElementsByTagName("widgetfile")[0].FirstChild.Value));
                // A UTF-8 file gets a content element with src alone. Any other detected encoding
                // is written by its web name, for example "iso-8859-1".
                if (htmlDoc.Encoding == Encoding.UTF8)
                {
                    this.myContent = new content(doc.GetElementsByTagName("widgetfile")[0].FirstChild.Value);
                }
                else
                {
                    this.myContent = new content(doc.GetElementsByTagName("widgetfile")[0].FirstChild.Value, string.Empty, htmlDoc.Encoding.WebName);
                }
            }
            else
            {
                // Without widgetfile, index.html is assumed. A content element is added only when
                // its encoding is not UTF-8; otherwise myContent stays null.
                htmlDoc.Load(Path.Combine(myConverter.myWorkDir, "index.html"));
                if (htmlDoc.Encoding != Encoding.UTF8)
                {
                    this.myContent = new content("index.html", string.Empty, htmlDoc.Encoding.WebName);
                }
            }
        }

        /// <summary>
        /// Opera widget convert method for the author attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertAuthor(XmlDocument doc)
        {
            // Only the first author element is read.
            if (doc.GetElementsByTagName("author").Count > 0)
            {
                string tmpAuthorName = string.Empty;
                string tmpAuthorHref = string.Empty;
                string tmpAuthorEmail = string.Empty;

                // Among its children, a later name, link or email with text overrides an earlier
                // one. link maps to href.
                foreach (XmlNode node in doc.GetElementsByTagName("author")[0].ChildNodes)
                {
                    if (node.Name == "name" && node.HasChildNodes && node.FirstChild.Value != null)
                    {
                         tmpAuthorName = node.FirstChild.Value;
                    }

                    if (node.Name == "link" && node.HasChildNodes && node.FirstChild.Value != null)
                    {
                        tmpAuthorHref = node.FirstChild.Value;
                    }

                    if (node.Name == "email" && node.HasChildNodes && node.FirstChild.Value != null)
                    {
                        tmpAuthorEmail = node.FirstChild.Value;
                    }
                }

                // The author is created whenever an author element exists, even if all three
                // values are empty.
                this.myAuthor = new author(tmpAuthorHref, tmpAuthorEmail, tmpAuthorName);
            }
        }

        /// <summary>
        /// Opera widget convert method for the description attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertDescription(XmlDocument doc)
        {
            // Only the first description is read, and only its first child's value. Further
            // descriptions are ignored.
            if (doc.GetElementsByTagName("description").Count > 0 && doc.GetElementsByTagName("description")[0].HasChildNodes)
            {
                description newDesc = new description(doc.GetElementsByTagName("description")[0].FirstChild.Value);
                this.descrList.Add(newDesc);
            }
        }

        /// <summary>
        /// Opera widget convert method for the icon attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertIcons(XmlDocument doc)
        {
            // Matches icon elements anywhere in the document, not only under the root.
            foreach (XmlElement tmpIconEle in doc.GetElementsByTagName("icon"))
            {
                string tmpWidth = string.Empty;
                string tmpHeight = string.Empty;
                int widthInt = 0;
                int heightInt = 0;

                // A missing width or height stays 0.
                if (tmpIconEle.Attributes.GetNamedItem("width") != null && tmpIconEle.Attributes.GetNamedItem("width").Value != null)
                {
                    tmpWidth = tmpIconEle.Attributes.GetNamedItem("width").Value;
                    // A non-numeric size throws here, even for an icon that has no text and would
                    // be skipped below.
                    widthInt = Convert.ToInt32(tmpWidth);
                }

                if (tmpIconEle.Attributes.GetNamedItem("height") != null && tmpIconEle.Attributes.GetNamedItem("height").Value != null)
                {
                    tmpHeight = tmpIconEle.Attributes.GetNamedItem("height").Value;
                    heightInt = Convert.ToInt32(tmpHeight);
                }

                // Icons without a text path are dropped.
                if (tmpIconEle.HasChildNodes && tmpIconEle.FirstChild.Value != null)
                {
                    icon tmpIcon = new icon(tmpIconEle.FirstChild.Value, widthInt, heightInt);
                    this.iconList.Add(tmpIcon);
                }
            }
        }

        /// <summary>
        /// Opera widget convert method for the feature attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertFeatures(XmlDocument doc)
        {
            foreach (XmlElement oFeature in doc.GetElementsByTagName("feature"))
            {
                // Features without a name attribute are skipped entirely.
                if (oFeature.Attributes.GetNamedItem("name") != null)
                {
                    // required defaults to true. Convert.ToBoolean accepts only "true" or "false",
                    // in any letter case, and throws on values such as "yes".
                    bool required = true;
                    if (oFeature.Attributes.GetNamedItem("required") != null)
                    {
                        required = Convert.ToBoolean(oFeature.Attributes.GetNamedItem("required").Value);
                    }

                    List<param> paramList = new List<param>();
                    foreach (XmlNode oPara in oFeature.ChildNodes)
                    {
                        // A param needs both a name and a value attribute. Incomplete params are
                        // dropped silently.
                        if (oPara.Name == "param" && oPara.Attributes.GetNamedItem("name") != null && oPara.Attributes.GetNamedItem("value") != null)
                        {
                            if (oPara.Attributes.GetNamedItem("name").Value != null && oPara.Attributes.GetNamedItem("value").Value != null)
                            {
                                param p = new param(oPara.Attributes.GetNamedItem("name").Value, oPara.Attributes.GetNamedItem("value").Value);
                                paramList.Add(p);
                            }
                        }
                    }

                    // The feature is added even when it has no params.
                    feature f = new feature(oFeature.Attributes.GetNamedItem("name").Value, required, paramList);
                    this.featureList.Add(f);
                }
            }
        }

        /// <summary>
        /// Opera widget convert method for the id attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertId(XmlDocument doc)
        {
            // Only the first id element is read.
            if (doc.GetElementsByTagName("id").Count > 0)
            {
                string tmpHost = string.Empty;
                string tmpName = string.Empty;
                string tmpRevised = string.Empty;

                foreach (XmlNode idEle in doc.GetElementsByTagName("id")[0].ChildNodes)
                {
                    if (idEle.Name == "name" && idEle.HasChildNodes && idEle.FirstChild.Value != null)
                    {
                        tmpName = idEle.FirstChild.Value;
                    }

                    if (idEle.Name == "host" && idEle.HasChildNodes && idEle.FirstChild.Value != null)
                    {
                        tmpHost = idEle.FirstChild.Value;
                    }

                    if (idEle.Name == "revised" && idEle.HasChildNodes && idEle.FirstChild.Value != null)
                    {
                        tmpRevised = idEle.FirstChild.Value;
                    }
                }

                // An id is produced only when host, name and revised are all non-empty. revised is
                // required here but is not part of the result.
                if (tmpHost != string.Empty && tmpName != string.Empty && tmpRevised != string.Empty)
                {
                    // Avoids a double slash: host "h/" and name "n" give "h/n", and so does host
                    // "h".
                    if (tmpHost[tmpHost.Length - 1] == '/')
                    {
                        this.id = tmpHost + tmpName;
                    }
                    else
                    {
                        this.id = tmpHost + '/' + tmpName;
                    }
                }
            }
        }

        /// <summary>
        /// Opera widget convert method for the access attribute.
        /// </summary>
        /// <param name="doc">
        /// The opera document.
        /// </param>
        private void owConvertAccess(XmlDocument doc)
        {
            // Nothing is emitted unless the root's network attribute lists "private" and/or
            // "public". The attribute is split on single spaces and matched case-sensitively.
            bool tmpPrivate = false;
            bool tmpPublic = false;
            string tmpNetwork = string.Empty;
            
            // get the network attribute
            if (doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("network") != null && doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("network").Value != null)
            {
                tmpNetwork = doc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("network").Value;
            }

            // identify the usage of private or/and public access
            foreach (string netval in tmpNetwork.Split(' '))
            {
                if (netval == "private")
                {
                    tmpPrivate = true;
                }

                if (netval == "public")
                {
                    tmpPublic = true;
                }
            }

            // further actions depends on the use of the network attribute, 
            // the use of the security element and the access child in the security element
            if (tmpPrivate || tmpPublic)
            {
                // get the security child of the widget element
                XmlNode xNodeWidget = doc.GetElementsByTagName("widget")[0];
                // Only security elements that are direct children of the root count. Each of them,
                // and each access child inside, adds its own entries.
                foreach (XmlNode xEleSecurity in xNodeWidget.ChildNodes)
                {
                    if (xEleSecurity.Name == "security")
                    {
                        // go through the access childs of the security element and institute a access element with his host child in the new document
                        foreach (XmlNode xEleAccess in xEleSecurity.ChildNodes)
                        {
                            if (xEleAccess.Name == "access")
                            {
                                // If the access element has no host child, an access element with href
                                // "*" is created.
                                bool textvalueIsAll = true;
                                // An access element with no host child at all becomes a single "*"
                                // origin.
                                foreach (XmlNode xEleHost in xEleAccess.ChildNodes)
                                {
                                    if (xEleHost.Name == "host")
                                    {
                                        textvalueIsAll = false;
                                    }
                                }

                                if (textvalueIsAll)
                                {
                                    access allAccessElement = new access("*");
                                    this.accessList.Add(allAccessElement);
                                }
                                else
                                {
                                    // try to get the ports
                                    List<int> xPorts = new List<int>();
                                    // Ports are gathered from every port child of this access
                                    // element, and a comma list such as "80,8080" adds both.
                                    foreach (XmlNode xElePort in xEleAccess.ChildNodes)
                                    {
                                        if (xElePort.Name == "port" && xElePort.HasChildNodes && xElePort.FirstChild.Value != null)
                                        {
                                            string portStr = xElePort.FirstChild.Value;
                                            // A range such as "8000-8100" clears the ports
                                            // gathered so far and stops reading further port
                                            // children. The hosts then get entries without ports.
                                            if (portStr.Contains('-'))
                                            {
                                                // we are not able to convert this
                                                xPorts = new List<int>();
                                                break;
                                            }
                                            else
                                            {
                                                portStr.Replace(" ", string.Empty);
                                                // Integer parsing tolerates spaces around each
                                                // number, so "80, 8080" still yields 80 and 8080. A
                                                // non-numeric entry, or the empty piece left by
                                                // "80,", throws.
                                                foreach (string p in portStr.Split(','))
                                                {
                                                    xPorts.Add(Convert.ToInt32(p));
                                                }
                                            }
                                        }
                                    }

                                    // try to get the protocols
                                    List<string> xProtocols = new List<string>();
                                    // Every protocol child with text is taken exactly as written.
                                    foreach (XmlNode xEleProtocol in xEleAccess.ChildNodes)
                                    {
                                        if (xEleProtocol.Name == "protocol" && xEleProtocol.HasChildNodes && xEleProtocol.FirstChild.Value != null)
                                        {
                                            xProtocols.Add(xEleProtocol.FirstChild.Value);
                                        }
                                    }

                                    if (xProtocols.Count == 0)
                                    {
                                        // http and https are assumed by default
                                        xProtocols.Add("http");
                                        xProtocols.Add("https");
                                    }

                                    // add the widget protocol scheme
                                    if (!xProtocols.Contains("widget"))
                                    {
                                        // Skipped when the source already lists it, so "widget"
                                        // appears only once.
                                        xProtocols.Add("widget");
                                    }

                                    // Each host with text yields one origin per protocol, or per
                                    // protocol and port. Protocols http, https and widget with
                                    // ports 80 and 8080 give six origins.
                                    foreach (XmlNode xEleHost in xEleAccess.ChildNodes)
                                    {
                                        if (xEleHost.Name == "host" && xEleHost.HasChildNodes && xEleHost.FirstChild.Value != null)
                                        {
                                            if (tmpPrivate && !tmpPublic && this.hostIsPrivate(xEleHost.FirstChild.Value))
                                            {
                                                // add all access elements for a private host
                                                this.addAllAccessElements(xEleHost.FirstChild.Value, xProtocols, xPorts);
                                            }
                                            else if (tmpPublic && !tmpPrivate && !this.hostIsPrivate(xEleHost.FirstChild.Value))
                                            {
                                                // add all access elements for a public host
                                                this.addAllAccessElements(xEleHost.FirstChild.Value, xProtocols, xPorts);
                                            }
                                            else
                                            {
                                                // add all access elements for a host, private and public specified and we have to handle this manualy, nothing to do...
                                                this.addAllAccessElements(xEleHost.FirstChild.Value, xProtocols, xPorts);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opera widget convert method to test if the host is private or public.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <returns>
        /// True if is private, else false.
        /// </returns>
        private bool hostIsPrivate(string host)
        {
            // Returns true for "localhost" and for four-part dotted numbers starting 10, 172.16 to
            // 172.31, 192.168 or 169.254. A host that does not split into four parts, such as
            // "intranet" or "a.b.c", is public.
            if (host == "localhost")
            {
                return true;
            }

            string[] ipBlocks = host.Split('.');
            int[] ipBlocksInt = new int[ipBlocks.Length];
            if (ipBlocks.Length == 4)
            {
                for (int b = 0; b < ipBlocks.Length; b++)
                {
                    // a host name of four labels is no address
                    if (!int.TryParse(ipBlocks[b], out ipBlocksInt[b]))
                    {
                        return false;
                    }

                    if (ipBlocksInt[0] == 10 && (ipBlocksInt[1] >= 0 && ipBlocksInt[1] <= 255) && (ipBlocksInt[2] >= 0 && ipBlocksInt[2] <= 255) && (ipBlocksInt[3] >= 0 && ipBlocksInt[3] <= 255))
                    {
                        return true;
                    }

                    if (ipBlocksInt[0] == 172 && (ipBlocksInt[1] >= 16 && ipBlocksInt[1] <= 31) && (ipBlocksInt[2] >= 0 && ipBlocksInt[2] <= 255) && (ipBlocksInt[3] >= 0 && ipBlocksInt[3] <= 255))
                    {
                        return true;
                    }

                    if (ipBlocksInt[0] == 192 && ipBlocksInt[1] == 168 && (ipBlocksInt[2] >= 0 && ipBlocksInt[2] <= 255) && (ipBlocksInt[3] >= 0 && ipBlocksInt[3] <= 255))
                    {
                        return true;
                    }

                    if (ipBlocksInt[0] == 169 && ipBlocksInt[1] == 254 && (ipBlocksInt[2] >= 0 && ipBlocksInt[2] <= 255) && (ipBlocksInt[3] >= 0 && ipBlocksInt[3] <= 255))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Opera widget convert method for convert the access rule.
        /// </summary>
        /// <param name="host">
        /// The host for the access rule.
        /// </param>
        /// <param name="protocolList">
        /// List of protocols.
        /// </param>
        /// <param name="portList">
        /// List of ports.
        /// </param>
        private void addAllAccessElements(string host, List<string> protocolList, List<int> portList)
        {
            if (portList.Count > 0)
            {
                // add an element for every protocol port combination
                foreach (string protocol in protocolList)
                {
                    foreach (int hostport in portList)
                    {
                        access tmpAccess = new access(protocol + "://" + host + ":" + hostport.ToString());
                        this.accessList.Add(tmpAccess);
                    }
                }
            }
            else
            {
                // add an element for every protocol combination without ports, means 'port="*"'
                foreach (string protocol in protocolList)
                {
                    access tmpAccess = new access(protocol + "://" + host);
                    this.accessList.Add(tmpAccess);
                }
            }
        }

        /// <summary>
        /// IGoogle gadget convert method for convert one gadget.
        /// </summary>
        /// <param name="doc">
        /// The document.
        /// </param>
        /// <param name="myConverter">
        /// The converter.
        /// </param>
        private void igoogleToW3C(XmlDocument doc, IGoogleGadgetConverter myConverter)
        {
            // A default locale whose Lang is "ALL" yields an empty defaultlocale, which is then
            // omitted from the root.
            this.defaultlocale = igXmlLang(myConverter.defaultLocale);

            /* Big part of the widget, the language information with the localized widget name */
            Dictionary<IGoogleGadgetLocale, string> localizedName = igGetLocalizedContent(doc, "title", myConverter);
            // null means ModulePrefs has no non-empty title. No name element is written then.
            if (localizedName != null)
            {
                foreach (KeyValuePair<IGoogleGadgetLocale, string> nPair in localizedName)
                {
                    // One name per locale, with xml:lang and dir taken from that locale and no
                    // short name.
                    name tmpName = new name(igXmlLang(nPair.Key), nPair.Key.Dir, string.Empty, nPair.Value);
                    this.nameList.Add(tmpName);
                }
            }

            /* Big part of the widget, the language information with the localized widget description */
            Dictionary<IGoogleGadgetLocale, string> localizedDescr = igGetLocalizedContent(doc, "description", myConverter);
            if (localizedDescr != null)
            {
                foreach (KeyValuePair<IGoogleGadgetLocale, string> dPair in localizedDescr)
                {
                    // The description takes the text first, then the language and the direction.
                    description tmpDescr = new description(dPair.Value, igXmlLang(dPair.Key), dPair.Key.Dir);
                    this.descrList.Add(tmpDescr);
                }
            }

            /* Big part of the interoperability, information about the author of the widget */
            this.myAuthor = new author(igGetUnlocalizedContent(doc, "author_link", myConverter), igGetUnlocalizedContent(doc, "author_email", myConverter), igGetUnlocalizedContent(doc, "author", myConverter));

            // The thumbnail is copied into the default locale's folder and listed as an icon only
            // if its size can be read. Errors here are ignored in silent mode and raised
            // otherwise.
            string thumbnailFilename;
            try
            {
                thumbnailFilename = myConverter.copyFiles(doc, "ModulePrefs", "thumbnail");
                if (thumbnailFilename != string.Empty)
                {
                    int thumbH = 0;
                    int thumbW = 0;
                    if (myConverter.getImgSize(Path.Combine(myConverter.defaultLocale.Folder, thumbnailFilename), ref thumbW, ref thumbH))
                    {
                        icon tmpIcon2 = new icon(thumbnailFilename, thumbW, thumbH);
                        this.iconList.Add(tmpIcon2);
                    }
                }
            }
            catch (Exception myException)
            {
                // nothing to do, but throw if silentmode is false
                if (!myConverter.silentmode)
                {
                    throw myException;
                }
            }

            // The Icon element is used only when its first child is non-empty text.
            if (doc.GetElementsByTagName("Icon").Count > 0 && doc.GetElementsByTagName("Icon")[0].FirstChild != null && doc.GetElementsByTagName("Icon")[0].FirstChild.NodeType == XmlNodeType.Text && doc.GetElementsByTagName("Icon")[0].FirstChild.Value != string.Empty)
            {
                // Anything other than mode="base64" is treated as a file reference and copied.
                if (doc.GetElementsByTagName("Icon")[0].Attributes.GetNamedItem("mode") == null || doc.GetElementsByTagName("Icon")[0].Attributes.GetNamedItem("mode").Value != "base64")
                {
                    string iconFilename = myConverter.copyFiles(doc, "Icon");
                    if (iconFilename != string.Empty)
                    {
                        int iconH = 0;
                        int iconW = 0;
                        if (myConverter.getImgSize(Path.Combine(myConverter.defaultLocale.Folder, iconFilename), ref iconW, ref iconH))
                        {
                            icon tmpIcon2 = new icon(iconFilename, iconW, iconH);
                            this.iconList.Add(tmpIcon2);
                        }
                    }
                }
                else
                {
                    // For inline data the file extension comes from the type attribute, or from
                    // the user when it is missing.
                    string imgContent = doc.GetElementsByTagName("Icon")[0].FirstChild.Value;
                    string imgType = string.Empty;

                    if (doc.GetElementsByTagName("Icon")[0].Attributes.GetNamedItem("type") != null)
                    {
                        imgType = doc.GetElementsByTagName("Icon")[0].Attributes.GetNamedItem("type").Value;
                    }

                    if (imgType == string.Empty)
                    {
                        // Silent mode cannot ask for the missing type, so the conversion fails.
                        if (myConverter.silentmode)
                        {
                            throw new Exception("Error with the base64 encoded image, which is stored in the IGoogle Gadget file as icon element.");
                        }
                        else
                        {
                            RequestForm myForm = new RequestForm(igBase64Image, string.Empty, string.Empty);
                            myForm.ShowDialog();
                            // Aborting here leaves the gadget without this icon, and no error is
                            // raised.
                            if (myForm.abord)
                            {
                                // nothing to do
                            }
                            else
                            {
                                if (!this.igSaveAndSetIcon(myForm.returnvalue, imgContent, myConverter))
                                {
                                    throw new Exception("Error with the base64 encoded image, which is stored in the IGoogle Gadget file as icon element.");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Takes the part after the last slash: "image/png" gives "png". A value
                        // without a slash, such as "gif", is taken whole.
                        string imgFileExtension = imgType.Split('/')[imgType.Split('/').Length - 1];

                        if (myConverter.silentmode)
                        {
                            // save image with file extension and add icon element
                            if (!this.igSaveAndSetIcon(imgFileExtension, imgContent, myConverter))
                            {
                                throw new Exception("Error with the base64 encoded image, which is stored in the IGoogle Gadget file as icon element.");
                            }
                        }
                        else
                        {
                            // The dialog is prefilled with the detected extension so the user can
                            // confirm or change it.
                            RequestForm myForm = new RequestForm(igBase64Image + igBase64ImageDetected, string.Empty, imgFileExtension);
                            myForm.ShowDialog();
                            // When this dialog is aborted, the detected extension is still used,
                            // so the icon is saved either way. Otherwise the entered text is used.
                            if (myForm.abord)
                            {
                                // save image with file extension and add icon element
                                if (!this.igSaveAndSetIcon(imgFileExtension, imgContent, myConverter))
                                {
                                    throw new Exception("Error with the base64 encoded image, which is stored in the IGoogle Gadget file as icon element.");
                                }
                            }
                            else
                            {
                                if (!this.igSaveAndSetIcon(myForm.returnvalue, imgContent, myConverter))
                                {
                                    throw new Exception("Error with the base64 encoded image, which is stored in the IGoogle Gadget file as icon element.");
                                }
                            }
                        }
                    }
                }
            }

            /* In the IGoogle gadget, the user preferences are defined globally, in the W3C widgets there is this option of localisation (same as the userprefs). */
            if (myConverter.allUserprefs != null && myConverter.allUserprefs.Count > 0)
            {
                // Preferences are not localized. A __MSG_ placeholder is resolved once against the
                // default locale, and every preference gets false as its third argument.
                foreach (IGoogleGadgetUserPref oneUP in myConverter.allUserprefs)
                {
                    preference tmpPref;
                    if (oneUP.default_value.Contains("__MSG_"))
                    {
                        tmpPref = new preference(oneUP.name, myConverter.stringLocaleReplace(oneUP.default_value, myConverter.defaultLocale), false);
                    }
                    else
                    {
                        tmpPref = new preference(oneUP.name, oneUP.default_value, false);
                    }

                    this.preferenceList.Add(tmpPref);
                }
            }
            
            // Height is resolved before width, so in interactive mode the user is asked for height
            // first. Both values are also handed to the converter.
            myConverter.widgetHeight = this.igGetSize(doc, "preferred_height", myConverter);
            myConverter.widgetWidth = this.igGetSize(doc, "preferred_width", myConverter);
            this.height = myConverter.widgetHeight;
            this.width = myConverter.widgetWidth;
        }

        /// <summary>
        /// IGoogle gadget convert method to get localized value of the attribute.
        /// </summary>
        /// <param name="doc">
        /// The document.
        /// </param>
        /// <param name="attrName">
        /// The attribute name.
        /// </param>
        /// <param name="myConverter">
        /// The converter.
        /// </param>
        /// <returns>
        /// The localized value of the attribute.
        /// </returns>
        private Dictionary<IGoogleGadgetLocale, string> igGetLocalizedContent(XmlDocument doc, string attrName, IGoogleGadgetConverter myConverter)
        {
            List<IGoogleGadgetLocale> allLocales = myConverter.allLocales;
            Dictionary<IGoogleGadgetLocale, string> returnValues = new Dictionary<IGoogleGadgetLocale, string>();

            // Returns null when ModulePrefs is missing or the attribute is missing or empty.
            // Callers then add nothing.
            if (doc.GetElementsByTagName("ModulePrefs").Count == 0
                 || doc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem(attrName) == null)
            {
                return null;
            }

            if (doc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem(attrName).Value == string.Empty)
            {
                return null;
            }

            string valueStr = doc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem(attrName).Value;

            // With a single locale, the entry is keyed by the default locale, and placeholders are
            // replaced only if the text contains "__MSG_".
            if (allLocales.Count == 1)
            {
                if (valueStr.Contains("__MSG_"))
                {
                    returnValues.Add(myConverter.defaultLocale, myConverter.stringLocaleReplace(valueStr, allLocales.ElementAt(0)));
                }
                else
                {
                    returnValues.Add(myConverter.defaultLocale, valueStr);
                }
            }
            else
            {
                // With several locales, every locale gets its own entry, and substitution runs
                // even on plain text. With no locales the dictionary comes back empty. Add throws
                // if two locales compare as equal keys.
                foreach (IGoogleGadgetLocale oneLocale in allLocales)
                {
                    returnValues.Add(oneLocale, myConverter.stringLocaleReplace(valueStr, oneLocale));
                }
            }

            return returnValues;
        }

        /// <summary>
        /// IGoogle gadget convert method to get unlocalized value of the attribute.
        /// </summary>
        /// <param name="doc">
        /// The document.
        /// </param>
        /// <param name="attrName">
        /// The attribute name.
        /// </param>
        /// <param name="myConverter">
        /// The converter.
        /// </param>
        /// <returns>
        /// The unlocalized value of the attribute.
        /// </returns>
        private string igGetUnlocalizedContent(XmlDocument doc, string attrName, IGoogleGadgetConverter myConverter)
        {
            List<IGoogleGadgetLocale> allLocales = myConverter.allLocales;

            // Missing or empty yields string.Empty, which the author's attributes then omit.
            if (doc.GetElementsByTagName("ModulePrefs").Count == 0
                 || doc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem(attrName) == null)
            {
                return string.Empty;
            }

            if (doc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem(attrName).Value == string.Empty)
            {
                return string.Empty;
            }

            string valueStr = doc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem(attrName).Value;

            if (allLocales.Count == 1)
            {
                if (valueStr.Contains("__MSG_"))
                {
                    return myConverter.stringLocaleReplace(valueStr, allLocales.ElementAt(0));
                }
                else
                {
                    return valueStr;
                }
            }
            else
            {
                // With several locales, the default locale's strings are used.
                return myConverter.stringLocaleReplace(valueStr, myConverter.defaultLocale);
            }
        }

        /// <summary>
        /// IGoogle gadget convert method to convert xml-lang attribute value.
        /// </summary>
        /// <param name="locale">
        /// The IGoogleGadgetLocale.
        /// </param>
        /// <returns>
        /// The xml lang value.
        /// </returns>
        private string igXmlLang(IGoogleGadgetLocale locale)
        {
            string result = string.Empty;
            
            // "ALL" works as a wildcard. Lang "de" with Country "AT" gives "de-AT", and with
            // Country "ALL" gives "de". Lang "ALL" gives an empty result whatever the country, as
            // does a null locale.
            if (locale != null)
            {
                if (locale.Lang != "ALL")
                {
                    result = locale.Lang;
                    if (locale.Country != "ALL")
                    {
                        result = result + "-" + locale.Country;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// IGoogle gadget convert method to get save a base64 encoded to a file and add a icon element to the widget.
        /// </summary>
        /// <param name="type">
        /// The image type/Fileextension of the base64 encoded image.
        /// </param>
        /// <param name="imgContent">
        /// The base64 encoded imge content.
        /// </param>
        /// <param name="myConverter">
        /// The converter.
        /// </param>
        /// <returns>
        /// True if success else false.
        /// </returns>
        private bool igSaveAndSetIcon(string type, string imgContent, IGoogleGadgetConverter myConverter)
        {
            try
            {
                // Any failure here, such as invalid base64, bytes that are not an image, or an
                // unwritable path, returns false before an icon is added.
                byte[] bytes = Convert.FromBase64String(imgContent);
                MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length);
                ms.Write(bytes, 0, bytes.Length);
                // Write leaves Position at the end of the stream. Resetting it lets
                // Image.FromStream decode from the first byte.
                ms.Position = 0;
                System.Drawing.Image image = System.Drawing.Image.FromStream(ms, true);
                // Always named igIconImage.<type> in the default locale folder, so a later call
                // with the same type overwrites it.
                image.Save(Path.Combine(myConverter.defaultLocale.Folder, "igIconImage." + type));
                image.Dispose();
                ms.Dispose();
            }
            catch
            {
                // some error with the base64 encoded image
                return false;
            }

            int iconH = 0;
            int iconW = 0;
            // true is still returned when the size can't be read. In that case no icon element is
            // added.
            if (myConverter.getImgSize(Path.Combine(myConverter.defaultLocale.Folder, "igIconImage." + type), ref iconW, ref iconH))
            {
                icon tmpIcon = new icon("igIconImage." + type, iconW, iconH);
                this.iconList.Add(tmpIcon);
            }

            return true;
        }

        /// <summary>
        /// IGoogle gadget convert method to get size value for widget, in opera defined by height/width and in igoogle by preferred_height/preferred_width.
        /// </summary>
        /// <param name="doc">
        /// The document.
        /// </param>
        /// <param name="attrName">
        /// The attribute/value name.
        /// </param>
        /// <param name="myConverter">
        /// The converter.
        /// </param>
        /// <returns>
        /// The size value for the widget.
        /// </returns>
        private int igGetSize(XmlDocument doc, string attrName, IGoogleGadgetConverter myConverter)
        {
            int size = 0;
            // "preferred_height" becomes "height". Part 1 reads the plain name from ModulePrefs,
            // and part 2 reads the preferred_ name from the Content elements.
            string origAttrName = attrName.Replace("preferred_", string.Empty);

            /* part 1: Try to get the value from attrName in the ModulePrefs tag, actually is this obsolete */
            string valStr = this.igGetUnlocalizedContent(doc, origAttrName, myConverter);
            try
            {
                // A missing attribute comes back as an empty string, which makes ToInt32 throw and
                // falls through to part 2.
                size = System.Convert.ToInt32(valStr);
                if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
                {
                    // With WookieAdaptation on, 18 is added to sizes read from the gadget, so 250
                    // becomes 268. Entered and default sizes in part 3 get no such addition.
                    size += 18;
                }

                return size;
            }
            catch
            {
                // nothing to do
            }

            /* part 2: The Content-Tag with the views attribute of the widget are declarate, so go throug all Contens Tags and get the attrName attribute at first from home view, then from default view, at last from other and if those are failed, get the default value */
            XmlNodeList allContentElements = doc.GetElementsByTagName("Content");

            /* part 2.1 get the home view */
            foreach (XmlNode oneCon in allContentElements)
            {
                // view is matched by substring, so "home,canvas" counts as home. Home views win
                // over default views, which win over any Content carrying the attribute.
                if (oneCon.Attributes.GetNamedItem("view") != null && oneCon.Attributes.GetNamedItem("view").Value.Contains("home"))
                {
                    if (oneCon.Attributes.GetNamedItem(attrName) != null && oneCon.Attributes.GetNamedItem(attrName).Value != string.Empty)
                    {
                        try
                        {
                            size = System.Convert.ToInt32(oneCon.Attributes.GetNamedItem(attrName).Value);
                            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
                            {
                                size += 18;
                            }

                            return size;
                        }
                        catch (FormatException)
                        {
                            // A non-numeric value moves on to the next Content element.
                            size = 0;
                        }
                    }
                }
            }

            /* part 2.2: get the default view */
            foreach (XmlNode oneCon in allContentElements)
            {
                if (oneCon.Attributes.GetNamedItem("view") != null && oneCon.Attributes.GetNamedItem("view").Value.Contains("default"))
                {
                    if (oneCon.Attributes.GetNamedItem(attrName) != null && oneCon.Attributes.GetNamedItem(attrName).Value != string.Empty)
                    {
                        try
                        {
                            size = System.Convert.ToInt32(oneCon.Attributes.GetNamedItem(attrName).Value);
                            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
                            {
                                size += 18;
                            }

                            return size;
                        }
                        catch (FormatException)
                        {
                            size = 0;
                        }
                    }
                }
            }

            /* part 2.3: get the other value */
            foreach (XmlNode oneCon in allContentElements)
            {
                // Considers every Content element, including those already tried above, with or
                // without a view.
                if (oneCon.Attributes.GetNamedItem(attrName) != null && oneCon.Attributes.GetNamedItem(attrName).Value != string.Empty)
                {
                    try
                    {
                        size = System.Convert.ToInt32(oneCon.Attributes.GetNamedItem(attrName).Value);
                        if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
                        {
                            size += 18;
                        }

                        return size;
                    }
                    catch (FormatException)
                    {
                        size = 0;
                    }
                }
            }

            /* part 3: nothing found, so get default value */
            if (!myConverter.silentmode)
            {
                // Interactive mode prompts, prefilled with the settings default for that
                // dimension.
                RequestForm myForm;
                if (origAttrName == "width")
                {
                    myForm = new RequestForm("Please enter the " + attrName + " as Integer for the widget.", string.Empty, Galnodex.Colorado.Properties.Settings.Default.WidgetDefWidth.ToString());
                }
                else
                {
                    myForm = new RequestForm("Please enter the " + attrName + " as Integer for the widget.", string.Empty, Galnodex.Colorado.Properties.Settings.Default.WidgetDefHeight.ToString());
                }

                myForm.ShowDialog();
                if (!myForm.abord)
                {
                    try
                    {
                        // An entered number is returned as is, 0 and negatives included.
                        // Non-numeric input or an abort falls through to the settings default.
                        size = System.Convert.ToInt32(myForm.returnvalue);
                        return size;
                    }
                    catch (FormatException)
                    {
                        size = 0;
                    }
                }
            }

            // Silent mode, or nothing usable found, ends with the settings default for the
            // dimension.
            if (origAttrName == "width")
            {
                size = Galnodex.Colorado.Properties.Settings.Default.WidgetDefWidth;
            }
            else
            {
                size = Galnodex.Colorado.Properties.Settings.Default.WidgetDefHeight;
            }

            return size;
        }

        #region UWA
        /// <summary>
        /// UWA widget convert method for all properties.
        /// </summary>
        /// <param name="doc">
        /// The html document.
        /// </param>
        /// <param name="myConverter">
        /// The uwa converter.
        /// </param>
        private void uwaToW3C(HtmlAgilityPack.HtmlDocument doc, UWAWidgetConverter myConverter)
        {
            /* Big part of the interoperability, metadata of the widget */
            
            int tmpIconWidth = 0;
            // Keeps the size of the last measured icon link, because the thumbnail rule below
            // compares against it. Links must therefore be processed before meta tags.
            int tmpIconHeight = 0;
            
            /* Link tags, icons of the widget */
            HtmlNodeCollection linkCol = doc.DocumentNode.SelectNodes("//link");
            foreach (HtmlNode link in linkCol)
            {
                // rel must be exactly "icon", case-sensitive.
                if ((link.Attributes["rel"] != null) && (link.Attributes["rel"].Value == "icon"))
                {
                    if ((link.Attributes["href"] != null) && (link.Attributes["href"].Value != string.Empty))
                    {
                        string iconurl = link.Attributes["href"].Value;
                        // The local name is the last URL segment, so ".../img/icon.png" gives
                        // "icon.png". The file is saved in the work directory.
                        string iconFilename = iconurl.Split('/')[iconurl.Split('/').Length - 1];
                        // A file already present is reused without downloading. A failed download
                        // aborts the whole conversion, with the URL in the message.
                        if (!downloadFile(iconurl, Path.Combine(myConverter.myWorkDir, iconFilename)))
                        {
                            throw new Exception(downloadErrorText + iconurl);
                        }

                        if (myConverter.getImgSize(Path.Combine(myConverter.myWorkDir, iconFilename), ref tmpIconWidth, ref tmpIconHeight))
                        {
                            this.iconList.Add(new icon(iconFilename, tmpIconWidth, tmpIconHeight));
                        }

                        // The converter keeps only the last icon file name, while every icon is
                        // listed.
                        myConverter.iconFilename = iconFilename;
                    }
                }

                // rich-icon links are listed as icons too. The separately recorded file name is
                // what the thumbnail rule checks.
                if ((link.Attributes["rel"] != null) && (link.Attributes["rel"].Value == "rich-icon"))
                {
                    if ((link.Attributes["href"] != null) && (link.Attributes["href"].Value != string.Empty))
                    {
                        string iconurl = link.Attributes["href"].Value;
                        string iconFilename = iconurl.Split('/')[iconurl.Split('/').Length - 1];
                        if (!downloadFile(iconurl, Path.Combine(myConverter.myWorkDir, iconFilename)))
                        {
                            throw new Exception(downloadErrorText + iconurl);
                        }

                        if (myConverter.getImgSize(Path.Combine(myConverter.myWorkDir, iconFilename), ref tmpIconWidth, ref tmpIconHeight))
                        {
                            this.iconList.Add(new icon(iconFilename, tmpIconWidth, tmpIconHeight));
                        }

                        myConverter.richiconFilename = iconFilename;
                    }
                }
            }

            /* Meta tags, many metadata of the widget */
            HtmlNodeCollection metaNodeCol = doc.DocumentNode.SelectNodes("//meta");

            string authorName = string.Empty;
            string authorEmail = string.Empty;
            string authorHref = string.Empty;

            // A meta tag needs both name and content. Unknown names are ignored.
            foreach (HtmlNode oneNode in metaNodeCol)
            {
                if ((oneNode.Attributes["name"] != null) && (oneNode.Attributes["content"] != null))
                {
                    switch (oneNode.Attributes["name"].Value)
                    {
                        // author, website and email are gathered here and combined after the loop.
                        // For each, a later tag overrides an earlier one.
                        case ("author"):
                            authorName = oneNode.Attributes["content"].Value;
                            break;
                        case ("website"):
                            authorHref = oneNode.Attributes["content"].Value;
                            break;
                        case ("email"):
                            authorEmail = oneNode.Attributes["content"].Value;
                            break;
                        case ("description"):
                            // Every description meta adds its own description element.
                            this.descrList.Add(new description(oneNode.Attributes["content"].Value));
                            break;
                        case ("version"):
                            this.version = oneNode.Attributes["content"].Value;
                            break;
                        case ("apiVersion"):
                            try
                            {
                                // Every part must be an integer. Otherwise the catch below
                                // swallows the error and no warning is shown.
                                string[] tmpVersion = oneNode.Attributes["content"].Value.Split('.');
                                int[] tmpVersionInt = new int[tmpVersion.Length];
                                for (int i = 0; i < tmpVersion.Length; i++)
                                {
                                    tmpVersionInt[i] = Convert.ToInt32(tmpVersion[i]);
                                }

                                // "2" warns, "1" does not.
                                if ((tmpVersion.Length == 1) && (tmpVersionInt[0] > 1))
                                {
                                    MessageBox.Show("The widget converter is based on version 1.3 of the UWA API. It detected that the widget is based on version: " + oneNode.Attributes["content"].Value + " Maybe the converted widget don´t works wright.");
                                }

                                // "1.4" and "2.0" warn, "1.3" does not.
                                if ((tmpVersion.Length == 2) && ((tmpVersionInt[0] > 1) || ((tmpVersionInt[0] == 1) && (tmpVersionInt[1] > 3))))
                                {
                                    MessageBox.Show("The widget converter is based on version 1.3 of the UWA API. It detected that the widget is based on version: " + oneNode.Attributes["content"].Value + " Maybe the converted widget don´t works wright.");
                                }

                                // With three or more parts, 1.3 itself also warns: "1.3.0" and
                                // "1.3.1" warn, "1.2.9" does not.
                                if ((tmpVersion.Length > 2) && ((tmpVersionInt[0] > 1) || ((tmpVersionInt[0] == 1) && (tmpVersionInt[1] > 3)) || ((tmpVersionInt[0] == 1) && (tmpVersionInt[1] == 3))))
                                {
                                    MessageBox.Show("The widget converter is based on version 1.3 of the UWA API. It detected that the widget is based on version: " + oneNode.Attributes["content"].Value + " Maybe the converted widget don´t works wright.");
                                }
                            }
                            catch 
                            {
                                // nothing to do
                            }

                            break;
                        case ("thumbnail"):
                            int thumbH = 0;
                            int thumbW = 0;
                            string thumburl = oneNode.Attributes["content"].Value;
                            string thumbname = thumburl.Split('/')[thumburl.Split('/').Length - 1];
                            if (!downloadFile(thumburl, Path.Combine(myConverter.myWorkDir, thumbname)))
                            {
                                throw new Exception(downloadErrorText + thumburl);
                            }

                            // An unmeasurable thumbnail is skipped. continue moves on to the next
                            // meta tag.
                            if (!myConverter.getImgSize(Path.Combine(myConverter.myWorkDir, thumbname), ref thumbW, ref thumbH))
                            {
                                continue;
                            }

                            // A thumbnail may become an icon only when no rich icon file name has
                            // been recorded.
                            if (myConverter.richiconFilename == string.Empty)
                            {
                                // thumb in widget = std icon
                                if (this.uwaVastDistance(tmpIconWidth, thumbW, imgSizeDist) || this.uwaVastDistance(tmpIconHeight, thumbH, imgSizeDist) || (this.uwaVastDistance(tmpIconWidth, tmpIconHeight, 20) && this.uwaVastDistance(tmpIconHeight, thumbH, 20)))
                                {
                                    // Listed as an icon when its width or height differs from the
                                    // last icon's by more than 40. It is also listed when the
                                    // icon's own sides differ by more than 20 and the heights
                                    // differ by more than 20. Icon 16x16 with thumbnail 64x64
                                    // differs by 48, so it becomes an icon; with no icon link both
                                    // sizes are 0.
                                    this.iconList.Add(new icon(thumbname, thumbW, thumbH));
                                    continue;
                                }
                            }

                            // Otherwise it is recorded on the converter as the thumbnail and not
                            // listed as an icon.
                            myConverter.thumbFilename = thumbname;
                            break;
                        case ("screenshot"):
                            int screenH = 0;
                            int screenW = 0;
                            string screenurl = oneNode.Attributes["content"].Value;
                            string screenname = screenurl.Split('/')[screenurl.Split('/').Length - 1];
                            if (!downloadFile(screenurl, Path.Combine(myConverter.myWorkDir, screenname)))
                            {
                                throw new Exception(downloadErrorText + screenurl);
                            }

                            // A screenshot is only recorded, never listed. An unmeasurable one
                            // leaves it unrecorded.
                            if (myConverter.getImgSize(Path.Combine(myConverter.myWorkDir, screenname), ref screenW, ref screenH))
                            {
                                myConverter.screenFilename = screenname;
                            }

                            break;
                    }
                }
            }

            /* Author of the widget */
            if (authorName != string.Empty || authorEmail != string.Empty || authorHref != string.Empty)
            {
                // An author element is added if any of the author, email or website metas was set.
                this.myAuthor = new author(authorHref, authorEmail, authorName);
            }
            else
            {
                // With none of them set, only interactive mode shows a warning, and no author
                // element is written.
                if (!myConverter.silentmode)
                {
                    MessageBox.Show("Warning: There aren´t any author meta tags set in the widget file!");
                }
            }

            /* Title tags, names of the widget */
            this.nameList.Add(new name(doc.DocumentNode.SelectNodes("//title")[0].InnerText));

            // Silent mode takes the settings defaults. Otherwise the user is asked for width, then
            // height, each prefilled with its default. An abort or non-integer input falls back to
            // the default. An entered 0 or negative value is kept and later drops the attribute
            // from the output.
            if (myConverter.silentmode)
            {
                this.width = Galnodex.Colorado.Properties.Settings.Default.WidgetDefWidth;
                this.height = Galnodex.Colorado.Properties.Settings.Default.WidgetDefHeight;
            }
            else
            {
                RequestForm myForm = new RequestForm("Please enter the width of the widget as integer.", string.Empty, Galnodex.Colorado.Properties.Settings.Default.WidgetDefWidth.ToString());
                myForm.ShowDialog();
                if (!myForm.abord)
                {
                    try
                    {
                        this.width = Convert.ToInt32(myForm.returnvalue);
                    }
                    catch (FormatException)
                    {
                        this.width = Galnodex.Colorado.Properties.Settings.Default.WidgetDefWidth;
                    }
                }
                else
                {
                    this.width = Galnodex.Colorado.Properties.Settings.Default.WidgetDefWidth;
                }

                myForm = new RequestForm("Please enter the height of the widget as integer.", string.Empty, Galnodex.Colorado.Properties.Settings.Default.WidgetDefHeight.ToString());
                myForm.ShowDialog();
                if (!myForm.abord)
                {
                    try
                    {
                        this.height = Convert.ToInt32(myForm.returnvalue);
                    }
                    catch (FormatException)
                    {
                        this.height = Galnodex.Colorado.Properties.Settings.Default.WidgetDefHeight;
                    }
                }
                else
                {
                    this.height = Galnodex.Colorado.Properties.Settings.Default.WidgetDefHeight;
                }
            }
        }

        /// <summary>
        /// UWA widget convert method to test if two values differ by more than the distance border.
        /// </summary>
        /// <param name="a">
        /// An int.
        /// </param>
        /// <param name="b">
        /// An int.
        /// </param>
        /// <param name="distanceBorder">
        /// A distance border.
        /// </param>
        /// <returns>
        /// True if vastDifference else false.
        /// </returns>
        private bool uwaVastDistance(int a, int b, int distanceBorder)
        {
            // The comparison is strict and symmetric. With a border of 40, the values 10 and 50
            // are not vast, while 10 and 51 are.
            if (a - b > distanceBorder)
            {
                return true;
            }

            if (b - a > distanceBorder)
            {
                return true;
            }

            return false;
        }
        #endregion UWA
    }
}
