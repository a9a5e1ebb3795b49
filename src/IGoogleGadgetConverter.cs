/*
 * Converts a gadget XML description into a W3C widget package inside a work directory, all from
 * the constructor. The constructor first loads and schema-checks the gadget, then derives the
 * locale list, the default locale, the union of message keys and the user prefs. It then builds
 * config.xml through the widget class and adds namespaced extension data to it. Next it copies
 * support files, rewrites index.html and writes each locale's mode pages and localisation script.
 * Fields are shared state between these steps: changeIndexHTML fills newHeadText, which
 * buildLocalisedJSFile later pastes into every page. moduleID and settingsPageNecessary must also
 * be set before any page content is converted.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galnodex.Colorado.W3CWidgetConfig;

namespace Galnodex.Colorado
{
    /// <summary>
    /// Works from the fields below plus members it uses without declaring them here: myWorkDir,
    /// silentmode, loadXML, saveXML, addAttr, addElem, searchNextPos, downloadFile and
    /// downloadErrorText. The code treats searchNextPos as returning text.Length when the searched
    /// string is absent, and every loop and check here relies on that sentinel.
    /// </summary>
    internal class IGoogleGadgetConverter : Converter
    {

        //extension values
        private const string igPropExNS = ("https://widgets.example/projects/2012/colorado/w3c-widget/extensions/igoogle");
        /// <summary>
        /// Prefix bound to igPropExNS on the widget root. Every extension element and attribute
        /// written by the *AttrEx methods goes into that namespace, so the prefix and the URI must
        /// stay in step.
        /// </summary>
        private const string namespacePrefix = "ig";

        //fields needed for access on igoogle attributes
        internal IGoogleGadgetLocale defaultLocale;
        /// <summary>
        /// Filled by getAllLocales, which adds an ALL/ALL entry when nothing else qualifies. After
        /// construction the list therefore has at least one element, which getDefaultLocale relies
        /// on for its ElementAt(0) fallback.
        /// </summary>
        internal List<IGoogleGadgetLocale> allLocales = new List<IGoogleGadgetLocale>();
        /// <summary>
        /// Every message key from every locale and from the default locale, each once, in
        /// first-seen order. JSMessagesDict emits exactly this key set for every locale, so all
        /// localisation scripts define the same keys even when a locale lacks some translations.
        /// </summary>
        internal List<string> allLocaleKeys = new List<string>();
        /// <summary>
        /// Required features are added first, then optional ones, in document order.
        /// jsCompatibilityAPI and modifyUtilJS read this list; only required features that the
        /// converter does not know about stop the conversion.
        /// </summary>
        internal List<IGoogleGadgetFeature> allFeatures = new List<IGoogleGadgetFeature>();
        /// <summary>
        /// User prefs that have a non-empty name attribute. The list is used for the settings form,
        /// for the query parameters of url content and for the check that opens the settings page
        /// automatically when a required pref is empty.
        /// </summary>
        internal List<IGoogleGadgetUserPref> allUserprefs = new List<IGoogleGadgetUserPref>(); 
        /// <summary>
        /// Set by whichever extension step runs first, so the xmlns declaration is added to the
        /// widget root only once however many extension attributes follow.
        /// </summary>
        private bool nsExtension = false;
        /// <summary>
        /// Decided by settingsPageNecessaryTest before any content is converted. convertContent and
        /// convertUrlContent read it to append the settings area, and the constructor reads it to
        /// copy the button image.
        /// </summary>
        private bool settingsPageNecessary = false;
        /// <summary>
        /// Pixel size written on the index iframe and on url-content iframes. With WookieAdaptation
        /// set, 18 is subtracted from each, so a width of 320 becomes 302.
        /// </summary>
        internal int widgetWidth=0; //0 is default
        internal int widgetHeight=0; //0 is default
        private List<String> gadgetPrefs = new List<string>();
        /// <summary>
        /// Built in changeIndexHTML: the compatibility scripts plus the localisation script tag.
        /// buildLocalisedJSFile inserts it after the title of every mode page, so index.html must
        /// be processed before the locale pages are built.
        /// </summary>
        private String newHeadText = string.Empty; //js for head
        /// <summary>
        /// Cleared at the end of jsCompatibilityAPI. While it is true, shindig files and licence
        /// files are copied and unsupported required features are reported; once it is false, only
        /// script tags are returned.
        /// </summary>
        private bool addShindigFirstRun = true; //only add the shindig library once
        /// <summary>
        /// Replaced by a random non-negative value in the constructor. That happens before any
        /// content or prefs.js is processed, so every __MODULE_ID__ placeholder in one conversion
        /// receives the same number.
        /// </summary>
        private int moduleID=1; //igoogle moduleID-Attribute

        //gadget locale support constructor
        public IGoogleGadgetConverter(string path, string workDir, bool silentMode)
        {
            // Stored first because getAllLocales passes it to each locale and the later copy steps
            // build their paths from it.
            myWorkDir = workDir;

            silentmode = silentMode;            

            //load XML file
            XmlDocument doc = new XmlDocument();
            // loadXML fills doc through the reference. A false result means the file could not be
            // parsed, and the conversion stops before anything is written.
            if (!this.loadXML(path, ref doc))
            {
                throw new Exception("Can´t load the widget XML file. " +
                    "Please check that the xml code is well-formed.");
            }

            //validate XML file
            if (validateXML(doc) != string.Empty)
            {
                // validateXML returns an empty string on success and the first error message
                // otherwise, so that text is appended to give the reason.
                throw new Exception("Can´t validate the widget XML file. Please check that the xml code is valid.\n" + validateXML(doc));
            }

            //create needed values from given gadget-data and extend the w3C document
            allLocales = this.getAllLocales(doc);
            // Order matters: getDefaultLocale searches allLocales, and getAllLocaleKeys then
            // merges in the keys of defaultLocale, so both must come after getAllLocales.
            defaultLocale = this.getDefaultLocale();
            // Key union that JSMessagesDict later iterates when it writes each locale's message
            // table.
            allLocaleKeys = this.getAllLocaleKeys();
            // Read before the widget is built. The user prefs are needed by content conversion,
            // the settings page and url parameters.
            allUserprefs = this.getAllUserprefs(doc);

            //create locale folders
            foreach (IGoogleGadgetLocale initlocale in allLocales)
            {
                // Each locale folder must exist before buildLocalisedJSFile and copyFiles write
                // into it. CreateDirectory does nothing when the folder already exists, so
                // duplicate folders among locales are harmless.
                Directory.CreateDirectory(initlocale.Folder);
            }

            //create w3c config document
            widget w3cwidget = new widget(doc, this);
            // The widget constructor receives this converter as well as the gadget document. The
            // resulting XmlDocument is the config that the following steps extend and that is
            // saved at the end.
            XmlDocument newdoc = w3cwidget.getXML();

            //extend w3c document from old gadget
            screenshotAttrEx(ref newdoc, doc);            
            // Each extension step reads one ModulePrefs attribute of the gadget and, if it is
            // present and non-empty, writes it under the extension namespace. Only the screenshot
            // step downloads a file; the author steps resolve __MSG_ keys with the default locale
            // only.
            authorLocationAttrEx(ref newdoc, doc);
            authorAffiliationAttrEx(ref newdoc, doc);
            authorPhotoAttrEx(ref newdoc, doc);  
            authorAboutmeAttrEx(ref newdoc, doc);
            authorQuoteAttrEx(ref newdoc, doc); 
            titleUrlAttrEx(ref newdoc, doc);
            directoryTitleAttrEx(ref newdoc, doc);
            // Require elements become required features and Optional elements become optional
            // ones. Elements without a feature attribute, or with an empty one, are skipped, so a
            // feature name is never empty.
            if (doc.GetElementsByTagName("Require").Count>0)
            {
                foreach (XmlNode gadgetFeature in doc.GetElementsByTagName("Require"))
                {
                    if (gadgetFeature.Attributes.GetNamedItem("feature") != null
                    && gadgetFeature.Attributes.GetNamedItem("feature").Value != string.Empty)
                    {
                        IGoogleGadgetFeature newFeature = new IGoogleGadgetFeature(gadgetFeature, true);
                        allFeatures.Add(newFeature);
                    }                    
                }
            }
            if (doc.GetElementsByTagName("Optional").Count > 0)
            {
                foreach (XmlNode gadgetFeature in doc.GetElementsByTagName("Optional"))
                {
                    if (gadgetFeature.Attributes.GetNamedItem("feature") != null
                    && gadgetFeature.Attributes.GetNamedItem("feature").Value != string.Empty)
                    {
                        IGoogleGadgetFeature newFeature = new IGoogleGadgetFeature(gadgetFeature, false);
                        allFeatures.Add(newFeature);
                    }
                }
            }
                     

            //giving moduleID random value
            Random rnd = new Random();
            // Random.Next returns a value from 0 up to int.MaxValue - 1. It is drawn once here,
            // before changeIndexHTML copies prefs.js and before page content is converted, both of
            // which substitute it.
            moduleID = rnd.Next();

            //test for necessity of a usersettings page
            settingsPageNecessary = settingsPageNecessaryTest(doc);

            //copy necessary files
            if (settingsPageNecessary)
            {
                // The button image is needed only when a settings page will be rendered. File.Copy
                // here has no overwrite flag, so a work directory that already holds the image
                // makes this copy throw.
                if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleSettingsButton.png")))
                {
                    throw new Exception("Can´t find the necessary iGoogleSettingsButton.png file. " +
                        "Please check that the program settings are right and iGoogleSettingsButton.png exists.");
                }
                File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleSettingsButton.png"),
                    Path.Combine(myWorkDir, "iGoogleSettingsButton.png"));
            }
            // The widget-mode script is mandatory in the include directory but copied only if
            // absent, so a copy already in the work directory is kept as it is.
            if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleWidgetMode.js")))
            {
                throw new Exception("Can´t find the necessary iGoogleWidgetMode.js file. " +
                    "Please check that the program settings are right and iGoogleWidgetMode.js exists.");
            }
            if (!File.Exists(Path.Combine(myWorkDir, "iGoogleWidgetMode.js")))
            {
                File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleWidgetMode.js"),
                    Path.Combine(myWorkDir, "iGoogleWidgetMode.js"));
            }

            //copy error page
            if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleErrorPage.html")))
            {
                throw new Exception("Can´t find the necessary iGoogleErrorPage.html file. " +
                    "Please check that the program settings are right and iGoogleErrorPage.html exists.");
            }
            if (!File.Exists(Path.Combine(myWorkDir, "iGoogleErrorPage.html")))
            {
                File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleErrorPage.html"),
                    Path.Combine(myWorkDir, "iGoogleErrorPage.html"));
            }

            //change index.html
            if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleIndex.html")))
            {
                throw new Exception("Can´t find the necessary iGoogleIndex.html file. " +
                    "Please check that the program settings are right and iGoogleIndex.html exists.");
            }
            // The index template is copied only when no index.html exists yet. Whatever index.html
            // is present is then rewritten by changeIndexHTML.
            if (!File.Exists(Path.Combine(myWorkDir, "index.html")))
            {
                File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleIndex.html"), Path.Combine(myWorkDir, "index.html"));
            }

            //read index.html
            string indexText;
            // Loaded as text because changeIndexHTML splices strings at marker positions rather
            // than parsing the HTML.
            indexText = File.ReadAllText(Path.Combine(myWorkDir, "index.html"));            

            //change indexText
            indexText = changeIndexHTML(indexText, doc, newdoc);

            //write indexText
            File.WriteAllText(Path.Combine(myWorkDir, "index.html"), indexText);

            //build localisation js files
            foreach(IGoogleGadgetLocale buildlocale in allLocales){
                // Runs after index.html is written because each page needs newHeadText, which is
                // only set inside changeIndexHTML.
                buildLocalisedJSFile(doc, buildlocale);
            }
           
            //save config.xml
            if (!saveXML(Path.Combine(myWorkDir, "config.xml"), newdoc))
            {
                // Last step. A failed save throws even though all other files have already been
                // written to the work directory.
                throw new Exception("Can´t save the XML configuration file.");
            }

        }


        //function for validating the gadget´s xml file
        string validateXML(XmlDocument doc)
        {
            // Every failure, including a missing schema file and errors thrown by
            // ValidationEventHandler, is turned into its message text. The caller can therefore
            // treat an empty string as success.
            try
            {
                string folder = Galnodex.Colorado.Properties.Settings.Default.IncludeDir;
                if (!File.Exists(Path.Combine(folder, "iGoogleGadget.xsd")))
                {
                    throw new Exception("Can´t find the necessary iGoogleGadget.xsd file for validating the gadget´s xml file. " +
                        "Please check that the program settings are right and iGoogleGadget.xsd exists.");
                }
                String mySchema = File.ReadAllText(Path.Combine(folder, "iGoogleGadget.xsd"));
                System.Xml.Schema.XmlSchemaSet sSet = new System.Xml.Schema.XmlSchemaSet();
                // The schema is registered with an empty target namespace, so it applies to gadget
                // elements that carry no namespace.
                sSet.Add("", XmlReader.Create(new StringReader(mySchema)));
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.Schemas.Add(sSet);
                readerSettings.ValidationType = ValidationType.Schema;
                System.Xml.Schema.ValidationEventHandler eventHandler = new System.Xml.Schema.ValidationEventHandler(ValidationEventHandler);
                doc.Schemas = sSet;
                // Validate calls the handler for each schema issue. The handler throws on the
                // first error, which ends validation there and reaches the catch block above.
                doc.Validate(eventHandler);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }


        /// <summary>
        /// Errors throw so that validation stops at the first one; warnings are ignored and never
        /// affect the result.
        /// </summary>
        private static void ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case System.Xml.Schema.XmlSeverityType.Error:
                    throw new Exception(e.Message);
                case System.Xml.Schema.XmlSeverityType.Warning:
                    break;
            }
        }


        //function for creating a list of all available gadget locales
        private List<IGoogleGadgetLocale> getAllLocales(XmlDocument doc)
        {
            // Collects one locale per usable Locale element, in document order.
            List<IGoogleGadgetLocale> locales = new List<IGoogleGadgetLocale>();

            XmlNodeList localeNodes = doc.GetElementsByTagName("Locale");

            foreach (XmlNode localeNode in localeNodes)
            {
                //get attributes
                string lang=string.Empty, country=string.Empty;
                string lang_dir = string.Empty, messagesFile = string.Empty;
                // Attributes that are missing stay empty strings, and the tests below treat an
                // empty string like a specific missing value.
                if (localeNode.Attributes.GetNamedItem("lang") != null)
                {
                    lang = localeNode.Attributes.GetNamedItem("lang").Value;
                }
                if (localeNode.Attributes.GetNamedItem("country") != null)
                {
                    country = localeNode.Attributes.GetNamedItem("country").Value;
                }
                if (localeNode.Attributes.GetNamedItem("messages") != null)
                {
                    messagesFile = localeNode.Attributes.GetNamedItem("messages").Value;
                }
                if (localeNode.Attributes.GetNamedItem("language_direction") != null)
                {
                    lang_dir = localeNode.Attributes.GetNamedItem("language_direction").Value;
                }

                //create new locales for a specific language or for a country with value ALL
                if ((lang != "ALL" && lang != string.Empty)
                    || (country == "ALL" || country == string.Empty))
                {
                    //exist the in the locale referenced XML file?
                    XmlDocument docLocale = new XmlDocument();

                    // Only locales with a specific language, or with country ALL or empty, reach
                    // this point. For example, lang="" with country="US" is skipped, while
                    // lang="de" with country="DE" and lang="ALL" with country="ALL" are kept. The
                    // messages file is loaded only to prove it parses: in silent mode an
                    // unreadable file drops the locale quietly, otherwise the user sees a message
                    // box first. docLocale itself is then discarded, and the locale receives the
                    // file name.
                    if (silentmode)
                    {
                        if (!this.loadXML(messagesFile, ref docLocale))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!this.loadXML(messagesFile, ref docLocale))
                        {
                            MessageBox.Show("Can´t load the widgets XML file for lang=" + lang + " and country=" + country +
                                ". Please check that the xml code is well-formed and the encoding.");
                            continue;
                        }
                    }

                    //create new locale
                    IGoogleGadgetLocale newLocale = new IGoogleGadgetLocale(lang, country, lang_dir, messagesFile, localeNode, myWorkDir);

                    //add new locale to list
                    locales.Add(newLocale);
                }
            }

            //when no locale is set, was n empty language list given
            if (locales.Count == 0)
            {
                // An empty or fully filtered locale list still yields one ALL/ALL locale with no
                // node and no messages file. This keeps allLocales non-empty for getDefaultLocale
                // and the folder loop.
                locales.Add(new IGoogleGadgetLocale("ALL", "ALL", "", "", null, myWorkDir));
            }

            return locales;
        }


        //function for getting the default locale(a lang="en" and a country="ALL")
        private IGoogleGadgetLocale getDefaultLocale()
        {
            //test for lang="ALL" and country="ALL"
            foreach (IGoogleGadgetLocale locale in allLocales)
            {
                // Preference order is ALL/ALL, then en/ALL, then en with any country, then a
                // choice by the user, then the first locale. Only this first match returns the
                // list instance itself; the later branches return copies built with the
                // five-argument constructor.
                if (locale.Country == "ALL" && locale.Lang == "ALL")
                {
                    return locale;
                }
            }

            //test for lang="en" and country="ALL"
            foreach (IGoogleGadgetLocale locale in allLocales)
            {
                if (locale.Country == "ALL" && locale.Lang == "en")
                {
                    // A copy with the same language, country, direction and messages, made without
                    // the Locale node.
                    return new IGoogleGadgetLocale(locale.Lang, locale.Country, locale.Dir, locale.Msgs, myWorkDir);
                }
            }

            //test for lang="en" and any country
            foreach (IGoogleGadgetLocale locale in allLocales)
            {
                if (locale.Lang == "en")
                {
                    return new IGoogleGadgetLocale(locale.Lang, locale.Country, locale.Dir, locale.Msgs, myWorkDir);
                }
            }

            //let the user choose

            //create value List
            List<string> options = new List<string>();
            foreach (IGoogleGadgetLocale locale in allLocales)
            {
                options.Add("Lang = " + locale.Lang + ", Country = " + locale.Country);
            }

            // In silent mode no dialog is shown and the method falls through to the first locale.
            if (!silentmode)
            {
                //show user an options form
                DropDownForm form = new DropDownForm("Please select the default locale:", options);
                form.ShowDialog();

                //test what user selected
                foreach (IGoogleGadgetLocale locale in allLocales)
                {
                    // Parses the chosen option back from its display text. For example, "Lang =
                    // de, Country = DE" splits at the comma into "Lang = de" and " Country = DE",
                    // and the prefixes are stripped to give "de" and "DE".
                    if (locale.Country ==
                    form.returnvalue.Split(',')[1].Replace(" Country = ", "") && locale.Lang == form.returnvalue.Split(',')[0].Replace("Lang = ", ""))
                    {
                        return new IGoogleGadgetLocale(locale.Lang, locale.Country, locale.Dir, locale.Msgs, myWorkDir);
                    }
                }
            }

            //no matching lang found, so return the first locale
            return new IGoogleGadgetLocale(allLocales.ElementAt(0).Lang, allLocales.ElementAt(0).Country,
                allLocales.ElementAt(0).Dir, allLocales.ElementAt(0).Msgs, myWorkDir);
        }


        //function for getting a List of all available translationkeys
        private List<string> getAllLocaleKeys()
        {
            // Called after defaultLocale is set. It adds the default locale's keys last, which
            // matters when the default is a copy not present in allLocales.
            List<string> keys = new List<string>();

            //searching for all possible keys of the translation messages for all locales
            if (allLocales != null)
            {
                foreach (IGoogleGadgetLocale locale in allLocales)
                {
                    if (locale.Msgs != null)
                    {
                        foreach (KeyValuePair<string, string> msgpair in locale.Msgs)
                        {
                            if (!keys.Contains(msgpair.Key))
                            {
                                keys.Add(msgpair.Key);
                            }
                        }
                    }
                }
            }
            if (defaultLocale != null && defaultLocale.Msgs!=null)
            {
                foreach (KeyValuePair<string, string> msgpair in defaultLocale.Msgs)
                {
                    if (!keys.Contains(msgpair.Key))
                    {
                        keys.Add(msgpair.Key);
                    }
                }
            }

            return keys;
        }


        //function for getting all the userprefs
        private List<IGoogleGadgetUserPref> getAllUserprefs(XmlDocument doc)
        {
            //result list
            List<IGoogleGadgetUserPref> userprefs = new List<IGoogleGadgetUserPref>();

            //get all available userprefs          
            if (doc.GetElementsByTagName("UserPref").Count > 0)
            {
                // Only UserPref elements with a non-empty name are kept, because the name is used
                // as the preference key in generated script.
                foreach (XmlNode userpref in doc.GetElementsByTagName("UserPref"))
                {
                    if (userpref.Attributes.GetNamedItem("name") != null
                        && userpref.Attributes.GetNamedItem("name").Value != string.Empty)
                    {
                        IGoogleGadgetUserPref newUserpref = new IGoogleGadgetUserPref(userpref);
                        userprefs.Add(newUserpref);
                    }
                }
            }

            return userprefs;
        }


        //function for replacing the __MSG_() substitution variables for any given locale
        internal string stringLocaleReplace(string text, IGoogleGadgetLocale locale)
        {
            // Replaces each __MSG_key__ with its value. For example, in "Hi __MSG_title__!" the
            // match starts at 3, the key starts at 9, the closing "__" is at 14, and the text
            // becomes "Hi " + value + "!". Scanning resumes after the inserted value, so a value
            // that contains __MSG_ is not expanded again.
            int pos = 0;

            while (searchNextPos(text, "__MSG_", pos) != text.Length)
            {
                //the first pos after __MSG_ (if available)
                pos = searchNextPos(text, "__MSG_", pos);

                //store position
                int start = pos;

                //delete used chars
                pos = pos + 6;

                //we are looking for __
                int end = searchNextPos(text, "__", pos);
                // No closing "__" follows. If the rest contains a space it is treated as an
                // unterminated key ended by that text; otherwise the text is returned with this
                // and any later placeholders unchanged.
                if (end == text.Length)
                {
                    //in some v3 gadgets we find __MSG_(siteTitle) strings. 
                    //not conform, but convertible
                    if (text.Substring(pos, end - pos - 1).Contains(' '))
                    {
                        // Moves end back one so that the key slice below ends one character before
                        // the end of the text.
                        end -= 1;
                    }
                    else
                    {
                        return text;
                    }
                }

                string key = text.Substring(pos, end - pos);

                //parse __MSG_(siteTitle) strings
                if (key.Contains(' '))
                {
                    // A key containing a space is cut at the first character that is not a letter,
                    // digit or underscore. For "__MSG_siteTitle rest", end stops after
                    // "siteTitle", and end - 2 offsets the +2 used below, so the text resumes at "
                    // rest".
                    end = pos;
                    while (char.IsLetterOrDigit(text[end]) || text[end] == '_') ++end;
                    key = text.Substring(pos, end - pos);
                    end = end - 2;
                }

                //search and replace value for key
                string value = localeKeyToValUser(key, locale);
                text = text.Substring(0, start) + value + text.Substring(end + 2);

                //delete used chars
                pos = start + value.Length;

            }//end of while

            return text;
        }


        //function for replacing the bidi substitution variables for any given locale
        private string bidiSubstReplace(string text, IGoogleGadgetLocale locale)
        {
            // Any direction other than rtl, including an unset one, gets the left-to-right values.
            if (locale.Dir == dirValues.rtl)
            {
                text = text.Replace("__BIDI_START_EDGE__", "right");
                text = text.Replace("__BIDI_END_EDGE__", "left");
                text = text.Replace("__BIDI_DIR__", "rtl");
                text = text.Replace("__BIDI_REVERSE_DIR__", "ltr");
            }
            else
            {
                text = text.Replace("__BIDI_START_EDGE__", "left");
                text = text.Replace("__BIDI_END_EDGE__", "right");
                text = text.Replace("__BIDI_DIR__", "ltr");
                text = text.Replace("__BIDI_REVERSE_DIR__", "rtl");
            }
            return text;
        }


        //function for translating the translationkeys to user values
        internal string localeKeyToValUser(string key, IGoogleGadgetLocale locale)
        {
            // Lookup order: the locale itself; then, for a locale with both language and country
            // specific, the same language with country ALL; then the default locale; then any
            // locale with language en; then the user (when not silent); then any locale that has
            // the key. If all of these fail, the result is an empty string.
            if (locale.Msgs.ContainsKey(key))
            {
                return locale.Msgs[key];
            }
            if (locale.Lang != "ALL" && locale.Country != "ALL")
            {
                foreach (IGoogleGadgetLocale templocale in allLocales)
                {
                    if (templocale.Lang == locale.Lang && templocale.Country == "ALL")
                    {
                        if (templocale.Msgs.ContainsKey(key))
                        {
                            return templocale.Msgs[key];
                        }
                    }
                }
            }
            if (defaultLocale != null)
            {
                if (defaultLocale.Msgs.ContainsKey(key))
                {
                    return defaultLocale.Msgs[key];
                }
            }
            foreach (IGoogleGadgetLocale templocale in allLocales)
            {
                if (templocale.Lang == "en")
                {
                    if (templocale.Msgs.ContainsKey(key))
                    {
                        return templocale.Msgs[key];
                    }
                }
            }
            //ask user
            if (!silentmode)
            {
                RequestForm form = new RequestForm("Can´t find a valid value for the __MSG_ substitution variable with the key \"" + key
                    + "\" for the language " + locale.Lang + " and the country " + locale.Country + ".", string.Empty, string.Empty);
                form.ShowDialog();
                // A closed or cancelled dialog is not an answer, so the search continues with the
                // remaining locales.
                if (!form.abord)
                {
                    return form.returnvalue;
                }
            }
            foreach (IGoogleGadgetLocale templocale in allLocales)
            {
                if (templocale.Msgs.ContainsKey(key))
                {
                    return templocale.Msgs[key];
                }
            }

            return string.Empty;
        }


        //function for translating the translationkeys
        private string localeKeyToVal(string key, IGoogleGadgetLocale locale)
        {
            //find correct locale value
            if (locale.Msgs != null && locale.Msgs.ContainsKey(key))
            {
                return locale.Msgs[key];
            }
            if (locale.Lang != "ALL")
            {
                foreach (IGoogleGadgetLocale templocale in allLocales)
                {
                    if (templocale.Country == locale.Country
                        && templocale.Lang == "ALL"
                        && templocale.Msgs != null)
                    {
                        if (templocale.Msgs.ContainsKey(key))
                        {
                            return templocale.Msgs[key];
                        }
                    }
                }
            }
            if (defaultLocale != null && defaultLocale.Msgs != null
                && defaultLocale.Msgs.ContainsKey(key))
            {
                return defaultLocale.Msgs[key];
            }
            foreach (IGoogleGadgetLocale templocale in allLocales)
            {
                if (templocale.Lang == "en" && templocale.Msgs != null)
                {
                    if (templocale.Msgs.ContainsKey(key))
                    {
                        return templocale.Msgs[key];
                    }
                }
            }
            foreach (IGoogleGadgetLocale templocale in allLocales)
            {
                if (templocale.Msgs != null)
                {
                    if (templocale.Msgs.ContainsKey(key))
                    {
                        return templocale.Msgs[key];
                    }
                }
            }
            // An empty string means no locale defines the key. The key is still written to the
            // table with an empty value.
            return String.Empty;
        }


        //function for building the localised js files
        private void buildLocalisedJSFile(XmlDocument doc, IGoogleGadgetLocale locale)
        {
            //localised js file
            string locText = String.Empty;

            //set country and language
            locText = locText + "setPrefSettingsCountry='" + locale.Country + "';\r\n"
                + "setPrefSettingsLang='" + locale.Lang + "';\r\n";

            //messages for ___Msg substitution vars
            locText = locText + JSMessagesDict(locale);

            //in v2 and v3 exist more than one content element. depending on 
            //the attribute view, we need to check which content element is representative for which modes.
            //only two modes in a iGoogle gadget are possible: Home and Profile(for a gadget which means sidebar and canvas)
            //you can define the modes with the attribute view. The far most common cases in v3 gadgets 
            //are view=home, view=profile or view=home, view=home,profile, view=profile,home. or either of this with
            //some inconsistencies as default as a view value. We´ll have to convert it as commong as possible.            
            Dictionary<string, string> contentValue = new Dictionary<string, string>();
            // Fixed set of mode keys. validViewWord accepts exactly these five words, so indexing
            // contentValue with a validated view word never adds an unexpected key or throws.
            contentValue.Add("default", string.Empty);
            contentValue.Add("home", string.Empty);
            contentValue.Add("preview", string.Empty);
            contentValue.Add("profile", string.Empty);
            contentValue.Add("canvas", string.Empty);

            //fill up contentValue dictionary
            foreach (XmlNode content in doc.GetElementsByTagName("Content"))
            {
                //get content string
                string contentText = string.Empty;
                // Url content is wrapped in a generated iframe. Inline content is taken from the
                // element's first child text and converted.
                if (content.Attributes.GetNamedItem("type") != null
                    && content.Attributes.GetNamedItem("type").Value == "url")
                {
                    if (content.Attributes.GetNamedItem("href") != null
                        && content.Attributes.GetNamedItem("href").Value != string.Empty)
                    {
                        contentText = convertUrlContent(content, locale);
                    }
                    else
                    {
                        throw new Exception("Please set a value for the href attribute of the content element"
                            + " if you want to use type=url gadgets.");
                    }
                }
                else
                {
                    contentText = content.FirstChild.Value;
                    contentText = convertContent(contentText, locale);
                }

                //add gadget content 
                if (content.Attributes.GetNamedItem("view") != null
                && content.Attributes.GetNamedItem("view").Value != string.Empty)
                {
                    // View lists are normalised before matching. For example, "Home, Canvas"
                    // becomes ["home","canvas"], and both modes get this content. Unknown words
                    // are skipped. If no word is valid, this content is not stored in any mode.
                    string[] views = content.Attributes.GetNamedItem("view").Value.ToLower().Replace(" ", "").Split(',');
                    if(anyValidViewWord(views)<views.Length){
                        int start = anyValidViewWord(views);
                        contentValue[views[start]] = contentText;
                        for (int i = start + 1; i < views.Length; i++)
                        {
                            if (validViewWord(views[i]))
                            {
                                contentValue[views[i]] = contentText;
                            }
                        }
                        // When no Content declares a default view, content meant for home also
                        // serves as the default page. The same rule is applied in changeIndexHTML.
                        if (!defaultViewSet(doc) && views.Contains("home"))
                        {
                            contentValue["default"] = contentText;
                        }                        
                    }
                }
                else
                {
                    // Content without a view attribute fills the default page. A later Content
                    // without a view replaces the earlier one.
                    contentValue["default"] = contentText;
                }
            }

            //creating html files with appended content
            if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleMode.html")))
            {
                throw new Exception("Can´t find the necessary iGoogleMode.html file. " +
                    "Please check that the program settings are right and iGoogleMode.html exists.");
            }
            foreach (KeyValuePair<string, string> contentV in contentValue)
            {
                // One page per mode key is written into the locale folder, so modes that received
                // no content get a page with an empty body. A page that already exists is left
                // untouched, so re-running against the same folder keeps the earlier pages.
                if (!File.Exists(Path.Combine(locale.Folder, "iGoogle" + contentV.Key + "ModeContent.html")))
                {
                    File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "iGoogleMode.html"),
                        Path.Combine(locale.Folder, "iGoogle" + contentV.Key + "ModeContent.html"));
                    string text = File.ReadAllText(Path.Combine(locale.Folder, "iGoogle" + contentV.Key + "ModeContent.html"));

                    //add content to html file
                    int pos = searchNextPos(text, "</body>", 0);
                    if (pos > text.Length)
                    {
                        throw new Exception("Invalid iGoogleMode.html file. Can´t find \"</body>\"");
                    }
                    // The content is spliced in at one position before the index that
                    // searchNextPos reports for "</body>".
                    text = text.Substring(0, pos - 1) + contentV.Value + text.Substring(pos - 1);

                    //add head content to the newly created html file
                    String searchText = "<title>iGoogleGadget</title>";
                    pos = searchNextPos(text, searchText, 0);
                    pos = pos + searchText.Length;
                    // The head text (compatibility scripts and the localisation script) goes
                    // directly after the title tag of each page.
                    text = text.Substring(0, pos) + newHeadText + text.Substring(pos);

                    //add JS if needed
                    searchText = "iGoogleInitAll();";
                    pos = searchNextPos(text, searchText, 0);
                    pos = pos + searchText.Length;
                    // Adds the gadget onload handlers after the page's own init call, so gadget
                    // code registered for onload runs once the page is set up.
                    text = text.Substring(0, pos) + "gadgets.util.runOnLoadHandlers();" + text.Substring(pos);

                    //here doc is the old doc
                    string js = "if(";
                    bool first = true;
                    foreach (IGoogleGadgetUserPref up in allUserprefs)
                    {
                        if (up.required)
                        {
                            if (up.default_value == string.Empty
                                || (Properties.Settings.Default.WookieAdaptation && up.default_value == "change pls"))
                            {
                                if (first)
                                {
                                    first = false;
                                }
                                else if (Properties.Settings.Default.WookieAdaptation)
                                {
                                    js = js + "||";
                                }
                                if (Properties.Settings.Default.WookieAdaptation)
                                {
                                    js = js + "window.parent.widget.preferences['" + up.name + "']==''"
                                                + "||window.parent.widget.preferences['" + up.name + "']=='change pls'";
                                }
                            }
                        }
                    }
                    if (js != "if(")
                    {
                        js = js + ")";
                        // pos still points just after "iGoogleInitAll();", so this check lands
                        // before the runOnLoadHandlers call inserted above. For prefs a and b the
                        // check reads as if(...['a']==''||...['a']=='change
                        // pls'||...['b']==''||...) followed by the click.
                        text = text.Substring(0, pos) + js + "document.getElementById('iGoogleSettingsButton').click();" 
                            + text.Substring(pos);
                    }

                    //write html file
                    File.WriteAllText(Path.Combine(locale.Folder, "iGoogle" + contentV.Key + "ModeContent.html"), text);
                }
            }

            //in some widgets exist none content section
            //or the view attribute is false set for all modes.
            //then we create an empty html file for this modes.

            //add directory
            if (locale.Dir == dirValues.rtl)
            {
                // Read by the page scripts after the message table, and written last in the
                // localisation file.
                locText = locText + "\r\niGoogleLocaleDirection=\"rtl\";";
            }
            else
            {
                locText = locText + "\r\niGoogleLocaleDirection=\"ltr\";";
            }

            //write locText           
            File.WriteAllText(Path.Combine(locale.Folder, "iGoogleLocaliseFile.js"), locText);
        }


        //function for writing new text in index.html file
        private string changeIndexHTML(string text, XmlDocument doc, XmlDocument newDoc)
        {

            //test if a default view is set
            bool defaultView = defaultViewSet(doc);

            //add content to decision block. the code which is decided when to put in which mode.
            String searchText = "iGoogleInitAll() {";
            // The decision block is inserted at the start of the body of the index's init
            // function. Each Content adds a test on the current mode that points the content
            // iframe at the right page.
            int pos = searchNextPos(text, searchText, 0);
            pos = pos + searchText.Length;
            if (pos > text.Length)
            {
                throw new Exception("Invalid iGoogleIndex.html file. Can´t find \"iGoogleLocaleDirection);\"");
            }
            string content = string.Empty;

            //in v2 and v3 exist more than one content element. depending on 
            //the attribute view, we need to check which content element is representative for which modes.
            //only two modes in a iGoogle gadget are possible: Home and Profile(for a gadget which means sidebar and canvas)
            //you can define the modes with the attribute view. The far most common cases in v3 gadgets 
            //are view=home, view=profile or view=home, view=home,profile, view=profile,home. or either of this with
            //some inconsistencies as default as a view value. We´ll have to convert it as commong as possible.
            foreach (XmlNode myContent in doc.GetElementsByTagName("Content"))
            {
                if (myContent.Attributes.GetNamedItem("view") != null
                && myContent.Attributes.GetNamedItem("view").Value != string.Empty)
                {
                    string[] views = myContent.Attributes.GetNamedItem("view").Value.ToLower().Replace(" ", "").Split(',');
                    if (anyValidViewWord(views) < views.Length)
                    {
                        int i = anyValidViewWord(views);
                        // The first valid view names the page that the iframe loads.
                        // buildLocalisedJSFile wrote the same content to every listed view, so
                        // pointing at the first one is enough. For example, view="profile,home"
                        // with no default view gives if(mode=="profile" || mode=="home" ||
                        // mode=="default") and loads iGoogleprofileModeContent.html.
                        content = content + "\r\nif(myWidgetModeGetter() == \"" + views[i] + "\"";
                        for (int k = i + 1; k < views.Length; k++)
                        {
                            if (validViewWord(views[k]))
                            {
                                content = content + " || myWidgetModeGetter() == \"" + views[k] + "\"";
                            }
                        }
                        if (!defaultView && views.Contains("home"))
                        {
                            content = content + " || myWidgetModeGetter() == \"default\"";
                        }
                        content = content + ") document.getElementById(\"iGoogleModeContent\").setAttribute(\"src\", \"iGoogle"
                            + views[i] + "ModeContent.html\");";
                    }
                }
                else
                {
                    //wenn kein default auftaucht als default setzen
                    // before the decisions for the views, so that they still choose their pages
                    content = "\r\n document.getElementById(\"iGoogleModeContent\").setAttribute(\"src\", \"iGoogledefaultModeContent.html\");" + content;
                }
            }
            text = text.Substring(0, pos) + content + text.Substring(pos);

            //add jsCompatibilityAPI
            searchText = "<title>iGoogleGadget</title>";
            pos = searchNextPos(text, searchText, 0);
            pos = pos + searchText.Length;
            // Calling jsCompatibilityAPI copies the shindig scripts and licences and edits them in
            // the work directory, so this line has file-system side effects beyond building the
            // head text.
            newHeadText = "\r\n" + jsCompatibilityAPI(newDoc)
                + "<script type=\"text/javascript\" src=\"iGoogleLocaliseFile.js\"></script>\r\n";
            // The index page itself gets only the widget-mode script. The full script set in
            // newHeadText goes into the mode pages.
            text = text.Substring(0, pos) + "<script type=\"text/javascript\" src=\"iGoogleWidgetMode.js\"></script>\r\n" + text.Substring(pos + 1);

            //adaptation for WAC
            int widthValue=widgetWidth;
            int heightValue = widgetHeight;
            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
            {
                widthValue -= 18;
            }
            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
            {
                heightValue -= 18;
            }

            //search for content iframe
            searchText = "id=\"iGoogleModeContent\"";
            pos = searchNextPos(text, searchText, 0);
            pos += searchText.Length;

            //set width and height
            text = text.Substring(0,pos) + " width=\"" + widthValue + "\" height=\"" + heightValue + "\" " + text.Substring(pos + 1);


            return text;
        }


        //create js array with messages for all languages
        private string JSMessagesDict(IGoogleGadgetLocale locale)
        {
            //result string
            string text = string.Empty;

            //create dictionary with key and value as message + escape all values
            Dictionary<string, string> newDictionary = new Dictionary<string, string>();

            if (allLocaleKeys != null)
            {
                // allLocaleKeys holds no duplicates, so Add cannot throw for a repeated key.
                foreach (string key in allLocaleKeys)
                {
                    //placing messages in dictionary
                    newDictionary.Add(key, localeKeyToVal(key, locale));
                }
            }

            text += "allMyLocalesMsgsDict={";
            bool first = true;
            foreach (KeyValuePair<string, string> pair in newDictionary)
            {
                if (!first)
                {
                    text = text + ",";
                }
                else
                {
                    first = false;
                }

                // Values are passed through JScript escape and keys are written as they are. For
                // example, key title with value "Hi there" becomes "title":"Hi%20there".
                text = text + "\"" + pair.Key + "\":\"" + Microsoft.JScript.GlobalObject.escape(pair.Value) + "\"";
            }
            // The table is handed to the prefs script, which is loaded earlier through
            // newHeadText.
            text += "};\r\ngadgets.Prefs.setMessages_(allMyLocalesMsgsDict);";

            return text;
        }


        //function for testing for valid and supported view words
        private bool validViewWord(string word)
        {
            // Exact, case-sensitive match. Callers lowercase and strip spaces before calling it.
            if (word == "home" || word == "canvas" || word == "default"
                || word == "profile" || word == "preview")
            {
                return true;
            }
            return false;
        }


        //function for testing with rvalidViewWord if any of the view words is supported
        private int anyValidViewWord(string[] words)
        {
            // Returns the index of the first supported word, or words.Length when none is
            // supported. For example, ["foo","home"] gives 1, and ["foo"] also gives 1, which
            // equals its length and therefore means "none".
            int i = 0;
            foreach (string w in words)
            {
                if (validViewWord(w))
                {
                    return i;
                }
                i++;
            }
            return i;
        }


        //function for testing if the default works
        private bool defaultViewSet(XmlDocument doc)
        {
            // Checks the raw view attribute as a case-sensitive substring, before any lowercasing.
            // Any value containing "default" counts as setting a default view.
            string defaultview = "default";
            foreach (XmlNode myContent in doc.GetElementsByTagName("Content"))
            {
                if (myContent.Attributes.GetNamedItem("view") != null
                    && myContent.Attributes.GetNamedItem("view").Value != string.Empty
                    && myContent.Attributes.GetNamedItem("view").Value.Contains(defaultview))
                {
                    return true;
                }
            }
            return false;
        }


        //function for converting direct inline content elements
        private string convertContent(string text, IGoogleGadgetLocale locale)
        {
            //replaceLocaleMsgs
            text = this.stringLocaleReplace(text, locale);

            //replaceBIDISubst
            text = this.bidiSubstReplace(text, locale);

            //replace moduleID substitution vars 
            text = text.Replace("__MODULE_ID__", moduleID.ToString());

            //rewrite scripts
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            // Empty elements are written out in closed form when the document is serialised back
            // to text.
            doc.OptionWriteEmptyNodes = true;
            doc.LoadHtml(text);
            HtmlAgilityPack.HtmlNode documentNode = doc.DocumentNode;
            var nodes = documentNode.SelectNodes("//script");
            if (nodes != null)
            {
                foreach (HtmlAgilityPack.HtmlNode jsNode in nodes)
                {
                    // Every script element is rebuilt before the document is serialised, so the
                    // content written to the page is the parsed and re-serialised HTML.
                    convertJSNode(jsNode, doc, locale);
                }
            }
            text = doc.DocumentNode.OuterHtml;

            //put settings page in in html
            if (settingsPageNecessary)
            {
                // The settings area is added to the serialised markup, after the script rewriting.
                text=addSettingsPage(text, locale);
            }

            return text;
        }


        //function for converting url content elements
        private string convertUrlContent(XmlNode myContent, IGoogleGadgetLocale locale)
        {
            //url iframe result string
            string text = string.Empty;

            //get url
            string urlstring = myContent.Attributes.GetNamedItem("href").Value;
            // Only the href is localised. The iframe src is set by script at runtime so that
            // current preference values can be appended.
            if (urlstring.Contains("__MSG_"))
            {
                urlstring = this.stringLocaleReplace(urlstring, locale);
            }

            //adaptation for WAC
            int widthValue = widgetWidth;
            int heightValue = widgetHeight;
            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
            {
                widthValue -= 18;
            }
            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
            {
                heightValue -= 18;
            }

            //converting urlstring & adding urlparams
            text = "<iframe id=\"iGoogleUrlIFrame\" frameborder=\"0\" width=\"" + widthValue 
                + "\" height=\"" + heightValue + "\" src=\"\"></iframe>";

            // Each pref with a urlparam becomes a query parameter whose value is read at runtime.
            // For example, prefs zip (urlparam z) and city (urlparam c) on page.html produce
            // "page.html?z="+window.parent.widget.preferences['zip']+"&c="+window.parent.widget.preferences['city']+"".
            text = text + "<script type=\"text/javascript\">document.getElementById(\"iGoogleUrlIFrame\").setAttribute(\"src\", ";
            text = text + "\"" + urlstring;
            if (allUserprefs != null)
            {
                bool first = true;
                foreach (IGoogleGadgetUserPref up in allUserprefs)
                {
                    if (up.urlparam != string.Empty)
                    {
                        if (first)
                        {
                            text = text + "?"; first = false;
                        }
                        else
                        {
                            text = text + "&";
                        }
                        text = text + up.urlparam + "=";
                        // The quotes close and reopen the JavaScript string literal, so the
                        // preference value is joined into the URL when the script runs, not at
                        // conversion time.
                        text = text + "\"+window.parent.widget.preferences['" + up.name + "']+\"";
                    }
                }
            }
            text = text + "\"";
            text = text + ");</script>";

            //put settings page in in html
            if (settingsPageNecessary)
            {
                text = addSettingsPage(text, locale);
            }

            return text;
        }


        //map file on new element
        internal string copyFiles(XmlDocument doc, string elemName, string attrName)
        {
            // Returns an empty string when the element, the attribute or its value is missing.
            // Otherwise it returns the downloaded file's name, meaning the last segment after '/'.
            if (doc.GetElementsByTagName(elemName).Count < 1
                || doc.GetElementsByTagName(elemName)[0].Attributes.GetNamedItem(attrName) == null
                || doc.GetElementsByTagName(elemName)[0].Attributes.GetNamedItem(attrName).Value == string.Empty)
            {
                return string.Empty;
            }
            string downloadPath = doc.GetElementsByTagName(elemName)[0].Attributes.GetNamedItem(attrName).Value;
            string value = string.Empty;
            // For a localised path, the file name is taken from the default locale's resolved URL
            // and reused in every locale folder. For example, if the default resolves to
            // img/shot_en.png, the German file is also saved as shot_en.png in the de folder, so a
            // single name in config.xml fits all locales.
            if (downloadPath.Contains("__MSG_"))
            {
                //copy default value
                string tempV = this.stringLocaleReplace(downloadPath, defaultLocale);
                value = tempV.Split('/')[tempV.Split('/').Length - 1];
                if (!downloadFileIG(tempV, Path.Combine(defaultLocale.Folder, value)))
                {
                    // Any failed download aborts with the URL that failed.
                    throw new Exception(downloadErrorText + tempV);
                }

                //copy all other locales
                foreach (IGoogleGadgetLocale locale in allLocales)
                {
                    tempV = this.stringLocaleReplace(downloadPath, locale);
                    if (!downloadFileIG(tempV, Path.Combine(locale.Folder, value)))
                    {
                        throw new Exception(downloadErrorText + tempV);
                    }
                }
            }
            else
            {
                value = downloadPath.Split('/')[downloadPath.Split('/').Length - 1];
                // A non-localised path is downloaded once, into the default locale's folder only.
                if (!downloadFileIG(downloadPath, Path.Combine(defaultLocale.Folder, value)))
                {
                    throw new Exception(downloadErrorText + downloadPath);
                }
            }

            return value;
        }


        //merge file from content element
        internal string copyFiles(XmlDocument doc, string elemName)
        {
            // Same as the attribute version, but the path comes from the element's first text
            // child. An element whose first child is not text is treated as absent.
            if (doc.GetElementsByTagName(elemName).Count < 1
                || doc.GetElementsByTagName(elemName)[0].FirstChild.NodeType!=XmlNodeType.Text
                || doc.GetElementsByTagName(elemName)[0].FirstChild.Value == string.Empty)
            {
                return string.Empty;
            }
            string downloadPath = doc.GetElementsByTagName(elemName)[0].FirstChild.Value;
            string value = string.Empty;
            
            if (downloadPath.Contains("__MSG_"))
            {
                //copy default value
                string tempV = this.stringLocaleReplace(downloadPath, defaultLocale);
                value = tempV.Split('/')[tempV.Split('/').Length - 1];
                if (!downloadFileIG(tempV, Path.Combine(defaultLocale.Folder, value)))
                {
                    throw new Exception(downloadErrorText + tempV);
                }

                //copy all other locales
                foreach (IGoogleGadgetLocale locale in allLocales)
                {
                    tempV = this.stringLocaleReplace(downloadPath, locale);
                    if (!downloadFileIG(tempV, Path.Combine(locale.Folder, value)))
                    {
                        throw new Exception(downloadErrorText + tempV);
                    }
                }
            }
            else
            {
                value = downloadPath.Split('/')[downloadPath.Split('/').Length - 1];
                if (!downloadFileIG(downloadPath, Path.Combine(defaultLocale.Folder, value)))
                {
                    throw new Exception(downloadErrorText + downloadPath);
                }
            }

            return value;
        }


        //functions for gadget-xml extension
        private void screenshotAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            try
            {
                // copyFiles downloads the screenshot. Its returned file name becomes the src of an
                // ig:screenshot element appended to the widget root.
                if (copyFiles(oldDoc, "ModulePrefs", "screenshot") != string.Empty)
                {
                    string value = copyFiles(oldDoc, "ModulePrefs", "screenshot");
                    if (!nsExtension)
                    {
                        this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                        nsExtension = true;
                    }
                    XmlNode node = doc.GetElementsByTagName("widget")[0];
                    Dictionary<string, string> attributes = new Dictionary<string, string>();
                    attributes.Add("src", value);
                    this.addElem(ref doc, node, "screenshot", igPropExNS, namespacePrefix, attributes, string.Empty);
                }
            }
            catch (Exception e)
            {
                if (!silentmode)
                {
                    throw e;
                }
            }
        }


        /// <summary>
        /// Adds the author's location as a namespaced attribute on the author element, creating
        /// that element under widget if the config has none yet.
        /// </summary>
        private void authorLocationAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            //get needed information            
            if (oldDoc.GetElementsByTagName("ModulePrefs").Count > 0
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_location")!=null
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_location").Value!=string.Empty)
            {
                //add namespace attribute in decleration of extension
                if (!nsExtension)
                {
                    this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                    nsExtension = true;
                }

                //add author element
                XmlNode node;
                // The author element may already come from the widget config or from an earlier
                // author step. Creating it only when missing keeps a single author element.
                if (doc.GetElementsByTagName("author").Count < 1)
                {
                    node = doc.GetElementsByTagName("widget")[0];
                    this.addElem(ref doc, node, "author", string.Empty, string.Empty, null);
                }

                string locationValue = oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_location").Value;
                if (locationValue.Contains("__MSG_"))
                {
                    // Resolved with the default locale only, because the author element carries
                    // one value for all languages.
                    locationValue = this.stringLocaleReplace(locationValue, defaultLocale);
                }

                //add attribute in author element
                this.addAttr(ref doc, "author", "location",                                    
                    locationValue, igPropExNS);
            }
        }


        /// <summary>
        /// Same pattern as the location step, for the author's affiliation.
        /// </summary>
        private void authorAffiliationAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            //get needed information
            if (oldDoc.GetElementsByTagName("ModulePrefs").Count > 0
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_affiliation") != null
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_affiliation").Value != string.Empty)
            {
                //add namespace attribute in decleration of extension
                if (!nsExtension)
                {
                    this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                    nsExtension = true;
                }

                //add author element
                XmlNode node;
                if (doc.GetElementsByTagName("author").Count < 1)
                {
                    node = doc.GetElementsByTagName("widget")[0];
                    this.addElem(ref doc, node, "author", string.Empty, string.Empty, null);
                }

                string affiliationValue = oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_affiliation").Value;
                if (affiliationValue.Contains("__MSG_"))
                {
                    affiliationValue = this.stringLocaleReplace(affiliationValue, defaultLocale);
                }

                this.addAttr(ref doc, "author", "affiliation",
                    affiliationValue, igPropExNS);
            }
        }


        /// <summary>
        /// Same pattern, for the author photo. Only the value is stored; unlike the screenshot,
        /// nothing is downloaded.
        /// </summary>
        private void authorPhotoAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            //get needed information
            if (oldDoc.GetElementsByTagName("ModulePrefs").Count > 0
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_photo") != null
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_photo").Value != string.Empty)
            {
                //add namespace attribute in decleration of extension
                if (!nsExtension)
                {
                    this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                    nsExtension = true;
                }

                //add author element
                XmlNode node;
                if (doc.GetElementsByTagName("author").Count < 1)
                {
                    node = doc.GetElementsByTagName("widget")[0];
                    this.addElem(ref doc, node, "author", string.Empty, string.Empty, null);
                }

                string photoValue = oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_photo").Value;
                if (photoValue.Contains("__MSG_"))
                {
                    photoValue = this.stringLocaleReplace(photoValue, defaultLocale);
                }

                this.addAttr(ref doc, "author", "photo",
                    photoValue, igPropExNS);
            }
        }


        /// <summary>
        /// Same pattern, for the author's about-me text.
        /// </summary>
        private void authorAboutmeAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            //get needed information
            if (oldDoc.GetElementsByTagName("ModulePrefs").Count > 0
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_aboutme") != null
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_aboutme").Value != string.Empty)
            {
                //add namespace attribute in decleration of extension
                if (!nsExtension)
                {
                    this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                    nsExtension = true;
                }

                //add author element
                XmlNode node;
                if (doc.GetElementsByTagName("author").Count < 1)
                {
                    node = doc.GetElementsByTagName("widget")[0];
                    this.addElem(ref doc, node, "author", string.Empty, string.Empty, null);
                }

                string aboutmeValue = oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_aboutme").Value;
                if (aboutmeValue.Contains("__MSG_"))
                {
                    aboutmeValue = this.stringLocaleReplace(aboutmeValue, defaultLocale);
                }

                this.addAttr(ref doc, "author", "aboutme",
                    aboutmeValue, igPropExNS);
            }
        }


        /// <summary>
        /// Same pattern, for the author's quote.
        /// </summary>
        private void authorQuoteAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            //get needed information
            if (oldDoc.GetElementsByTagName("ModulePrefs").Count > 0
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_quote") != null
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_quote").Value != string.Empty)
            {
                //add namespace attribute in decleration of extension
                if (!nsExtension)
                {
                    this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                    nsExtension = true;
                }

                //add author element
                XmlNode node;
                if (doc.GetElementsByTagName("author").Count < 1)
                {
                    node = doc.GetElementsByTagName("widget")[0];
                    this.addElem(ref doc, node, "author", string.Empty, string.Empty, null);
                }

                string quoteValue = oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("author_quote").Value;
                if (quoteValue.Contains("__MSG_"))
                {
                    quoteValue = this.stringLocaleReplace(quoteValue, defaultLocale);
                }

                this.addAttr(ref doc, "author", "quote",
                    quoteValue, igPropExNS);
            }
        }


        /// <summary>
        /// Adds a url attribute to every name element of the config. A localised value is resolved
        /// separately for each name according to its xml:lang; a plain value is copied to all
        /// names.
        /// </summary>
        private void titleUrlAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            //get needed information
            if (oldDoc.GetElementsByTagName("ModulePrefs").Count > 0
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("title_url") != null
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("title_url").Value != string.Empty)
            {
                //add namespace attribute in decleration of extension
                if (!nsExtension)
                {
                    this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                    nsExtension = true;
                }
                
                //copy all available values
                string tempURL = oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("title_url").Value;
                if (tempURL.Contains("__MSG_"))
                {
                    //for all available locales
                    foreach (XmlNode myElement in doc.GetElementsByTagName("name"))
                    {
                        string myLang = string.Empty;
                        string myCountry=string.Empty;
                        if (myElement.Attributes.GetNamedItem("xml:lang") == null
                            || myElement.Attributes.GetNamedItem("xml:lang").Value == string.Empty)
                        {
                            // A name without xml:lang takes the default locale's value.
                            myLang = "ALL";
                        }
                        else
                        {
                            //if element exists for lang and count
                            //if element only exists for lang
                            //if element only exists for lang dialect                            
                            bool exists = false;
                            // An xml:lang that equals some locale's language is used as the
                            // language, and the country stays empty. Otherwise the last '-' part
                            // is taken as the country and the rest as the language; for example,
                            // "de-AT" gives country AT and language de.
                            foreach (IGoogleGadgetLocale locale in allLocales)
                            {
                                if (locale.Lang == myElement.Attributes.GetNamedItem("xml:lang").Value)
                                {
                                    myLang = myElement.Attributes.GetNamedItem("xml:lang").Value;
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists)
                            {
                                myCountry = myElement.Attributes.GetNamedItem("xml:lang").Value.Split('-')[myElement.Attributes.GetNamedItem("xml:lang").Value.Split('-').Length - 1];
                                myLang = myElement.Attributes.GetNamedItem("xml:lang").Value.Remove(myElement.Attributes.GetNamedItem("xml:lang").Value.Length - (myCountry.Length + 1));
                            }
                        }

                        //matching locale for lang
                        string myValue=string.Empty;
                        if (myLang == "ALL")
                        {
                            myValue = this.stringLocaleReplace(tempURL, defaultLocale);
                        }
                        else
                        {
                            // Among locales with that language, the last one whose country
                            // matches, or any one when the country is empty or ALL, sets the
                            // value. If none matches, an empty url attribute is written.
                            foreach (IGoogleGadgetLocale locale in allLocales)
                            {
                                if (myLang == locale.Lang)
                                {
                                    if (myCountry == locale.Country || myCountry == string.Empty || myCountry == "ALL")
                                    {
                                        myValue = this.stringLocaleReplace(tempURL, locale);
                                    }                                    
                                }
                            }
                        }

                        //expanding element
                        this.addAttr(ref doc, myElement, "url", myValue, igPropExNS);
                    }
                }
                else
                {
                    //expanding element
                    foreach (XmlNode myElement in doc.GetElementsByTagName("name"))
                    {
                        this.addAttr(ref doc, myElement, "url", tempURL, igPropExNS);
                    }
                }
            }
        }


        /// <summary>
        /// Same locale-matching logic as titleUrlAttrEx, storing the directory title in a
        /// namespaced directory attribute on each name element.
        /// </summary>
        private void directoryTitleAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            //get needed information
            if (oldDoc.GetElementsByTagName("ModulePrefs").Count > 0
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("directory_title") != null
                && oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("directory_title").Value != string.Empty)
            {
                //add namespace attribute in decleration of extension
                if (!nsExtension)
                {
                    this.addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, igPropExNS);
                    nsExtension = true;
                }

                //copy all available values
                string tempTitle = oldDoc.GetElementsByTagName("ModulePrefs")[0].Attributes.GetNamedItem("directory_title").Value;
                if (tempTitle.Contains("__MSG_"))
                {
                    //for all available locales
                    foreach (XmlNode myElement in doc.GetElementsByTagName("name"))
                    {
                        string myLang = string.Empty;
                        string myCountry = string.Empty;
                        if (myElement.Attributes.GetNamedItem("xml:lang") == null
                        || myElement.Attributes.GetNamedItem("xml:lang").Value == string.Empty)
                        {
                            myLang = "ALL";
                        }
                        else
                        {
                            //if element exists for lang and count
                            //if element only exists for lang
                            //if element only exists for lang dialect       
                            bool exists = false;
                            foreach (IGoogleGadgetLocale locale in allLocales)
                            {
                                if (locale.Lang == myElement.Attributes.GetNamedItem("xml:lang").Value)
                                {
                                    myLang = myElement.Attributes.GetNamedItem("xml:lang").Value;
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists)
                            {
                                myCountry = myElement.Attributes.GetNamedItem("xml:lang").Value.Split('-')[myElement.Attributes.GetNamedItem("xml:lang").Value.Split('-').Length - 1];
                                myLang = myElement.Attributes.GetNamedItem("xml:lang").Value.Remove(myElement.Attributes.GetNamedItem("xml:lang").Value.Length - (myCountry.Length + 1));
                            }
                        }

                        //matching locale for lang
                        string myValue = string.Empty;
                        if (myLang == "ALL")
                        {
                            myValue = this.stringLocaleReplace(tempTitle, defaultLocale);
                        }
                        else
                        {
                            foreach (IGoogleGadgetLocale locale in allLocales)
                            {
                                if (myLang == locale.Lang)
                                {
                                    if (myCountry == locale.Country || myCountry == string.Empty || myCountry == "ALL")
                                    {
                                        myValue = this.stringLocaleReplace(tempTitle, locale);
                                    }
                                }
                            }
                        }

                        //expanding element
                        this.addAttr(ref doc, myElement, "directory", myValue, igPropExNS);
                    }
                }
                else
                {
                    //expanding element
                    foreach (XmlNode myElement in doc.GetElementsByTagName("name"))
                    {
                        this.addAttr(ref doc, myElement, "directory", tempTitle, igPropExNS);
                    }
                }
            }
        }


        //converting javascript in nodes
        private void convertJSNode(HtmlAgilityPack.HtmlNode jsNode, HtmlAgilityPack.HtmlDocument htmlFile, IGoogleGadgetLocale locale)
        {
            //get node innertext
            string jsNodeText = jsNode.InnerText;

            //add text node in script tags
            HtmlAgilityPack.HtmlTextNode textNode = htmlFile.CreateTextNode(jsNodeText);
            // The script's first child is replaced by a plain text node holding the element's
            // inner text.
            jsNode.ReplaceChild(textNode, jsNode.FirstChild);
        }


        //function for testing for usersettings page necessity
        private bool settingsPageNecessaryTest(XmlDocument doc)
        {
            // A settings page is needed as soon as one UserPref has no datatype or a datatype
            // other than hidden. For example, a gadget whose prefs are all hidden, or that has no
            // prefs, gets no settings page.
            if (doc.GetElementsByTagName("UserPref").Count > 0)
            {
                foreach (XmlNode xmluserpref in doc.GetElementsByTagName("UserPref"))
                {
                    if (xmluserpref.Attributes.GetNamedItem("datatype") == null)
                    {
                        return true;
                    }
                    else if (xmluserpref.Attributes.GetNamedItem("datatype").Value != "hidden")
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        //function for adding a settings page for usersetting capability
        private string addSettingsPage(string text, IGoogleGadgetLocale locale)
        {
            //create js button image and js pages for usersettings

            //create user settings area

            //create button for showing function, when necessary
            //don´t show at all if userprefs are availabe and not equal null or empty
            //only if kind of text isn´t hidden

            String sSA = "<div style=\"background-color:#F5F5F5\"><form name=\"iGoogleSettingsAreaForm\" />";
            // Builds three pieces of script: the form markup (sSA), the code that fills the form
            // from stored preferences (setJSSA) and the code that saves the form back (jsSACond).
            // The button click injects and runs the first two.
            String jsSA = string.Empty;
            string setJSSA = string.Empty;
            string jsSACond = string.Empty;//write Settings
            string ifbegin = string.Empty;
            string ifend = string.Empty;

            //settings page is only closed if all required settings are set
            bool first = true;
            // Save and Cancel close the area only when every required pref is non-empty (and, with
            // WookieAdaptation, not 'change pls'). With one required pref zip, the guard is
            // if(window.parent.widget.preferences['zip']!=''){ ... }. With no required prefs the
            // guard is empty and both buttons always close the area.
            foreach (IGoogleGadgetUserPref up in allUserprefs)
            {
                if (up.required)
                {
                    if (first)
                    {
                        first = false;
                        ifbegin = ifbegin + "if(window.parent.widget.preferences['" + up.name + "']!=''";
                    }
                    else
                    {
                        ifbegin = ifbegin + " && window.parent.widget.preferences['" + up.name + "']!=''";
                    }
                    if (Properties.Settings.Default.WookieAdaptation)
                    {
                        ifbegin=ifbegin + " && window.parent.widget.preferences['" + up.name
                            + "']!='change pls'";
                    }
                }
            }
            if (!first)
            {
                ifbegin += "){";
                ifend = "}";
            }
          
            //first adding a text entry for all available userprefs
            //and adding callback functions
            string thisName;
            // Display names are localised per locale, so each locale folder gets its own labels.
            for (int i = 0; i < allUserprefs.Count; i++)
            {
                thisName = allUserprefs[i].display_name;
                if (thisName.Contains("__MSG_"))
                {
                    thisName = stringLocaleReplace(thisName, locale);
                }
                switch (allUserprefs[i].datatype)
                {
                    // String and list prefs both use a plain text field that is loaded from and
                    // saved to the preference of the same name.
                    case iGoogleUserPrefType.upstring:
                        sSA = sSA + thisName + ": <input type=\"text\" name=\"" + allUserprefs[i].name;
                        sSA = sSA + "\" value=\"\" /><br />";
                        setJSSA = setJSSA + "document.forms[\"iGoogleSettingsAreaForm\"][\"" + allUserprefs[i].name + "\"].value=";
                        setJSSA = setJSSA + "window.parent.widget.preferences[\"" + allUserprefs[i].name + "\"];";
                        jsSACond = jsSACond + "window.parent.widget.preferences.setItem('" + allUserprefs[i].name + "', ";
                        jsSACond = jsSACond + "document.forms['iGoogleSettingsAreaForm']['" + allUserprefs[i].name + "'].value);";
                        break;
                    case iGoogleUserPrefType.uplist:
                        sSA = sSA + thisName + ": <input type=\"text\" name=\"" + allUserprefs[i].name;
                        sSA = sSA + "\" value=\"\" /><br />";
                        setJSSA = setJSSA + "document.forms[\"iGoogleSettingsAreaForm\"][\"" + allUserprefs[i].name+ "\"].value=";
                        setJSSA = setJSSA + "window.parent.widget.preferences[\"" + allUserprefs[i].name + "\"];";
                        jsSACond = jsSACond + "window.parent.widget.preferences.setItem('" + allUserprefs[i].name + "', ";
                        jsSACond = jsSACond + "document.forms['iGoogleSettingsAreaForm']['" + allUserprefs[i].name + "'].value);";
                        break;
                    // A checkbox is stored as the strings 'true' and 'false'. It is shown checked
                    // only when the stored value is exactly "true".
                    case iGoogleUserPrefType.upbool:
                        sSA = sSA + thisName + ": <input type=\"checkbox\" name=\"" + allUserprefs[i].name;
                        sSA = sSA + "\" value=\"true\" /><br />";
                        setJSSA = setJSSA + "if(window.parent.widget.preferences[\"" + allUserprefs[i].name + "\"]==\"true\")";
                        setJSSA = setJSSA + "document.forms[\"iGoogleSettingsAreaForm\"][\"" + allUserprefs[i].name + "\"].checked=true;";
                        setJSSA = setJSSA + "else document.forms[\"iGoogleSettingsAreaForm\"][\"" + allUserprefs[i].name + "\"].checked=false;";
                        jsSACond = jsSACond + "if(document.forms['iGoogleSettingsAreaForm']['" + allUserprefs[i].name + "'].checked == true)";
                        jsSACond = jsSACond + "window.parent.widget.preferences.setItem('" + allUserprefs[i].name + "', 'true');";
                        jsSACond = jsSACond + "else window.parent.widget.preferences.setItem('" + allUserprefs[i].name + "', 'false');";

                        break;
                    // Option values are the enum keys and the labels are the localised display
                    // values. A loop selects the option whose value equals the stored preference.
                    // Any datatype not matched by these four cases adds no field.
                    case iGoogleUserPrefType.upenum:
                        sSA = sSA + thisName + ": <select name=\"" + allUserprefs[i].name + "\">";
                        foreach (KeyValuePair<string, string> pair in allUserprefs[i].enumvalues)
                        {
                            string value = pair.Value;
                            if (pair.Value.Contains("__MSG_"))
                            {
                                value = stringLocaleReplace(value, locale);
                            }
                            sSA = sSA + "<option value=\"" + pair.Key + "\">" + value + "</option>";
                        }
                        sSA = sSA + "</select><br />";
                        setJSSA = setJSSA + "for(iGOptionCounter = 0; iGOptionCounter<" + allUserprefs[i].enumvalues.Count + "; iGOptionCounter++){";
                        setJSSA = setJSSA + "if(window.parent.widget.preferences[\"" + allUserprefs[i].name + "\"]==";
                        setJSSA = setJSSA + "document.forms[\"iGoogleSettingsAreaForm\"][\"" + allUserprefs[i].name + "\"].options[iGOptionCounter].value)";
                        setJSSA = setJSSA + "document.forms[\"iGoogleSettingsAreaForm\"][\"" + allUserprefs[i].name + "\"].options[iGOptionCounter].selected=true;}";                                               
                        jsSACond = jsSACond + "window.parent.widget.preferences.setItem('" + allUserprefs[i].name + "', ";
                        jsSACond = jsSACond + "document.forms['iGoogleSettingsAreaForm']['" + allUserprefs[i].name + "'].options";
                        jsSACond = jsSACond + "[document.forms['iGoogleSettingsAreaForm']['" + allUserprefs[i].name + "'].selectedIndex].value);";
                        break;
                }
            }

            //escaping required js code
            setJSSA = Microsoft.JScript.GlobalObject.escape(setJSSA);

            //add save button content
            sSA = sSA + "<input style=\"font-weight: bold; border: 1px solid #3079ED; border-radius: 2px 2px 2px 2px; color: #FFFFFF; background-color: #4D90FE;\""
                + "type=\"button\" value=\"Save\" onclick=\"" + jsSACond + ifbegin + "document.getElementById('iGoogleSettingsArea').innerHTML='';"
                + "window.parent.iGoogleInitAll();" + ifend + "\">"
                + "<input style=\"font-weight: bold; border: 1px solid rgba(0, 0, 0, 0.1); border-radius: 2px 2px 2px 2px; color: #555555; margin-left: 5px;\""
                + " type=\"button\" onclick=\"" + ifbegin + "document.getElementById('iGoogleSettingsArea').innerHTML='';" + ifend + "\" value=\"Cancel\" /></form></div>";

            //escaping string
            sSA = Microsoft.JScript.GlobalObject.escape(sSA);

            //adding to text            
            jsSA = "document.getElementById('iGoogleSettingsArea').innerHTML=unescape('" + sSA + "');";
            // The click handler writes the unescaped form into the settings area, then runs the
            // fill-in code so the form shows the current values.
            jsSA = jsSA + "eval(unescape('" + setJSSA + "'));";//function when loading
            text = "<div id=\"iGoogleSettingsArea\"></div>" + text;            
            // The settings button sits in the top-right corner and stays hidden until the pointer
            // is over its area. buildLocalisedJSFile clicks it through its id to open the page
            // automatically.
            text = text + "<style type=\"text/css\">#iGoogleSettingsButtonArea{position:absolute; top:10px; right:10px; height:20px; width:20px; z-index:1}"
                + "#iGoogleSettingsButton{visibility:hidden}</style>"
                + "<div id=\"iGoogleSettingsButtonArea\" onmouseover=\"document.getElementById('iGoogleSettingsButton').style.visibility='visible';\" onmouseout=\"document.getElementById('iGoogleSettingsButton').style.visibility='hidden';\">"
                + "<div id=\"iGoogleSettingsButton\" onclick=\"" + jsSA + "\">"
                + "<img width=\"20px\" src=\"iGoogleSettingsButton.png\"/></div></div>";

            return text;
        }

        
        //function for copying and converting lincens files
        private void addShindigLicensFiles()
        {
            // Runs only before the first script set has been produced. Creating
            // shindig/licensFiles also creates the shindig folder that copyAndSetShindigJS copies
            // into, so this must run before any script is copied.
            if (addShindigFirstRun)
            {
                if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "apacheShindigFeatures", "appended-resources", "META-INF", "LICENSE"))
                    || !File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "apacheShindigFeatures", "appended-resources", "META-INF", "NOTICE")))
                {
                    throw new Exception("Can´t find the necessary shindig licens files. " +
                        "Please check that the program settings are right and the LICENS and the NOTICE files"
                        + " exists in \\apacheShindigFeatures\\appended-resources\\META-INF\\.");
                }

                //add licens and notice files
                Directory.CreateDirectory(Path.Combine(myWorkDir, "shindig", "licensFiles"));
                File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "apacheShindigFeatures", "appended-resources", "META-INF", "LICENSE"),
                    Path.Combine(myWorkDir, "shindig", "licensFiles", "LICENSE"));
                File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "apacheShindigFeatures", "appended-resources", "META-INF", "NOTICE"),
                    Path.Combine(myWorkDir, "shindig", "licensFiles", "NOTICE"));
            }
        }


        //function for copying a gadget js file and returning the correct script tag
        private string copyAndSetShindigJS(string name)
        {
            //copy shindig js file
            if (addShindigFirstRun && !File.Exists(Path.Combine(myWorkDir, "shindig", name)))
            {
                // Files are copied only on the first run and only when not already present in the
                // work directory. The returned tag always uses the relative shindig/ path.
                if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "apacheShindigFeatures",
                    name)))
                {
                    throw new Exception("Can´t find the necessary " + name + " file. " +
                        "Please check that the program settings are right and the shindig file"
                        + " exists in \\apacheShindigFeatures\\.");
                }
                File.Copy(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "apacheShindigFeatures", name),
                    Path.Combine(myWorkDir, "shindig", name));
            }
            return "<script type=\"text/javascript\" src=\"shindig/" + name + "\"></script>\n";
        }


        //function for including needed js files
        private string jsCompatibilityAPI(XmlDocument newDoc)
        {
            // The order of the script tags is the load order in the page, so base scripts come
            // before the scripts that use them. Each modify call follows the copy of the file it
            // edits because it reads that file from the work directory.
            string jsPath = "<script type=\"text/javascript\" src=\"iGoogleWidgetMode.js\"></script>\r\n";

            addShindigLicensFiles();

            jsPath += copyAndSetShindigJS("globals.js");
            jsPath += copyAndSetShindigJS("config.js");
            jsPath += copyAndSetShindigJS("log.js");
            jsPath += copyAndSetShindigJS("html-sanitizer-minified.js");
            jsPath += copyAndSetShindigJS("util.js");
            modifyUtilJS();
            jsPath += copyAndSetShindigJS("string.js");
            jsPath += copyAndSetShindigJS("base.js");     
            jsPath += copyAndSetShindigJS("onload.js");
            jsPath += copyAndSetShindigJS("event.js");            
            jsPath += copyAndSetShindigJS("dom.js");
            jsPath += copyAndSetShindigJS("urlparams.js");
            jsPath += copyAndSetShindigJS("prefs.js");
            modifyPrefsJS();
            jsPath += copyAndSetShindigJS("json-jsimpl.js");
            jsPath += copyAndSetShindigJS("json-native.js");
            jsPath += copyAndSetShindigJS("json-flatten.js");
            jsPath += copyAndSetShindigJS("io.js");
            modifyIOJS();
            jsPath += copyAndSetShindigJS("dynamic-size-util.js");
            jsPath += copyAndSetShindigJS("legacy.js");
            if (Galnodex.Colorado.Properties.Settings.Default.RemoveIGAnalytics)
            {
                modifyLegacyJS();
            }

            //add needed features
            foreach (IGoogleGadgetFeature feature in allFeatures)
            {
                // Known features add their scripts; locked-domain needs no script. Other features
                // matter only when required and only on the first run; optional unknown features
                // are ignored.
                switch (feature.Name)
                {
                    case "minimessage":
                        jsPath += copyAndSetShindigJS("minimessage.js");
                        break;
                    case "setprefs":
                        jsPath += copyAndSetShindigJS("setprefs.js");
                        break;
                    case "tabs":
                        jsPath += copyAndSetShindigJS("tabs.js");
                        break;
                    case "flash":
                        jsPath += copyAndSetShindigJS("flash.js");
                        modifyFlashJS();
                        break;
                    case "skins":
                        jsPath += copyAndSetShindigJS("skins.js");
                        break;
                    case "views":
                        jsPath += copyAndSetShindigJS("views.js");
                        break;
                    case "dynamic-height":
                        jsPath += copyAndSetShindigJS("dynamic-height.js");
                        jsPath += copyAndSetShindigJS("dynamic-height-height.js");
                        break;
                    case "dynamic-width":
                        jsPath += copyAndSetShindigJS("dynamic-width.js");
                        jsPath += copyAndSetShindigJS("dynamic-width-width.js");
                        break;
                    case "settitle":
                        jsPath += copyAndSetShindigJS("settitle.js");
                        break;
                    case "locked-domain":
                        break;
                    default:
                        if(feature.Required && addShindigFirstRun){
                            // With RemoveIGAnalytics set, the analytics features are accepted
                            // silently, because modifyLegacyJS supplies empty stubs for their
                            // functions.
                            if (((feature.Name == "analytics") || (feature.Name == "com.google.gadgets.analytics"))
                                && Galnodex.Colorado.Properties.Settings.Default.RemoveIGAnalytics)
                            {
                                //no warning for iGoogleanalytics if direction is set
                            }
                            else
                            {
                                if (silentmode)
                                {
                                    throw new Exception("The widget converter don´t support the feature " + feature.Name + " at the moment.");
                                }
                                else
                                {
                                    RequestForm form = new RequestForm("The widget converter don´t support the feature " + feature.Name + " at the moment. If you want to "
                                        + "abord the conversion please enter \"abord\" or click the close button. "
                                        + "If you want to continue the conversion please enter the valid url (name) for the feature.", string.Empty, "http://example.org/w3c-widget/features/" + feature.Name);
                                    form.ShowDialog();
                                    if (!form.abord)
                                    {
                                        // Typing abord, or closing the dialog, ends the
                                        // conversion. Any other answer is taken as a feature name
                                        // and added as a feature element to the widget root of the
                                        // config document.
                                        if (form.returnvalue.Trim() == "abord")
                                        {
                                            throw new Exception("Widget conversion aborded.");
                                        }
                                        else
                                        {                                            
                                            System.Xml.XmlElement feat = newDoc.CreateElement("feature");
                                            System.Xml.XmlAttribute featAtt = newDoc.CreateAttribute("name");
                                            featAtt.Value=form.returnvalue;
                                            feat.Attributes.SetNamedItem(featAtt);
                                            newDoc.GetElementsByTagName("widget")[0].AppendChild(feat);
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("Widget conversion aborded.");
                                    }
                                }
                            }
                        }
                        break;
                }
            }            

            jsPath += "<script type=\"text/javascript\">gadgets.config.init({";

            if (!File.Exists(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "shindigConfigurationData.js")))
            {
                throw new Exception("Can´t find the necessary shindigConfigurationData.js file. " +
                    "Please check that the program settings are right and shindigConfigurationData.js exists.");
            }
            // The configuration file's text is placed between the braces of the init call, so it
            // must hold only the body of a script object.
            jsPath += File.ReadAllText(Path.Combine(Galnodex.Colorado.Properties.Settings.Default.IncludeDir, "shindigConfigurationData.js"));

            jsPath += "});</script>\r\n";
            // From now on, repeated calls return script tags without copying files or prompting
            // for features.
            addShindigFirstRun = false;

            return jsPath;
        }


        //override wanted functions because of moduleID and proxy functionality
        void modifyIOJS()
        {
            // Replaces the proxy placeholder in io.js. With WookieAdaptation, requests go through
            // the parent widget's proxify; otherwise the URL is used directly.
            string text = File.ReadAllText(Path.Combine(myWorkDir, "shindig", "io.js"));
            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
            {
                text = text.Replace("__IG_Comp_proxy__", "var proxyUrl = window.parent.widget.proxify(url);");
            }
            else
            {
                text = text.Replace("__IG_Comp_proxy__", "var proxyUrl = url;");
            }
            File.WriteAllText(Path.Combine(myWorkDir, "shindig", "io.js"), text);
        }
        void modifyFlashJS()
        {
            // With WookieAdaptation, only absolute http, https or ftp SWF URLs are proxied.
            // Otherwise the placeholder is removed and the URL is left alone.
            string text = File.ReadAllText(Path.Combine(myWorkDir, "shindig", "flash.js"));
            if (Galnodex.Colorado.Properties.Settings.Default.WookieAdaptation)
            {
                text = text.Replace("__IG_Comp_proxy__", "var lparts=swfUrl.split('/');\r\n"
                    + "if (/http:|https:|ftp:/.test(lparts[0])) swfUrl = widget.proxify(url);");
            }
            else
            {
                text = text.Replace("__IG_Comp_proxy__", "");
            }
            File.WriteAllText(Path.Combine(myWorkDir, "shindig", "flash.js"), text);
        }
        void modifyUtilJS()
        {
            // Fills util.js with a table of supported or required features and their parameters.
            // For example, tabs with param a=1 gives features['tabs']={'a': '1'}; and
            // dynamic-height without params gives features['dynamic-height']=null;.
            string text = File.ReadAllText(Path.Combine(myWorkDir, "shindig", "util.js"));
            string features = "";

            //adding features
            foreach (IGoogleGadgetFeature feature in allFeatures)
            {
                string name = feature.Name;
                if (name == "minimessage" || name == "setprefs" || name == "tabs" || name == "flash" || name == "skins" || name == "views"
                    || name == "dynamic-height" || name == "dynamic-width" || name == "settitle" || name == "locked-domain" || feature.Required)
                {
                    if (feature.Params != null && feature.Params.Count > 0)
                    {
                        features = features + "features['" + name + "']={";
                        bool first = true;
                        foreach (KeyValuePair<string, string> param in feature.Params)
                        {
                            if (!first)
                            {
                                features += ", ";
                            }
                            first = false;
                            features += "'" + param.Key + "': '" + param.Value + "'";
                        }
                        features += "};";
                    }
                    else
                    {
                        features = features + "features['" + name + "']=null;";
                    }
                }
            }

            text = text.Replace("__IG_Comp_features__", features);
            File.WriteAllText(Path.Combine(myWorkDir, "shindig", "util.js"), text);
        }
        void modifyPrefsJS()
        {
            string text = File.ReadAllText(Path.Combine(myWorkDir, "shindig", "prefs.js"));

            // Uses the same moduleID as the content substitutions, so both sides agree on the
            // module id.
            text = text.Replace("__MODULE_ID__", moduleID.ToString());

            File.WriteAllText(Path.Combine(myWorkDir, "shindig", "prefs.js"), text);
        }
        void modifyLegacyJS()
        {
            // Appends empty analytics functions so gadget code that calls them runs without error
            // and does nothing.
            string text = File.ReadAllText(Path.Combine(myWorkDir, "shindig", "legacy.js"));

            //definition of _IG_Analytics() on client side
            text += "_IG_Analytics = function (a,b) {};";
            text += "_IG_GA = function (a) {};";
            text += "_IG_GA.prototype.reportPageview = function(a) {};";
            text += "_IG_GA.prototype.reportEvent = function(a,b,c,d) {};";

            File.WriteAllText(Path.Combine(myWorkDir, "shindig", "legacy.js"), text);
        }


        //function for downloading iGoogle gadget files
        internal bool downloadFileIG(string url, string path)
        {
            url = url.Trim();
            if (url.Length > 1 && url[0] == '/' && url[1] == '/')
            {
                url = "http:"+url;
            }
            if (url.Contains("://") || url == string.Empty)
            {
                return downloadFile(url, path);
            }
            else
            {
                return downloadFile("http://www.google.com/ig/modules/" + url, path);
            }            
        }
    }
}
