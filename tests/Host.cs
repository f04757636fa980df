using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using SMath.Manager;

namespace DevelopmentTools.Tests
{
    /// <summary>
    /// Picks a tool from the plug-in's menu as the host window does, and answers the dialogs it
    /// opens: under Mono a message box or a file dialog is a modal form in Application.OpenForms.
    /// </summary>
    static class Host
    {
        /// <summary>Caption and text of each message box answered, in order.</summary>
        public static List<KeyValuePair<string, string>> Pick(string tool, Action<Form> drive = null, string fileName = null, SessionProfile profile = null)
        {
            profile = profile ?? new SessionProfile();
            var plugin = new Implementer();
            plugin.Initialize();
            MenuButton item = plugin.GetMenuItems(profile).Single().Children.Single(child => child.Text == tool);
            var messages = new List<KeyValuePair<string, string>>();
            ExceptionDispatchInfo failure = null;
            // Forms left to the finalizer crash Mono's exit, where an owned form lays out its
            // finalized owner: the test disposes each form it saw, owned forms first.
            var seen = new List<Form>();
            // Two timers, so that the message boxes that a driven dialog opens are answered while
            // the driver's handler still runs.
            var answer = new Timer { Interval = 50 };
            answer.Tick += (sender, e) => {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (top != null && !seen.Contains(top))
                    seen.Add(top);
                if (IsMessageBox(top)) {
                    var text = top.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    messages.Add(new KeyValuePair<string, string>(top.Text, (string)text.GetValue(top)));
                    Button(top, "OK").PerformClick();
                } else if (IsFileDialog(top)) {
                    Descendants(top).OfType<ComboBox>().Single(box => box.GetType() == typeof(ComboBox) && box.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                    Button(top, "Open").PerformClick();
                }
            };
            var driver = new Timer { Interval = 50 };
            driver.Tick += (sender, e) => {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (top == null || !top.Modal || IsMessageBox(top) || IsFileDialog(top))
                    return;
                driver.Stop();
                seen.Remove(top);
                seen.Insert(0, top);
                try {
                    drive(top);
                } catch (Exception ex) {
                    failure = ExceptionDispatchInfo.Capture(ex);
                }
                top.Close();
            };
            answer.Start();
            if (drive != null)
                driver.Start();
            try {
                item.Action(new MenuButtonArgs(profile));
            } finally {
                answer.Dispose();
                driver.Dispose();
                plugin.Dispose();
                for (int i = seen.Count - 1; i >= 0; i--)
                    seen[i].Dispose();
            }
            if (failure != null)
                failure.Throw();
            return messages;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string name)
        {
            Find<Button>(form, name).PerformClick();
        }

        private static bool IsMessageBox(Form form)
        {
            return form != null && form.GetType().Name == "MessageBoxForm";
        }

        private static bool IsFileDialog(Form form)
        {
            return form != null && form.GetType().Name == "DialogForm";
        }

        private static Button Button(Form form, string text)
        {
            return Descendants(form).OfType<Button>().First(button => button.Text == text);
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }
    }
}
