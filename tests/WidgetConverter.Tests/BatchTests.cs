/*
 * Tests the batch run of ConvertPrepare.readMultipleConfig. Each test writes a key = value config
 * naming input, output and options, and runs it while Dialogs answers and records every dialog. It
 * then checks the .wgt files made, the log.txt the run writes and what remains in the working
 * directory. Cases: a mixed folder with one broken file, a config without widgetinput,
 * widgetoutputoverwrite = false, and widgets sharing a file name in different subfolders.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Galnodex.Colorado;
using Galnodex.Colorado.Properties;
using Xunit;

namespace WidgetConverter.Tests
{
    public class BatchTests : ConversionTest
    {
        [Fact]
        public void ConfigFileConvertsEveryWidgetOfAFolderWithoutQuestions()
        {
            OperaWidget("in/sub/weather.wgt");
            IGoogleGadget("in/sub/gadget.xml");
            UWAWidget("in/sub/uwa.html");
            // Unclosed XML makes exactly one of the four inputs fail, which the log must report as
            // 3 of 4 with the file name and the load error.
            Write("in/broken.xml", "<Module><ModulePrefs>");
            string output = Path.Combine(dir, "out");
            // The # line is expected to be skipped. AllDirectories is needed to reach in/sub, and
            // widgetwidth/widgetheight must reappear in the UWA config.xml checked below.
            string config = Write("batch.txt", "# converts the widgets of in/\nwidgetinput = " + Path.Combine(dir, "in") + "\nsearchoption = AllDirectories\n"
                + "widgetoutput = " + output + "\nwidgetwidth = 250\nwidgetheight = 180\n");
            using (Dialogs dialogs = new Dialogs())
            {
                new ConvertPrepare(config).readMultipleConfig();
                // The final message is the only dialog allowed; any other text here means the
                // batch stopped to ask something.
                Assert.Equal(new[] { "Finished conversion." }, dialogs.Texts);
            }

            // Each output is named after its input with the .wgt extension, and all three are
            // expected directly in out/ although the inputs lie in in/sub.
            Assert.Equal(new[] { "gadget.wgt", "uwa.wgt", "weather.wgt" }, Directory.GetFiles(output, "*.wgt").Select(Path.GetFileName).OrderBy(name => name));
            string log = File.ReadAllText(Path.Combine(output, "log.txt"));
            Assert.StartsWith("Successfully converted 3 of 4 files", log);
            Assert.Contains("broken.xml:\r\nCan´t load the widgets XML file.", log);
            XmlDocument uwa = new XmlDocument();
            uwa.LoadXml(ReadWgt(Path.Combine(output, "uwa.wgt"))["config.xml"]);
            Assert.Equal("250x180", uwa.DocumentElement.GetAttribute("width") + "x" + uwa.DocumentElement.GetAttribute("height"));
            // No widgetworkdelete = false is given here, unlike the last test, and the working
            // directory must end up without any file.
            Assert.Empty(Directory.GetFiles(Settings.Default.WorkingDir, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void ConfigWithoutInputConvertsNothingAndOverwriteFalseKeepsAnExistingWgt()
        {
            using (Dialogs dialogs = new Dialogs())
            {
                new ConvertPrepare(Write("empty.txt", "# nothing to convert\nwidgetoutput = " + dir + "\n")).readMultipleConfig();
                Assert.Equal(new[] { "The widgetinput have to be specified by a path to a folder with widgets in the config file." }, dialogs.Texts);
            }
            // The missing input must stop the run before the working directory is even created.
            Assert.False(Directory.Exists(Settings.Default.WorkingDir));

            UWAWidget("in/uwa.html");
            string existing = Write("kept/uwa.wgt", "an older conversion");
            using (new Dialogs())
            {
                new ConvertPrepare(Write("keep.txt", "widgetinput = " + Path.Combine(dir, "in") + "\nwidgetoutput = " + Path.Combine(dir, "kept")
                    + "\nwidgetoutputoverwrite = false\n")).readMultipleConfig();
            }
            Assert.StartsWith("Successfully converted 1 of 1 files", File.ReadAllText(Path.Combine(dir, "kept", "log.txt")));
            // With overwrite off the conversion still counts as a success, yet the older file must
            // keep its text.
            Assert.Equal("an older conversion", File.ReadAllText(existing));
        }

        [Fact]
        public void WidgetsOfTheSameNameInSubfoldersGetWorkingDirectoriesOfTheirOwn()
        {
            // four conversions take less than two seconds, so at least two of them start within the same second
            foreach (string folder in new[] { "a", "b", "c", "d" })
            {
                UWAWidget("in/" + folder + "/uwa.html");
            }
            using (new Dialogs())
            {
                // widgetworkdelete = false keeps the working directories so their .wgt files can
                // be counted. Without widgetoutput the log is expected in the input folder.
                new ConvertPrepare(Write("same.txt", "widgetinput = " + Path.Combine(dir, "in") + "\nsearchoption = AllDirectories\nwidgetworkdelete = false\n")).readMultipleConfig();
            }
            Assert.StartsWith("Successfully converted 4 of 4 files", File.ReadAllText(Path.Combine(dir, "in", "log.txt")));
            // Four packages prove that no two same-named conversions shared a working directory.
            Assert.Equal(4, Directory.GetFiles(Settings.Default.WorkingDir, "uwa.wgt", SearchOption.AllDirectories).Length);
        }
    }
}
