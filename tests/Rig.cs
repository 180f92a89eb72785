[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CcLinker.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Runs a Form1 as Program.Main does, on an STA thread of its own, and reads and answers it
    /// from the test's thread.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        private readonly Thread thread;
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private Form1 form;

        public Rig(string clipboard = "rig")
        {
            typeof(Form1).TypeInitializer.Invoke(null, null);
            ManualResetEvent created = new ManualResetEvent(false);
            this.thread = new Thread(() =>
            {
                Clipboard.SetText(clipboard);
                this.form = new Form1();
                this.form.HandleCreated += (sender, e) => created.Set();
                Application.Run(this.form);
            });
            this.thread.SetApartmentState(ApartmentState.STA);
            this.thread.Start();
            created.WaitOne();
        }

        public Form1 Form
        {
            get { return this.form; }
        }

        /// <summary>Reads a field of the form on the form's thread.</summary>
        public T Get<T>(string field)
        {
            FieldInfo info = typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return (T)this.form.Invoke(new Func<object>(() => info.GetValue(this.form)));
        }

        public string Text
        {
            get { return this.Get<TextBox>("textBox").Text; }
        }

        public static void Until(Func<bool> done, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until the message box shows text as often as count.</summary>
        public void Shows(string text, int count = 1)
        {
            Until(() => Occurrences(this.Text, text) >= count, "\"" + text + "\" in:\r\n" + this.Text);
        }

        public static int Occurrences(string s, string part)
        {
            int n = 0;
            for (int i = s.IndexOf(part); i >= 0; i = s.IndexOf(part, i + 1))
            {
                n++;
            }
            return n;
        }

        /// <summary>Waits for a dialog not answered before, with that caption, and returns it.</summary>
        public Form Dialog(string caption, int seconds = 30)
        {
            Form found = null;
            Until(() => (found = this.OpenDialogs().FirstOrDefault(f => f.Text == caption)) != null, "a dialog \"" + caption + "\"", seconds);
            return found;
        }

        public bool HasDialog(string caption)
        {
            return this.OpenDialogs().Any(f => f.Text == caption);
        }

        /// <summary>Presses a dialog's button by its text.</summary>
        public void Press(string caption, string button)
        {
            Form dialog = this.Dialog(caption);
            this.answered.Add(dialog);
            Button target = (Button)dialog.Invoke(new Func<Button>(() => Controls(dialog).OfType<Button>().First(b => b.Text == button)));
            dialog.BeginInvoke(new Action(target.PerformClick));
        }

        /// <summary>Answers the file dialog with that title with a path, and returns the name it proposed.</summary>
        public string Choose(string title, string path)
        {
            Form dialog = this.Dialog(title);
            this.answered.Add(dialog);
            return (string)dialog.Invoke(new Func<string>(() =>
            {
                ComboBox name = Controls(dialog).OfType<ComboBox>().First();
                string proposed = name.Text;
                if (path != null)
                {
                    name.Text = path;
                }
                Controls(dialog).OfType<Button>().First(b => b.Text == "&Open").PerformClick();
                return proposed;
            }));
        }

        /// <summary>Waits until Application.Run has returned on the form's thread.</summary>
        public void Ended()
        {
            Until(() => !this.thread.IsAlive, "the program to end");
        }

        public void Dispose()
        {
            for (int i = 0; this.thread.IsAlive && i < 40; i++)
            {
                try
                {
                    foreach (Form open in this.OpenDialogs().Concat(new Form[] { this.form }))
                    {
                        open.BeginInvoke(new Action(open.Close));
                    }
                }
                catch (Exception)
                {
                }
                this.thread.Join(250);
            }
        }

        private Form[] OpenDialogs()
        {
            try
            {
                return (Form[])this.form.Invoke(new Func<Form[]>(() => Application.OpenForms.Cast<Form>().Where(f => f != this.form && f.Visible && !this.answered.Contains(f)).ToArray()));
            }
            catch (Exception)
            {
                return new Form[0];
            }
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Controls(child))
                {
                    yield return grandchild;
                }
            }
        }
    }
}
