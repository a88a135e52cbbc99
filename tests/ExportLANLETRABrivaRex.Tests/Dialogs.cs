using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ExportLANLETRABrivaRex.Tests
{
    /// <summary>
    /// Answers the modal dialogs (message boxes) that an action opens, so that no test waits on one.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>Runs action, answering each modal dialog with answer; returns their messages.</summary>
        internal static List<string> Answer(DialogResult answer, Action action)
        {
            var messages = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Mono's message box keeps its text in this field.
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
                        f.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }
    }
}
