/*
 * Exercises UWAWidgetConverter, which turns an HTML page carrying meta tags into a W3C widget. The
 * first test runs ConvertPrepare with scripted answers for size and locales. It checks config.xml,
 * the keywords and thumbnail in uwaNamespace, local copies of the icon, thumbnail and stylesheet
 * referenced from index.html, the proxy rewrite in load.js, and one load.js for each locale. The
 * second test checks that a page without an icon is refused, and that a screenshot and an extra
 * keywords tag are carried over.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Galnodex.Colorado;
using Galnodex.Colorado.Properties;
using Xunit;

namespace WidgetConverter.Tests
{
    public class UWATests : ConversionTest
    {
        private const string uwaNamespace = "https://converter.example/w3c-widget/extensions/uwa";

        [Fact]
        public void UWAWidgetConvertsToW3CWidget()
        {
            string path = UWAWidget("weather.html", meta: "<meta name=\"thumbnail\" content=\"" + Png("thumb.png", 48, 48) + "\" />\n");
            // The locale answer lists entries separated by |, each written as folder:lang:locale.
            // For example, de:de_DE:de produces locales/de/load.js with lang de_DE and locale de.
            using (Dialogs dialogs = new Dialogs((text, value) => text.Contains("width") ? "250" : (text.Contains("height") ? "180" : "en-us:en_US:us|de:de_DE:de")))
            {
                new ConvertPrepare(path).prepareAndConvertSingle();
                // There are four prompts: the third asks for localisation and the fourth reports
                // the end.
                Assert.Equal(4, dialogs.Texts.Count);
                Assert.StartsWith("The UWA widget needs localisation.", dialogs.Texts[2]);
                Assert.Equal("Finished conversion.", dialogs.Texts[3]);
            }

            Dictionary<string, string> wgt = ConvertedWidget();
            XmlNamespaceManager ns;
            XmlElement widget = Config(wgt, out ns).DocumentElement;
            Assert.Equal("UWA Weather", widget.SelectSingleNode("w:name", ns).InnerText);
            Assert.Equal("jane@example.org Jane Doe", ((XmlElement)widget.SelectSingleNode("w:author", ns)).GetAttribute("email") + " " + widget.SelectSingleNode("w:author", ns).InnerText);
            Assert.Equal("A UWA weather widget", widget.SelectSingleNode("w:description", ns).InnerText);
            // The version comes from the page, and the size comes from the answers 250 and 180.
            Assert.Equal("1.2 250x180", widget.GetAttribute("version") + " " + widget.GetAttribute("width") + "x" + widget.GetAttribute("height"));
            XmlElement icon = (XmlElement)widget.SelectSingleNode("w:icon", ns);
            Assert.Equal("icon.png 16x16", icon.GetAttribute("src") + " " + icon.GetAttribute("width") + "x" + icon.GetAttribute("height"));
            Assert.Equal("weather, forecast", widget.GetAttribute("keywords", uwaNamespace));
            // Both the thumbnail element and its src attribute are in uwaNamespace.
            Assert.Equal("thumb.png", ((XmlElement)widget.GetElementsByTagName("thumbnail", uwaNamespace)[0]).GetAttribute("src", uwaNamespace));
            Assert.True(wgt.ContainsKey("icon.png") && wgt.ContainsKey("thumb.png") && wgt.ContainsKey("style.css"));

            Assert.Contains("<link rel=\"icon\" type=\"image/png\" href=\"icon.png\" />", wgt["index.html"]);
            Assert.Contains("<meta name=\"thumbnail\" content=\"thumb.png\" />", wgt["index.html"]);
            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"style.css\" />", wgt["index.html"]);
            Assert.Contains("<script type=\"text/javascript\" src=\"load.js\"></script>", wgt["index.html"]);
            Assert.Contains("<preferenceoption value=\"c\" label=\"Celsius\">", wgt["index.html"]);
            // load.js first copies proxyUrl and instanceid_key from widget into globals. Requests
            // are then sent as proxy?instanceid_key=…&url= followed by the original address.
            Assert.Contains("var W3C_proxyUrl=widget.proxyUrl;\r\nvar W3C_instanceid_key=widget.instanceid_key;\r\nvar NV_PATH", wgt["load.js"]);
            Assert.Contains("a=W3C_proxyUrl+\"?instanceid_key=\"+W3C_instanceid_key+\"&url=\"+a;switch(f.type)", wgt["load.js"]);
            Assert.Contains("this.lang=\"de_DE\";this.locale=\"de\";", wgt["locales/de/load.js"]);
            Assert.Contains("this.lang=\"en_US\";this.locale=\"us\";", wgt["locales/en-us/load.js"]);
        }

        [Fact]
        public void PageWithoutIconIsRefusedAndAScreenshotBecomesUwaScreenshotAndAllKeywordsAreKept()
        {
            using (Dialogs dialogs = new Dialogs())
            {
                new ConvertPrepare(UWAWidget("noicon.html", icon: false)).prepareAndConvertSingle();
                // Refusal ends the run with that single message.
                Assert.StartsWith("Invalid widget file. Please check that the widget file contains <meta>-Tags", dialogs.Texts.Single());
            }

            string workDir = Path.Combine(dir, "work");
            Directory.CreateDirectory(workDir);
            // Png writes a 200x150 image and returns its file name, which the screenshot meta tag
            // points to.
            new UWAWidgetConverter(UWAWidget("shot.html", meta: "<meta name=\"screenshot\" content=\"" + Png("shot.png", 200, 150) + "\" />\n<meta name=\"keywords\" content=\"rain\" />\n"), workDir, true);
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(workDir, "config.xml"));
            Assert.Equal("shot.png", ((XmlElement)config.GetElementsByTagName("screenshot", uwaNamespace)[0]).GetAttribute("src", uwaNamespace));
            Assert.True(File.Exists(Path.Combine(workDir, "shot.png")));
            // The second keywords tag appends rain after the two keywords already present, joined
            // with ", ".
            Assert.Equal("weather, forecast, rain", config.DocumentElement.GetAttribute("keywords", uwaNamespace));
            Assert.Contains("<meta name=\"screenshot\" content=\"shot.png\" />", File.ReadAllText(Path.Combine(workDir, "index.html")));
        }
    }
}
