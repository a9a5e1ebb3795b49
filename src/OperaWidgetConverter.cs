using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Ionic.Zip;
using Microsoft.JScript;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using HtmlAgilityPack;

namespace Galnodex.Colorado
{
    /// <summary>
    /// Converter which converts opera widgets (.wgt) to W3C widgets with extensions (.wgt).
    /// </summary>
    internal partial class OperaWidgetConverter : Converter
    {

        /// <summary>
        /// The url of the extension for opera widgets (oe).
        /// </summary>
        private const string operaPropExNS = "https://widgets.example/projects/2012/colorado/w3c-widget/features/opera";

        /// <summary>
        /// The prefix for the opera extension namespace.
        /// </summary>
        private const string namespacePrefix = "oe";

        /// <summary>
        /// The text to show when identifier was detected.
        /// </summary>
        private const string widgetIdentifierHelpText = "The converter can´t convert the identifier attribute (widget.identifier). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when originURL was detected.
        /// </summary>
        private const string widgetOriginURLHelpText = "The converter tried to convert the originURL attribute (widget.originURL). It replaced it with the W3C valid widget.id attribute. If this isn´t in your purpose, you can change the code in the textbox below this information.";

        /// <summary>
        /// The text to show when widgetMode was detected.
        /// </summary>
        private const string widgetWidgetModeHelpText = "The converter tried to convert the widgetMode attribute (widget.widgetMode). It replaced it with the function myWidgetModeGetter(), which will be included through the operaWidgetMode.js file in the widget container. If this isn´t in your purpose, you can change the code in the textbox below this information.";
        
        /// <summary>
        /// The text to show when openURL was detected.
        /// </summary>
        private const string widgetopenURLHelpText = "The converter tried to convert the openURL function (widget.openURL(url)). It replaced it with the JavaScript function window.open(url). The W3C recommends to use the HTML's a element to achieve the same functionality. If you want to use the a element please change the source.\nSample:<a href=";

        /// <summary>
        /// The text to show when openURL was detected and invalid.
        /// </summary>
        private const string widgetopenURLInvalidHelpText = "The converter tried to convert the openURL function (widget.openURL(url)). It replaced it with the JavaScript function window.open(url). The widget.openURL function has an incorrect number of parameters, but should have exactly one parameter. Please change this.\nThe W3C recommends to use the HTML's a element to achieve the same functionality. If you want to use the a element please change the source. Attention: file URI scheme not allowed.";

        /// <summary>
        /// The text to show when openURL was detected and uses the file uri scheme.
        /// </summary>
        private const string widgetopenURLInvalidSchemeHelpText = "The converter tried to convert the openURL function (widget.openURL(url)). It detected the file URI scheme, which is not allowed. Please remove it from the source.";

        /// <summary>
        /// The text to show when preferenceForKey was detected.
        /// </summary>
        private const string widgetpreferenceForKeyHelpText = "The converter tried to convert the preferenceForKey function (widget.preferenceForKey(key)). It replaced it with the W3C valid widget.preferences[key].";

        /// <summary>
        /// The text to show when preferenceForKey was detected and invalid.
        /// </summary>
        private const string widgetpreferenceForKeyInvalidHelpText = "The converter tried to convert the preferenceForKey function (widget.preferenceForKey(key)). The used widget.preferenceForKey function has an incorrect number of parameters, but should have exactly one parameter. Please change this and convert the function to widget.preferences[key].";

        /// <summary>
        /// The text to show when setPreferenceForKey was detected.
        /// </summary>
        private const string widgetsetPreferenceForKeyHelpText = "The converter tried to convert the setPreferenceForKey function (widget.setPreferenceForKey(value, key)). It replaced it with the W3C valid widget.preferences.setItem(key, value).";

        /// <summary>
        /// The text to show when setPreferenceForKey was detected and invalid.
        /// </summary>
        private const string widgetsetPreferenceForKeyInvalidHelpText = "The converter tried to convert the setPreferenceForKey function (widget.setPreferenceForKey(value, key)). The used widget.setPreferenceForKey function has an incorrect number of parameters, but should have exactly two parameter. Please change this and convert the function to widget.preferences.setItem(key, value). Don´t forget to interchange the two parameters.";

        /// <summary>
        /// The text to show when getAttention was detected.
        /// </summary>
        private const string widgetgetAttentionHelpText = "The converter can´t convert the getAttention function (widget.getAttention()). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";
        
        /// <summary>
        /// The text to show when showNotification was detected.
        /// </summary>
        private const string widgetshowNotificationHelpText = "The converter can´t convert the showNotification function (widget.showNotification(msg, callback)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";
        
        /// <summary>
        /// The text to show when onshow was detected.
        /// </summary>
        private const string widgetonshowHelpText = "The converter can´t convert the onshow attribute (widget.onshow). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";
        
        /// <summary>
        /// The text to show when onhide was detected.
        /// </summary>
        private const string widgetonhideHelpText = "The converter can´t convert the onhide attribute (widget.onhide). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";
        
        /// <summary>
        /// The text to show when show was detected.
        /// </summary>
        private const string widgetshowHelpText = "The converter can´t convert the show function (widget.show()). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";
        
        /// <summary>
        /// The text to show when hide was detected.
        /// </summary>
        private const string widgethideHelpText = "The converter can´t convert the hide function (widget.hide()). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";
        
        /// <summary>
        /// Default text to help the user.
        /// Pieced together with defaultHelpText2 and the occured funktion.
        /// </summary>
        private const string defaultHelpText1 = "The converter can´t convert the found function of the widget interface: ";

        /// <summary>
        /// Default text to help the user.
        /// Pieced together with defaultHelpText1 and the occured funktion.
        /// </summary>
        private const string defaultHelpText2 = ". The detected not W3C valid code is in the textbox below this information. Please replace it with a W3C valid code. If not replaced the widget may not run in standard W3C widget environments.";

        /// <summary>
        /// The text to show when status of widgetWindow was detected.
        /// </summary>
        private const string widgetWindowstatusHelpText = "The converter can´t convert the status attribute (widgetWindow.status). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when defaultStatus of widgetWindow was detected.
        /// </summary>
        private const string widgetWindowdefaultStatusHelpText = "The converter can´t convert the defaultStatus attribute (widgetWindow.defaultStatus). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when moveTo of widgetWindow was detected.
        /// </summary>
        private const string widgetWindowmoveToHelpText = "The converter can´t convert the moveTo function (widgetWindow.moveTo(pos_x, pos_y)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when moveBy of widgetWindow was detected.
        /// </summary>
        private const string widgetWindowmoveByHelpText = "The converter can´t convert the moveBy function (widgetWindow.moveBy(delta_pos_x, delta_pos_y)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when resizeTo of widgetWindow was detected.
        /// </summary>
        private const string widgetWindowresizeToHelpText = "The converter can´t convert the resizeTo function (widgetWindow.resizeTo(x_size, y_size)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when resizeBy of widgetWindow was detected.
        /// </summary>
        private const string widgetWindowresizeByHelpText = "The converter can´t convert the resizeBy function (widgetWindow.resizeBy(delta_x_size, delta_y_size)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// Default text to help the user.
        /// Pieced together with defaultHelpText2 and the occured funktion.
        /// </summary>
        private const string defaultWindowHelpText1 = "The converter can´t convert the found function of the widgetWindow interface: ";

        /// <summary>
        /// The text to show when widgetMode of WidgetModeChangeEvent was detected.
        /// </summary>
        private const string WidgetModeChangeEventwidgetModeHelpText = "The converter can´t convert the widgetMode attribute (WidgetModeChangeEvent.widgetMode). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when initMediaTypeChangeEvent of WidgetModeChangeEvent was detected.
        /// </summary>
        private const string WidgetModeChangeEventinitMediaTypeChangeEventHelpText = "The converter can´t convert the initMediaTypeChangeEvent function (WidgetModeChangeEvent.initMediaTypeChangeEvent(typeArg, canBubbleArg, cancelableArg, widgetModeArg)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when initMediaTypeChangeEventNS of WidgetModeChangeEvent was detected.
        /// </summary>
        private const string WidgetModeChangeEventinitMediaTypeChangeEventNSHelpText = "The converter can´t convert the initMediaTypeChangeEventNS function (WidgetModeChangeEvent.initMediaTypeChangeEventNS(namespaceURI, typeArg, canBubbleArg, cancelableArg, widgetModeArg)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// Default text to help the user.
        /// Pieced together with defaultHelpText2 and the occured funktion.
        /// </summary>
        private const string defaultModeChangeEventHelpText1 = "The converter can´t convert the found function of the WidgetModeChangeEvent interface: ";

        /// <summary>
        /// The text to show when width of ResolutionEvent was detected.
        /// </summary>
        private const string ResolutionEventwidthHelpText = "The converter can´t convert the width attribute (ResolutionEvent.width). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when height of ResolutionEvent was detected.
        /// </summary>
        private const string ResolutionEventheightHelpText = "The converter can´t convert the height attribute (ResolutionEvent.height). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when initMediaTypeChangeEvent of ResolutionEvent was detected.
        /// </summary>
        private const string ResolutionEventinitMediaTypeChangeEventHelpText = "The converter can´t convert the initMediaTypeChangeEvent function (ResolutionEvent.initMediaTypeChangeEvent(typeArg, canBubbleArg, cancelableArg, widthArg, heightArg)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// The text to show when WidgetModeChangeEventNS of ResolutionEvent was detected.
        /// </summary>
        private const string ResolutionEventWidgetModeChangeEventNSHelpText = "The converter can´t convert the WidgetModeChangeEventNS function (ResolutionEvent.WidgetModeChangeEventNS(namespaceURI, typeArg, canBubbleArg, cancelableArg, widthArg, heightArg)). The detected not W3C valid code is in the textbox below this information. Please replace it with W3C valid code. If not replaced the widget may not run in standard W3C widget environments. It will only work in W3C widget environments with a matched javascript extension.";

        /// <summary>
        /// Default text to help the user.
        /// Pieced together with defaultHelpText2 and the occured funktion.
        /// </summary>
        private const string defaultResolutionEventHelpText1 = "The converter can´t convert the found function of the ResolutionEvent interface: ";

        /// <summary>
        /// The opera uwa Api is deprecated, see this url for more information: http://dev.opera.com/articles/view/opera-dashboard-widgets-deprecations/
        /// 
        /// This is the replacement for all the imports necessary by UWA_Opera_Alone.js and UWA_Opera_Mootools.js
        /// </summary>
        private const string uwaDeprecatedText = "http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_TabView.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_Flash.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Services_Feed.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_Scroller.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_Ellipsis.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_Normal.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_Magazine.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_SimpleList.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_Scoop.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_Carousel.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_Gallery.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_Headline.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_FeedView_Ticker.js?v=208\"></script><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Controls_ToolTip.js?v=208";

        /// <summary>
        /// Must become true when the opera extension attributes are needed.
        /// </summary>
        private bool nsExtension;

        /// <summary>
        /// Must become true when the opera extension is needed.
        /// </summary>
        private bool addFeature;

        /// <summary>
        /// A list of all .js files found in the widget.
        /// </summary>
        private List<string> jsFiles = new List<string>();

        /// <summary>
        /// A list of all .css files found in the widget.
        /// </summary>
        private List<string> cssFiles = new List<string>();

        /// <summary>
        /// A list of all .html files found in the widget.
        /// </summary>
        private List<string> htmlFiles = new List<string>();

        /// <summary>
        /// Constructor, converts the opera widget into a W3C extension widget.
        /// </summary>
        /// <param name="path">The path to the opera widget.</param>
        /// <param name="workDir">The location, where the converter should work.</param>
        /// <param name="silentMode">True if the converter should work without user interactions, false otherwise.</param>
        public OperaWidgetConverter(string path, string workDir, bool silentMode) : base()
        {
            // set variables
            myWorkDir = workDir;
            // The whole conversion runs in this constructor: extract, fix the layout, convert
            // config, CSS and JS, then save. Any step can throw and leave a partly converted work
            // directory.
            silentmode = silentMode;

            // extract the package
            using (ZipFile zip = ZipFile.Read(path))
            {
                // baseDir always ends in exactly one separator. The prefix test below therefore
                // cannot match a sibling folder that only starts with the same name: with a work
                // dir "C:\w", an entry resolving to "C:\w2\x" is rejected.
                string baseDir = Path.GetFullPath(myWorkDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Every entry is checked before anything is extracted, so a package with one bad
                // entry leaves the work directory untouched.
                foreach (ZipEntry entry in zip)
                {
                    string target = Path.GetFullPath(Path.Combine(baseDir, entry.FileName));
                    // The separator is appended to the target so that an entry resolving to the
                    // work directory itself still passes. With baseDir "C:\w\", "img/a.png" gives
                    // "C:\w\img\a.png\" and passes, while "../a.png" gives "C:\a.png\" and throws.
                    // The comparison ignores case.
                    if (!(target + Path.DirectorySeparatorChar).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid widget package! The package contains an entry outside of the widget directory: " + entry.FileName);
                }
                // Extraction runs only after all entries have passed the check above.
                zip.ExtractAll(myWorkDir);
            }

            // delete mac os x directory, if it exists
            if (Directory.Exists(Path.Combine(myWorkDir, "__MACOSX")))
                Directory.Delete(Path.Combine(myWorkDir, "__MACOSX"), true);

            // reorder directory, if the widget is packed in an other diectory
            if (!File.Exists(Path.Combine(myWorkDir, "config.xml")))
            {
                // dirReorder copies the single nested folder up but leaves the nested folder in
                // place. The scans below therefore stay at the top level; a recursive scan would
                // list every file twice, once in the copy and once in the original.
                dirReorder();
                jsFiles = getFiles(myWorkDir, "js", SearchOption.TopDirectoryOnly);
                htmlFiles = getFiles(myWorkDir, "html", SearchOption.TopDirectoryOnly);
                htmlFiles.AddRange(getFiles(myWorkDir, "htm", SearchOption.TopDirectoryOnly));
                cssFiles = getFiles(myWorkDir, "css", SearchOption.TopDirectoryOnly);
            }
            else
            {
                // config.xml sits at the top, so files in subfolders are converted too. .html and
                // .htm files are gathered into one list.
                jsFiles = getFiles(myWorkDir, "js", SearchOption.AllDirectories);
                htmlFiles = getFiles(myWorkDir, "html", SearchOption.AllDirectories);
                htmlFiles.AddRange(getFiles(myWorkDir, "htm", SearchOption.AllDirectories));
                cssFiles = getFiles(myWorkDir, "css", SearchOption.AllDirectories);
            }

            // -- convert; config ----
            // load
            XmlDocument doc = new XmlDocument();
            // loadXML reports failure by returning false; a missing or malformed config.xml ends
            // the conversion here.
            if (!loadXML(Path.Combine(myWorkDir, "config.xml"), ref doc))
                throw new Exception("Can´t load the XML configuration file. Please check that config.xml is well-formed.");

            // save old xml config
            XmlDocument oldDoc = (XmlDocument)(doc.CloneNode(true));

            // use of convert class
            W3CWidgetConfig.widget tmpxml = new W3CWidgetConfig.widget(doc, this);
            // From here on, doc holds the W3C form. The steps below read the Opera values from
            // oldDoc, the deep copy taken before conversion, because the converted document no
            // longer has them.
            doc = tmpxml.getXML();

            // extension
            dockableAttrEx(ref doc, oldDoc);
            // Each of these steps adds the xmlns:oe declaration to the widget element only while
            // nsExtension is false. Whichever step needs it first declares it once for all. All of
            // them expect oldDoc to have a widget element; indexing [0] fails otherwise.
            transparentAttrEx(ref doc, oldDoc);
            organizationAttrEx(ref doc, oldDoc);
            revisedAttrEx(ref doc, oldDoc);
            networkAttrEx(ref doc, oldDoc);
            accessElemEx(ref doc, oldDoc);
            pluginAttrEx(ref doc, oldDoc);

            // -- convert; css media queries ----
            convertCSS();

            // -- convert; js ----
            convertJS();

            // -- convert; compatibility for special uwa pages

            // search for uwa
            if (htmlFiles.Count == 1)
            {
                // This runs after convertJS, which has already rewritten this page and copied
                // operaPreferences.js. operaCompatibilityChanges appends to that file and
                // overwrites htmlFiles[0], so it must stay after convertJS. Only widgets with
                // exactly one page are checked.
                string filecontent = File.ReadAllText(htmlFiles[0]);
                if (filecontent.Contains("UWA"))
                {
                    // check opera lib
                    if (filecontent.Contains("http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Alone.js") ||
                        filecontent.Contains("http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Mootools.js"))
                    {
                        // do compatibility changes
                        operaCompatibilityChanges(filecontent);
                    }
                }
            }

            // if needed, add opera feature
            if (addFeature)
                addOperaFeature(ref doc);
            
            // save
            if (!saveXML(Path.Combine(myWorkDir, "config.xml"), doc))
                throw new Exception("Can´t save the XML configuration file. Please check that config.xml isn´t read-only.");

            // add wookie proxify to XmlHttpRequest webruntimes
            if (Properties.Settings.Default.WookieAdaptation)
                addProxify();
        }

        /// <summary>
        /// Removes the seemingless directory around the widget.
        /// </summary>
        private void dirReorder()
        {
            // found a new nest -> try again searching the config.xml
            DirectoryInfo dir = new DirectoryInfo(myWorkDir);
            // Only one layout is repaired: exactly one subfolder that itself holds config.xml.
            // Anything else, including extra folders next to it, throws.
            if ((dir.GetDirectories().Length != 1) ||
                (!File.Exists(Path.Combine(dir.GetDirectories()[0].FullName, "config.xml"))))
                throw new Exception("Invalid widget package! Please check that the config.xml is correctly included.");

            // Copies the subfolder's contents into the work directory, overwriting files of the
            // same name. The subfolder itself stays.
            recFileCopy(dir.GetDirectories()[0].FullName, myWorkDir);

            return;
        }

        /// <summary>
        /// Copy all files from source to target.
        /// </summary>
        /// <param name="source">The source directory.</param>
        /// <param name="target">The target directory.</param>
        private void recFileCopy(string source, string target)
        {
            DirectoryInfo diSource = new DirectoryInfo(source);
            DirectoryInfo diTarget = new DirectoryInfo(target);

            // Needed for nested folders, whose target does not exist yet on the first visit.
            if (!Directory.Exists(diTarget.FullName))
                Directory.CreateDirectory(diTarget.FullName);

            foreach (FileInfo fi in diSource.GetFiles())
            {
                // Overwrite is on, so a file already in the target is replaced by the one from the
                // source.
                fi.CopyTo(Path.Combine(target, fi.Name), true);
            }

            foreach (DirectoryInfo di in diSource.GetDirectories())
            {
                recFileCopy(di.FullName, Path.Combine(target, di.Name));
            }

            return;
        }

        /// <summary>
        /// Gets all files in the given dir with the given extension.
        /// </summary>
        /// <param name="dir">The directory.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="option">The search option.</param>
        /// <returns>A list of all files with the extension.</returns>
        private List<string> getFiles(string dir, string extension, SearchOption option)
        {
            // save found files
            List<string> outputFiles = new List<string>();

            // get src files
            string[] files = Directory.GetFiles(dir, "*", option);
            string tmp;
            foreach (string file in files)
            {
                // The extension is the text after the last '.' of the whole path, compared in
                // lower case. extension must therefore be given in lower case and without the dot.
                // "C:\w\Main.JS" gives "JS" and matches "js"; "C:\w\a.b\README" gives "b\README"
                // and matches nothing.
                tmp = file.Split('.')[(file.Split('.').Length - 1)];
                if (tmp.ToLower() == extension)
                {
                    outputFiles.Add(file);
                }
            }

            return outputFiles;
        }

        /// <summary>
        /// Exchanges the main widget tag opera:dockable with oe:dockable
        /// </summary>
        /// <param name="doc">The widget document.</param>
        /// <param name="oldDoc">The old opera xml file.</param>
        private void dockableAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            // main attribute exists
            if (oldDoc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("dockable") != null)
            {
                // add extension namespace attribute
                if (!nsExtension)
                {
                    // nsExtension keeps every later step from adding a second xmlns:oe attribute.
                    addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                    // it isn´t needed any more to add
                    nsExtension = true;
                }

                // add value to oe:dockable
                addAttr(ref doc, "widget", "dockable", oldDoc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("dockable").Value, operaPropExNS);
            }

            return;
        }

        /// <summary>
        /// Exchanges the main widget tag opera:transparent with oe:transparent
        /// </summary>
        /// <param name="doc">The widget document.</param>
        /// <param name="oldDoc">The old opera xml file.</param>
        private void transparentAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            // main attribute exists
            if (oldDoc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("transparent") != null)
            {
                // add extension namespace attribute
                if (!nsExtension)
                {
                    addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                    // it isn´t needed any more to add
                    nsExtension = true;
                }

                // add value to oe:transparent
                addAttr(ref doc, "widget", "transparent", oldDoc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("transparent").Value, operaPropExNS);
            }

            return;
        }

        /// <summary>
        /// Exchanges the main widget tag opera:author's opera:organization with oe:organization
        /// </summary>
        /// <param name="doc">The widget document.</param>
        /// <param name="oldDoc">The old opera xml file.</param>
        private void organizationAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            // Empty means no organization text was found. When several organization elements carry
            // text, the last one wins.
            string organizationValue = string.Empty;
            // check
            if (oldDoc.GetElementsByTagName("author").Count > 0)
            {
                // all opera author children
                foreach (XmlNode authorChildNode in oldDoc.GetElementsByTagName("author")[0].ChildNodes)
                {
                    if (authorChildNode.Name == "organization" && authorChildNode.HasChildNodes)
                        organizationValue = authorChildNode.FirstChild.Value;
                }
            }

            // something found
            if (organizationValue != string.Empty)
            {
                // add extension namespace attribute
                if (!nsExtension)
                {
                    addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                    // it isn´t needed any more to add
                    nsExtension = true;
                }

                // add value to oe:organization
                addAttr(ref doc, "author", "organization", organizationValue, operaPropExNS);
            }

            return;
        }

        /// <summary>
        /// Exchanges the main widget tag opera:id:revised with oe:revised
        /// </summary>
        /// <param name="doc">The widget document.</param>
        /// <param name="oldDoc">The old opera xml file.</param>
        private void revisedAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            // Only the first id element is read. host, name and revised must all carry text,
            // though only revised is written out, as oe:revised.
            if (oldDoc.GetElementsByTagName("id").Count > 0)
            {
                String hostValue = string.Empty;
                String nameValue = string.Empty;
                String revisedValue = string.Empty;

                // all opera id children
                foreach (XmlNode idChildNode in oldDoc.GetElementsByTagName("id")[0].ChildNodes)
                {
                    // check for host, name and revised
                    if (idChildNode.Name == "name" && idChildNode.HasChildNodes && idChildNode.FirstChild.Value != null)
                        nameValue = idChildNode.FirstChild.Value;

                    if (idChildNode.Name == "host" && idChildNode.HasChildNodes && idChildNode.FirstChild.Value != null)
                        hostValue = idChildNode.FirstChild.Value;

                    if (idChildNode.Name == "revised" && idChildNode.HasChildNodes && idChildNode.FirstChild.Value != null)
                        revisedValue = idChildNode.FirstChild.Value;
                }

                // something found
                if (hostValue != string.Empty && nameValue != string.Empty && revisedValue != string.Empty)
                {
                    // add extension namespace attribute
                    if (!nsExtension)
                    {
                        addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                        // it isn´t needed any more to add
                        nsExtension = true;
                    }

                    // add value to oe:revised
                    addAttr(ref doc, "widget", "revised", revisedValue, operaPropExNS);
                }
            }

            return;
        }

        /// <summary>
        /// Exchanges the main widget tag opera:network with oe:network
        /// </summary>
        /// <param name="doc">The widget document.</param>
        /// <param name="oldDoc">The old opera xml file.</param>
        private void networkAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            // main attribute exists
            if (oldDoc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("network") != null)
            {
                // add extension namespace attribute
                if (!nsExtension)
                {
                    addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                    // it isn´t needed any more to add
                    nsExtension = true;
                }

                // add value to oe:network
                addAttr(ref doc, "widget", "network", oldDoc.GetElementsByTagName("widget")[0].Attributes.GetNamedItem("network").Value, operaPropExNS);
            }

            return;
        }

        /// <summary>
        /// Exchanges the access childs security's content opera:access with oe:path, oe:protocol and oe:port
        /// </summary>
        /// <param name="doc">The widget document.</param>
        /// <param name="oldDoc">The old opera xml file.</param>
        private void accessElemEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            // all access elements in doc
            foreach (XmlElement accessElem in doc.GetElementsByTagName("access"))
            {
                // test for global access network attribute
                bool globalAccessNetwork = false;

                // all detect the global access network
                if (accessElem.Attributes.GetNamedItem("origin").Value == "*")
                    globalAccessNetwork = true;

                // opera security elements (needed to get path, protocol and port)
                XmlNode opwidget_node = oldDoc.GetElementsByTagName("widget")[0];

                // check all subnodes for security
                foreach (XmlNode opwidget_child in opwidget_node.ChildNodes)
                {
                    // check the node
                    if (opwidget_child.Name == "security")
                    {
                        // security found
                        // search for content
                        foreach (XmlNode opsecurity_child in opwidget_child.ChildNodes)
                        {
                            // check the node
                            if (opsecurity_child.Name == "access")
                            {
                                // security/access found
                                // add path, protocol and port
                                foreach (XmlNode opaccess_child in opsecurity_child.ChildNodes)
                                {
                                    // Every access element of the new config gets oe:path and
                                    // oe:port copied from every Opera security/access element, not
                                    // only from a matching one. Each access element must have an
                                    // origin attribute, because its value is read without a check.
                                    if (opaccess_child.Name == "path" && opaccess_child.HasChildNodes && opaccess_child.FirstChild.Value != null)
                                    {
                                        // add extension namespace attribute
                                        if (!nsExtension)
                                        {
                                            addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                                            // it isn´t needed any more to add
                                            nsExtension = true;
                                        }
                                        // path found -> add oe:path
                                        addElem(ref doc, accessElem, "path", operaPropExNS, namespacePrefix, null, opaccess_child.FirstChild.Value);
                                    }
                                    if (opaccess_child.Name == "protocol")
                                    {
                                        // oe:protocol is copied only to access elements whose
                                        // origin is "*". Path and port go to all of them.
                                        if (globalAccessNetwork && opaccess_child.HasChildNodes && opaccess_child.FirstChild.Value != null)
                                        {
                                            // add extension namespace attribute
                                            if (!nsExtension)
                                            {
                                                addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                                                // it isn´t needed any more to add
                                                nsExtension = true;
                                            }
                                            // protocol found -> add oe:protocol
                                            addElem(ref doc, accessElem, "protocol", operaPropExNS, namespacePrefix, null, opaccess_child.FirstChild.Value);
                                        }
                                    }
                                    if (opaccess_child.Name == "port" && opaccess_child.HasChildNodes && opaccess_child.FirstChild.Value != null)
                                    {
                                        // add extension namespace attribute
                                        if (!nsExtension)
                                        {
                                            addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                                            // it isn´t needed any more to add
                                            nsExtension = true;
                                        }
                                        // port found -> add opera Port
                                        addElem(ref doc, accessElem, "port", operaPropExNS, namespacePrefix, null, opaccess_child.FirstChild.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Exchanges the security childs content opera:plugins with oe:plugins
        /// </summary>
        /// <param name="doc">The widget document.</param>
        /// <param name="oldDoc">The old opera xml file.</param>
        private void pluginAttrEx(ref XmlDocument doc, XmlDocument oldDoc)
        {
            // the old opera widget
            XmlNode opwidget_node = oldDoc.GetElementsByTagName("widget")[0];

            // check all subnodes for security
            foreach (XmlNode opwidget_child in opwidget_node.ChildNodes)
            {
                // check the node
                if (opwidget_child.Name == "security")
                {
                    // and child with content
                    foreach(XmlNode opsecurity_child in opwidget_child.ChildNodes)
                    {
                        // security found
                        // check
                        if (opsecurity_child.Name == "content" && opsecurity_child.Attributes.GetNamedItem("plugins") != null)
                        {
                            // add extension namespace attribute
                            if (!nsExtension)
                            {
                                addAttr(ref doc, "widget", "xmlns:" + namespacePrefix, operaPropExNS);
                                // it isn´t needed any more to add
                                nsExtension = true;
                            }
                            // plugins attribute found -> add oe:plugins
                            if (opsecurity_child.Attributes.GetNamedItem("plugins").Value != null)
                                addAttr(ref doc, "widget", "plugins", opsecurity_child.Attributes.GetNamedItem("plugins").Value, operaPropExNS);
                            else
                                addAttr(ref doc, "widget", "plugins", "no", operaPropExNS);
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Exchanges the line with CSS media queries to W3C style.
        /// </summary>
        /// <param name="line">The line with CSS media queries.</param>
        /// <param name="filename">The name of the file where the css module is included.</param>
        /// <returns>The converted line with W3C CSS media queries.</returns>
        private string exchangeCSSEx(string line, string filename)
        {
            // Example: "@media all and (-o-widget-mode: widget) {" becomes "@media all and
            // (view-mode: floating) {". Text before each match is copied, the property name is
            // swapped, and each word of its value is mapped.
            string first = "-o-widget-mode";
            string second = "view-mode";
            List<int> positions = searchPos(line, first);
            int last = 0;
            string output = string.Empty;

            // generating the new content of the line
            for (int i = 0; i < positions.Count; i++)
            {
                // The positions must be ascending. Each copy starts where the previous match's
                // closing ')' was passed.
                for (int j = last; j < positions.ElementAt(i); j++)
                    output += line[j];

                output += second;

                last = positions.ElementAt(i) + (first.Length);
                // Copies everything between the property name and its ':' or ')', such as spaces.
                // The line must contain one of them after each match.
                for (; (line[last] != ':') && (line[last] != ')'); last++)
                    output += line[last];
                output += line[last];

                // A ')' here means the query has no value, so only the name is swapped.
                if (line[last] != ')')
                {
                    last++;
                    while (line[last] != ')')
                    {
                        // Separators such as spaces and commas are copied through. A letter is
                        // expected before the closing ')'.
                        while (!(Char.IsLetter(line[last])))
                        {
                            output += line[last];
                            last++;
                        }

                        string value = string.Empty;
                        while (Char.IsLetter(line[last]))
                        {
                            value += line[last];
                            last++;
                        }

                        // Opera widget modes map to view-mode values: widget to floating,
                        // application to windowed, fullscreen unchanged, docked to minimized.
                        switch (value)
                        {
                            case "widget":
                                output += "floating";
                                break;
                            case "application":
                                output += "windowed";
                                break;
                            case "fullscreen":
                                output += "fullscreen";
                                break;
                            case "docked":
                                output += "minimized";
                                break;
                            default:
                                // error
                                if (silentmode)
                                {
                                    // An unknown value falls back to floating in silent mode.
                                    output += "floating";
                                }
                                else
                                {
                                    RequestForm form = new RequestForm("The converter can´t convert the value of the -o-widget-mode css media query. The detected value is in the textbox below this information. Please replace it with a W3C valid value.", filename, value);
                                    form.ShowDialog();
                                    // On abort the unknown value is kept as written.
                                    if (!form.abord)
                                        output += form.returnvalue;
                                    else
                                        output += value;
                                }
                                break;
                        }

                        // Copies separators up to the next word or the closing ')', so a list such
                        // as "widget, docked" is handled word by word.
                        while (!(Char.IsLetter(line[last])) && (line[last] != ')'))
                        {
                            output += line[last];
                            last++;
                        }
                    }

                    // Emits the closing ')' and moves past it, so the next match or the tail copy
                    // starts after it.
                    output += line[last];
                    last++;
                }
            }

            // finishing
            for (int i = last; i < line.Length; i++)
                output += line[i];

            return output;
        }

        /// <summary>
        /// Exchanges the css text with W3C valid css code.
        /// </summary>
        /// <param name="text">The css text to exchange.</param>
        /// <param name="filename">The name of the file where the css module is included.</param>
        /// <returns>Returns the converted text with W3C CSS media queries.</returns>
        private string changeCSS(string text, string filename)
        {
            int last = 0;
            List<string> lines = new List<string>();

            while (last < text.Length)
            {
                // find css comment
                // comment start
                int tmp = last;
                last = searchNextPos(text, "/*", last);
                lines.Add(exchangeCSSEx(text.Substring(tmp, (last - tmp)), filename));

                // comment end
                tmp = last;
                last = searchNextPos(text, "*/", last);
                lines.Add(text.Substring(tmp, (last - tmp)));
            }
            text = string.Empty;

            foreach (string line in lines)
                text += line;

            return text;
        }

        /// <summary>
        /// Convert the javascript code.
        /// </summary>
        private void convertJS()
        {
            // some check bools
            bool widgetMode = false;

            // JavaScript file
            foreach (string jsfile in jsFiles)
            {
                string content = File.ReadAllText(jsfile);
                bool changed = false;

                // The four converters run in order on the same text. The first result is assigned
                // and the rest are OR-ed in, so a later false cannot undo an earlier change.
                changed = convertJSWidgetInterface(ref content, jsfile);
                changed |= convertJSWidgetWindowInterface(ref content, jsfile);
                changed |= convertJSWidgetModeChangeEventInterface(ref content, jsfile);
                // myWidgetModeGetter() found afterwards, whether just inserted or already present,
                // makes the operaWidgetMode.js step at the end run.
                changed |= convertJSResolutionEventInterface(ref content, jsfile);

                //check the widgetMode variable and set to myWidgetModeGetter()
                //find position of myWidgetModeGetter()
                if (searchNextOccurJS(content, "myWidgetModeGetter()", 0) < content.Length)
                    widgetMode = true;

                // save
                if (changed)
                    File.WriteAllText(jsfile, content);
            }

            string htmltext;
            HtmlAgilityPack.HtmlDocument html;
            HtmlAgilityPack.HtmlNode root;

            // html files with possible JavaScript code
            foreach (string htmFile in htmlFiles)
            {
                // read
                htmltext = File.ReadAllText(htmFile);
                html = new HtmlAgilityPack.HtmlDocument();

                // Empty elements are written self-closed on save.
                html.OptionWriteEmptyNodes = true;
                html.LoadHtml(htmltext);
                bool changed = false;

                root = html.DocumentNode;
                // Only script elements whose type is exactly text/javascript are converted; others
                // are left alone. SelectNodes gives null when nothing matches, hence the check.
                HtmlNodeCollection script_nodes = root.SelectNodes("//script[@type='text/javascript']");
                if (script_nodes != null)
                {
                    foreach (HtmlNode child in script_nodes)
                    {
                        // search for textnode
                        foreach (HtmlNode subchild in child.ChildNodes)
                        {
                            if (subchild.NodeType == HtmlNodeType.Text)
                            {
                                string jscontent = subchild.InnerText;
                                changed |= convertJSWidgetInterface(ref jscontent, htmFile);
                                changed |= convertJSWidgetWindowInterface(ref jscontent, htmFile);
                                changed |= convertJSWidgetModeChangeEventInterface(ref jscontent, htmFile);
                                changed |= convertJSResolutionEventInterface(ref jscontent, htmFile);

                                //check the widgetMode variable and set to myWidgetModeGetter()
                                //find position of myWidgetModeGetter()
                                if (searchNextOccurJS(jscontent, "myWidgetModeGetter()", 0) < jscontent.Length)
                                    widgetMode = true;

                                HtmlTextNode newJSnode = html.CreateTextNode(jscontent);
                                child.ReplaceChild(newJSnode, subchild);
                                // Only the first text child of each script is converted. The break
                                // also leaves the loop before it continues over the collection
                                // that ReplaceChild has just changed.
                                break;
                            }
                        }
                    }
                }

                // save
                if (changed)
                    html.Save(htmFile);
            }

            // -- operaPreferences ----
            // add operaPreferences.js
            if (!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "operaPreferences.js")))
                throw new Exception("Can´t find the necessary operaPreferences.js file. Please check that the program settings are right and operaPreferences.js exists.");
            
            // File.Copy without overwrite throws if the widget already has a file of this name at
            // its top level.
            File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "operaPreferences.js"), Path.Combine(myWorkDir, "operaPreferences.js"));

            // add Wookie preferences special adaptation
            if (Properties.Settings.Default.WookieAdaptation)
            {
                string filecontent = File.ReadAllText(Path.Combine(myWorkDir, "operaPreferences.js"));
                // Every "widget." in the copied helper gets the prefix, e.g.
                // widget.preferenceForKey becomes widget.wookiepreferenceForKey. This matches the
                // renaming done in convertJSWidgetInterface.
                filecontent = filecontent.Replace("widget.", "widget.wookie");
                File.WriteAllText(Path.Combine(myWorkDir, "operaPreferences.js"), filecontent);
            }

            // add operaShowNotification.js
            if (!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "operaShowNotification.js")))
                throw new Exception("Can´t find the necessary operaShowNotification.js file. Please check that the program settings are right and operaShowNotification.js exists.");

            File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "operaShowNotification.js"), Path.Combine(myWorkDir, "operaShowNotification.js"));

            // silent mode: add operaSilentCompatibility.js
            if (silentmode)
            {
                if (!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "operaSilentCompatibility.js")))
                    throw new Exception("Can´t find the necessary operaSilentCompatibility.js file. Please check that the program settings are right and operaSilentCompatibility.js exists.");

                // Copied only in silent mode; the matching script tag below is added under the
                // same condition.
                File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "operaSilentCompatibility.js"), Path.Combine(myWorkDir, "operaSilentCompatibility.js"));
            }

            // add reference in html
            // find
            HtmlAgilityPack.HtmlNode preftag;
            HtmlAgilityPack.HtmlNode headtag;

            // test for preference
            // add operaPrefernces.js
            // html
            // find file
            foreach (string htmFile in htmlFiles)
            {
                // read
                htmltext = File.ReadAllText(htmFile);
                html = new HtmlAgilityPack.HtmlDocument();
                html.OptionWriteEmptyNodes = true;
                html.LoadHtml(htmltext);
                root = html.DocumentNode;
                // A page without a head gets one, so every page saved in this loop has a head. The
                // operaWidgetMode.js step below relies on that.
                headtag = root.SelectSingleNode("//head");
                // a page without head gets one for the scripts
                if (headtag == null)
                    headtag = (root.SelectSingleNode("//html") ?? root).PrependChild(html.CreateElement("head"));

                // silent mode
                if (silentmode)
                {
                    // add silent mode compatibility
                    HtmlNode silentCompatibility = html.CreateElement("script");
                    silentCompatibility.SetAttributeValue("type", "text/javascript");
                    silentCompatibility.SetAttributeValue("src", "operaSilentCompatibility.js");
                    // Each tag is inserted before the current first child, so the final order is
                    // the reverse of insertion: jquery-ui.css, jquery.min.js, jquery-ui.min.js,
                    // operaShowNotification.js, operaPreferences.js, operaSilentCompatibility.js,
                    // then the page's own head content. jQuery therefore loads before jQuery UI,
                    // and all helpers load before the widget's scripts. Reordering these blocks
                    // changes that load order.
                    headtag.InsertBefore(silentCompatibility, headtag.FirstChild);
                }

                // preferences
                preftag = html.CreateElement("script");
                preftag.SetAttributeValue("type", "text/javascript");
                preftag.SetAttributeValue("src", "operaPreferences.js");
                headtag.InsertBefore(preftag, headtag.FirstChild);

                // add showNotification
                preftag = html.CreateElement("script");
                preftag.SetAttributeValue("type", "text/javascript");
                preftag.SetAttributeValue("src", "operaShowNotification.js");
                headtag.InsertBefore(preftag, headtag.FirstChild);
                
                // add needed jQuery functionality
                preftag = html.CreateElement("script");
                preftag.SetAttributeValue("type", "text/javascript");
                preftag.SetAttributeValue("src", "http://ajax.googleapis.com/ajax/libs/jqueryui/1.8/jquery-ui.min.js");
                headtag.InsertBefore(preftag, headtag.FirstChild);
                
                preftag = html.CreateElement("script");
                preftag.SetAttributeValue("type", "text/javascript");
                preftag.SetAttributeValue("src", "http://ajax.googleapis.com/ajax/libs/jquery/1.5/jquery.min.js");
                headtag.InsertBefore(preftag, headtag.FirstChild);
                
                // add needed jQuery theme
                preftag = html.CreateElement("link");
                preftag.SetAttributeValue("type", "text/css");
                preftag.SetAttributeValue("rel", "stylesheet");
                preftag.SetAttributeValue("href", "http://ajax.googleapis.com/ajax/libs/jqueryui/1.8/themes/base/jquery-ui.css");
                headtag.InsertBefore(preftag, headtag.FirstChild);
                // Every page is saved, whether or not its scripts changed.
                html.Save(htmFile);

            }

            // -- add widgetMode ----
            if (widgetMode)
            {
                // find
                if (!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "operaWidgetMode.js")))
                    throw new Exception("Can´t find the necessary operaWidgetMode.js file. Please check that the program settings are right and operaWidgetMode.js exists.");
                
                // Copied once, and only when some converted text contains myWidgetModeGetter().
                File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "operaWidgetMode.js"), Path.Combine(myWorkDir, "operaWidgetMode.js"));
                
                foreach (string htmFile in htmlFiles)
                {
                    htmltext = File.ReadAllText(htmFile);
                    html = new HtmlAgilityPack.HtmlDocument();
                    html.OptionWriteEmptyNodes = true;
                    html.LoadHtml(htmltext);
                    root = html.DocumentNode;
                    // No null check is needed: the loop above gave every page a head and saved it.
                    HtmlAgilityPack.HtmlNode head = root.SelectSingleNode("//head");
                    HtmlAgilityPack.HtmlNode operaWM = html.CreateElement("script");
                    operaWM.SetAttributeValue("type", "text/javascript");
                    operaWM.SetAttributeValue("src", "operaWidgetMode.js");
                    // Appended at the end of head, after the page's own head content, unlike the
                    // helpers inserted at the front.
                    head.AppendChild(operaWM);
                    html.Save(htmFile);
                }
            }

            return;
        }

        /// <summary>
        /// Convert javascript code related to the widget interface.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="filename">The name of the processed text (mostly a filename).</param>
        /// <returns>True if the text has changed.</returns>
        private bool convertJSWidgetInterface(ref string text, string filename)
        {
            // detect changed text
            bool changed = false;

            int last = 0;

            // A result equal to text.Length is taken as no further match. The search restarts from
            // the current position each time because the text may have been rewritten meanwhile.
            while (searchNextOccurJS(text, "widget.", last) != text.Length)
            {
                // continue from last find
                last = searchNextOccurJS(text, "widget.", last);

                int oldlast = last;

                // check if valid variable
                if (last > 0)
                    if (Char.IsLetterOrDigit(text[last - 1]) || text[last - 1] == '.')
                    {
                        // A letter, digit or '.' just before the match means it belongs to a
                        // longer name, such as mywidget.x or this.widget.x. The match is skipped.
                        last++;
                        continue;
                    }
                
                // get content
                string occurText = "widget.";
                last += occurText.Length;
                // The member chain runs over letters, digits, '.' and '_'. "widget.openURL('a')"
                // yields "widget.openURL". "widget.preferences.setItem" is read as a whole and
                // falls to the default case.
                while ((last < text.Length) && (Char.IsLetterOrDigit(text[last]) || text[last] == '.' || text[last] == '_'))
                {
                    occurText += text[last];
                    last++;
                }
                
                // check content and convert
                switch (occurText)
                {
                    // widget interface
                    case "widget.identifier":
                        // In silent mode convertJSManual throws, so this call ends the conversion
                        // there.
                        changed = convertJSManual(ref text, oldlast, occurText, widgetIdentifierHelpText, string.Empty, changed, filename);
                        break;
                    // widget.originURL is replaced by widget.id.
                    case "widget.originURL":
                        // silent mode: exchange with widget.id
                        if (!silentmode)
                            changed = convertJSManual(ref text, oldlast, occurText, widgetOriginURLHelpText, "widget.id", changed, filename);
                        else
                            changed = convertJSSilent(ref text, oldlast, occurText, "widget.id", changed);
                        break;
                    case "widget.widgetMode":
                        // silent mode: exchange with myWidgetModeGetter()
                        if (!silentmode)
                            changed = convertJSManual(ref text, oldlast, occurText, widgetWidgetModeHelpText, "myWidgetModeGetter()", changed, filename);
                        else
                            changed = convertJSSilent(ref text, oldlast, occurText, "myWidgetModeGetter()", changed);
                        break;
                    case "widget.openURL":
                        // get params (detects invalid params)
                        List<string> parameters = getJSParams(text, oldlast, occurText, filename);
                        // silent mode: exchange with window.open()
                        if (!silentmode)
                        {
                            // check count of parameters
                            if (parameters.Count == 1)
                            {
                                // check for invalid scheme usage
                                if (parameters.ElementAt(0).Contains("file://"))
                                    // file scheme found
                                    changed = convertJSManual(ref text, oldlast, occurText, widgetopenURLInvalidSchemeHelpText, "window.open/*unsupported URI scheme*/", changed, filename);
                                else
                                    // normal
                                    changed = convertJSManual(ref text, oldlast, occurText, widgetopenURLHelpText + parameters.ElementAt(0) + ">exchange</a>", "window.open", changed, filename);
                            }
                            else
                                // widget.openURL has not exact one param
                                changed = convertJSManual(ref text, oldlast, occurText, widgetopenURLInvalidHelpText, "window.open", changed, filename);
                        }
                        else
                        {
                            if ((parameters.Count > 0) && (parameters.ElementAt(0).Contains("file://")))
                                // file scheme found and has to be removed
                                changed = convertJSManual(ref text, oldlast, occurText, widgetopenURLInvalidSchemeHelpText, "window.open/*unsupported URI scheme*/", changed, filename);
                            else
                                // normal
                                changed = convertJSSilent(ref text, oldlast, occurText, "window.open", changed);
                        }
                        break;

                    // special wookie adaption
                    case "widget.preferenceForKey":

                        // only if wookie special adaptation is enabled
                        if (Properties.Settings.Default.WookieAdaptation)
                        {
                            changed = true;
                            // oldlast + 7 is just past "widget." (7 characters), so
                            // widget.preferenceForKey(k) becomes widget.wookiepreferenceForKey(k).
                            // Without the WookieAdaptation setting these calls stay unchanged and
                            // are not reported.
                            text = text.Substring(0, oldlast + 7) + "wookie" + text.Substring(oldlast + 7);
                        }
                        break;
                    case "widget.setPreferenceForKey":

                        // only if wookie special adaptation is enabled
                        if (Properties.Settings.Default.WookieAdaptation)
                        {
                            changed = true;
                            text = text.Substring(0, oldlast + 7) + "wookie" + text.Substring(oldlast + 7);
                        }

                        break;

                    // widget API (http://dev.opera.com/articles/view/widget-api/#attributes)
                    case "widget.getAttention":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetgetAttentionHelpText, string.Empty, changed, filename);
                        break;
                    case "widget.onshow":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetonshowHelpText, string.Empty, changed, filename);
                        break;
                    case "widget.onhide":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetonhideHelpText, string.Empty, changed, filename);
                        break;
                    case "widget.show":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetshowHelpText, string.Empty, changed, filename);
                        break;
                    case "widget.hide":
                        changed = convertJSManual(ref text, oldlast, occurText, widgethideHelpText, string.Empty, changed, filename);
                        break;
                    // http://dev.opera.com/articles/view/widget-api/#events
                    case "widget.addEventListener":
                        // silent mode: remove
                        if (!silentmode)
                            changed = convertJSManual(ref text, oldlast, occurText, defaultHelpText1 + occurText + defaultHelpText2, string.Empty, changed, filename);
                        // In silent mode these event members stay in place and are not reported;
                        // only interactive mode prompts for them.
                        break;
                    case "widget.ondragstop":
                        // silent mode: remove
                        if (!silentmode)
                            changed = convertJSManual(ref text, oldlast, occurText, defaultHelpText1 + occurText + defaultHelpText2, string.Empty, changed, filename);
                        break;
                    case "widget.ondragstart":
                        // silent mode: remove
                        if (!silentmode)
                            changed = convertJSManual(ref text, oldlast, occurText, defaultHelpText1 + occurText + defaultHelpText2, string.Empty, changed, filename);
                        break;
                    // else error
                    default:
                        // Any other widget member is reported, and in silent mode it ends the
                        // conversion.
                        changed = convertJSManual(ref text, oldlast, occurText, defaultHelpText1 + occurText + defaultHelpText2, string.Empty, changed, filename);
                        break;
                }

                // Moves on so the same occurrence is not found again.
                last++;
            }

            return changed;
        }

        /// <summary>
        /// Convert javascript code related to the widgetWindow interface.
        /// The widgetWindow interface is completly unforseen in W3C standards.
        /// We need to interpret all calls in this interface as errors.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="filename">The name of the processed text (mostly a filename).</param>
        /// <returns>True if the text has changed.</returns>
        private bool convertJSWidgetWindowInterface(ref string text, string filename)
        {
            // detect changed text
            bool changed = false;

            int last = 0;

            // Same scan as for "widget.". "widget." never matches inside "widgetWindow." because
            // the seventh character differs, so the two converters do not overlap.
            while (searchNextOccurJS(text, "widgetWindow.", last) != text.Length)
            {
                // continue from last find
                last = searchNextOccurJS(text, "widgetWindow.", last);

                int oldlast = last;

                // check if valid variable
                if (last > 0)
                    if (Char.IsLetterOrDigit(text[last - 1]) || text[last - 1] == '.')
                    {
                        last++;
                        continue;
                    }

                // get content
                string occurText = "widgetWindow.";
                last += occurText.Length;
                while ((last < text.Length) && (Char.IsLetterOrDigit(text[last]) || text[last] == '.' || text[last] == '_'))
                {
                    occurText += text[last];
                    last++;
                }

                // check content and convert
                switch (occurText)
                {
                    // widgetWindow interface
                    case "widgetWindow.status":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetWindowstatusHelpText, string.Empty, changed, filename);
                        break;
                    case "widgetWindow.defaultStatus":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetWindowdefaultStatusHelpText, string.Empty, changed, filename);
                        break;
                    case "widgetWindow.moveTo":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetWindowmoveToHelpText, string.Empty, changed, filename);
                        break;
                    case "widgetWindow.moveBy":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetWindowmoveByHelpText, string.Empty, changed, filename);
                        break;
                    case "widgetWindow.resizeTo":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetWindowresizeToHelpText, string.Empty, changed, filename);
                        break;
                    case "widgetWindow.resizeBy":
                        changed = convertJSManual(ref text, oldlast, occurText, widgetWindowresizeByHelpText, string.Empty, changed, filename);
                        break;
                    // else error
                    default:
                        // Every widgetWindow member is reported; none has an automatic
                        // replacement.
                        changed = convertJSManual(ref text, oldlast, occurText, defaultWindowHelpText1 + occurText + defaultHelpText2, string.Empty, changed, filename);
                        break;
                }

                last++;
            }

            return changed;
        }

        /// <summary>
        /// Convert javascript code related to the WidgetModeChangeEvent interface.
        /// The WidgetModeChangeEvent interface is completly unforseen in W3C standards.
        /// We need to interpret all calls in this interface as errors.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="filename">The name of the processed text (mostly a filename).</param>
        /// <returns>True if the text has changed.</returns>
        private bool convertJSWidgetModeChangeEventInterface(ref string text, string filename)
        {
            // detect changed text
            bool changed = false;

            int last = 0;

            while (searchNextOccurJS(text, "WidgetModeChangeEvent.", last) != text.Length)
            {
                // continue from last find
                last = searchNextOccurJS(text, "WidgetModeChangeEvent.", last);

                int oldlast = last;

                // check if valid variable
                if (last > 0)
                    if (Char.IsLetterOrDigit(text[last - 1]) || text[last - 1] == '.')
                    {
                        last++;
                        continue;
                    }

                // get content
                string occurText = "WidgetModeChangeEvent.";
                last += occurText.Length;
                while ((last < text.Length) && (Char.IsLetterOrDigit(text[last]) || text[last] == '.' || text[last] == '_'))
                {
                    occurText += text[last];
                    last++;
                }

                // check content and convert
                switch (occurText)
                {
                    // WidgetModeChangeEvent interface
                    case "WidgetModeChangeEvent.widgetMode":
                        changed = convertJSManual(ref text, oldlast, occurText, WidgetModeChangeEventwidgetModeHelpText, string.Empty, changed, filename);
                        break;
                    case "WidgetModeChangeEvent.initMediaTypeChangeEvent":
                        changed = convertJSManual(ref text, oldlast, occurText, WidgetModeChangeEventinitMediaTypeChangeEventHelpText, string.Empty, changed, filename);
                        break;
                    case "WidgetModeChangeEvent.initMediaTypeChangeEventNS":
                        changed = convertJSManual(ref text, oldlast, occurText, WidgetModeChangeEventinitMediaTypeChangeEventNSHelpText, string.Empty, changed, filename);
                        break;
                    // else error
                    default:
                        changed = convertJSManual(ref text, oldlast, occurText, defaultModeChangeEventHelpText1 + occurText + defaultHelpText2, string.Empty, changed, filename);
                        break;
                }

                last++;
            }

            return changed;
        }

        /// <summary>
        /// Convert javascript code related to the ResolutionEvent interface.
        /// The ResolutionEvent interface is completly unforseen in W3C standards.
        /// We need to interpret all calls in this interface as errors.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="filename">The name of the processed text (mostly a filename).</param>
        /// <returns>True if the text has changed.</returns>
        private bool convertJSResolutionEventInterface(ref string text, string filename)
        {
            // detect changed text
            bool changed = false;

            int last = 0;

            while (searchNextOccurJS(text, "ResolutionEvent.", last) != text.Length)
            {
                // continue from last find
                last = searchNextOccurJS(text, "ResolutionEvent.", last);

                int oldlast = last;

                // check if valid variable
                if (last > 0)
                    if (Char.IsLetterOrDigit(text[last - 1]) || text[last - 1] == '.')
                    {
                        last++;
                        continue;
                    }

                // get content
                string occurText = "ResolutionEvent.";
                last += occurText.Length;
                while ((last < text.Length) && (Char.IsLetterOrDigit(text[last]) || text[last] == '.' || text[last] == '_'))
                {
                    occurText += text[last];
                    last++;
                }

                // check content and convert
                switch (occurText)
                {
                    // ResolutionEvent interface
                    case "ResolutionEvent.width":
                        changed = convertJSManual(ref text, oldlast, occurText, ResolutionEventwidthHelpText, string.Empty, changed, filename);
                        break;
                    case "ResolutionEvent.height":
                        changed = convertJSManual(ref text, oldlast, occurText, ResolutionEventheightHelpText, string.Empty, changed, filename);
                        break;
                    case "ResolutionEvent.initMediaTypeChangeEvent":
                        changed = convertJSManual(ref text, oldlast, occurText, ResolutionEventinitMediaTypeChangeEventHelpText, string.Empty, changed, filename);
                        break;
                    case "ResolutionEvent.initMediaTypeChangeEventNS":
                        changed = convertJSManual(ref text, oldlast, occurText, ResolutionEventWidgetModeChangeEventNSHelpText, string.Empty, changed, filename);
                        break;
                    // else error
                    default:
                        changed = convertJSManual(ref text, oldlast, occurText, defaultResolutionEventHelpText1 + occurText + defaultHelpText2, string.Empty, changed, filename);
                        break;
                }

                last++;
            }

            return changed;
        }

        /// <summary>
        /// Convert a line in javascript code manually.
        /// The bool to detect changes can be overwritten by true.
        /// If you prefer returning '1' you can change the string newText, set it empty and "service" the return value.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="pos">The position where the error was found.</param>
        /// <param name="searchcode">The code to search for the used line to replace.</param>
        /// <param name="showtext">The text to display to the user to help user understanding the error.</param>
        /// <param name="newText">The text to new replace in the text.</param>
        /// <param name="changed">True if text has changed.</param>
        /// <param name="filename">The name of the changed file (mostly the filename).</param>
        /// <returns>True if the text has changed.</returns>
        private bool convertJSManual(ref string text, int pos, string searchcode, string showtext, string newText, bool changed, string filename)
        {
            bool output = false;
            string text_backup = text;

            // In interactive mode the automatic replacement is spliced in before the prompt, so
            // the user sees the line already converted. text_backup keeps the unconverted text for
            // the comparison after the prompt. In silent mode nothing is spliced here, because the
            // method throws below.
            if (newText != string.Empty && !silentmode)
                text = text.Substring(0, pos) + newText + text.Substring(pos + searchcode.Length, (text.Length - (pos + searchcode.Length)));

            // image the line
            // search the lines start pos
            int linestart = pos;
            int lineend = pos;
            // linestart ends just after the previous '\n', or at 0. lineend ends on the next '\n',
            // which is included, or on the last character. Example: in "a\nwidget.show();\nb" with
            // pos 2, the line is "widget.show();\n".
            while (linestart > 0)
            {
                linestart--;
                if (text[linestart] == '\n')
                {
                    // new line found
                    linestart++;
                    break;
                }
            }
            // search the lines end pos
            while (lineend < (text.Length - 1))
            {
                lineend++;
                if (text[lineend] == '\n')
                {
                    // new line found
                    break;
                }
            }

            // no user interaction in silent mode
            if (silentmode)
            {
                // Silent mode cannot ask, so it fails with the help text and the offending line.
                // Every caller without its own silent branch therefore ends the conversion here.
                throw new Exception(showtext + "\r\n" + text.Substring(linestart, (lineend - linestart) + 1));
            }

            // get information from user
            RequestForm form = new RequestForm(showtext, filename, text.Substring(linestart, (lineend - linestart) + 1), true);
            form.ShowDialog();
            // With no automatic replacement, returning the line unchanged keeps the Opera call and
            // sets addFeature. Any edit replaces the whole line, its newline included, and sets
            // addFeature again if the searched code is still in it. Abort keeps the text as it is,
            // including any automatic replacement, and also sets addFeature.
            if (!form.abord)
            {
                // add the opera extension if the user detects an invalid widget interface call
                if (newText == string.Empty && form.returnvalue == text_backup.Substring(linestart, (lineend - linestart) + 1))
                    addFeature = true;
                else
                {
                    // user changes something in the line
                    output = true;
                    // Add new text at this position.
                    text = text.Substring(0, linestart) + form.returnvalue + text.Substring(lineend + 1, (text.Length - lineend - 1));
                    // user changes something to an invalid call again
                    if (searchNextOccurJS(form.returnvalue, searchcode, 0) < form.returnvalue.Length)
                        addFeature = true;
                }
            }
            else
                addFeature = true;

            // An occured changed is always changed, so is the replacement the user kept by aborting.
            if (changed || newText != string.Empty)
                output = true;

            // output is true when the user edited the line, when a change was already pending, or
            // when newText was spliced in.
            return output;
        }


        /// <summary>
        /// Convert a line in javascript code in silent mode. Mostly used for silent error removement.
        /// The bool to detect changes can be overwritten by true.
        /// If you prefer returning '1' you can change the string newText, set it empty and "service" the return value.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="pos">The position where the error was found.</param>
        /// <param name="searchcode">The code to search for the used line to replace.</param>
        /// <param name="newText">The text to new replace in the text.</param>
        /// <param name="changed">True if text has changed.</param>
        /// <returns>True if the text has changed.</returns>
        private bool convertJSSilent(ref string text, int pos, string searchcode, string newText, bool changed)
        {
            // Example: "x=widget.originURL;" with pos 2 and searchcode "widget.originURL" becomes
            // "x=widget.id;". An empty newText leaves both the text and the flag as they are.
            if (newText != string.Empty)
                text = text.Substring(0, pos) + newText + text.Substring(pos + searchcode.Length, (text.Length - (pos + searchcode.Length)));

            // An occured change is always changed.
            return (changed || (newText != string.Empty));
        }

        /// <summary>
        /// Convert a full function (text between () and {}) in javascript code manually.
        /// The bool to detect changes can be overwritten by true.
        /// If you prefer returning '1' you can change the string newText, set it empty and "service" the return value.
        /// This function can delete the whole occurence (text between () and {}).
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="pos">The position where the error was found.</param>
        /// <param name="searchcode">The code to search for the used line to replace.</param>
        /// <param name="showtext">The text to display to the user to help user understanding the error.</param>
        /// <param name="newText">The text to new replace in the text.</param>
        /// <param name="changed">True if text has changed.</param>
        /// <param name="filename">The name of the changed file (mostly the filename).</param>
        /// <returns>True if the text has changed.</returns>
        private bool convertJSManualDelete(ref string text, int pos, string searchcode, string showtext, string newText, bool changed, string filename)
        {
            bool output = false;

            // Unlike convertJSManual, this replaces everything from pos through the end of the
            // function that getJSEndOfFunction finds. It does so even in silent mode, before
            // throwing.
            if (newText != string.Empty)
                text = text.Substring(0, pos) + newText + text.Substring((getJSEndOfFunction(text, pos, searchcode, filename) + 1), (text.Length - (getJSEndOfFunction(text, pos, searchcode, filename) + 1)));

            // image the line
            // search the lines start pos
            int linestart = pos;
            int lineend = pos;
            while (linestart > 0)
            {
                linestart--;
                if (text[linestart] == '\n')
                {
                    // new line found
                    linestart++;
                    break;
                }
            }
            // search the lines end pos
            while (lineend < (text.Length - 1))
            {
                lineend++;
                if (text[lineend] == '\n')
                {
                    // new line found
                    break;
                }
            }

            // get information from user if not in silent mode
            if (silentmode)
            {
                throw new Exception(showtext + "\r\n" + text.Substring(linestart, (lineend - linestart) + 1));
            }
            RequestForm form = new RequestForm(showtext, filename, text.Substring(linestart, (lineend - linestart) + 1), true);
            form.ShowDialog();
            // Here an unchanged return still counts as a change and does not set addFeature.
            if (!form.abord)
            {
                // user changes something in the line
                output = true;
                // add the new text
                text = text.Substring(0, linestart) + form.returnvalue + text.Substring(lineend + 1, (text.Length - lineend - 1));
            }
            else
                addFeature = true;

            // An occured changed is always changed, so is the replacement the user kept by aborting.
            if (changed || newText != string.Empty)
                output = true;

            return output;
        }

        /// <summary>
        /// Adds the opera compatibility feature to the W3C extension doc.
        /// The feature adds all the necessary JavaScript functions to stay opera compatible.
        /// </summary>
        /// <param name="doc">The widget element.</param>
        private void addOperaFeature(ref XmlDocument doc)
        {
            string url = operaPropExNS;

            RequestForm form;

            // silent mode no user interaction
            if (silentmode)
            {
                // Silent mode cannot ask for the feature name, so it fails here.
                throw new Exception("The widget needs an Opera widget compatibility extension. This extension is implemented by a feature for the widget environment, which provides the necessary JavaScript functions. Please enter the url (name) of the Opera compatibility feature.");
            }

            // Empty input asks again. Abort keeps the current value, which starts as
            // operaPropExNS.
            while (true)
            {
                // ask user for extension
                form = new RequestForm("The widget needs an Opera widget compatibility extension. This extension is implemented by a feature for the widget environment, which provides the necessary JavaScript functions. Please enter the url (name) of the Opera compatibility feature.", string.Empty, url);
                form.ShowDialog();
                if (!form.abord)
                {
                    if (form.returnvalue == string.Empty)
                        continue;
                    else
                        url = form.returnvalue;
                }
                break;
            }

            // The feature element is appended as the last child of the first widget element, as
            // <feature name="..."/>.
            XmlElement feature = doc.CreateElement("feature");
            XmlAttribute featurename = doc.CreateAttribute("name");
            featurename.Value = url;
            feature.Attributes.SetNamedItem(featurename);
            doc.GetElementsByTagName("widget")[0].AppendChild(feature);

            return;
        }

        /// <summary>
        /// Adds the wookie proxify to the widgetruntime 
        /// to be able to use external applications with
        /// "XmlHttpRequest" usage.
        /// </summary>
        private void addProxify()
        {
            // add "widget.proxify" to all
            // JavaScript files
            string filecontent;
            // Runs after config.xml is saved. Every .js file is rewritten, whether or not it uses
            // XMLHttpRequest.
            foreach (string jsfile in jsFiles)
            {
                filecontent = File.ReadAllText(jsfile);
                addProxifyWorkWithContent(ref filecontent, jsfile);
                File.WriteAllText(jsfile, filecontent);
            }

            // HTML files
            HtmlAgilityPack.HtmlDocument html;
            HtmlAgilityPack.HtmlNode root;
            HtmlNodeCollection script_nodes;
            foreach (string htmlfile in htmlFiles)
            {
                filecontent = File.ReadAllText(htmlfile);
                html = new HtmlAgilityPack.HtmlDocument();
                html.OptionWriteEmptyNodes = true;
                html.LoadHtml(filecontent);
                root = html.DocumentNode;
                script_nodes = root.SelectNodes("//script[@type='text/javascript']");
                if (script_nodes != null)
                {
                    foreach (HtmlNode child in script_nodes)
                    {
                        // search for textnode
                        foreach (HtmlNode subchild in child.ChildNodes)
                        {
                            if (subchild.NodeType == HtmlNodeType.Text)
                            {
                                string jscontent = subchild.InnerText;
                                addProxifyWorkWithContent(ref jscontent, htmlfile);
                                HtmlTextNode newJSnode = html.CreateTextNode(jscontent);
                                child.ReplaceChild(newJSnode, subchild);
                                break;
                            }
                        }
                    }
                }
                // Every page is saved, whether or not it changed.
                html.Save(htmlfile);
            }
        }

        /// <summary>
        /// Adds the wookie proxify to the widgetruntime 
        /// to the content (JavaScript or Html).
        /// </summary>
        /// <param name="content">The filecontent with XmlHttpRequest function.</param>
        /// <param name="file">The file to work with.</param>
        private void addProxifyWorkWithContent(ref string content, string file)
        {
            // search all "XmlHttpRequest" occurences
            List<string> XmlHttpRequestObjectNames = new List<string>();
            int pos = 0;

            // The first pass collects the names assigned as "name = new XMLHttpRequest". The
            // second pass wraps the URL argument of each such name's open call. Example: "var req
            // = new XMLHttpRequest(); req.open('GET', url, true);" becomes "... req.open('GET',
            // widget.proxify(url), true);".
            while (searchNextOccurJS(content, "XMLHttpRequest", pos) != content.Length)
            {
                // set last continue pos
                pos = searchNextOccurJS(content, "XMLHttpRequest", pos);
                int last_pos = pos;
                pos++;

                bool file_end = false;

                // search for "var" or "new", current char must be in front of "XMLHttpRequest"
                // search "n"
                last_pos--;
                if (last_pos < 0)
                    file_end = true;
                // Walks back over whitespace to the character before "XMLHttpRequest". file_end
                // records that the start of the content was reached.
                while ((last_pos >= 0) && ((content[last_pos] == '\n') || (content[last_pos] == ' ') || (content[last_pos] == '\t') || (content[last_pos] == '\r')))
                {
                    last_pos--;
                    if (last_pos < 0)
                        file_end = true;
                }

                // Only the lowercase keyword new directly before the type counts. "new
                // window.XMLHttpRequest" stops at the '.' and is not tracked.
                if (!file_end && content[last_pos] == 'w' && content[last_pos - 1] == 'e' && content[last_pos - 2] == 'n')
                {
                    // get object name
                    // search for "="
                    last_pos -= 3;
                    if (last_pos < 0)
                        file_end = true;
                    while ((last_pos >= 0) && ((content[last_pos] == '\n') || (content[last_pos] == ' ') || (content[last_pos] == '\t') || (content[last_pos] == '\r')))
                    {
                        last_pos--;
                        if (last_pos < 0)
                            file_end = true;
                    }
                    // An assignment is required; "return new XMLHttpRequest()", or passing the
                    // object as an argument, is not tracked.
                    if (!file_end && content[last_pos] == '=')
                    {
                        // search the variable name
                        last_pos--;
                        while ((last_pos >= 0) && ((content[last_pos] == '\n') || (content[last_pos] == ' ') || (content[last_pos] == '\t') || (content[last_pos] == '\r')))
                        {
                            last_pos--;
                            if (last_pos < 0)
                                file_end = true;
                        }
                        if (!file_end)
                        {
                            string objectName = string.Empty;
                            // The name may contain letters, digits, '.', '[' and ']', so
                            // "this.req" and "reqs[0]" are collected whole.
                            for (; last_pos >= 0 && (Char.IsLetterOrDigit(content[last_pos]) || content[last_pos] == '.' || content[last_pos] == '[' || content[last_pos] == ']'); last_pos--)
                                objectName = content[last_pos] + objectName;

                            XmlHttpRequestObjectNames.Add(objectName);
                            continue;
                        }
                    }
                }
            }

            // search for all .open( and ) functions of the details found above and add proxify call
            foreach (string objectName in XmlHttpRequestObjectNames)
            {
                // test with current object name
                pos = 0;
                while (searchNextOccurJS(content, objectName, pos) != content.Length)
                {
                    pos = searchNextOccurJS(content, objectName, pos);
                    int objectPos = pos + objectName.Length;
                    pos++;

                    // There must be room for ".open" after the name. Near the end of the content,
                    // the search for this name stops.
                    if ((objectPos + 4) >= content.Length)
                        break;

                    // search for open
                    if (content[objectPos] == '.' && content[objectPos + 1] == 'o' && content[objectPos + 2] == 'p' && content[objectPos + 3] == 'e' && content[objectPos + 4] == 'n')
                    {
                        // open found
                        List<string> parameters = getJSParams(content, pos - 1, objectName + ".open", file);
                        // test parts
                        if (parameters.Count >= 2)
                        {
                            // Only open calls with at least two arguments are wrapped. The second
                            // argument is the URL.
                            string newParameter = "widget.proxify(" + parameters.ElementAt(1) + ")";
                            int endPosition = getJSEndOfFunction(content, pos - 1, objectName + ".open", file);
                            if (endPosition != -1)
                            {
                                // The URL argument is found by searching for its own text inside
                                // the open call. Adding pos - 1 turns the offset in that substring
                                // into an index in content.
                                int startPos = searchNextOccurJS(content.Substring(pos - 1, ((endPosition) - (pos - 1))), parameters.ElementAt(1), 0) + (pos - 1);
                                int endPos = startPos + parameters.ElementAt(1).Length;
                                // save new
                                content = content.Substring(0, startPos) + newParameter + content.Substring(endPos, (content.Length - (endPos)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds changes, to get the widget running with this api.
        /// </summary>
        /// <param name="text">The full content.</param>
        private void operaCompatibilityChanges(string text)
        {
            // text is the single page's content. When both library variants are referenced, the
            // Mootools branch wins.
            string uwa_verstr = string.Empty;

            // UWA_Opera_Mootools.js
            if (text.Contains("http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Mootools.js"))
            {
                // The ?v= version is removed together with the URL, so the src becomes the local
                // file name alone.
                uwa_verstr = getUWAApiVersion(text, "http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Mootools.js?v=");

                // remove import of original library
                if (uwa_verstr != string.Empty)
                    text = text.Replace("http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Mootools.js?v=" + uwa_verstr, "UWA_Opera_Mootools.js");
                else
                    text = text.Replace("http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Mootools.js", "UWA_Opera_Mootools.js");
                // The page is written here; text is then reused for the library content.
                File.WriteAllText(htmlFiles[0], text);

                // copy UWA_Opera_Mootools.js modification
                if (!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "operaUWA", "UWA_Opera_Mootools.js")))
                    throw new Exception("Can´t find the necessary UWA_Opera_Mootools.js file. Please check that the program settings are right and UWA_Opera_Mootools.js exists.");

                // File.Copy without overwrite throws if the widget already has this file.
                File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "operaUWA", "UWA_Opera_Mootools.js"), Path.Combine(myWorkDir, "UWA_Opera_Mootools.js"));
                text = File.ReadAllText(Path.Combine(myWorkDir, "UWA_Opera_Mootools.js"));

                // wookie adaption -> exchange widget.preferenceForKey -> widget.wookiepreferenceForKey
                if (Properties.Settings.Default.WookieAdaptation)
                {
                    // exchange function names
                    text = text.Replace("widget.preferenceForKey", "widget.wookiepreferenceForKey");
                    // Replace only acts on exact text; if the included library copy differs, the
                    // renaming or the proxify injection does nothing, without notice.
                    text = text.Replace("widget.setPreferenceForKey", "widget.wookiesetPreferenceForKey");

                    // add wookie proxify
                    text = text.Replace("n.open(e.toUpperCase(),f,this.options.async", "n.open(e.toUpperCase(),widget.proxify(f),this.options.async");
                }

                // save
                string filecontent = File.ReadAllText(Path.Combine(myWorkDir, "operaPreferences.js"));
                // Adds a widget.openURL shim to operaPreferences.js, which convertJS copied
                // earlier, so that file must exist.
                filecontent += "\r\nwidget.openURL = function (url) {return window.open(url);}";
                File.WriteAllText(Path.Combine(myWorkDir, "operaPreferences.js"), filecontent);
                File.WriteAllText(Path.Combine(myWorkDir, "UWA_Opera_Mootools.js"), text);
            }
            // UWA_Opera_Alone.js
            else
            {
                uwa_verstr = getUWAApiVersion(text, "http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Alone.js?v=");

                // remove import of original library
                if (uwa_verstr != string.Empty)
                    text = text.Replace("http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Alone.js?v=" + uwa_verstr, "UWA_Opera_Alone.js");
                else
                    text = text.Replace("http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Alone.js", "UWA_Opera_Alone.js");
                File.WriteAllText(htmlFiles[0], text);

                // copy UWA_Opera_Alone.js modification
                if (!File.Exists(Path.Combine(Properties.Settings.Default.IncludeDir, "operaUWA", "UWA_Opera_Alone.js")))
                    throw new Exception("Can´t find the necessary UWA_Opera_Alone.js file. Please check that the program settings are right and UWA_Opera_Alone.js exists.");

                File.Copy(Path.Combine(Properties.Settings.Default.IncludeDir, "operaUWA", "UWA_Opera_Alone.js"), Path.Combine(myWorkDir, "UWA_Opera_Alone.js"));
                text = File.ReadAllText(Path.Combine(myWorkDir, "UWA_Opera_Alone.js"));

                // wookie adaption -> exchange widget.preferenceForKey -> widget.wookiepreferenceForKey
                if (Properties.Settings.Default.WookieAdaptation)
                {
                    // exchange function names
                    text = text.Replace("widget.preferenceForKey", "widget.wookiepreferenceForKey");
                    text = text.Replace("widget.setPreferenceForKey", "widget.wookiesetPreferenceForKey");

                    // add wookie proxify
                    text = text.Replace("h.open(j,g,true)", "h.open(j,widget.proxify(g),true)");
                }

                // save
                string filecontent = File.ReadAllText(Path.Combine(myWorkDir, "operaPreferences.js"));
                filecontent += "\r\nwidget.openURL = function (url) {return window.open(url);}";
                File.WriteAllText(Path.Combine(myWorkDir, "operaPreferences.js"), filecontent);
                File.WriteAllText(Path.Combine(myWorkDir, "UWA_Opera_Alone.js"), text);
            }
        }

        /// <summary>
        /// Gets the version number of the UWA api used in the widget.
        /// </summary>
        /// <param name="text">The filecontent to search in.</param>
        /// <param name="detectvertext">The import text of the API, directly followed by the version.</param>
        private string getUWAApiVersion(string text, string detectvertext)
        {
            string output = string.Empty;

            if (text.Contains(detectvertext))
            {
                int pos = searchNextPos(text, detectvertext, 0);
                // Example: with detectvertext ending in "?v=" and the text continuing "208\">",
                // the result is "208". The result is empty when detectvertext is absent, and
                // callers then replace the bare URL.
                pos += detectvertext.Length;
                // add version number
                for (; Char.IsDigit(text[pos]); pos++)
                {
                    output += text[pos];
                }
            }

            return output;
        }
    }
}
