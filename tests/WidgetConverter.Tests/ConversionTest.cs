/*
 * Gives every test instance a fresh folder named by a GUID under the temp directory. The
 * constructor then overwrites the shared static Settings.Default, so the converter code reads the
 * test's paths and fixed options, and Dispose deletes the folder. Input helpers build on one
 * another: Write and Png create files, Zip packs texts, and the widget builders combine them into
 * sample inputs. ReadWgt, ConvertedWidget and Config read back what a conversion produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using Galnodex.Colorado.Properties;
using Ionic.Zip;

namespace WidgetConverter.Tests
{
    // Base of the tests that convert: the settings as Program.Main sets them, a folder of the test's own
    // for its input and the working directory, one widget of each format, and a reader of the .wgt files made.
    public abstract class ConversionTest : IDisposable
    {
        /// <summary>
        /// Namespace of the W3C widget config.xml; Config binds it to the prefix w.
        /// </summary>
        protected const string W3CNamespace = "http://www.w3.org/ns/widgets";
        /// <summary>
        /// The GUID in N format (32 hex digits, no hyphens) keeps the folders of different test
        /// instances apart, even when the temp directory is shared.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "WidgetConverter.Tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance per test, so these values are reset before each test.
        /// Settings.Default is one shared object, and a change a test makes survives until the next
        /// constructor.
        /// </summary>
        protected ConversionTest()
        {
            Directory.CreateDirectory(dir);
            // Include files come from the resources folder next to the test assembly.
            Settings.Default.IncludeDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources");
            Settings.Default.WorkDirNameLength = 20;
            // The working directory lies inside the test folder, so Dispose also removes whatever
            // conversions left there.
            Settings.Default.WorkingDir = Path.Combine(dir, "WorkingDir");
            Settings.Default.WookieAdaptation = true;
            Settings.Default.RemoveIGAnalytics = true;
            Settings.Default.WidgetDefWidth = 300;
            Settings.Default.WidgetDefHeight = 300;
        }

        public void Dispose()
        {
            // Recursive delete removes inputs, outputs and working directories in one step.
            Directory.Delete(dir, true);
        }

        // writes a file of the test's input and gives its path
        protected string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            // name may contain subfolders such as in/sub/uwa.html; they are created before
            // writing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        // draws a PNG of the given size and gives its file:// address
        protected string Png(string name, int width, int height)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // width - 1 and height - 1 keep the ellipse's right and bottom edge inside the
                    // bitmap; a 16 by 16 icon gets an ellipse spanning pixels 0 to 15.
                    graphics.FillEllipse(Brushes.SteelBlue, 0, 0, width - 1, height - 1);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            return new Uri(path).AbsoluteUri;
        }

        // packs the given files (name, text, name, text ...) into a zip package
        protected string Zip(string name, params string[] namesAndTexts)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipFile zip = new ZipFile())
            {
                // Names and texts are read in pairs, entry i naming and i + 1 holding the text.
                // The array length must be even, or the last name's text is read past the end.
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                {
                    zip.AddEntry(namesAndTexts[i], namesAndTexts[i + 1]);
                }
                zip.Save(path);
            }
            return path;
        }

        // an Opera widget; its files stand in the folder prefix inside the package ("" for none), head is added to its page's head,
        // more are further files (name, text ...)
        protected string OperaWidget(string name, string prefix = "", string script = null, string head = "", params string[] more)
        {
            // prefix goes before every base file name, so prefix "w/" gives w/config.xml. Entries
            // in more are appended after the four base files, and a null script selects the
            // default one using widget.preferenceForKey, XMLHttpRequest and widget.openURL.
            return Zip(name, new[] {
                prefix + "config.xml", "<widget network=\"public\" defaultmode=\"application\" dockable=\"yes\">"
                    + "<widgetname>Weather</widgetname><width>320</width><height>240</height>"
                    + "<author><name>Jane Doe</name><email>jane@example.org</email><organization>Example Org</organization></author>"
                    + "<id><host>example.org</host><name>weather</name><revised>2009-01</revised></id><icon>icon.png</icon>"
                    + "<security><access><host>api.example.org</host><port>80</port><protocol>http</protocol></access></security></widget>",
                prefix + "index.html", "<html>\n<head>\n<title>Weather</title>\n<link rel=\"stylesheet\" type=\"text/css\" href=\"style.css\" />\n"
                    + "<script type=\"text/javascript\" src=\"main.js\"></script>\n" + head + "</head>\n<body><div id=\"out\"></div></body>\n</html>\n",
                prefix + "main.js", script ?? "var city = widget.preferenceForKey(\"city\");\n"
                    + "function load() {\n var req = new XMLHttpRequest();\n req.open(\"GET\", \"http://api.example.org/?city=\" + city, true);\n req.send(null);\n}\n"
                    + "function more() {\n widget.openURL(\"http://example.org/more\");\n}\n",
                prefix + "style.css", "body { color: black; }\n@media all and (-o-widget-mode: application) { body { width: 320px; } }\n" }.Concat(more).ToArray());
        }

        // an iGoogle gadget with two locales whose message bundles are file:// addresses
        protected string IGoogleGadget(string name, string contents = null)
        {
            // thumb.png, de.msg and fr.msg always land directly in the test folder whatever name
            // is, so a second call in one test rewrites them.
            string thumbnail = Png("thumb.png", 120, 60);
            // The German bundle has an only_de message the French one lacks, and an &amp; entity,
            // so the locales differ in both keys and escaping.
            string de = new Uri(Write("de.msg", "<messagebundle><msg name=\"title\">Wetter</msg><msg name=\"city\">Stadt</msg>"
                + "<msg name=\"hello\">Hallo &amp; willkommen</msg><msg name=\"only_de\">nur deutsch</msg></messagebundle>")).AbsoluteUri;
            string fr = new Uri(Write("fr.msg", "<messagebundle><msg name=\"title\">Météo</msg><msg name=\"city\">Ville</msg>"
                + "<msg name=\"hello\">Bonjour</msg></messagebundle>")).AbsoluteUri;
            // contents replaces the default home-view Content element. The title and the city
            // preference's display name are __MSG_ references to bundle keys, and the unit
            // preference is an enum with two values.
            return Write(name, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Module>"
                + "<ModulePrefs title=\"__MSG_title__\" description=\"A weather gadget\" author=\"Jane Doe\" author_email=\"jane@example.org\" thumbnail=\"" + thumbnail + "\">"
                + "<Require feature=\"dynamic-height\"/><Require feature=\"flash\"/><Locale lang=\"de\" messages=\"" + de + "\"/><Locale lang=\"fr\" messages=\"" + fr + "\"/></ModulePrefs>"
                + "<UserPref name=\"city\" display_name=\"__MSG_city__\" required=\"true\"/>"
                + "<UserPref name=\"unit\" display_name=\"Unit\" datatype=\"enum\" default_value=\"c\"><EnumValue value=\"c\" display_value=\"Celsius\"/><EnumValue value=\"f\" display_value=\"Fahrenheit\"/></UserPref>"
                + (contents ?? "<Content type=\"html\" view=\"home\"><![CDATA[<div id=\"w\">__MSG_hello__</div><script type=\"text/javascript\">gadgets.window.adjustHeight();</script>]]></Content>")
                + "</Module>");
        }

        // a UWA widget page; icon is its <link rel="icon"> (or none), meta more meta tags
        protected string UWAWidget(string name, bool icon = true, string meta = "")
        {
            // With icon false the page has no rel=icon link and no PNG is drawn. meta is inserted
            // after the keywords tag, before the title.
            return Write(name, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
                + "<html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:widget=\"http://www.netvibes.com/ns/\">\n<head>\n"
                + "<meta name=\"author\" content=\"Jane Doe\" />\n<meta name=\"email\" content=\"jane@example.org\" />\n"
                + "<meta name=\"description\" content=\"A UWA weather widget\" />\n<meta name=\"version\" content=\"1.2\" />\n"
                + "<meta name=\"keywords\" content=\"weather, forecast\" />\n" + meta
                + "<title>UWA Weather</title>\n"
                + (icon ? "<link rel=\"icon\" type=\"image/png\" href=\"" + Png("icon.png", 16, 16) + "\" />\n" : string.Empty)
                + "<link rel=\"stylesheet\" type=\"text/css\" href=\"http://www.netvibes.com/themes/uwa/style.css\" />\n"
                + "<script type=\"text/javascript\" src=\"http://www.netvibes.com/js/UWA/load.js.php?env=Standalone\"></script>\n"
                + "<widget:preferences>\n<preference name=\"unit\" type=\"list\" label=\"Unit\" defaultValue=\"c\">\n"
                + "<option value=\"c\" label=\"Celsius\" />\n<option value=\"f\" label=\"Fahrenheit\" />\n</preference>\n</widget:preferences>\n"
                + "<script type=\"text/javascript\">\nwidget.onLoad = function () { widget.setBody(widget.lang == \"de_DE\" ? \"Wetter\" : \"Weather\"); };\n</script>\n"
                + "</head>\n<body></body>\n</html>\n");
        }

        // the files of the one .wgt the conversion left in the working directory, by name
        protected Dictionary<string, string> ConvertedWidget()
        {
            // Single throws unless the working directory tree holds exactly one .wgt, so a test
            // fails if a conversion left none or several.
            return ReadWgt(Directory.GetFiles(Settings.Default.WorkingDir, "*.wgt", SearchOption.AllDirectories).Single());
        }

        protected static Dictionary<string, string> ReadWgt(string path)
        {
            using (ZipFile zip = ZipFile.Read(path))
            {
                // Directory entries are skipped. Keys are entry names including any folder path,
                // and each text is read with StreamReader's default UTF-8 handling.
                return zip.Entries.Where(entry => !entry.IsDirectory).ToDictionary(entry => entry.FileName, entry =>
                {
                    using (StreamReader reader = new StreamReader(entry.OpenReader()))
                    {
                        return reader.ReadToEnd();
                    }
                });
            }
        }

        // the config.xml of a .wgt, with the prefix w for the W3C namespace
        protected static XmlDocument Config(Dictionary<string, string> wgt, out XmlNamespaceManager ns)
        {
            XmlDocument config = new XmlDocument();
            config.LoadXml(wgt["config.xml"]);
            ns = new XmlNamespaceManager(config.NameTable);
            // XPath has no default namespace, so queries must write //w:widget; a bare //widget
            // would not match the W3C element.
            ns.AddNamespace("w", W3CNamespace);
            return config;
        }
    }
}
