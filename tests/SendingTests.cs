/*
 * Tests of sending programs, driven through a Rig that is started with a receive command aimed at
 * a fresh folder from Ccl.Folder() and, in some tests, with clipboard text. Each test picks files
 * in a dialog or presses dialog buttons, then checks the message shown, the log lines, or the
 * bytes written into that folder. Arrives polls for a received file, because it may appear some
 * time after the success message.
 */
namespace CcLinker.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class SendingTests
    {
        /// <summary>
        /// Title of the file-picking dialog that Choose answers, with every listed file selected.
        /// </summary>
        private const string FilesTitle = "Ctrl+A to select all: Ctrl+Left click to individually select";
        private const string Poll = "06 05 30 30 30 37 30";
        private const string Editor = "'CcEditorCclFile:";

        [Fact]
        public void SendsTheChosenFiles()
        {
            byte[] first = Ccl.Program("FIRST", 10);
            byte[] second = Ccl.Program("SECOND", 179);
            string calculator = Ccl.Folder();
            using (Rig rig = new Rig("receive " + calculator))
            {
                rig.Choose(FilesTitle, Ccl.Folder(first, second), true);
                rig.Shows("Complete!");
                // Only SECOND is waited for; FIRST is then read at once, so the test relies on
                // FIRST being written no later than SECOND.
                Arrives(second, Path.Combine(calculator, "SECOND.ccl"));
                Assert.Equal(first, File.ReadAllBytes(Path.Combine(calculator, "FIRST.ccl")));
            }
        }

        [Fact]
        public void AsksBeforeOverwritingRejectsDamagedFilesAndStopsWhenMemoryIsFull()
        {
            byte[] first = Ccl.Program("FIRST", 10);
            byte[] second = Ccl.Program("SECOND", 3);
            string calculator = Ccl.Folder();
            // One-byte files already sit under both names, so each send asks before overwriting.
            File.WriteAllBytes(Path.Combine(calculator, "FIRST.ccl"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(calculator, "SECOND.ccl"), new byte[] { 2 });
            using (Rig rig = new Rig("receive " + calculator))
            {
                rig.Choose(FilesTitle, Ccl.Folder(first, second), true);
                // Press returns the dialog's text, which names the file in brackets.
                Assert.Contains("[FIRST]", rig.Press("Select", "Yes"));
                Assert.Contains("[SECOND]", rig.Press("Select", "No"));
                rig.Shows("Complete!");
                Arrives(first, Path.Combine(calculator, "FIRST.ccl"));
                // Answering No leaves the old one-byte content in place.
                Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(calculator, "SECOND.ccl")));
            }
            using (Rig rig = new Rig("receive " + Ccl.Folder()))
            {
                rig.Choose(FilesTitle, Ccl.Folder(Ccl.Damaged(first)), true);
                rig.Shows("CRC error!");
                rig.Logged("06 18 30 32 30 36 45");
                Assert.DoesNotContain(rig.Log, line => line.StartsWith("06 01 "));
            }
            // The receiver starts with a folder already holding SECOND and a trailing number equal
            // to SECOND's byte length, and then sending FIRST reports Memory Full.
            using (Rig rig = new Rig("receive " + Ccl.Folder(second) + " " + second.Length))
            {
                rig.Choose(FilesTitle, Ccl.Folder(first), true);
                rig.Shows("Memory Full!");
            }
        }

        [Fact]
        public void SendsTheProgramOnTheClipboard()
        {
            byte[] program = Ccl.Program("FIRST", 10);
            string calculator = Ccl.Folder();
            // BitConverter.ToString writes bytes as hyphen-joined hex pairs, so { 0x0A, 0xFF }
            // becomes "0A-FF" after the prefix.
            using (Rig rig = new Rig("receive " + calculator, Editor + BitConverter.ToString(program)))
            {
                rig.Press("ccl Transmit", "Yes");
                rig.Shows("Complete!");
                Arrives(program, Path.Combine(calculator, "FIRST.ccl"));
            }
            using (Rig rig = new Rig("receive " + Ccl.Folder(), Editor + BitConverter.ToString(Ccl.Damaged(program))))
            {
                rig.Press("ccl Transmit", "Yes");
                Assert.Equal("CRC error!", rig.Press("", "OK"));
            }
        }

        [Fact]
        public void TimesOutWhenTheCalculatorDoesNotAnswer()
        {
            // An empty receive command means nothing answers the send.
            using (Rig rig = new Rig("", Editor + BitConverter.ToString(Ccl.Program("FIRST", 10))))
            {
                rig.Press("ccl Transmit", "Yes");
                rig.Shows("Time Out!");
                // Logged gets one more than the number of Poll lines already logged.
                rig.Logged(Poll, rig.Log.Count(line => line == Poll) + 1);
            }
        }

        private static void Arrives(byte[] program, string path)
        {
            // Comparing the whole content keeps a partly written file from passing.
            Rig.Until(() => File.Exists(path) && File.ReadAllBytes(path).SequenceEqual(program), path);
        }
    }
}
