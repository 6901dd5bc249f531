using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DbView.Tests
{
    /// <summary>
    /// Drives a dialog's own controls from the message loop of its ShowDialog, as a user would.
    /// </summary>
    static class DialogDriver
    {
        public static T Get<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Shows the dialog modally and runs drive once it is on screen. A dialog still open
        /// after 20 seconds is aborted, so a broken dialog fails its test instead of hanging it.
        /// </summary>
        public static DialogResult Run(Form dialog, Action drive)
        {
            WhenShown<Form>(f => f == dialog, f => drive());
            Timer limit = new Timer { Interval = 20000 };
            limit.Tick += (s, e) => { limit.Stop(); dialog.DialogResult = DialogResult.Abort; };
            limit.Start();
            DialogResult result = dialog.ShowDialog();
            limit.Stop();
            return result;
        }

        /// <summary>
        /// Runs drive on the first visible form of type T that matches, once.
        /// </summary>
        public static void WhenShown<T>(Func<T, bool> match, Action<T> drive) where T : Form
        {
            EventHandler onIdle = null;
            onIdle = (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && match(f));
                if (form != null)
                {
                    Application.Idle -= onIdle;
                    drive(form);
                }
            };
            Application.Idle += onIdle;
        }

        /// <summary>
        /// Answers Yes (or OK) to each of the next count message boxes.
        /// </summary>
        public static void AnswerMessageBoxes(int count)
        {
            List<Form> answered = new List<Form>();
            EventHandler onIdle = null;
            onIdle = (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible
                    && f.GetType().Name == "MessageBoxForm" && !answered.Contains(f));
                if (box != null)
                {
                    answered.Add(box);
                    if (answered.Count == count)
                    {
                        Application.Idle -= onIdle;
                    }
                    box.DialogResult = DialogResult.Yes;
                }
            };
            Application.Idle += onIdle;
        }
    }
}
