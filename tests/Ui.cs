/*
 * Drives real Windows Forms windows the way a user would, for tests that need focus, the mouse and
 * message boxes. Show places a form on screen and focuses it. Xdotool sends input through the
 * external xdotool program and then pumps so the form handles the resulting events; Click and Type
 * build on it. Answering runs an action while a UI timer closes each message box with a chosen
 * result and records what the box said.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Shows forms, pumps their messages, types and answers message boxes as a user would.
    /// </summary>
    static class Ui
    {
        public static Form Show(params Control[] controls)
        {
            Form form = new Form();
            // A fixed position and client size give predictable screen coordinates for clicks and
            // row lookups.
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(0, 0);
            form.ClientSize = new Size(400, 300);
            form.Controls.AddRange(controls);
            return Show(form);
        }

        public static Form Show(Form form)
        {
            form.Show();
            // Focus goes to the form through xdotool so typed keys reach it.
            Xdotool("windowfocus " + form.Handle);
            return form;
        }

        /// <summary>
        /// Runs ten DoEvents passes 10 ms apart, about 100 ms in all, so queued input, paints and
        /// timer ticks are handled before the caller checks state.
        /// </summary>
        public static void Pump()
        {
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Type(string keys)
        {
            Xdotool("type --delay 20 \"" + keys + "\"");
        }

        /// <summary>
        /// Runs xdotool on the display, as a user's keyboard and mouse.
        /// </summary>
        public static void Xdotool(string arguments)
        {
            // Waits for xdotool to exit, then pumps, so the events it produced are processed on
            // this thread before the next step.
            Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }).WaitForExit();
            Pump();
        }

        /// <summary>
        /// Clicks the middle of the bounds, given in the control's coordinates.
        /// </summary>
        public static void Click(Control control, Rectangle bounds)
        {
            // Centre in control coordinates, e.g. bounds (10, 20, 100, 40) give (60, 40),
            // converted to screen coordinates because xdotool moves the pointer on the screen.
            Point screen = control.PointToScreen(new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));
            Xdotool("mousemove " + screen.X + " " + screen.Y + " click 1");
        }

        /// <summary>
        /// Runs the action and answers each message box it shows; returns the caption and text of
        /// each.
        /// </summary>
        public static List<string> Answering(DialogResult answer, Action action)
        {
            List<string> shown = new List<string>();
            HashSet<Form> seen = new HashSet<Form>();
            // A Forms timer ticks on the UI thread, and a modal message box runs its own message
            // loop, so the ticks still fire while action is blocked inside the box.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // The open forms are copied first because closing a box changes the collection
                // being enumerated.
                foreach (Form box in new List<Form>(OpenForms()))
                {
                    // Message boxes are recognised by their form type name, and their text is read
                    // from a private field; the seen set records each box once, since a box may
                    // still be open on the next tick.
                    if (box.GetType().Name == "MessageBoxForm" && seen.Add(box))
                    {
                        object text = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
                        shown.Add(box.Text + ": " + text);
                        // Setting DialogResult on a modal form closes it and makes the waiting
                        // show call return that result.
                        box.DialogResult = answer;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                // The pump after the action lets pending ticks and events run before the timer is
                // disposed.
                Pump();
            }
            finally
            {
                // Disposing in finally stops the timer even when action throws, so it cannot
                // answer boxes from later steps.
                timer.Dispose();
            }
            return shown;
        }

        /// <summary>
        /// Application.OpenForms is a non-generic collection; this iterator yields its items as
        /// Form so a List&lt;Form&gt; can copy them.
        /// </summary>
        private static IEnumerable<Form> OpenForms()
        {
            foreach (Form form in Application.OpenForms)
                yield return form;
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all descendants and takes the first match; no match throws an index error,
            // and a control of another type throws an invalid cast.
            return (T)root.Controls.Find(name, true)[0];
        }
    }
}
