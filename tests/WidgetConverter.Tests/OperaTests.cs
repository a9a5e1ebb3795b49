/*
 * Exercises OperaWidgetConverter, which turns .wgt archives into W3C widgets. Full-pipeline tests
 * go through ConvertPrepare inside a recording Dialogs scope, and the others call the constructor
 * in silent mode into a directory of their own. The assertions cover config.xml, including the
 * attributes in operaNamespace, the rewritten preference, openURL and XMLHttpRequest calls, and
 * the compatibility scripts added to each page. Unusual inputs are also checked: a zip nested in a
 * folder, comments in the config, pages without a head, one-line pages, upper-case extensions, a
 * cancelled prompt, and a call that silent mode cannot convert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Galnodex.Colorado;
using Galnodex.Colorado.Properties;
using Xunit;

namespace WidgetConverter.Tests
{
    public class OperaTests : ConversionTest
    {
        /// <summary>
        /// Namespace of the extension attributes checked below, such as the author's organization,
        /// dockable and network.
        /// </summary>
        private const string operaNamespace = "https://widgets.example/projects/2012/colorado/w3c-widget/features/opera";

        // converts a widget without questions into a working directory of its own
        private void ConvertSilently(string widget, string workDir)
        {
            Directory.CreateDirectory(workDir);
            // The instance is discarded because the constructor alone writes the converted files
            // into workDir.
            new OperaWidgetConverter(widget, workDir, true);
        }

        [Fact]
        public void OperaWidgetConvertsToW3CWidget()
        {
            string path = OperaWidget("weather.wgt");
            using (Dialogs dialogs = new Dialogs())
            {
                new ConvertPrepare(path).prepareAndConvertSingle();
                // The first message warns about the openURL rewrite, and the only other one is the
                // closing message.
                Assert.StartsWith("The converter tried to convert the openURL function", dialogs.Texts[0]);
                Assert.Equal(new[] { "Finished conversion." }, dialogs.Texts.Skip(1));
            }

            Dictionary<string, string> wgt = ConvertedWidget();
            XmlNamespaceManager ns;
            XmlElement widget = Config(wgt, out ns).DocumentElement;
            Assert.Equal(W3CNamespace, widget.NamespaceURI);
            Assert.Equal("Weather", widget.SelectSingleNode("w:name", ns).InnerText);
            Assert.Equal("320", widget.GetAttribute("width"));
            Assert.Equal("240", widget.GetAttribute("height"));
            Assert.Equal("Jane Doe", widget.SelectSingleNode("w:author", ns).InnerText);
            Assert.Equal("Example Org", ((XmlElement)widget.SelectSingleNode("w:author", ns)).GetAttribute("organization", operaNamespace));
            // The access host yields two origins, both with port 80. Each gets subdomains set to
            // false.
            Assert.Equal(new[] { "http://api.example.org:80", "widget://api.example.org:80" },
                widget.SelectNodes("w:access/@origin", ns).Cast<XmlNode>().Select(origin => origin.Value));
            Assert.Equal(2, widget.SelectNodes("w:access[@subdomains='false']", ns).Count);
            Assert.Equal("yes", widget.GetAttribute("dockable", operaNamespace));
            Assert.Equal("public", widget.GetAttribute("network", operaNamespace));

            // With the adaptation on, preferenceForKey becomes wookiepreferenceForKey, openURL
            // becomes window.open, and the XMLHttpRequest URL is wrapped in widget.proxify.
            Assert.Contains("widget.wookiepreferenceForKey(\"city\")", wgt["main.js"]);
            Assert.Contains("window.open(\"http://example.org/more\")", wgt["main.js"]);
            Assert.Contains("req.open(\"GET\",widget.proxify( \"http://api.example.org/?city=\" + city), true)", wgt["main.js"]);
            // The stylesheet gains a windowed view-mode media query.
            Assert.Contains("@media all and (view-mode: windowed)", wgt["style.css"]);
            Assert.Contains("widget.wookiepreferenceForKey = function", wgt["operaPreferences.js"]);
            // The pattern matches only bare local names such as main.js, not remote URLs. Each one
            // must exist in the package, and the assertion message names any that is missing.
            foreach (Match script in Regex.Matches(wgt["index.html"], "<script type=\"text/javascript\" src=\"(\\w+\\.js)\""))
            {
                Assert.True(wgt.ContainsKey(script.Groups[1].Value), script.Groups[1].Value);
            }
            Assert.Contains("src=\"operaPreferences.js\"", wgt["index.html"]);
            Assert.Contains("src=\"operaShowNotification.js\"", wgt["index.html"]);
            // An external stylesheet link is added to the page unchanged.
            Assert.Contains("<link type=\"text/css\" rel=\"stylesheet\" href=\"http://ajax.googleapis.com/ajax/libs/jqueryui/1.8/themes/base/jquery-ui.css\"", wgt["index.html"]);
        }

        [Fact]
        public void WidgetZippedInsideItsFolderConvertsAndWookieAdaptationOffLeavesTheCalls()
        {
            Settings.Default.WookieAdaptation = false;
            // Every archive entry sits under weather/, so the config is still found and
            // images/sun.svg is unpacked without that prefix.
            string path = OperaWidget("weather.wgt", "weather/", null, "", "weather/images/sun.svg", "<svg/>");
            using (new Dialogs())
            {
                new ConvertPrepare(path).prepareAndConvertSingle();
            }

            Dictionary<string, string> wgt = ConvertedWidget();
            XmlNamespaceManager ns;
            Assert.Equal("Weather", Config(wgt, out ns).DocumentElement.SelectSingleNode("w:name", ns).InnerText);
            Assert.Contains("widget.preferenceForKey(\"city\")", wgt["main.js"]);
            // With the adaptation off, the argument keeps its original spacing. With it on, as
            // above, "widget.proxify(" is inserted before the leading space.
            Assert.Contains("req.open(\"GET\", \"http://api.example.org/?city=\" + city, true)", wgt["main.js"]);
            Assert.Contains("widget.preferenceForKey = function", wgt["operaPreferences.js"]);
            Assert.Equal("<svg/>", wgt["images/sun.svg"]);
            // No file in the package mentions wookie at all.
            Assert.DoesNotContain("wookie", string.Concat(wgt.Values));
        }

        [Fact]
        public void CommentsInTheConfigHostNamesOfFourLabelsAndPagesWithoutHeadConvert()
        {
            // The config has comments at the top level, inside id and inside security, and none of
            // them may stop the conversion.
            string path = Zip("notes.wgt",
                "config.xml", "<widget network=\"public\"><!-- notes --><widgetname>Notes</widgetname>"
                    + "<id><!-- id --><host>example.org</host><name>notes</name><revised>2009-01</revised></id>"
                    + "<security><!-- hosts --><access><host>www.api.example.org</host></access></security></widget>",
                "index.html", "<html>\n<head>\n<title>Notes</title>\n</head>\n<body></body>\n</html>\n",
                "about.html", "<html>\n<body>about</body>\n</html>\n");
            string workDir = Path.Combine(dir, "notes");
            ConvertSilently(path, workDir);

            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(workDir, "config.xml"));
            // The id joins host and name with a slash, and revised is not used.
            Assert.Equal("example.org/notes", config.DocumentElement.GetAttribute("id"));
            // A four-label host without a port yields three origins: http, https and widget.
            Assert.Equal(new[] { "http://www.api.example.org", "https://www.api.example.org", "widget://www.api.example.org" },
                config.GetElementsByTagName("access").Cast<XmlElement>().Select(access => access.GetAttribute("origin")));
            string about = File.ReadAllText(Path.Combine(workDir, "about.html"));
            Assert.Contains("<html><head><link type=\"text/css\"", about);
            // A head is inserted right after <html> in about.html, and the compatibility script
            // ends it before the original line break and body.
            Assert.Contains("src=\"operaSilentCompatibility.js\"></script></head>\n<body>about</body>", about);
        }

        [Fact]
        public void UWAOnOperaWidgetGetsTheUWALibraryItLoads()
        {
            foreach (string library in new[] { "UWA_Opera_Alone.js", "UWA_Opera_Mootools.js" })
            {
                // The page loads the remote library with a version query. The converter must
                // replace it with a local copy of the same name.
                string path = OperaWidget(library + ".wgt", head: "<script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/" + library + "?v=208\"></script>");
                string workDir = Path.Combine(dir, library);
                ConvertSilently(path, workDir);

                Assert.Contains("<script type=\"text/javascript\" src=\"" + library + "\"></script>", File.ReadAllText(Path.Combine(workDir, "index.html")));
                string copied = File.ReadAllText(Path.Combine(workDir, library));
                Assert.Contains("widget.wookiepreferenceForKey(name)", copied);
                Assert.Contains("widget.wookiesetPreferenceForKey(value, name)", copied);
                // The two libraries use different minified names, so each gets its own expected
                // proxify call.
                Assert.Contains(library == "UWA_Opera_Alone.js" ? "h.open(j,widget.proxify(g),true)" : "n.open(e.toUpperCase(),widget.proxify(f),this.options.async)", copied);
                // operaPreferences.js always ends with the openURL shim, after a \r\n.
                Assert.EndsWith("\r\nwidget.openURL = function (url) {return window.open(url);}", File.ReadAllText(Path.Combine(workDir, "operaPreferences.js")));
            }

            // a page on one line: its version is found behind the scripts the converter puts on that line
            string oneLine = Zip("oneLine.wgt", "config.xml", "<widget><widgetname>Clock</widgetname></widget>", "index.html",
                "<html><head><script type=\"text/javascript\" src=\"http://uwa.netvibes.com/lib/c/UWA/js/UWA_Opera_Alone.js?v=208\"></script></head><body></body></html>");
            string oneLineDir = Path.Combine(dir, "oneLine");
            ConvertSilently(oneLine, oneLineDir);
            Assert.Contains("<script type=\"text/javascript\" src=\"UWA_Opera_Alone.js\"></script>", File.ReadAllText(Path.Combine(oneLineDir, "index.html")));
        }

        [Fact]
        public void CancelledQuestionKeepsTheReplacementItShowed()
        {
            string path = OperaWidget("origin.wgt", script: "var from = widget.originURL;\n");
            // A null answer cancels the originURL question, and every other question keeps its
            // default.
            using (new Dialogs((text, value) => text.Contains("widget.originURL") ? null : value))
            {
                new ConvertPrepare(path).prepareAndConvertSingle();
            }
            // The replacement shown in the cancelled question, widget.id, remains in the output.
            Assert.Equal("var from = widget.id;\n", ConvertedWidget()["main.js"]);
        }

        [Fact]
        public void ScriptStartingWithXMLHttpRequestOrEndingOnACallAndPagesWithUpperCaseExtensionsConvert()
        {
            // The script starts with an XMLHttpRequest constructor that has no URL, and it ends on
            // a bare widget.openURL with no call after it.
            string path = OperaWidget("edges.wgt", script: "new XMLHttpRequest();\nvar go = widget.openURL\n", more: new[] { "HELP.HTML", "<html>\n<head>\n</head>\n<body>help</body>\n</html>\n" });
            string workDir = Path.Combine(dir, "edges");
            ConvertSilently(path, workDir);

            // The constructor stays untouched, and the bare reference becomes window.open with the
            // final newline preserved.
            Assert.Equal("new XMLHttpRequest();\nvar go = window.open\n", File.ReadAllText(Path.Combine(workDir, "main.js")));
            // A page whose extension is upper case is still treated as HTML and gets the script.
            Assert.Contains("src=\"operaSilentCompatibility.js\"", File.ReadAllText(Path.Combine(workDir, "HELP.HTML")));
        }

        [Fact]
        public void SilentModeStopsAtACallItCannotConvert()
        {
            string path = OperaWidget("attention.wgt", script: "function ring() {\n widget.getAttention();\n}\n");
            Directory.CreateDirectory(Settings.Default.WorkingDir);

            // Assert.Throws needs the exact Exception type, not a subclass.
            Exception error = Assert.Throws<Exception>(() => new OperaWidgetConverter(path, Settings.Default.WorkingDir, true));
            Assert.StartsWith("The converter can´t convert the getAttention function", error.Message);
            // The message ends with \r\n and the offending source line, indentation and newline
            // included.
            Assert.EndsWith("\r\n widget.getAttention();\n", error.Message);
        }
    }
}
