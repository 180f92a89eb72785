[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CcLinker.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Stubs;
    using Xunit;

    /// <summary>
    /// Runs a Form1 as Program.Main does, on an STA thread of its own, with the DataReceived
    /// stand-in on its port and, when given arguments, the calculator stand-in behind
    /// /dev/ttyUSB0; reads and answers the form from the test's thread. Without a form, it runs
    /// the stand-in alone, for a program that the test starts itself.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        private static Rig last;
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly List<string> log = new List<string>();
        private Thread thread;
        private Thread events;
        private Process calculator;
        private bool reading;
        private Form1 form;

        public Rig(string calculator = null, string clipboard = "rig", string culture = null, bool form = true)
        {
            Assert.False(last != null && last.Running, "the program of the test before is still running");
            last = this;
            try
            {
                this.Start(calculator, clipboard, culture, form);
            }
            catch (Exception)
            {
                this.Dispose();
                throw;
            }
        }

        public const string Port = "/dev/ttyUSB0";

        /// <summary>The program's form thread and its DataReceived thread, or a box or dialog of it, are still there.</summary>
        private bool Running
        {
            get { return (this.thread != null && this.thread.IsAlive) || (this.events != null && this.events.IsAlive) || Forms().Length > 0; }
        }

        private void Start(string calculator, string clipboard, string culture, bool form)
        {
            File.Delete(Port);
            if (calculator != null)
            {
                string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Calculator/bin/Debug/net48/Calculator.exe"));
                ProcessStartInfo info = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " \"EXEC:mono " + exe + " " + calculator + "\"");
                info.UseShellExecute = false;
                info.RedirectStandardError = true;
                this.calculator = Process.Start(info);
                this.calculator.ErrorDataReceived += (sender, e) =>
                {
                    lock (this.log)
                    {
                        if (e.Data == "reading")
                        {
                            this.reading = true;
                        }
                        else
                        {
                            this.log.Add(e.Data);
                        }
                    }
                };
                this.calculator.BeginErrorReadLine();
                // A real adapter answers at once: the program starts once the stand-in reads its port.
                Until(() => this.reading && File.Exists(Port), "the calculator stand-in reading " + Port);
            }
            if (!form)
            {
                return;
            }
            typeof(Form1).TypeInitializer.Invoke(null, null);
            ManualResetEvent shown = new ManualResetEvent(false);
            this.thread = new Thread(() =>
            {
                if (culture != null)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                }
                Clipboard.SetText(clipboard);
                this.form = new Form1();
                this.events = SerialEvents.Raise(this.Get<SerialPort>("serialPort1"), Thread.CurrentThread);
                this.form.Shown += (sender, e) => shown.Set();
                Application.Run(this.form);
            });
            this.thread.IsBackground = true;
            this.thread.SetApartmentState(ApartmentState.STA);
            this.thread.Start();
            Assert.True(shown.WaitOne(30000), "the form to open");
        }

        /// <summary>The frames the calculator stand-in has read, one line of hex each.</summary>
        public string[] Log
        {
            get
            {
                lock (this.log)
                {
                    return this.log.ToArray();
                }
            }
        }

        public void Logged(string line, int count = 1)
        {
            this.Wait(() => this.Log.Count(l => l == line) >= count, "\"" + line + "\" in the stand-in's log");
        }

        /// <summary>A field of the form: one of its controls, or its state.</summary>
        public T Get<T>(string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(this.form);
        }

        /// <summary>Runs that on the form's thread.</summary>
        public T On<T>(Func<T> that)
        {
            return (T)this.form.Invoke(that);
        }

        /// <summary>The message box's text.</summary>
        public string Text
        {
            get { return this.Box("textBox"); }
        }

        public Size Size
        {
            get { return this.On(() => this.form.Size); }
        }

        /// <summary>Reads a box of the form.</summary>
        public string Box(string box)
        {
            return this.On(() => this.Get<TextBox>(box).Text);
        }

        /// <summary>Sets a box of the form, as the user types into it.</summary>
        public void Type(string box, string text)
        {
            this.On(() => this.Get<TextBox>(box).Text = text);
        }

        /// <summary>Clicks a button of the form.</summary>
        public void Click(string button)
        {
            this.form.BeginInvoke(new Action(this.Get<Button>(button).PerformClick));
        }

        /// <summary>Moves the pointer to the middle of a control of the form and sends xdotool's commands there.</summary>
        public void Xdotool(string control, string commands)
        {
            Control target = this.Get<Control>(control);
            Point p = this.On(() => target.PointToScreen(new Point(target.Width / 2, target.Height / 2)));
            Run("xdotool", "mousemove " + p.X + " " + p.Y + " " + commands);
        }

        /// <summary>Runs a command, waits for it, and returns its output.</summary>
        public static string Run(string command, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(command, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>Waits until done; when it gives up, says what for and, given then, what then tells at that time.</summary>
        public static void Until(Func<bool> done, string what, Func<string> then = null)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                if (DateTime.Now >= end)
                {
                    Assert.Fail("timed out waiting for " + what + (then == null ? "" : then()));
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until done; when it gives up, says what the program and the stand-in show then.</summary>
        private void Wait(Func<bool> done, string what)
        {
            Until(done, what, () =>
            {
                string text;
                try
                {
                    text = this.Text;
                }
                catch (Exception e)
                {
                    text = e.Message;
                }
                string boxes = string.Concat(Forms().Select(f => "\r\n\"" + f.Text + "\": " + Message(f)));
                return "\r\nThe message box:\r\n" + text + "\r\nThe stand-in's log:\r\n" + string.Join("\r\n", this.Log) + "\r\nThe open boxes and dialogs:" + boxes;
            });
        }

        /// <summary>Waits until the message box shows text as often as count.</summary>
        public void Shows(string text, int count = 1)
        {
            this.Wait(() => Occurrences(this.Text, text) >= count, "\"" + text + "\"");
        }

        private static int Occurrences(string s, string part)
        {
            int n = 0;
            for (int i = s.IndexOf(part); i >= 0; i = s.IndexOf(part, i + 1))
            {
                n++;
            }
            return n;
        }

        /// <summary>Waits for a dialog not answered before, with that caption, and returns it.</summary>
        public Form Dialog(string caption)
        {
            Form found = null;
            this.Wait(() => (found = this.OpenDialogs().FirstOrDefault(f => f.Text == caption)) != null, "a dialog \"" + caption + "\"");
            return found;
        }

        public bool HasDialog(string caption)
        {
            return this.OpenDialogs().Any(f => f.Text == caption);
        }

        /// <summary>Presses a message box's button by its text, and returns the box's message.</summary>
        public string Press(string caption, string button)
        {
            Form dialog = this.Dialog(caption);
            this.answered.Add(dialog);
            ClickButton(dialog, button);
            return Message(dialog);
        }

        /// <summary>
        /// Clicks a dialog's button by its text without waiting for the click: a box that the
        /// click opens stops the dialog's thread, not the test's, and the next wait names it.
        /// </summary>
        private static void ClickButton(Form dialog, string button)
        {
            Button target = (Button)dialog.Invoke(new Func<Button>(() => Controls(dialog).OfType<Button>().First(b => b.Text == button)));
            dialog.BeginInvoke(new Action(target.PerformClick));
        }

        /// <summary>A message box's message; null for another form.</summary>
        private static string Message(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box);
        }

        /// <summary>
        /// Answers the file dialog with that title with the name it proposes in folder, and
        /// returns that name; or, with all, opens folder in the dialog and chooses all its files.
        /// </summary>
        public string Choose(string title, string folder, bool all = false)
        {
            Form dialog = this.Dialog(title);
            this.answered.Add(dialog);
            Func<Func<object>, object> on = that => dialog.Invoke(that);
            Action open = () => ClickButton(dialog, "Open");
            string proposed = (string)on(() =>
            {
                ComboBox name = Controls(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                string was = name.Text;
                name.Text = all ? folder : Path.Combine(folder, was);
                return was;
            });
            open();
            if (all)
            {
                this.Wait(() => (bool)on(() => Controls(dialog).First(c => c.GetType().Name == "DirComboBox").Text == Path.GetFileName(folder)), folder + " in the dialog");
                ListView list = (ListView)on(() => Controls(dialog).OfType<ListView>().First());
                int files = Directory.GetFiles(folder).Length;
                this.Wait(() => (bool)on(() => list.Items.Count == files), "the files of " + folder + " in the dialog");
                on(() =>
                {
                    foreach (ListViewItem item in list.Items)
                    {
                        item.Selected = true;
                    }
                    return null;
                });
                open();
            }
            return proposed;
        }

        /// <summary>Waits until Application.Run has returned on the form's thread.</summary>
        public void Ended()
        {
            this.Wait(() => !this.thread.IsAlive, "the program to end");
        }

        /// <summary>
        /// Ends the program: each of its boxes and dialogs through its own thread, then its form;
        /// then the calculator stand-in. Fails when the program is still there after that.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; this.thread != null && this.Running && i < 40; i++)
            {
                foreach (Form dialog in Forms())
                {
                    try
                    {
                        Button cancel = Controls(dialog).OfType<Button>().FirstOrDefault(b => b.Text == "Cancel");
                        dialog.BeginInvoke(cancel != null ? new Action(cancel.PerformClick) : dialog.Close);
                    }
                    catch (Exception)
                    {
                        // It closed meanwhile.
                    }
                }
                // A form closed from a dialog's message loop never leaves Application.Run: Mono
                // turns that loop once more after its dialog closes, and runs it while it shows the
                // dialog, before the dialog is listed; so the form closes from the outermost loop.
                try
                {
                    this.form.BeginInvoke(new Action(() =>
                    {
                        if (new StackTrace().GetFrames().Count(f => f.GetMethod().Name == "RunLoop") == 1)
                        {
                            this.form.Close();
                        }
                    }));
                }
                catch (Exception)
                {
                    // It closed meanwhile.
                }
                // The DataReceived thread ends after the form's thread.
                (this.events ?? this.thread).Join(250);
            }
            if (this.calculator != null)
            {
                if (!this.calculator.WaitForExit(3000))
                {
                    this.calculator.Kill();
                }
                this.calculator.WaitForExit();
            }
            File.Delete(Port);
            Assert.False(this.Running, "the program did not end");
        }

        /// <summary>The visible forms of the process but the program's main form.</summary>
        private static Form[] Forms()
        {
            lock (Application.OpenForms)
            {
                return Application.OpenForms.Cast<Form>().Where(f => !(f is Form1) && f.Visible).ToArray();
            }
        }

        /// <summary>The dialogs of the program's thread not answered before.</summary>
        private Form[] OpenDialogs()
        {
            try
            {
                return (Form[])this.form.Invoke(new Func<Form[]>(() => Forms().Where(f => !f.InvokeRequired && !this.answered.Contains(f)).ToArray()));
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
