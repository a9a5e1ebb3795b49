/*
 * Exercises IGoogleGadgetConverter, which turns gadget XML into a W3C widget. Some tests run the
 * whole pipeline through ConvertPrepare.prepareAndConvertSingle inside a Dialogs scope, which
 * answers each prompt through a callback and records its text. Those tests then read the packed
 * result back through ConvertedWidget and Config. The other tests build the converter directly in
 * silent mode in a directory of their own and read the files it leaves there. The assertions cover
 * config.xml, the index.html script that picks a view page by mode, the content pages and message
 * files for each locale, and the shindig scripts copied into the package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Galnodex.Colorado;
using Galnodex.Colorado.Properties;
using Xunit;

namespace WidgetConverter.Tests
{
    public class IGoogleTests : ConversionTest
    {
        // converts a gadget without questions into a working directory of its own and gives the converter
        private IGoogleGadgetConverter ConvertSilently(string gadget, string workDir)
        {
            Directory.CreateDirectory(workDir);
            // The constructor performs the whole conversion, so the returned object is only
            // queried afterwards. The true argument suppresses prompts, as the later switch of
            // silentmode to false shows. The directory must already exist because the converter
            // writes into it.
            return new IGoogleGadgetConverter(gadget, workDir, true);
        }

        [Fact]
        public void IGoogleGadgetConvertsToW3CWidget()
        {
            string path = IGoogleGadget("weather.xml");
            // Prompts that mention preferred_width get 250 and those that mention preferred_height
            // get 180. Every other prompt keeps its offered value, so the locale question accepts
            // its default, which config.xml then shows as "de".
            using (Dialogs dialogs = new Dialogs((text, value) => text.Contains("preferred_width") ? "250" : (text.Contains("preferred_height") ? "180" : value)))
            {
                new ConvertPrepare(path).prepareAndConvertSingle();
                // Comparing the whole sequence fixes the order: locale, then height before width,
                // then the closing message. Any extra question fails the test.
                Assert.Equal(new[] { "Please select the default locale:", "Please enter the preferred_height as Integer for the widget.",
                    "Please enter the preferred_width as Integer for the widget.", "Finished conversion." }, dialogs.Texts);
            }

            Dictionary<string, string> wgt = ConvertedWidget();
            XmlNamespaceManager ns;
            XmlElement widget = Config(wgt, out ns).DocumentElement;
            Assert.Equal("de", widget.GetAttribute("defaultlocale"));
            // Each locale gives one name element carrying xml:lang, listed in the order de, fr.
            Assert.Equal(new[] { "de:Wetter", "fr:Météo" }, widget.SelectNodes("w:name", ns).Cast<XmlElement>().Select(name => name.GetAttribute("xml:lang") + ":" + name.InnerText));
            // Preferences keep the default values from the gadget, one element per UserPref.
            Assert.Equal(new[] { "city=change pls", "unit=c" }, widget.SelectNodes("w:preference", ns).Cast<XmlElement>().Select(pref => pref.GetAttribute("name") + "=" + pref.GetAttribute("value")));
            XmlElement icon = (XmlElement)widget.SelectSingleNode("w:icon", ns);
            Assert.Equal("thumb.png 120x60", icon.GetAttribute("src") + " " + icon.GetAttribute("width") + "x" + icon.GetAttribute("height"));
            // The size comes from the dialog answers, not from the gadget.
            Assert.Equal("250x180", widget.GetAttribute("width") + "x" + widget.GetAttribute("height"));
            Assert.True(wgt.ContainsKey("thumb.png") && wgt.ContainsKey("iGoogleSettingsButton.png") && wgt.ContainsKey("iGoogleWidgetMode.js"));

            // The home content also serves the default mode, so a missing or unknown mode still
            // loads a page.
            Assert.Contains("if(myWidgetModeGetter() == \"home\" || myWidgetModeGetter() == \"default\") document.getElementById(\"iGoogleModeContent\").setAttribute(\"src\", \"iGooglehomeModeContent.html\");", wgt["index.html"]);
            // The iframe is 18 pixels smaller than the widget in each direction: 250 gives 232 and
            // 180 gives 162. Pages whose mode matches nothing fall back to the error page.
            Assert.Contains("<iframe id=\"iGoogleModeContent\" width=\"232\" height=\"162\" src=\"iGoogleErrorPage.html\"", wgt["index.html"]);

            // Inside the HTML page the message text is inserted literally, "&" included.
            Assert.Contains("<div id=\"w\">Hallo & willkommen</div>", wgt["locales/de/iGooglehomeModeContent.html"]);
            Assert.Contains("<div id=\"w\">Bonjour</div>", wgt["locales/fr/iGooglehomeModeContent.html"]);
            Assert.Contains("<script type=\"text/javascript\" src=\"shindig/prefs.js\"></script>", wgt["locales/fr/iGooglehomeModeContent.html"]);
            // The page checks the city preference right after iGoogleInitAll.
            // WithoutWookieAdaptation... below shows that this check disappears.
            Assert.Contains("iGoogleInitAll();if(window.parent.widget.preferences['city']==''", wgt["locales/fr/iGooglehomeModeContent.html"]);
            // In the script message file the same text is percent-encoded: space becomes %20 and &
            // becomes %26.
            Assert.Contains("\"hello\":\"Hallo%20%26%20willkommen\"", wgt["locales/de/iGoogleLocaliseFile.js"]);
            Assert.Contains("setPrefSettingsLang='fr';", wgt["locales/fr/iGoogleLocaliseFile.js"]);

            Assert.Contains("features['dynamic-height']=null;", wgt["shindig/util.js"]);
            Assert.Contains("var proxyUrl = window.parent.widget.proxify(url);", wgt["shindig/io.js"]);
            Assert.True(wgt.ContainsKey("shindig/dynamic-height.js") && wgt.ContainsKey("shindig/flash.js") && wgt.ContainsKey("shindig/licensFiles/LICENSE"));
            // No "__" remains in any copied shindig file, so no placeholder is left unreplaced
            // there.
            Assert.DoesNotContain("__", string.Concat(wgt.Where(file => file.Key.StartsWith("shindig/")).Select(file => file.Value)));
        }

        [Fact]
        public void GadgetWithoutContentIsRefusedByTheSchema()
        {
            // The gadget has ModulePrefs and a UserPref but no Content element.
            string path = Write("empty.xml", "<Module><ModulePrefs title=\"Empty\"/><UserPref name=\"city\"/></Module>");
            using (Dialogs dialogs = new Dialogs())
            {
                new ConvertPrepare(path).prepareAndConvertSingle();
                // Exactly one message appears, the validation error, and no "Finished conversion."
                // follows.
                Assert.StartsWith("Can´t validate the widget XML file.", dialogs.Texts.Single());
            }
            // The search runs over the whole working directory, so any .wgt written at any depth
            // fails the test.
            Assert.Empty(Directory.GetFiles(Settings.Default.WorkingDir, "*.wgt", SearchOption.AllDirectories));
        }

        [Fact]
        public void MessagesFallBackToTheDefaultLocaleAndMissingOnesAreAsked()
        {
            string workDir = Path.Combine(dir, "work");
            IGoogleGadgetConverter converter = ConvertSilently(IGoogleGadget("weather.xml"), workDir);
            IGoogleGadgetLocale fr = converter.allLocales.Single(locale => locale.Lang == "fr");

            // fr has hello, so it gives "Bonjour". only_de exists only in the default locale de,
            // so it falls back to "nur deutsch". missing exists in no locale, so in silent mode it
            // becomes empty.
            Assert.Equal("Bonjour / nur deutsch / ", converter.stringLocaleReplace("__MSG_hello__ / __MSG_only_de__ / __MSG_missing__", fr));
            // The fallback text is also written into the fr message file, encoded like all the
            // others.
            Assert.Contains("\"only_de\":\"nur%20deutsch\"", File.ReadAllText(Path.Combine(workDir, "locales", "fr", "iGoogleLocaliseFile.js")));

            // a message of the bundle given again in the Locale element takes the Locale's text
            string inline = Write("inline.xml", File.ReadAllText(Path.Combine(dir, "weather.xml")).Replace("\"/></ModulePrefs>",
                "\"><msg name=\"city\" desc=\"the city asked for\">Commune</msg></Locale></ModulePrefs>"));
            IGoogleGadgetConverter inlineConverter = ConvertSilently(inline, Path.Combine(dir, "inline"));
            Assert.Equal("Commune", inlineConverter.stringLocaleReplace("__MSG_city__", inlineConverter.allLocales.Single(locale => locale.Lang == "fr")));

            // Changing silentmode on the converter that already exists makes stringLocaleReplace
            // ask for unknown keys. The typed answer replaces the placeholder while the
            // surrounding "!" stays.
            converter.silentmode = false;
            using (Dialogs dialogs = new Dialogs((text, value) => "typed"))
            {
                Assert.Equal("typed!", converter.stringLocaleReplace("__MSG_missing__!", fr));
                Assert.Contains("key \"missing\" for the language fr", dialogs.Texts.Single());
            }
        }

        [Fact]
        public void WithoutWookieAdaptationTheModePageChecksNoRequiredPreferences()
        {
            // Requires both preferences, yet with the adaptation off the init call is followed
            // directly by runOnLoadHandlers.
            Settings.Default.WookieAdaptation = false;
            string workDir = Path.Combine(dir, "prefs");
            ConvertSilently(Write("prefs.xml", "<Module><ModulePrefs title=\"Prefs\" height=\"200\" width=\"300\"/>"
                + "<UserPref name=\"city\" required=\"true\"/><UserPref name=\"zip\" required=\"true\"/>"
                + "<Content type=\"html\"><![CDATA[<p>hi</p>]]></Content></Module>"), workDir);
            // With no Locale elements, the page is written in the root of workDir rather than
            // under locales.
            Assert.Contains("iGoogleInitAll();gadgets.util.runOnLoadHandlers();", File.ReadAllText(Path.Combine(workDir, "iGoogledefaultModeContent.html")));
        }

        [Fact]
        public void ViewAttributesChooseTheViewPages()
        {
            string withoutView = Path.Combine(dir, "withoutView");
            // A Content element without a view attribute becomes the default page.
            ConvertSilently(IGoogleGadget("plain.xml", "<Content type=\"html\"><![CDATA[<p>plain</p>]]></Content>"), withoutView);
            Assert.Contains("document.getElementById(\"iGoogleModeContent\").setAttribute(\"src\", \"iGoogledefaultModeContent.html\");", File.ReadAllText(Path.Combine(withoutView, "index.html")));
            Assert.Contains("<p>plain</p>", File.ReadAllText(Path.Combine(withoutView, "locales", "de", "iGoogledefaultModeContent.html")));

            string twoViews = Path.Combine(dir, "twoViews");
            ConvertSilently(IGoogleGadget("views.xml", "<Content type=\"html\" view=\"profile, Home\"><![CDATA[<p>both</p>]]></Content>"), twoViews);
            // The view list is split at the comma, trimmed and lower-cased, so "Home" becomes
            // home. The first view names the page, and every view, plus default, loads it.
            Assert.Contains("if(myWidgetModeGetter() == \"profile\" || myWidgetModeGetter() == \"home\" || myWidgetModeGetter() == \"default\") document.getElementById(\"iGoogleModeContent\").setAttribute(\"src\", \"iGoogleprofileModeContent.html\");",
                File.ReadAllText(Path.Combine(twoViews, "index.html")));
            Func<string, string> page = view => File.ReadAllText(Path.Combine(twoViews, "locales", "fr", "iGoogle" + view + "ModeContent.html"));
            Assert.True(page("profile").Contains("<p>both</p>") && page("home").Contains("<p>both</p>") && page("default").Contains("<p>both</p>"));
            // The canvas page is still written, but without the content reserved for the other
            // views.
            Assert.DoesNotContain("<p>both</p>", page("canvas"));

            // a content without a view after a view's content: the default page is set first, the view's page then
            string viewThenDefault = Path.Combine(dir, "viewThenDefault");
            ConvertSilently(IGoogleGadget("viewThenDefault.xml", "<Content type=\"html\" view=\"canvas\"><![CDATA[<p>big</p>]]></Content><Content type=\"html\"><![CDATA[<p>small</p>]]></Content>"), viewThenDefault);
            // The statements run in order, so in canvas mode the conditional line overrides the
            // unconditional default line. The exact \r\n layout is asserted.
            Assert.Contains("\r\n document.getElementById(\"iGoogleModeContent\").setAttribute(\"src\", \"iGoogledefaultModeContent.html\");\r\nif(myWidgetModeGetter() == \"canvas\") document.getElementById(\"iGoogleModeContent\").setAttribute(\"src\", \"iGooglecanvasModeContent.html\");",
                File.ReadAllText(Path.Combine(viewThenDefault, "index.html")));
        }

        [Fact]
        public void GadgetWithoutTitleAndWithAnEmptyIconConverts()
        {
            string workDir = Path.Combine(dir, "untitled");
            ConvertSilently(Write("untitled.xml", "<Module><ModulePrefs height=\"200\" width=\"300\"><Icon/></ModulePrefs>"
                + "<Content type=\"html\"><![CDATA[<p>hi</p>]]></Content></Module>"), workDir);
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(workDir, "config.xml"));
            // Without a title no name element is written. An empty Icon element produces no icon
            // element instead of an empty one.
            Assert.Empty(config.GetElementsByTagName("name"));
            Assert.Empty(config.GetElementsByTagName("icon"));
        }
    }
}
