/*
 * Drives MainForm and SettingsForm through their controls. Each control is found by name with
 * Dialogs.Find and pressed with PerformClick, while a Dialogs scope answers and records message
 * boxes and file dialogs. The assembly attribute turns off parallel test runs for the whole test
 * assembly, so the forms, Settings.Default and the working directory are never shared by two tests
 * running at the same time.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galnodex.Colorado;
using Galnodex.Colorado.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WidgetConverter.Tests
{
    public class MainFormTests : ConversionTest
    {
        /// <summary>
        /// The cast to Button throws if the name belongs to a control of another type.
        /// </summary>
        private static void Click(Control parent, string name)
        {
            ((Button)Dialogs.Find(parent, name)).PerformClick();
        }

        [Fact]
        public void MainWindowOpensWithItsIconAndDetectChecked()
        {
            using (MainForm form = new MainForm())
            {
                Assert.Equal(32, form.Icon.Width);
                // radioButton3 is already checked when the form opens.
                Assert.True(((RadioButton)Dialogs.Find(form, "radioButton3")).Checked);
            }
        }

        [Fact]
        public void FileExplorerIsFilteredByTheModeAndFillsThePathBox()
        {
            // The batch file names dir as widgetinput. The Dialogs callback returns its path for
            // any prompt, so the file dialog "chooses" it.
            string config = Write("batch.txt", "widgetinput = " + dir);
            using (MainForm form = new MainForm())
            using (Dialogs dialogs = new Dialogs((text, value) => config))
            {
                form.Show();
                ((RadioButton)Dialogs.Find(form, "radioButton2")).PerformClick();
                Click(form, "button1");
                // After radioButton2 is selected, the file dialog filters for .txt config files;
                // the filter string is what Dialogs records.
                Assert.Equal("config files (*.txt)|*.txt|All files (*.*)|*.*", dialogs.Texts.Single());
                Assert.Equal(config, Dialogs.Find(form, "textBox1").Text);
            }
        }

        [Fact]
        public void SettingsWindowWritesTheSettingsOnOkAndNothingOnCancel()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Click(form, "button3");
                Form settings = Application.OpenForms.OfType<SettingsForm>().Single();
                ((NumericUpDown)Dialogs.Find(settings, "numericUpDown1")).Value = 420;
                ((CheckBox)Dialogs.Find(settings, "checkBox1")).Checked = false;
                // button1 confirms, so both changed values reach Settings.Default.
                Click(settings, "button1");
                Assert.Equal(420, Settings.Default.WidgetDefWidth);
                Assert.False(Settings.Default.WookieAdaptation);

                Click(form, "button3");
                settings = Application.OpenForms.OfType<SettingsForm>().Single();
                Dialogs.Find(settings, "textBox1").Text = Path.Combine(dir, "elsewhere");
                // button2 cancels: the edited working directory is dropped, the previous value
                // stays and the window closes.
                Click(settings, "button2");
                Assert.Equal(Path.Combine(dir, "WorkingDir"), Settings.Default.WorkingDir);
                Assert.Empty(Application.OpenForms.OfType<SettingsForm>());
            }
        }

        [Fact]
        public void ConvertReportsAPathThatIsNoFileAndAFileOfAnUnknownFormat()
        {
            string notes = Write("notes.doc", "no widget");
            using (MainForm form = new MainForm())
            using (Dialogs dialogs = new Dialogs())
            {
                form.Show();
                Dialogs.Find(form, "textBox1").Text = Path.Combine(dir, "missing.wgt");
                // A path that does not exist gives "is not a valid file". The .doc file then gives
                // the extension message.
                Click(form, "button2");
                Dialogs.Find(form, "textBox1").Text = notes;
                Click(form, "button2");
                // detect takes a config file by its extension in any case
                Dialogs.Find(form, "textBox1").Text = Write("EMPTY.TXT", "# nothing to convert\n");
                Click(form, "button2");
                // Three clicks give exactly three messages in this order. The upper-case .TXT file
                // is read as a config file, and it is refused because it lacks widgetinput.
                Assert.Equal(new[] { Path.Combine(dir, "missing.wgt") + " is not a valid file",
                    "Please check the file extension of the given file (.wgt - Opera Widget, .xml - iGoogle Gadget, .html or .xml - UWA Widget).",
                    "The widgetinput have to be specified by a path to a folder with widgets in the config file." }, dialogs.Texts);
            }
        }
    }
}
