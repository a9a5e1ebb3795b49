using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galnodex.Colorado;

namespace WidgetConverter.Tests
{
    // Answers the modal dialogs the program opens (RequestForm, DropDownForm, file dialogs, message boxes) from
    // Application.Idle, which runs inside each dialog's loop, and keeps the texts they showed.
    internal sealed class Dialogs : IDisposable
    {
        internal readonly List<string> Texts = new List<string>();
        private readonly Func<string, string, string> answer;
        private readonly HashSet<Form> answered = new HashSet<Form>();

        // answer(text, value) gives what is typed into a RequestForm before OK, or null to cancel it;
        // without it every RequestForm is confirmed with the value it proposes.
        internal Dialogs(Func<string, string, string> answer = null)
        {
            this.answer = answer ?? ((text, value) => value);
            Application.Idle += OnIdle;
        }

        public void Dispose()
        {
            Application.Idle -= OnIdle;
        }

        private void OnIdle(object sender, EventArgs e)
        {
            // OpenForms is copied first because closing a form or clicking OK changes the
            // collection while it is being walked.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Idle fires many times while one dialog is open, so each form is answered only
                // once; the non-modal main window is skipped.
                if (!form.Visible || !form.Modal || !answered.Add(form))
                {
                    continue;
                }
                if (form is RequestForm)
                {
                    string text = Find(form, "label1").Text;
                    Texts.Add(text);
                    string value = answer(text, Find(form, "textBox1").Text);
                    // A null answer closes the form without pressing OK, which the form takes as a
                    // cancel.
                    if (value == null)
                    {
                        form.Close();
                        continue;
                    }
                    // The answer is written into the box before OK, so OK reads the answer and not
                    // the proposed value.
                    Find(form, "textBox1").Text = value;
                    ((Button)Find(form, "button1")).PerformClick();
                }
                else if (form is DropDownForm)
                {
                    Texts.Add(Find(form, "label1").Text);
                    ((Button)Find(form, "button1")).PerformClick();
                }
                else if (Field(form, "owner") is FileDialog)
                {
                    // Mono's file dialog: its filter is the text, the answer is typed as the file name
                    FileDialog dialog = (FileDialog)Field(form, "owner");
                    Texts.Add(dialog.Filter);
                    ((ComboBox)Field(dialog, "fileNameComboBox")).Text = answer(dialog.Filter, string.Empty);
                    ((Button)Field(dialog, "openSaveButton")).PerformClick();
                }
                else
                {
                    // Mono's message box keeps its text in a field of its own
                    Texts.Add((string)Field(form, "msgbox_text") ?? form.Text);
                    form.Close();
                }
            }
        }

        /// <summary>
        /// Walks the base types as well, since a non-public field of a base class is not found on
        /// the derived type. Gives null when no type has the field.
        /// </summary>
        private static object Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches nested controls too; throws when no control has the name.
        /// </summary>
        internal static Control Find(Control parent, string name)
        {
            return parent.Controls.Find(name, true)[0];
        }
    }
}
