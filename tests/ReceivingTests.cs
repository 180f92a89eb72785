namespace CcLinker.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class ReceivingTests
    {
        /// <summary>
        /// Title of the folder dialog for saving.
        /// </summary>
        private const string SaveTitle = "Select folder or right click to create folder";

        [Fact]
        public void SavesEachProgramTheCalculatorSends()
        {
            byte[] first = Ccl.Program("FIRST", 10);
            // 179 bytes span several 63-byte blocks.
            byte[] second = Ccl.Program("SECOND", 179);
            // The save target is kept apart from the folder the calculator side sends from.
            string saved = Ccl.Folder();
            using (Rig rig = new Rig("send " + Ccl.Folder(first, second)))
            {
                // Only one folder dialog opens, offering the first program's name. Both programs
                // land in that folder.
                Assert.Equal(Ccl.FileName("FIRST", 10), rig.Choose(SaveTitle, saved));
                rig.Shows("Complete!");
                // The files must match the packets byte for byte, block lengths and checksums
                // included.
                Assert.Equal(first, File.ReadAllBytes(Path.Combine(saved, Ccl.FileName("FIRST", 10))));
                Assert.Equal(second, File.ReadAllBytes(Path.Combine(saved, Ccl.FileName("SECOND", 179))));
            }
        }

        [Fact]
        public void AcknowledgesAgainAfterSilenceWhenAnAcknowledgementIsLost()
        {
            byte[] program = Ccl.Program("FIRST", 10);
            string saved = Ccl.Folder();
            // With "lose", one acknowledgement goes missing, and the program must still arrive
            // whole.
            using (Rig rig = new Rig("send " + Ccl.Folder(program) + " lose"))
            {
                rig.Choose(SaveTitle, saved);
                rig.Shows("Complete!");
                Assert.Equal(program, File.ReadAllBytes(Path.Combine(saved, Ccl.FileName("FIRST", 10))));
            }
        }

        [Fact]
        public void AsksBeforeOverwritingRejectsDamagedProgramsAndReportsEmpty()
        {
            string saved = Ccl.Folder();
            string old = Path.Combine(saved, Ccl.FileName("SECOND", 3));
            // This file already holds the name the second program would get.
            File.WriteAllBytes(old, new byte[] { 1, 2, 3 });
            using (Rig rig = new Rig("send " + Ccl.Folder(Ccl.Program("FIRST", 10), Ccl.Program("SECOND", 3))))
            {
                rig.Choose(SaveTitle, saved);
                // Answering No keeps the old file, and the run still completes.
                Assert.Contains("Overwrite?", rig.Press("Select", "No"));
                rig.Shows("Complete!");
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(old));
            }
            using (Rig rig = new Rig("send " + Ccl.Folder(Ccl.Damaged(Ccl.Program("FIRST", 10)))))
            {
                Assert.Equal("CRC error!", rig.Press("", "OK"));
                rig.Shows("Complete!");
                // A damaged program is never offered for saving.
                Assert.False(rig.HasDialog(SaveTitle));
            }
            using (Rig rig = new Rig("send " + Ccl.Folder()))
            {
                // A calculator with nothing to send.
                rig.Shows("Empty!");
            }
        }

        [Fact]
        public void PutsTheProgramOnTheClipboardInAddinMode()
        {
            byte[] program = Ccl.Program("FIRST", 10);
            string folder = Ccl.Folder();
            using (Rig rig = new Rig("send " + Ccl.Folder(program), form: false))
            {
                // Seeds the clipboard so that stale content cannot satisfy the check below.
                Rig.Run("sh", "-c \"printf rig | xclip -selection clipboard >/dev/null 2>&1\"");
                // The add-in runs in an empty working folder, so any file it wrote would show.
                ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SerialEvents.exe") + " /AddinMode");
                info.UseShellExecute = false;
                info.WorkingDirectory = folder;
                using (Process addin = Process.Start(info))
                {
                    try
                    {
                        // For Program("FIRST", 10) this is "'CcLinkerCclFile:2B-01-32-35-31-…":
                        // one 43-byte block, then type 1, then "251".
                        Rig.Until(() => Rig.Run("xclip", "-o -selection clipboard") == "'CcLinkerCclFile:" + BitConverter.ToString(program), "the program on the clipboard");
                    }
                    finally
                    {
                        // The add-in is stopped even when the wait fails.
                        addin.Kill();
                    }
                }
                // In add-in mode the program goes only to the clipboard.
                Assert.Empty(Directory.GetFiles(folder));
            }
        }

        [Fact]
        public void TitlesTheSaveDialogInJapanese()
        {
            using (Rig rig = new Rig("send " + Ccl.Folder(Ccl.Program("FIRST", 10)), culture: "ja-JP"))
            {
                // Under ja-JP the save dialog title is the Japanese text.
                rig.Dialog("フォルダ選択、または右クリックでフォルダ作成");
            }
        }
    }
}
