using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using HtmlAgilityPack;
using Galnodex.Colorado.W3CWidgetConfig;

namespace Galnodex.Colorado
{
    /// <summary>
    /// Turns a UWA widget html/xml file into config.xml and index.html in the work directory,
    /// copying the standalone css and js. Every failure is thrown as an exception.
    /// </summary>
    class UWAWidgetConverter : Converter
    {
        // UWA Proprietary Extension
        private const string uwaPropExNS = "https://converter.example/w3c-widget/extensions/uwa";
        private const string namespacePrefix = "uwa";
        /// <summary>
        /// Shared by three methods, so xmlns:uwa is added to the widget root at most once per
        /// instance.
        /// </summary>
        private bool nsExtension; // whether or not \uwa namespace was already declared

        // holds the filename of the avaliable icons, to use instead of the locale url
        internal string iconFilename { get; set; }
        internal string richiconFilename { get; set; }
        internal string thumbFilename { get; set; }
        internal string screenFilename { get; set; }

        // main method, load a widget by it´s path
        public UWAWidgetConverter(string path, string workDir, bool silentMode)
        {
            // An empty string means no replacement file. A non-empty value is written to both
            // config and source.
            iconFilename = string.Empty;
            richiconFilename = string.Empty;
            thumbFilename = string.Empty;
            screenFilename = string.Empty;
            nsExtension = false;

            myWorkDir = workDir;
            silentmode = silentMode;

            // load uwa html/xml file
            HtmlDocument source = new HtmlDocument();
            if (!loadHTML(path, ref source))
            {
                throw new Exception("Can´t load the widgets html/xml file. Please check that the content is well-formed xhtml.");
            }

            // check if the source xml file has the necessary parts
            if (source.DocumentNode.SelectNodes("//meta") == null ||
                source.DocumentNode.SelectNodes("//title") == null ||
                !containsIcon(source)
                )
            {
                throw new Exception("Invalid widget file. Please check that the widget file contains <meta>-Tags, a <title>-Tag und a <link rel=“icon“>-Tag.");
            }

            // generate, manupulate and write widget config
            widget wgconfig = new widget(source, this);
            // The config is built from the source before any of the edits below, so those edits do
            // not reach it.
            XmlDocument config = wgconfig.getXML();
            if (thumbFilename != string.Empty)
            {
                thumbnailAttrEx(ref config, thumbFilename);
            }
            if (screenFilename != string.Empty)
            {
                screenshotAttrEx(ref config, screenFilename);
            }
            keywordsAttrEx(ref config, source);

            // update the meta tags in the widget source of thumbnail and screenshot according to global files
            if (thumbFilename != string.Empty)
            {
                updateMetaContent(ref source, "thumbnail", thumbFilename);
            }
            if (screenFilename != string.Empty)
            {
                updateMetaContent(ref source, "screenshot", screenFilename);
            }

            // update the icon tags in the widget source of icon and rich-icon according to global files
            if (iconFilename != string.Empty)
            {
                updateIconHref(ref source, iconFilename);
            }
            if (richiconFilename != string.Empty)
            {
                updateRichiconHref(ref source, richiconFilename);
            }

            // add uwa standalone css to the widget source
            addStandaloneCSS(ref source);

            // add uwa standalone js to the widget source
            addStandaloneJS(ref source);

            // change <option> nodes to a unique name
            updateOptionNodes(ref source);

            // add some helper js-code for wookie
            if (Properties.Settings.Default.WookieAdaptation)
            {
                // Needs load.js, which addStandaloneJS copied, so this call must stay after that
                // step.
                addWookieProxy();                
            }

            // localize the widget files if neccessary
            // currently the method should be called realy at the end, because it changes the widget.lang and widget.locale values in load.js
            localizeUWA(source);

            // writing converted widget source to workdir
            if (!saveXML(Path.Combine(myWorkDir, "config.xml"), config))
            {
                throw new Exception("Can´t save the config xml file.");
            }
            if (!saveHTML(Path.Combine(myWorkDir, "index.html"), source))
            {
                throw new Exception("Can´t save the index html file.");
            }
        }

        // checks whether or not a icon is initialized
        private bool containsIcon(HtmlDocument doc)
        {
            var links = doc.DocumentNode.SelectNodes("//link");

            if (links == null)
            {
                return false;
            }

            foreach (HtmlNode link in links)
            {
                if (link.Attributes["rel"] != null)
                {
                    // The match is exact and case-sensitive, so "shortcut icon" or "rich-icon"
                    // alone does not count.
                    if (link.Attributes["rel"].Value == "icon")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // adding the uwa:thumbnail extension element to config
        private void thumbnailAttrEx(ref XmlDocument doc, string filename)
        {
            // only adding the namespace one time
            if (!nsExtension)
            {
                addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, uwaPropExNS);
                nsExtension = true;
            }

            // get widget root node
            XmlNode node = doc.GetElementsByTagName("widget")[0];

            // add thumbnail extension
            Dictionary<string, string> attrList = new Dictionary<string, string>();
            attrList.Add("src", filename);
            addElem(ref doc, node, "thumbnail", uwaPropExNS, namespacePrefix, attrList, string.Empty);
        }

        // adding the uwa:screenshot extension element to config
        private void screenshotAttrEx(ref XmlDocument doc, string filename)
        {
            // only adding the namespace one time
            if (!nsExtension)
            {
                addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, uwaPropExNS);
                nsExtension = true;
            }

            // get widget root node
            XmlNode node = doc.GetElementsByTagName("widget")[0];

            // add screenshot extension
            Dictionary<string, string> attrList = new Dictionary<string, string>();
            attrList.Add("src", filename);
            addElem(ref doc, node, "screenshot", uwaPropExNS, namespacePrefix, attrList, string.Empty);
        }

        // reading the keywords of the uwa widget and writing it to the corresponding proprietary uwa: attribute
        private void keywordsAttrEx(ref XmlDocument doc, HtmlDocument htmldoc)
        {
            string keywordsStr = string.Empty;

            var meta_keywords = htmldoc.DocumentNode.SelectNodes("//meta");

            // Never null here, because the constructor rejects files without a <meta> tag.
            foreach (HtmlNode meta_keyword in meta_keywords)
            {
                if (meta_keyword.Attributes["name"] != null && meta_keyword.Attributes["name"].Value == "keywords" && meta_keyword.Attributes["content"] != null)
                {
                    // the keywords of several meta tags are kept apart
                    if (keywordsStr != string.Empty)
                    {
                        // For example, two keyword metas with "a, b" and "c" give "a, b, c".
                        keywordsStr += ", ";
                    }
                    keywordsStr += meta_keyword.Attributes["content"].Value;
                }
            }

            if (keywordsStr != string.Empty)
            {
                // only adding the namespace one time
                if (!nsExtension)
                {
                    addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, uwaPropExNS);
                    nsExtension = true;
                }

                // The keywords go into the uwa namespace, so the declaration above must be added
                // first.
                addAttr(ref doc, "widget", "keywords", keywordsStr, uwaPropExNS);
            }
        }

        // Updating the content of the meta tag by name
        private void updateMetaContent(ref HtmlDocument doc, string name, string value)
        {
            // Expects at least one meta with this name, and each one must carry a content
            // attribute.
            HtmlNodeCollection metas = doc.DocumentNode.SelectNodes("//meta[@name='" + name  + "']");

            foreach (HtmlNode meta in metas)
            {
                meta.Attributes["content"].Value = value;
            }
        }

        // Updating the href of the icon link
        private void updateIconHref(ref HtmlDocument doc, string value)
        {
            // At least one match exists because containsIcon passed. Every match needs an href
            // attribute.
            HtmlNodeCollection links = doc.DocumentNode.SelectNodes("//link[@rel='icon']");

            foreach (HtmlNode link in links)
            {
                link.Attributes["href"].Value = value;
            }
        }

        // Updating the href of the rich-icon link
        private void updateRichiconHref(ref HtmlDocument doc, string value)
        {
            // Expects at least one rich-icon link with an href attribute.
            HtmlNodeCollection links = doc.DocumentNode.SelectNodes("//link[@rel='rich-icon']");

            foreach (HtmlNode link in links)
            {
                link.Attributes["href"].Value = value;
            }
        }
        
        // add standalone css file to the project files
        private void addStandaloneCSS(ref HtmlDocument doc)
        {
            // check include-directory
            if(!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "uwaStandalone.css")))
            {
                throw new Exception("Can´t find the necessary uwaStandalone.css file. Please check that the program settings are right and uwaStandalone.css exists.");
            }

            // coping the standalone css file to the project
            File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "uwaStandalone.css"), Path.Combine(myWorkDir, "style.css"));

            // change the de uwa css file link to the standalone css file
            if (doc.DocumentNode.SelectNodes("//link [@rel='stylesheet' and @type='text/css' and @href='http://www.netvibes.com/themes/uwa/style.css']") == null)
            {
                var head = doc.DocumentNode.SelectNodes("//head")[0];
                var link = doc.CreateElement("link");
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                link.Attributes.Add("href", "style.css");
                head.AppendChild(link);                
            }
            else
            {
                var links = doc.DocumentNode.SelectNodes("//link [@rel='stylesheet' and @type='text/css' and @href='http://www.netvibes.com/themes/uwa/style.css']");

                foreach (HtmlNode link in links)
                {
                    link.Attributes["href"].Value = "style.css";
                }
            }
        }

        // add standalone js file to the project files
        private void addStandaloneJS(ref HtmlDocument doc)
        {
            // check include-directory
            if (!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "uwaStandalone.js")))
            {
                throw new Exception("Can´t find the necessary uwaStandalone.js file. Please check that the program settings are right and uwaStandalone.js exists.");
            }

            // coping the replacement file to the project
            File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "uwaStandalone.js"), Path.Combine(myWorkDir, "load.js"));

            // replacing the uwa load.js file link to the standalone js file
            if (doc.DocumentNode.SelectNodes("//script [@type='text/javascript' and @src='http://www.netvibes.com/js/UWA/load.js.php?env=Standalone']") == null)
            {
                var head = doc.DocumentNode.SelectNodes("//head")[0];
                var script = doc.CreateElement("script");
                script.Attributes.Add("type", "text/javascript");
                script.Attributes.Add("src", "load.js");
                head.AppendChild(script);
            }
            else
            {
                var scripts = doc.DocumentNode.SelectNodes("//script [@type='text/javascript' and @src='http://www.netvibes.com/js/UWA/load.js.php?env=Standalone']");

                foreach (HtmlNode script in scripts)
                {
                    script.Attributes["src"].Value = "load.js";
                }
            }
        }

        // update option node to a unique name
        private void updateOptionNodes(ref HtmlDocument doc)
        {
            if (doc.DocumentNode.SelectNodes("//preference//option") != null)
            {
                foreach (HtmlNode option in doc.DocumentNode.SelectNodes("//preference//option"))
                {
                    // Renamed in place, so later queries for preference options must use
                    // "preferenceoption".
                    option.Name = "preferenceoption";
                }
            }
        }

        // adding and changing multi-language support for deployment
        private void localizeUWA(HtmlDocument doc)
        {
            // search for uwa localize call. Be careful with queries, they can be very error-prone
            bool localized = false;
            if (doc.DocumentNode.SelectNodes("//script[@type='text/javascript']") != null)
            {
                // Only scripts with type text/javascript are inspected. A script without a type
                // attribute is never checked for localization.
                foreach (HtmlNode script in doc.DocumentNode.SelectNodes("//script[@type='text/javascript']"))
                {
                    if (script.InnerText.Contains("widget.lang"))
                    {
                        localized = true;
                    }
                    if ((!localized) && (script.InnerText.Contains("widget.locale")))
                    {
                        localized = true;
                    }
                }
            }

            // removing and update the localization files in case of localization found
            if (localized && (silentmode == false))
            {
                RequestForm form = new RequestForm("The UWA widget needs localisation. Please enter all supported language and country combinations, which are supported by the widget. " +
                                                    "Seperate them by the '|' character and use the ':' character to concatenate the three necessary values. The values are: the locales folder name for the W3C widget (lang-country from IANA Language Subtag Registry), " +
                                                    "the value for widget.lang and the value for widget.locale. Example: en-us:en_US:us|de:de_DE:de.", string.Empty, "en-us:en_US:us",true);
                form.ShowDialog();
                if (form.abord)
                {
                    return;
                }
                else
                {
                    string inputstr = form.returnvalue;
                    // All spaces are stripped first. For example, "en-us:en_US:us|de:de_DE:de"
                    // yields locales/en-us/load.js and locales/de/load.js.
                    inputstr = inputstr.Replace(" ", "");
                    string[] languages = inputstr.Split(new char[] { '|' });

                    foreach (string language in languages)
                    {
                        string[] lang = language.Split(new char[] { ':' });
                        // A malformed entry stops processing, and folders for earlier entries stay
                        // in place. Empty input gives one empty entry, which also stops here.
                        if (lang.Length != 3)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid localisation parameter: " + language);
                            return;
                        }

                        // create locales folder and write load.js to it
                        System.IO.Directory.CreateDirectory(Path.Combine(myWorkDir, "locales", lang[0]));

                        string iscript = System.IO.File.ReadAllText(Path.Combine(myWorkDir, "load.js"));
                        // An exact literal match is needed. If load.js lacks it, the locale copy
                        // is written unchanged.
                        iscript = iscript.Replace("this.lang=\"en_US\";this.locale=\"us\";", "this.lang=\"" + lang[1] + "\";this.locale=\"" + lang[2] + "\";");
                        System.IO.File.WriteAllText(Path.Combine(myWorkDir, "locales", lang[0], "load.js"), iscript);
                    }
                }
            }
        }

        // adding a proxy call method
        private void addWookieProxy()
        {
            // add the helper variable for the proxy request
            string iscript = System.IO.File.ReadAllText(Path.Combine(myWorkDir, "load.js"));
            // String.Replace needs the exact literal and changes nothing if the text is missing.
            // The two W3C_ variables are declared just before NV_PATH.
            iscript = iscript.Replace("var NV_PATH = \"http:\\/\\/www.netvibes.com\\/\";", "var W3C_proxyUrl=widget.proxyUrl;\r\nvar W3C_instanceid_key=widget.instanceid_key;\r\nvar NV_PATH = \"http:\\/\\/www.netvibes.com\\/\";");

            // Every occurrence is prefixed, so each matching request URL held in a is routed
            // through the proxy URL with the instance key.
            iscript = iscript.Replace("switch(f.type)", "a=W3C_proxyUrl+\"?instanceid_key=\"+W3C_instanceid_key+\"&url=\"+a;switch(f.type)");

            System.IO.File.WriteAllText(Path.Combine(myWorkDir, "load.js"), iscript);
        }
    }
}
