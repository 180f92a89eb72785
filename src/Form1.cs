/*
 * Moves program files between the PC and a device reached through a serial adapter. Once the form
 * has loaded, timer2 runs AutoLink, which opens serial ports until one answers the parameter
 * command with the expected banner. timer1 then polls the device, shows queued messages and times
 * out stalled transfers. serialPort1_DataReceived runs on the port's own thread, collects bytes
 * until a frame of 64-byte blocks is whole, and hands it to DataReceiveSub. That method is a state
 * machine on CasioStatus that sends .ccl files or clipboard data, or assembles received programs.
 * Dialogs and saves it needs run on the UI thread through PcStatusExe, and the steps share their
 * state through static fields.
 */
namespace CcLinker
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public class Form1 : Form
    {
        /// <summary>
        /// Set by the /AddinMode command-line argument. When set, a finished receive is put on the
        /// clipboard as text instead of being saved to a file (see PcStatusSub case 5).
        /// </summary>
        private static bool AddinModeFlag = false;
        /// <summary>
        /// The program being sent, checked or saved. PartPack, SumCRCHikakuSub and FileParamater
        /// read it, and it takes over kumitateBuffer when a received program is complete.
        /// </summary>
        private static byte[] programBuffer = new byte[0];
        /// <summary>
        /// Read cursor into programBuffer, shared by PartPack and SumCRCHikakuSub. SumCRCHikaku
        /// leaves it at the end of the buffer, so each path that sends resets it to 0 before
        /// calling PackSend.
        /// </summary>
        private static int imanoIchi = 0;
        /// <summary>
        /// Received frames appended by RxPack. It grows until the next header frame or the end
        /// frame hands the whole program over to programBuffer.
        /// </summary>
        private static byte[] kumitateBuffer = new byte[0];
        /// <summary>
        /// Exchange state advanced by DataReceiveSub. 0 is idle and polled, 1 to 4 are sending
        /// steps, 5 and 6 wait for one more frame, and values from 0x11 up are receive steps.
        /// timer1 only counts silence while this is not 0.
        /// </summary>
        private static int CasioStatus = 0;
        /// <summary>
        /// Programs saved since the current receive began. kakikomi asks for a path only while this
        /// is 0 and reuses that folder afterwards.
        /// </summary>
        private static int kakikomiSu = 0;
        /// <summary>
        /// Bytes gathered by PackSend from one or more blocks, then written to the port in a single
        /// call.
        /// </summary>
        private static byte[] SendBuffer = new byte[0];
        /// <summary>
        /// Bytes collected by the serial thread until the frame they start is complete. It is then
        /// handed over as byteBuffer and replaced with an empty array.
        /// </summary>
        private static byte[] serialBuffer = new byte[0];
        /// <summary>
        /// The complete frame that DataReceiveSub examines. It is cleared after each frame is
        /// handled.
        /// </summary>
        private static byte[] byteBuffer = new byte[0];
        /// <summary>
        /// Count of timer1 ticks without incoming data. serialPort1_DataReceived sets it back to 0
        /// on every arrival.
        /// </summary>
        private static int serialINC = 0;
        /// <summary>
        /// Request number passed to PcStatusExe. PcStatusSub sets it back to 0 as soon as it
        /// starts.
        /// </summary>
        private static int PcStatus = 0;
        /// <summary>
        /// Result of the checksum pass. The low six bits count failed records, 0x40 marks a read
        /// error and 0x80 marks that the end of programBuffer was reached.
        /// </summary>
        private static int ErrStatus = 0;
        /// <summary>
        /// Status text set by the serial-thread code and appended to textBox by timer1 on the UI
        /// thread.
        /// </summary>
        private static string msgWork = "";
        /// <summary>
        /// Position of the progress bar while a transfer runs. timer1 wraps it back to the minimum
        /// once it passes the bar's maximum.
        /// </summary>
        private static int BarLength = 0;
        /// <summary>
        /// Set to 1 while the frame in serialBuffer still lacks blocks. DataReceiveSub only runs
        /// when it is 0.
        /// </summary>
        private static int Tugi = 0;
        /// <summary>
        /// Paths picked in the multi-select dialog, sent one after another; allFileNameSu holds
        /// their count.
        /// </summary>
        private static string[] allFileNames = new string[0];
        private static int allFileNameSu = 0;
        /// <summary>
        /// Index into allFileNames of the file being sent. PcStatusSub case 3 advances it.
        /// </summary>
        private static int TransmitNo = 0;
        /// <summary>
        /// timer1 ticks since the last poll frame. It is compared against the value in
        /// pollingTextBox.
        /// </summary>
        private static int TransmitSearchNo = 0;
        /// <summary>
        /// Number of Casio02h25101 frames counted during a receive. Add-in mode copies the result
        /// to the clipboard only when this is not 0.
        /// </summary>
        private static int TransmitProgSu = 0;
        /// <summary>
        /// Save name built by FileParamater: the program name, the two 4-character fields, and
        /// ".ccl".
        /// </summary>
        private static string PrgName;
        /// <summary>
        /// The program name alone, without the extra fields, used in the overwrite prompt.
        /// </summary>
        private static string PrgNameDake;
        /// <summary>
        /// Folder of the first file saved in a receive. Later programs are written there without a
        /// dialog.
        /// </summary>
        private static string kakikomiFolderMei;
        /// <summary>
        /// Read by timer2. Its starting value makes the first tick run AutoLink. GetFileMei
        /// replaces it with the suggested file name, so a tick fired while that dialog is open
        /// sends Home and clears it.
        /// </summary>
        private static string SendMoji = "CcLinkerAutoLinkStart";
        /// <summary>
        /// Link state. 0 means searching, 1 means the banner was seen, 2 means the user cancelled,
        /// 0x40 means no reply in time, 0x80 means the reply did not match, and 0xff means the
        /// reply was shorter than the banner.
        /// </summary>
        private static int CcLinkerFlag = 0;
        /// <summary>
        /// Chooses Japanese or English texts; JpHantei sets it from the current culture.
        /// </summary>
        private static bool JpFlag = true;
        private static int Wait = 0x80;
        /// <summary>
        /// Set before each PcStatusExe call and cleared at the end of PcStatusSub. While it is set,
        /// timer1 skips its progress and timeout work, so a dialog waiting for the user does not
        /// count as silence.
        /// </summary>
        private static bool PcStatusSubBusyFlag = false;
        /// <summary>
        /// When set, incoming bytes are echoed as hex and text in the right-hand panels, which are
        /// shown by widening the form.
        /// </summary>
        private static bool debugOnOffFlag = false;
        /// <summary>
        /// True while Ctrl is held; it lets a right click on the AC button toggle the debug view.
        /// </summary>
        private static bool ControlFlag = false;
        /// <summary>
        /// Fixed frames that are sent or compared. In each one, the low six bits of byte 0 plus one
        /// give the frame length, so a lead byte of 6 means 7 bytes. Bit 0x80 of a lead byte means
        /// another 64-byte block follows.
        /// </summary>
        private static byte[] Casio01h0106F = new byte[] { 6, 1, 0x30, 0x31, 0x30, 0x36, 0x46 };
        private static byte[] Casio01h25100 = new byte[] { 
            0x2f, 1, 0x32, 0x35, 0x31, 0x30, 0x30, 0x32, 0x35, 0x30, 0x30, 0x30, 0x42, 0x30, 0x30, 0x30, 
            0x30, 0x30, 0x30, 0x31, 0x38, 0x30, 0x30, 0x30, 0x39, 0x30, 0x30, 0x30, 0x30, 0x30, 0x34, 0x30, 
            0x30, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x42, 0x41, 0x53, 0x45, 0x37, 0x31
         };
        private static byte[] Casio01h32100 = new byte[] { 6, 1, 0x33, 0x32, 0x31, 0x30, 0x30 };
        private static byte[] Casio02h25100 = new byte[] { 
            0x2c, 2, 0x32, 0x35, 0x31, 0x30, 0x30, 0x32, 0x32, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 
            0x31, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x4b, 0x4c, 0x4d, 0x4e, 0x4f, 
            0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x5c, 0x2d, 0x5c, 0x20, 0x41, 0x30
         };
        private static byte[] Casio02h25101 = new byte[] { 6, 2, 0x32, 0x35, 0x31, 0x30, 0x31 };
        private static byte[] Casio05h00070 = new byte[] { 6, 5, 0x30, 0x30, 0x30, 0x37, 0x30 };
        private static byte[] Casio06h00070 = new byte[] { 6, 6, 0x30, 0x30, 0x30, 0x37, 0x30 };
        private static byte[] Casio06h0106F = new byte[] { 6, 6, 0x30, 0x31, 0x30, 0x36, 0x46 };
        private static byte[] Casio06h02100 = new byte[] { 6, 6, 0x30, 0x32, 0x31, 0x30, 0x30 };
        private static byte[] Casio15h0206E = new byte[] { 6, 0x15, 0x30, 0x32, 0x30, 0x36, 0x45 };
        private static byte[] Casio15h05062 = new byte[] { 6, 0x15, 0x30, 0x35, 0x30, 0x36, 0x32 };
        private static byte[] Casio15h0306D = new byte[] { 6, 0x15, 0x30, 0x33, 0x30, 0x36, 0x44 };
        private static byte[] Casio15h0406C = new byte[] { 6, 0x15, 0x30, 0x34, 0x30, 0x36, 0x43 };
        private static byte[] Casio18h00070 = new byte[] { 6, 0x18, 0x30, 0x30, 0x30, 0x37, 0x30 };
        private static byte[] Casio18h0106F = new byte[] { 6, 0x18, 0x30, 0x31, 0x30, 0x36, 0x46 };
        private static byte[] Casio18h0206E = new byte[] { 6, 0x18, 0x30, 0x32, 0x30, 0x36, 0x45 };
        /// <summary>
        /// Matched in DataReceiveSub on bytes 1 to 3 only.
        /// </summary>
        private static byte[] Casio05herror = new byte[] { 5, 0x81, 0x11, 0x11, 0xf1, 0x19 };
        /// <summary>
        /// Sent block by block by PackSend in state 0x12, in answer to Casio01h0106F. It follows
        /// the same lead-byte rules as the other frames.
        /// </summary>
        private static byte[] CasioId = new byte[] { 
            0xbf, 6, 0x30, 0x32, 0x31, 0x30, 0x30, 0x41, 0x34, 0x43, 0x63, 0x4c, 0x69, 0x6b, 0x65, 0x72, 
            0x20, 0x50, 0x49, 0x43, 0x20, 0x31, 0x38, 0x46, 0x31, 0x34, 0x4b, 0x35, 0x30, 0x20, 0x20, 0xff, 
            0xff, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x35, 0x31, 
            0x32, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x33, 0x32, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 
            0xbf, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 
            0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 
            0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 
            0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 
            0x30, 0x30, 0x30, 0x34, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x32, 0x35, 
            0x36, 0x37, 0x2e, 0x30, 0x4c, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 
            0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x42, 
            0x45
         };

        public Form1()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called through Invoke from the serial thread for each byte while debugging is on. It
        /// appends the byte as two hex digits and a space.
        /// </summary>
        private void addTextHex(int b)
        {
            this.RcvHexBox.AppendText(Byte2Hex(b));
        }

        /// <summary>
        /// Repeats AutoLinkSub until a port answers with the banner (CcLinkerFlag 1) or the user
        /// cancels (2, which closes the form). Any other answer leaves the flag at some other
        /// value, so the search runs again. On success it sends Casio18h0106F, resets the state and
        /// buffers, and starts timer1 with the interval typed in timer1intervalBox.
        /// </summary>
        private void AutoLink()
        {
            CcLinkerFlag = 0;
            while ((CcLinkerFlag != 1) && (CcLinkerFlag != 2))
            {
                string str;
                this.AutoLinkSub();
                if (CcLinkerFlag != 1)
                {
                    this.textBox.AppendText("\r\nCcLinker Missing!");
                    if (JpFlag)
                    {
                        str = "CcLinkerが接続されていません。\r\nCcLinkerを接続し「ＯＫ」ボタンを押してして下さい。";
                    }
                    else
                    {
                        str = "CcLinker is not connected.\r\nPlease connect CcLinker and press OK button.";
                    }
                    DialogResult result = MessageBox.Show(str, "Faild!", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);
                    if (result == DialogResult.Yes)
                    {
                        CcLinkerFlag = 0;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        if (JpFlag)
                        {
                            str = "終了します。";
                        }
                        else
                        {
                            str = "Cancellation accepted.\n\rExit";
                        }
                        MessageBox.Show(str);
                        CcLinkerFlag = 2;
                        base.Close();
                    }
                }
                else
                {
                    serialWrite(Casio18h0106F);
                    CasioStatus = 0;
                    byteBuffer = new byte[0];
                    serialBuffer = new byte[0];
                    this.timer1.Interval = int.Parse(this.timer1intervalBox.Text);
                    this.timer1.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Tries each port name in turn. For each one it opens the port, sends the parameter
        /// command and waits about 100 ms while serialPort1_DataReceived, on another thread, judges
        /// the reply. It then allows up to two more 5 ms waits. It returns on the first port that
        /// sets CcLinkerFlag to 1, and an error on one port only moves on to the next.
        /// </summary>
        private void AutoLinkSub()
        {
            int i;
            try
            {
                string[] portNames = SerialPort.GetPortNames();
                this.textBox.AppendText("\r\nSearching");
                foreach (string str in portNames)
                {
                    try
                    {
                        if (str != "")
                        {
                            this.LinkSub(str);
                        }
                        // Cleared after the port is open and before the command goes out, so the
                        // reply to this command is what sets it.
                        CcLinkerFlag = 0;
                        this.CcLinkerParameterSet();
                        Thread.Sleep(100);
                        // With i = 2 the loop sleeps at most twice: 2 becomes 1, then 1 becomes 0.
                        // At 0, a flag still at 0 becomes 0x40 (no reply), which ends the loop.
                        i = 2;
                        while ((CcLinkerFlag == 0) && (i-- != 0))
                        {
                            Thread.Sleep(5);
                            this.textBox.AppendText("-");
                            if (i == 0)
                            {
                                CcLinkerFlag = 0x40;
                            }
                        }
                        if (CcLinkerFlag == 1)
                        {
                            this.textBox.AppendText("\r\nFound:" + str + "\r\nReady");
                            return;
                        }
                    }
                    catch
                    {
                        this.textBox.AppendText("\r\nAutoLink Error!");
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 01: " + exception.Message);
            }
        }

        /// <summary>
        /// Compares indices 1 to HikakuSu of the two arrays, so the lead byte at index 0 is never
        /// compared. Returns 0 on a full match, 1 on any mismatch, and 0xff when byte2 is too
        /// short. Example: HikakuSu 6 checks indices 1 to 6 of a 7-byte frame, while a 6-byte frame
        /// gives 0xff. byte1 must hold at least HikakuSu + 1 bytes.
        /// </summary>
        private int ByteHikaku(byte[] byte1, byte[] byte2, int HikakuSu)
        {
            int result = 0;
            if (byte2.Length <= HikakuSu)
            {
                return 0xff;
            }
            for (int i = 1; i <= HikakuSu; i++)
            {
                if (byte1[i] != byte2[i])
                {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Formats a value as upper-case hex, padded to two digits, with a trailing space. Example:
        /// 10 gives "0A " and 300 gives "12C ", since padding only ever adds digits up to two.
        /// </summary>
        private string Byte2Hex(int ivalue)
        {
            try
            {
                return (Convert.ToString(ivalue, 0x10).ToUpper().PadLeft(2, '0') + " ");
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 0C: " + exception.Message);
                return "";
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A left click while linked cancels the exchange. A right click with Ctrl held toggles the
        /// debug view by resizing the form, at 96 DPI, to 615 or 315 pixels wide. Sizes are scaled
        /// by the screen DPI, so at 144 DPI the wide form is 615 × 144 / 96 = 922 pixels.
        /// </summary>
        private void CancelButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                if ((e.Button == MouseButtons.Right) && ControlFlag)
                {
                    if (!debugOnOffFlag)
                    {
                        debugOnOffFlag = true;
                        Graphics graphics = base.CreateGraphics();
                        base.Width = (int)(615f * (graphics.DpiX / 96f));
                        base.Height = (int)(335f * (graphics.DpiY / 96f));
                        graphics.Dispose();
                    }
                    else
                    {
                        debugOnOffFlag = false;
                        this.RcvHexBox.Text = "";
                        this.RcvTextBox.Text = "";
                        Graphics graphics2 = base.CreateGraphics();
                        base.Width = (int)(315f * (graphics2.DpiX / 96f));
                        base.Height = (int)(335f * (graphics2.DpiY / 96f));
                        graphics2.Dispose();
                    }
                    ControlFlag = false;
                }
            }
            else if (CcLinkerFlag == 1)
            {
                this.CancelSub();
            }
        }

        /// <summary>
        /// Sends Casio18h0106F and drops every transfer buffer and the cursor. Back in state 0,
        /// timer1 resumes polling.
        /// </summary>
        private void CancelSub()
        {
            serialWrite(Casio18h0106F);
            this.textBox.AppendText("\r\nStandby");
            byteBuffer = new byte[0];
            kumitateBuffer = new byte[0];
            programBuffer = new byte[0];
            imanoIchi = 0;
            CasioStatus = 0;
        }

        /// <summary>
        /// Builds a 10-byte command with two fixed lead bytes, then each of the four box values
        /// followed by its bitwise complement. The lead bytes follow the same pattern, since 0xC0
        /// XOR 0xFF is 0x3F. With the default values the frame is C0 3F 1C E3 B9 46 07 F8 7F 80. A
        /// value that is not a number from 0 to 255 makes Convert.ToByte throw, and the command is
        /// not sent.
        /// </summary>
        private void CcLinkerParameterSet()
        {
            try
            {
                byte[] buffer = new byte[] { 0xc0, 0x3f, Convert.ToByte(this.ClkT2ConBox.Text), 0, Convert.ToByte(this.ClkBox.Text), 0, Convert.ToByte(this.IntT2ConBox.Text), 0, Convert.ToByte(this.IntBox.Text), 0 };
                buffer[3] = (byte) (buffer[2] ^ 0xff);
                buffer[5] = (byte) (buffer[4] ^ 0xff);
                buffer[7] = (byte) (buffer[6] ^ 0xff);
                buffer[9] = (byte) (buffer[8] ^ 0xff);
                serialWrite(buffer);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 04: " + exception.Message);
            }
        }

        /// <summary>
        /// Turns one ASCII hex digit into its value. Only upper-case A to F are accepted, and
        /// anything else gives 0xff. Example: 'B' (0x42) gives 0x42 - 0x37 = 11.
        /// </summary>
        private int byte2dec(byte b)
        {
            int num = 0xff;
            if ((b >= 0x30) && (b <= 0x39))
            {
                return (b - 0x30);
            }
            if ((b >= 0x41) && (b <= 0x46))
            {
                num = b - 0x37;
            }
            return num;
        }

        /// <summary>
        /// Runs on every idle tick of timer1. If the clipboard text starts with the prefix and the
        /// user confirms, the hex after it becomes programBuffer and is checked. The exchange then
        /// starts in state 1.
        /// </summary>
        private void ClipboardAutoTransmit()
        {
            try
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject.GetDataPresent(DataFormats.Text))
                {
                    string prefix = "'CcEditorCclFile:";
                    int startIndex = prefix.Length;
                    string s = (string) dataObject.GetData(DataFormats.Text);
                    if (s.Length >= startIndex)
                    {
                        if (s.Substring(0, startIndex) == prefix)
                        {
                            // The clipboard is emptied at once, so the next tick does not offer
                            // the same data again.
                            Clipboard.SetDataObject(new DataObject());
                            s = s.Substring(startIndex, s.Length - startIndex);
                            // The text is hex pairs joined by '-', the form BitConverter.ToString
                            // writes. Once the hyphens are gone, each two characters make one
                            // byte, and an odd last character is ignored.
                            s = s.Replace("-", "");
                            string text;
                            if (JpFlag)
                            {
                                text = "送信する時は、Fx5800P「Receive」操作後、「はい」ボタンを押してください。";
                            }
                            else
                            {
                                text = "Fx5800P After Receive operation and press Yes button.";
                            }
                            if (MessageBox.Show(text, "ccl Transmit", MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
                            {
                                int length = s.Length / 2;
                                programBuffer = new byte[length];
                                int index = 0;
                                for (int i = 0; i < length; i++)
                                {
                                    programBuffer[i] = Convert.ToByte(s.Substring(index, 2), 0x10);
                                    index += 2;
                                }
                                // 0x80 alone means every record's checksum matched and the end was
                                // reached. Any of the low six bits means a failed record, and 0x40
                                // means a record could not be read.
                                int status = SumCRCHikaku();
                                if ((status & 0x3f) != 0)
                                {
                                    MessageBox.Show("CRC error!");
                                }
                                else if ((status & 0x40) == 0x40)
                                {
                                    MessageBox.Show("File error!");
                                }
                                else if (status == 0x80)
                                {
                                    imanoIchi = 0;
                                    ErrStatus = 0;
                                    byteBuffer = new byte[0];
                                    this.textBox.AppendText("\r\nTransmitting...\r\nCancel[AC]");
                                    this.FileParamater(programBuffer);
                                    // State 1 first sends the poll frame and waits for
                                    // Casio06h00070 before the header. The file path reaches state
                                    // 2 directly, because that reply has already arrived.
                                    CasioStatus = 1;
                                    serialWrite(Casio05h00070);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Runs on the serial thread once per complete frame in byteBuffer. The three checks before
        /// the switch react to error and memory frames in any state, and the switch then advances
        /// CasioStatus. Work needing dialogs or files goes through PcStatusExe. The empty loops
        /// after those calls end at once, since Invoke returns only after PcStatusSub has cleared
        /// PcStatusSubBusyFlag.
        /// </summary>
        private void DataReceiveSub()
        {
            try
            {
                if (Tugi == 0)
                {
                    if (ByteHikaku(Casio05herror, byteBuffer, 3) == 0)
                    {
                        msgWork = "\r\nData ncollision\r\n  Press[AC]";
                        serialWrite(Casio18h0206E);
                        BarLength = 0;
                        CasioStatus = 6;
                    }
                    if (ByteHikaku(Casio15h05062, byteBuffer, 6) == 0)
                    {
                        CasioStatus = 0;
                        msgWork = "\r\nMemory Full!\r\n  Press[AC]";
                        serialWrite(Casio06h00070);
                    }
                    if (ByteHikaku(Casio15h0406C, byteBuffer, 6) == 0)
                    {
                        serialWrite(Casio06h00070);
                    }
                    switch (CasioStatus)
                    {
                        case 0:
                            // In state 0, a Casio05h00070 frame starts a receive. Counters and
                            // buffers are reset, and programBuffer points at CasioId so it can be
                            // sent when Casio01h0106F arrives in state 0x12. A Casio06h00070 frame
                            // instead asks the user for files to send (PcStatusSub case 1).
                            if (ByteHikaku(Casio05h00070, byteBuffer, 6) != 0)
                            {
                                if (ByteHikaku(Casio06h00070, byteBuffer, 6) == 0)
                                {
                                    PcStatusSubBusyFlag = true;
                                    this.PcStatusExe(1);
                                    while (PcStatusSubBusyFlag)
                                    {
                                    }
                                }
                                break;
                            }
                            CasioStatus = 0x12;
                            kumitateBuffer = new byte[0];
                            programBuffer = CasioId;
                            imanoIchi = 0;
                            kakikomiSu = 0;
                            ErrStatus = 0;
                            byteBuffer = new byte[0];
                            TransmitProgSu = 0;
                            msgWork = "\r\nReceiving...\r\nCancel[AC]";
                            serialWrite(Casio06h00070);
                            break;

                        case 1:
                            // Sending from the clipboard: the device's reply to the poll lets the
                            // header go out.
                            if (ByteHikaku(Casio06h00070, byteBuffer, 6) == 0)
                            {
                                serialWrite(Casio01h0106F);
                                CasioStatus = 2;
                            }
                            break;

                        case 2:
                            // The first record of programBuffer goes out from offset 0, and state
                            // 3 sends the rest.
                            if (ByteHikaku(Casio06h02100, byteBuffer, 6) == 0)
                            {
                                imanoIchi = 0;
                                this.PackSend();
                                BarLength = 0;
                                CasioStatus = 3;
                            }
                            break;

                        case 3:
                            // Each Casio06h00070 frame sends the next record. Once imanoIchi
                            // passes the end, state 4 waits for the final reply. A Casio15h0206E
                            // frame instead opens the overwrite prompt (PcStatusSub case 2).
                            if (ByteHikaku(Casio06h00070, byteBuffer, 6) != 0)
                            {
                                if (ByteHikaku(Casio15h0206E, byteBuffer, 6) == 0)
                                {
                                    PcStatusSubBusyFlag = true;
                                    this.PcStatusExe(2);
                                    while (PcStatusSubBusyFlag)
                                    {
                                    }
                                }
                                break;
                            }
                            this.PackSend();
                            if (programBuffer.Length <= imanoIchi)
                            {
                                CasioStatus = 4;
                                break;
                            }

                            break;

                        case 4:
                            // The last record of this file was accepted. PcStatusSub case 3 moves
                            // on to the next selected file or finishes.
                            if (ByteHikaku(Casio06h00070, byteBuffer, 6) == 0)
                            {
                                PcStatusSubBusyFlag = true;
                                this.PcStatusExe(3);
                                while (PcStatusSubBusyFlag)
                                {
                                }
                            }
                            break;

                        case 5:
                            if (ByteHikaku(Casio06h00070, byteBuffer, 6) == 0)
                            {
                                CasioStatus = 0;
                                BarLength = 0;
                            }
                            break;

                        case 6:
                            // Any frame ends state 6 and returns to idle polling.
                            CasioStatus = 0;
                            BarLength = 0;
                            break;

                        case 0x11:
                            if (ByteHikaku(Casio05h00070, byteBuffer, 6) == 0)
                            {
                                serialWrite(Casio06h00070);
                                CasioStatus = 0x12;
                            }
                            break;

                        case 0x12:
                            // The device asks for the identification data. PackSend answers with
                            // CasioId, starting from offset 0.
                            if (ByteHikaku(Casio01h0106F, byteBuffer, 6) == 0)
                            {
                                CasioStatus = 0x13;
                                imanoIchi = 0;
                                this.PackSend();
                            }
                            break;

                        case 0x13:
                            // The first header starts kumitateBuffer, and state 0x14 collects the
                            // rest. Casio01h32100 here ends the receive as empty.
                            if (ByteHikaku(Casio01h25100, byteBuffer, 6) != 0)
                            {
                                if (ByteHikaku(Casio01h32100, byteBuffer, 6) == 0)
                                {
                                    serialWrite(Casio18h0106F);
                                    msgWork = "\r\nEmpty!";
                                    BarLength = 0;
                                    CasioStatus = 6;
                                }
                                break;
                            }
                            this.RxPack(byteBuffer);
                            serialWrite(Casio06h00070);
                            CasioStatus = 0x14;
                            break;

                        case 0x14:
                            // Continuation frames, matched on five bytes, are acknowledged and
                            // appended. A new header means the assembled program is finished: it
                            // moves to programBuffer to be saved by case 4, and the header starts
                            // the next program. Casio18h00070 ends the session, and case 5 saves
                            // the last program.
                            if (ByteHikaku(Casio02h25101, byteBuffer, 5) == 0)
                            {
                                serialWrite(Casio06h00070);
                                TransmitProgSu++;
                                this.RxPack(byteBuffer);
                                break;
                            }
                            if (ByteHikaku(Casio01h25100, byteBuffer, 6) != 0)
                            {
                                if (ByteHikaku(Casio01h32100, byteBuffer, 6) == 0)
                                {
                                    // Acknowledged, but nothing from this frame is stored.
                                    byteBuffer = new byte[0];
                                    serialWrite(Casio06h00070);
                                    break;
                                }
                                if (ByteHikaku(Casio18h00070, byteBuffer, 6) == 0)
                                {
                                    serialWrite(Casio06h00070);
                                    CasioStatus = 0;
                                    programBuffer = kumitateBuffer;
                                    PcStatusSubBusyFlag = true;
                                    this.PcStatusExe(5);
                                    while (PcStatusSubBusyFlag)
                                    {
                                    }
                                }
                                break;
                            }
                            programBuffer = kumitateBuffer;
                            kumitateBuffer = new byte[0];
                            this.RxPack(byteBuffer);
                            PcStatusSubBusyFlag = true;
                            this.PcStatusExe(4);
                            while (PcStatusSubBusyFlag)
                            {
                            }
                            break;
                    }
                    // The handled frame is dropped, so the next one starts from an empty
                    // byteBuffer.
                    Tugi = 0;
                    byteBuffer = new byte[0];
                }
            }
            catch (Exception exception)
            {
                // DispStatus carries the state and cursor to PcStatusSub case 6, which shows them
                // with the frame bytes and aborts.
                DispStatus = "Code 0F: " + exception.Message + "\n\rCasioStatus:" + CasioStatus.ToString() + "\n\rIndex:" + imanoIchi.ToString() + "\n\r";
                PcStatusSubBusyFlag = true;
                this.PcStatusExe(6);
                while (PcStatusSubBusyFlag)
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the display and save names from fixed offsets in a program image. The name length
        /// is one hex digit at 0x18, the name starts at 0x21, four bytes follow it, and four more
        /// come from 0x11. Example: a length digit '5' takes the name from 0x21 to 0x25 and the
        /// next field from 0x26 to 0x29.
        /// </summary>
        private void FileParamater(byte[] b)
        {
            int nameLength;
            int i;
            string str;
            try
            {
                nameLength = byte2dec(b[0x18]);
                byte[] bytes = new byte[nameLength];
                int index = 0x21;
                for (i = 0; i < nameLength; i++)
                {
                    if (i < nameLength)
                    {
                        bytes[i] = b[index++];
                    }
                    else
                    {
                        bytes[i] = 0x20;
                    }
                }
                str = Encoding.ASCII.GetString(bytes);
                this.textBox.AppendText("\r\n" + str);
                PrgName = str;
                PrgNameDake = str;
                bytes = new byte[4];
                index = 0x21 + nameLength;
                for (i = 0; i < 4; i++)
                {
                    bytes[i] = b[index++];
                }
                str = Encoding.ASCII.GetString(bytes);
                this.textBox.AppendText(" : " + str);
                PrgName = PrgName + " " + str;
                bytes = new byte[4];
                index = 0x11;
                for (i = 0; i < 4; i++)
                {
                    bytes[i] = b[index++];
                }
                str = Encoding.ASCII.GetString(bytes);
                this.textBox.AppendText(" : " + str);
                PrgName = PrgName + " " + str + ".ccl";
            }
            catch (Exception exception)
            {
                DispStatus = "\n\rCasioStatus:" + CasioStatus.ToString() + "\n\rIndex:" + imanoIchi.ToString();
                MessageBox.Show("Code 0A: " + exception.Message + DispStatus);
            }
        }

        /// <summary>
        /// Asks for a save path, defaulting to PrgName, and writes programBuffer there. It
        /// remembers the folder for later saves. It returns 0 when written, 2 when the user keeps
        /// an existing file, 3 on Cancel or no path, and 0xff on an error.
        /// </summary>
        private int FileKakikomi()
        {
            try
            {
                string fileMei = "";
                ImeMode imeMode = textBox.ImeMode;
                textBox.ImeMode = ImeMode.Off;
                // timer2 at 1 ms fires inside the modal dialog's message loop. With SendMoji
                // holding the suggested name, that tick sends Home to the dialog.
                timer2.Interval = 1;
                timer2.Enabled = true;
                fileMei = GetFileMei(PrgName);
                timer2.Enabled = false;
                textBox.ImeMode = imeMode;
                if (fileMei != "")
                {
                    kakikomiFolderMei = Path.GetDirectoryName(fileMei);
                    if (File.Exists(fileMei))
                    {
                        string text;
                        string text2;
                        if (JpFlag)
                        {
                            text = "同名のファイルがあります。[";
                            text2 = "]\r\n上書きしますか？";
                        }
                        else
                        {
                            text = "Already Exists.\r\n[";
                            text2 = "]\r\nOverwrite?\r\n:Yes:No:Cancel";
                        }
                        DialogResult result = MessageBox.Show(text + fileMei + text2, "Select", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);
                        if (result == DialogResult.Yes)
                        {
                            File.WriteAllBytes(fileMei, programBuffer);
                            return 0;
                        }
                        if (result == DialogResult.No)
                        {
                            return 2;
                        }
                        return 3;
                    }
                    File.WriteAllBytes(fileMei, programBuffer);
                    return 0;
                }
                return 3;
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 07: " + exception.Message);
                return 0xff;
            }
        }

        /// <summary>
        /// Asks for a .ccl file and loads all its bytes into programBuffer. It returns the path, or
        /// an empty string when nothing was chosen or reading failed.
        /// </summary>
        private string FileYomikomi()
        {
            try
            {
                string fileMei = "";
                ImeMode imeMode = textBox.ImeMode;
                textBox.ImeMode = ImeMode.Off;
                timer2.Interval = 1;
                timer2.Enabled = true;
                fileMei = GetFileMei("");
                timer2.Enabled = false;
                textBox.ImeMode = imeMode;
                if (fileMei != "")
                {
                    programBuffer = File.ReadAllBytes(fileMei);
                }
                return fileMei;
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 08: " + exception.Message);
                return "";
            }
        }

        /// <summary>
        /// CheckFileExists is off, so a new name can be typed for saving. SendMoji takes the
        /// suggested name so that timer2 can act on it while the dialog is open. Returns the full
        /// path, or an empty string on cancel or error.
        /// </summary>
        private static string GetFileMei(string s)
        {
            try
            {
                string title;
                if (JpFlag)
                {
                    title = "フォルダ選択、または右クリックでフォルダ作成";
                }
                else
                {
                    title = "Select folder or right click to create folder";
                }
                OpenFileDialog dialog = new OpenFileDialog
                {
                    FileName = s,
                    InitialDirectory = @"",
                    Filter = "Files(*.ccl;" + "*.CCL)|*.ccl;" + "*.CCL" + "|All files(*.*)|*.*",
                    FilterIndex = 1,
                    Title = title,
                    RestoreDirectory = true,
                    CheckFileExists = false,
                    CheckPathExists = true
                };
                SendMoji = s;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return "";
                }
                return dialog.FileName;
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 09: :" + exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Fills allFileNames and allFileNameSu from a multi-select dialog and returns the first
        /// chosen path. On cancel the count becomes 0 and the result is empty.
        /// </summary>
        private string GetFileMeiMulti(string s)
        {
            try
            {
                string title;
                if (JpFlag)
                {
                    title = "「Ctrl」+「A」で全選択:「Ctrl」+「左クリック」で個別選択";
                }
                else
                {
                    title = "Ctrl+A to select all: Ctrl+Left click to individually select";
                }
                OpenFileDialog dialog = new OpenFileDialog
                {
                    FileName = s,
                    InitialDirectory = @"",
                    Filter = "Files(*.ccl;" + "*.CCL)|*.ccl;" + "*.CCL" + "|All files(*.*)|*.*",
                    FilterIndex = 1,
                    Title = title,
                    RestoreDirectory = true,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = true
                };
                int index = 0;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    allFileNames = new string[dialog.FileNames.Length];
                    allFileNameSu = dialog.FileNames.Length;
                    for (index = 0; index < dialog.FileNames.Length; index++)
                    {
                        allFileNames[index] = allFileNames[index] + dialog.FileNames[index];
                    }
                    return dialog.FileName;
                }
                allFileNameSu = 0;
                return "";
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 12: :" + exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Closes the port when the form closes; any error during the close is ignored.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (serialPort1.IsOpen)
                {
                    this.serialPort1.Close();
                }
            }
            catch
            {
            }
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData for Ctrl pressed alone prints as the key name plus its modifier flag, so
            // only that combination sets ControlFlag.
            if ((e.KeyData + "") == "ControlKey, Control")
            {
                ControlFlag = true;
            }
        }

        private void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            // On release, Ctrl arrives as ControlKey without the modifier flag.
            if (e.KeyData == Keys.ControlKey)
            {
                ControlFlag = false;
            }
        }

        /// <summary>
        /// timer2 at 500 ms runs AutoLink from the message loop once loading is done, because
        /// SendMoji still holds its starting value.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            JpHantei();
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            if ((commandLineArgs.Length > 1) && (commandLineArgs[1] == "/AddinMode"))
            {
                AddinModeFlag = true;
                this.addinLabel.Visible = true;
            }
            this.timer2.Interval = 500;
            this.timer2.Enabled = true;
        }

        /// <summary>
        /// Designer layout. It wires serialPort1.DataReceived and both timers' Tick events. It also
        /// sets the text-box defaults that other code parses later: baud 921600, timer interval 20
        /// ms, polling 20, Clk 28 and 185, and Int 7 and 127.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.MsgGroupBox = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.addinLabel = new System.Windows.Forms.Label();
            this.textBox = new System.Windows.Forms.TextBox();
            this.CancelButton = new System.Windows.Forms.Button();
            this.RcvHexBox = new System.Windows.Forms.TextBox();
            this.RcvHexGroupBox = new System.Windows.Forms.GroupBox();
            this.CasioStatus_textBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.WaitBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.timer1intervalBox = new System.Windows.Forms.TextBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.BaudRateTextBox = new System.Windows.Forms.TextBox();
            this.BaudRateGroupBox = new System.Windows.Forms.GroupBox();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.IntT2ConBox = new System.Windows.Forms.TextBox();
            this.ClkT2ConBox = new System.Windows.Forms.TextBox();
            this.IntBox = new System.Windows.Forms.TextBox();
            this.ClkBox = new System.Windows.Forms.TextBox();
            this.ParameterSetButton = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.RcvTextBox = new System.Windows.Forms.TextBox();
            this.RcvTextGroupBox = new System.Windows.Forms.GroupBox();
            this.serialIncLabel = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.pollingTextBox = new System.Windows.Forms.TextBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.MsgGroupBox.SuspendLayout();
            this.RcvHexGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.RcvTextGroupBox.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // serialPort1
            // 
            this.serialPort1.BaudRate = 921600;
            this.serialPort1.PortName = "COM6";
            this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
            // 
            // MsgGroupBox
            // 
            this.MsgGroupBox.Controls.Add(this.progressBar1);
            this.MsgGroupBox.Controls.Add(this.addinLabel);
            this.MsgGroupBox.Controls.Add(this.textBox);
            this.MsgGroupBox.Controls.Add(this.CancelButton);
            this.MsgGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.MsgGroupBox.ForeColor = System.Drawing.Color.Maroon;
            this.MsgGroupBox.Location = new System.Drawing.Point(4, 2);
            this.MsgGroupBox.Name = "MsgGroupBox";
            this.MsgGroupBox.Size = new System.Drawing.Size(295, 300);
            this.MsgGroupBox.TabIndex = 12;
            this.MsgGroupBox.TabStop = false;
            this.MsgGroupBox.Text = "Fx5800P Message";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(6, 13);
            this.progressBar1.Maximum = 50;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(250, 15);
            this.progressBar1.TabIndex = 50;
            // 
            // addinLabel
            // 
            this.addinLabel.AutoSize = true;
            this.addinLabel.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.addinLabel.ForeColor = System.Drawing.Color.LightCoral;
            this.addinLabel.Location = new System.Drawing.Point(104, 1);
            this.addinLabel.Name = "addinLabel";
            this.addinLabel.Size = new System.Drawing.Size(46, 12);
            this.addinLabel.TabIndex = 54;
            this.addinLabel.Text = "Add-in";
            this.addinLabel.Visible = false;
            // 
            // textBox
            // 
            this.textBox.BackColor = System.Drawing.Color.Honeydew;
            this.textBox.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(64)))));
            this.textBox.Location = new System.Drawing.Point(8, 35);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(280, 262);
            this.textBox.TabIndex = 0;
            this.textBox.Text = "CcLinker (C) 2019 Lanrenia ";
            // 
            // CancelButton
            // 
            this.CancelButton.BackColor = System.Drawing.Color.LightSalmon;
            this.CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.CancelButton.ForeColor = System.Drawing.Color.Black;
            this.CancelButton.Location = new System.Drawing.Point(259, 13);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(30, 18);
            this.CancelButton.TabIndex = 49;
            this.CancelButton.Text = "AC";
            this.CancelButton.UseVisualStyleBackColor = false;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            this.CancelButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CancelButton_MouseDown);
            // 
            // RcvHexBox
            // 
            this.RcvHexBox.Location = new System.Drawing.Point(6, 16);
            this.RcvHexBox.Multiline = true;
            this.RcvHexBox.Name = "RcvHexBox";
            this.RcvHexBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.RcvHexBox.Size = new System.Drawing.Size(280, 100);
            this.RcvHexBox.TabIndex = 21;
            // 
            // RcvHexGroupBox
            // 
            this.RcvHexGroupBox.Controls.Add(this.RcvHexBox);
            this.RcvHexGroupBox.Location = new System.Drawing.Point(311, 2);
            this.RcvHexGroupBox.Name = "RcvHexGroupBox";
            this.RcvHexGroupBox.Size = new System.Drawing.Size(290, 122);
            this.RcvHexGroupBox.TabIndex = 17;
            this.RcvHexGroupBox.TabStop = false;
            this.RcvHexGroupBox.Text = "Receive HEX data";
            // 
            // CasioStatus_textBox
            // 
            this.CasioStatus_textBox.Location = new System.Drawing.Point(6, 12);
            this.CasioStatus_textBox.Name = "CasioStatus_textBox";
            this.CasioStatus_textBox.Size = new System.Drawing.Size(30, 18);
            this.CasioStatus_textBox.TabIndex = 35;
            this.CasioStatus_textBox.Text = "0";
            this.CasioStatus_textBox.UseWaitCursor = true;
            this.CasioStatus_textBox.WordWrap = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.CasioStatus_textBox);
            this.groupBox1.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox1.Location = new System.Drawing.Point(311, 224);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(75, 35);
            this.groupBox1.TabIndex = 38;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "CasioStatus";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(38, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(23, 11);
            this.label1.TabIndex = 36;
            this.label1.Text = "Hex";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.WaitBox);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.ForeColor = System.Drawing.Color.ForestGreen;
            this.groupBox2.Location = new System.Drawing.Point(448, 223);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(148, 35);
            this.groupBox2.TabIndex = 39;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = " timer    wait       polling  ";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.label3.Location = new System.Drawing.Point(78, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 12);
            this.label3.TabIndex = 56;
            this.label3.Text = "times";
            // 
            // WaitBox
            // 
            this.WaitBox.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.WaitBox.Location = new System.Drawing.Point(53, 13);
            this.WaitBox.Name = "WaitBox";
            this.WaitBox.Size = new System.Drawing.Size(25, 18);
            this.WaitBox.TabIndex = 55;
            this.WaitBox.Text = "128";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.label2.Location = new System.Drawing.Point(33, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 12);
            this.label2.TabIndex = 37;
            this.label2.Text = "ms";
            // 
            // timer1intervalBox
            // 
            this.timer1intervalBox.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.timer1intervalBox.Location = new System.Drawing.Point(455, 235);
            this.timer1intervalBox.Name = "timer1intervalBox";
            this.timer1intervalBox.Size = new System.Drawing.Size(25, 18);
            this.timer1intervalBox.TabIndex = 53;
            this.timer1intervalBox.Text = "20";
            // 
            // timer1
            // 
            this.timer1.Interval = 40;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // BaudRateTextBox
            // 
            this.BaudRateTextBox.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.BaudRateTextBox.Location = new System.Drawing.Point(456, 274);
            this.BaudRateTextBox.Name = "BaudRateTextBox";
            this.BaudRateTextBox.Size = new System.Drawing.Size(43, 18);
            this.BaudRateTextBox.TabIndex = 48;
            this.BaudRateTextBox.Text = "921600";
            // 
            // BaudRateGroupBox
            // 
            this.BaudRateGroupBox.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.BaudRateGroupBox.ForeColor = System.Drawing.Color.LightCoral;
            this.BaudRateGroupBox.Location = new System.Drawing.Point(444, 262);
            this.BaudRateGroupBox.Name = "BaudRateGroupBox";
            this.BaudRateGroupBox.Size = new System.Drawing.Size(66, 35);
            this.BaudRateGroupBox.TabIndex = 48;
            this.BaudRateGroupBox.TabStop = false;
            this.BaudRateGroupBox.Text = "BaudRate";
            // 
            // timer2
            // 
            this.timer2.Interval = 500;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.IntT2ConBox);
            this.groupBox3.Controls.Add(this.ClkT2ConBox);
            this.groupBox3.Controls.Add(this.IntBox);
            this.groupBox3.Controls.Add(this.ClkBox);
            this.groupBox3.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox3.ForeColor = System.Drawing.Color.LightCoral;
            this.groupBox3.Location = new System.Drawing.Point(312, 262);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(130, 35);
            this.groupBox3.TabIndex = 48;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = " Clk               Int";
            // 
            // IntT2ConBox
            // 
            this.IntT2ConBox.Location = new System.Drawing.Point(66, 12);
            this.IntT2ConBox.Name = "IntT2ConBox";
            this.IntT2ConBox.Size = new System.Drawing.Size(25, 18);
            this.IntT2ConBox.TabIndex = 52;
            this.IntT2ConBox.Text = "7";
            // 
            // ClkT2ConBox
            // 
            this.ClkT2ConBox.Location = new System.Drawing.Point(6, 12);
            this.ClkT2ConBox.Name = "ClkT2ConBox";
            this.ClkT2ConBox.Size = new System.Drawing.Size(25, 18);
            this.ClkT2ConBox.TabIndex = 51;
            this.ClkT2ConBox.Text = "28";
            // 
            // IntBox
            // 
            this.IntBox.Location = new System.Drawing.Point(93, 12);
            this.IntBox.Name = "IntBox";
            this.IntBox.Size = new System.Drawing.Size(25, 18);
            this.IntBox.TabIndex = 24;
            this.IntBox.Text = "127";
            // 
            // ClkBox
            // 
            this.ClkBox.Location = new System.Drawing.Point(30, 12);
            this.ClkBox.Name = "ClkBox";
            this.ClkBox.Size = new System.Drawing.Size(25, 18);
            this.ClkBox.TabIndex = 23;
            this.ClkBox.Text = "185";
            // 
            // ParameterSetButton
            // 
            this.ParameterSetButton.BackColor = System.Drawing.Color.LightCoral;
            this.ParameterSetButton.Location = new System.Drawing.Point(513, 265);
            this.ParameterSetButton.Name = "ParameterSetButton";
            this.ParameterSetButton.Size = new System.Drawing.Size(15, 33);
            this.ParameterSetButton.TabIndex = 50;
            this.ParameterSetButton.UseVisualStyleBackColor = false;
            this.ParameterSetButton.Click += new System.EventHandler(this.ParameterSetButton_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Multiselect = true;
            this.openFileDialog1.Title = "All Transmit";
            // 
            // RcvTextBox
            // 
            this.RcvTextBox.Location = new System.Drawing.Point(6, 14);
            this.RcvTextBox.Multiline = true;
            this.RcvTextBox.Name = "RcvTextBox";
            this.RcvTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.RcvTextBox.Size = new System.Drawing.Size(280, 67);
            this.RcvTextBox.TabIndex = 3;
            // 
            // RcvTextGroupBox
            // 
            this.RcvTextGroupBox.Controls.Add(this.RcvTextBox);
            this.RcvTextGroupBox.Location = new System.Drawing.Point(312, 130);
            this.RcvTextGroupBox.Name = "RcvTextGroupBox";
            this.RcvTextGroupBox.Size = new System.Drawing.Size(290, 87);
            this.RcvTextGroupBox.TabIndex = 16;
            this.RcvTextGroupBox.TabStop = false;
            this.RcvTextGroupBox.Text = "Receive TEXT data";
            // 
            // serialIncLabel
            // 
            this.serialIncLabel.AutoSize = true;
            this.serialIncLabel.BackColor = System.Drawing.Color.White;
            this.serialIncLabel.Location = new System.Drawing.Point(9, 15);
            this.serialIncLabel.Name = "serialIncLabel";
            this.serialIncLabel.Size = new System.Drawing.Size(11, 11);
            this.serialIncLabel.TabIndex = 51;
            this.serialIncLabel.Text = "0";
            this.serialIncLabel.UseWaitCursor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.serialIncLabel);
            this.groupBox4.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox4.Location = new System.Drawing.Point(388, 224);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(58, 35);
            this.groupBox4.TabIndex = 39;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "serialInc";
            // 
            // pollingTextBox
            // 
            this.pollingTextBox.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.pollingTextBox.Location = new System.Drawing.Point(562, 235);
            this.pollingTextBox.Name = "pollingTextBox";
            this.pollingTextBox.Size = new System.Drawing.Size(25, 18);
            this.pollingTextBox.TabIndex = 57;
            this.pollingTextBox.Text = "20";
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "05h00070",
            "06h00070"});
            this.comboBox1.Location = new System.Drawing.Point(538, 272);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(57, 20);
            this.comboBox1.TabIndex = 58;
            this.comboBox1.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(309, 307);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.pollingTextBox);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.timer1intervalBox);
            this.Controls.Add(this.ParameterSetButton);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.BaudRateTextBox);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.RcvHexGroupBox);
            this.Controls.Add(this.RcvTextGroupBox);
            this.Controls.Add(this.MsgGroupBox);
            this.Controls.Add(this.BaudRateGroupBox);
            this.ForeColor = System.Drawing.Color.Gray;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Text = "CcLinker Portable Ver1.0c";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyUp);
            this.MsgGroupBox.ResumeLayout(false);
            this.MsgGroupBox.PerformLayout();
            this.RcvHexGroupBox.ResumeLayout(false);
            this.RcvHexGroupBox.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.RcvTextGroupBox.ResumeLayout(false);
            this.RcvTextGroupBox.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// CultureInfo.ToString returns the culture name, so only ja-JP selects Japanese texts.
        /// </summary>
        private void JpHantei()
        {
            if ((CultureInfo.CurrentCulture + "") == "ja-JP")
            {
                JpFlag = true;
            }
            else
            {
                JpFlag = false;
            }
        }

        /// <summary>
        /// Checks programBuffer's checksums and then saves it. It uses the same return codes as
        /// FileKakikomi, plus 0xff for a checksum or file error.
        /// </summary>
        private int kakikomi()
        {
            try
            {
                string str = "";
                int status = this.SumCRCHikaku();
                if (status != 0x80)
                {
                    if ((status & 0x3f) != 0)
                    {
                        str = "CRC error!";
                    }
                    else if ((status & 0x40) == 0x40)
                    {
                        str = "File error!";
                    }
                    MessageBox.Show(str);
                    return 0xff;
                }
                str = kakikomiFolderMei + @"\" + PrgName;
                // Post-increment means the first program of a receive (count 0) goes through the
                // dialog, which also sets kakikomiFolderMei. Later programs are written straight
                // into that folder, with a prompt only when the name already exists.
                if (kakikomiSu++ == 0)
                {
                    return this.FileKakikomi();
                }
                if (File.Exists(str))
                {
                    string text;
                    string text2;
                    if (JpFlag)
                    {
                        text = "同名のファイルがあります。[";
                        text2 = "]\r\n上書きしますか？";
                    }
                    else
                    {
                        text = "Already Exists.[";
                        text2 = "]\r\nOverwrite?\r\n:Yes:No:Cancel";
                    }
                    DialogResult result = MessageBox.Show(text + str + text2, "Select", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);
                    if (result == DialogResult.Yes)
                    {
                        File.WriteAllBytes(str, programBuffer);
                        return 0;
                    }
                    if (result == DialogResult.No)
                    {
                        return 2;
                    }
                    return 3;
                }
                File.WriteAllBytes(str, programBuffer);
                return 0;
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 14" + exception.Message);
                return 0xff;
            }
        }

        /// <summary>
        /// Two characters per byte, so "0AFF" gives 0x0A and 0xFF. On a bad pair the error is shown
        /// and the remaining bytes stay 0. An odd last character is ignored.
        /// </summary>
        private byte[] Hex2Byte(string str)
        {
            int length = str.Length / 2;
            byte[] buffer = new byte[length];
            int startIndex = 0;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    buffer[i] = Convert.ToByte(str.Substring(startIndex, 2), 0x10);
                    startIndex += 2;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 0D: " + exception.Message);
            }
            return buffer;
        }

        /// <summary>
        /// Reopens the shared port on ComName with the baud rate from BaudRateTextBox and 8 data
        /// bits, no parity, one stop bit and no handshake. An error is shown and the caller carries
        /// on.
        /// </summary>
        private void LinkSub(string ComName)
        {
            try
            {
                if (serialPort1.IsOpen)
                {
                    this.serialPort1.Close();
                }
                this.serialPort1.PortName = ComName;
                this.serialPort1.BaudRate = int.Parse(this.BaudRateTextBox.Text);
                this.serialPort1.DataBits = 8;
                this.serialPort1.Parity = Parity.None;
                this.serialPort1.StopBits = StopBits.One;
                this.serialPort1.Handshake = Handshake.None;
                this.serialPort1.Encoding = Encoding.Default;
                this.serialPort1.Open();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 02: " + exception.Message);
            }
        }

        /// <summary>
        /// Gathers blocks into SendBuffer for as long as each lead byte has bit 0x80, then writes
        /// them in one call. Example: lead byte 0xBF gives 0x3F + 1 = 64 bytes and continues; a
        /// following 0x05 gives 6 bytes and stops, so 70 bytes are written. The result is 0
        /// normally and 0xff after a read error.
        /// </summary>
        private int PackSend()
        {
            SendBuffer = new byte[0];
            int next = 0x80;
            while (next == 0x80)
            {
                next = this.PartPack();
            }
            serialWrite(SendBuffer);
            return next;
        }

        /// <summary>
        /// Copies one block starting at imanoIchi, with its lead byte included, and advances the
        /// cursor past it. The block length is the lead byte's low six bits plus one. Reading past
        /// the end of programBuffer throws, which is reported and returns 0xff.
        /// </summary>
        private int PartPack()
        {
            int next;
            try
            {
                next = programBuffer[imanoIchi] & 0x80;
                int length = programBuffer[imanoIchi] & 0x3f;
                length++;
                int destinationIndex = SendBuffer.Length;
                Array.Resize<byte>(ref SendBuffer, SendBuffer.Length + length);
                Array.Copy(programBuffer, imanoIchi, SendBuffer, destinationIndex, length);
                imanoIchi += length;
            }
            catch (Exception exception)
            {
                DispStatus = "\n\rCasioStatus:" + CasioStatus.ToString() + "\n\rIndex:" + imanoIchi.ToString();
                MessageBox.Show("Code 05: " + exception.Message + DispStatus, serialPort1.PortName);
                return 0xff;
            }
            return next;
        }

        /// <summary>
        /// Runs PcStatusSub on the UI thread, since it shows dialogs and writes files. Invoke
        /// blocks the serial thread until that work has finished.
        /// </summary>
        private void PcStatusExe(int t)
        {
            serialDelegate method = new serialDelegate(this.PcStatusSub);
            PcStatus = t;
            base.Invoke(method, new object[] { t });
        }

        /// <summary>
        /// Carries out a request from DataReceiveSub on the UI thread and may change CasioStatus
        /// and buffers before returning. It always ends by clearing PcStatusSubBusyFlag, which
        /// releases the caller's wait loop.
        /// </summary>
        private void PcStatusSub(int t)
        {
            PcStatus = 0;
            switch (t)
            {
                // Case 1 lets the user pick files to send. The first file is checked and named,
                // and its header request goes out with state 2. A cancelled dialog aborts with
                // state 6.
                case 1:
                    {
                        if (this.GetFileMeiMulti("") != "")
                        {
                            if (allFileNameSu != 0)
                            {
                                TransmitNo = 0;
                                programBuffer = File.ReadAllBytes(allFileNames[TransmitNo]);
                                int status = this.SumCRCHikaku();
                                if ((status & 0x3f) != 0)
                                {
                                    msgWork = "\r\nCRC error!";
                                    serialWrite(Casio18h0206E);
                                    BarLength = 0;
                                    CasioStatus = 6;
                                    break;
                                }
                                if ((status & 0x40) == 0x40)
                                {
                                    msgWork = "\r\nFile error!";
                                    serialWrite(Casio18h0206E);
                                    BarLength = 0;
                                    CasioStatus = 6;
                                    break;
                                }
                                if (status == 0x80)
                                {
                                    imanoIchi = 0;
                                    ErrStatus = 0;
                                    byteBuffer = new byte[0];
                                    msgWork = "\r\nTransmitting...\r\nCancel[AC]";
                                    this.FileParamater(programBuffer);
                                    serialWrite(Casio01h0106F);
                                    CasioStatus = 2;
                                }
                                break;
                            }
                            msgWork = "\r\nAbort!\r\nFile is not selected";
                            serialWrite(Casio18h0206E);
                            BarLength = 0;
                        }
                        else
                        {
                            msgWork = "\r\nAbort!";
                            serialWrite(Casio18h0106F);
                            CasioStatus = 6;
                            BarLength = 0;
                        }
                        break;
                    }
                // Case 2 handles the device reporting that the name already exists. Yes continues
                // sending in state 3, No skips to state 4, and Cancel ends with state 6.
                case 2:
                    {
                        this.FileParamater(programBuffer);
                        msgWork = "\r\nAlready Exists\r\n[" + PrgNameDake + "]\r\nOverwrite?\r\nYes/No/Cancel";
                        string text;
                        string text2;
                        if (JpFlag)
                        {
                            text = "同名のファイルがあります。[";
                            text2 = "]\r\n上書きしますか？";
                        }
                        else
                        {
                            text = "Already Exists.[";
                            text2 = "]Overwrite?";
                        }
                        DialogResult result = MessageBox.Show(text + PrgNameDake + text2, "Select", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);
                        if (result == DialogResult.Yes)
                        {
                            msgWork = "\r\nYes Selected!";
                            serialWrite(Casio06h0106F);
                            break;
                        }
                        if (result == DialogResult.No)
                        {
                            msgWork = "\r\nNo Selected!";
                            serialWrite(Casio15h0306D);
                            CasioStatus = 4;
                            break;
                        }
                        msgWork = "\r\nCancel!";
                        serialWrite(Casio18h00070);
                        CasioStatus = 6;
                        break;
                    }
                // Case 3 finishes a file or starts the next one. Pre-increment means that with
                // three files TransmitNo goes 1, then 2, and at 3 the transfer is complete. The
                // next file's first record goes out at once and state 3 continues.
                case 3:
                    {
                        if ((TransmitNo = TransmitNo + 1) >= allFileNameSu)
                        {
                            msgWork = "\r\nComplete!";
                            serialWrite(Casio18h00070);
                            serialINC = 0;
                            CasioStatus = 6;
                            break;
                        }
                        programBuffer = File.ReadAllBytes(allFileNames[TransmitNo]);
                        int status = this.SumCRCHikaku();
                        if ((status & 0x3f) != 0)
                        {
                            msgWork = "\r\nAbort!\r\nCRC error!";
                            serialWrite(Casio18h0106F);
                            BarLength = 0;
                            CasioStatus = 6;
                            break;
                        }
                        if ((status & 0x40) == 0x40)
                        {
                            msgWork = "\r\nAbort!\r\nFile error!";
                            serialWrite(Casio18h0106F);
                            BarLength = 0;
                            CasioStatus = 6;
                            break;
                        }
                        if (status == 0x80)
                        {
                            this.FileParamater(programBuffer);
                            ErrStatus = 0;
                            byteBuffer = new byte[0];
                            imanoIchi = 0;
                            this.PackSend();
                            BarLength = 0;
                            CasioStatus = 3;
                        }
                        break;
                    }
                // Case 4 saves the program that has just been completed during a receive, then
                // clears it.
                case 4:
                    {
                        this.FileParamater(programBuffer);
                        int outcome = this.kakikomi();
                        programBuffer = new byte[0];
                        imanoIchi = 0;
                        BarLength = 0;
                        // 0 (written) and 2 (kept the old file) both continue the receive. 3
                        // (cancelled or no path) and 0xff (error) abort it.
                        if (outcome < 3)
                        {
                            serialWrite(Casio06h00070);
                            CasioStatus = 0x14;
                            break;
                        }
                        msgWork = "\r\nAbort!";
                        serialWrite(Casio18h0106F);
                        BarLength = 0;
                        CasioStatus = 6;
                        break;
                    }
                // Case 5 handles the end of a receive. An empty buffer means no program was
                // assembled. In add-in mode the program goes to the clipboard; otherwise it is
                // saved.
                case 5:
                    {
                        if (programBuffer.Length == 0)
                        {
                            break;
                        }
                        if (AddinModeFlag)
                        {
                            if (TransmitProgSu != 0)
                            {
                                // The bytes are written as hyphenated hex by
                                // BitConverter.ToString, after a text prefix.
                                Clipboard.SetDataObject("'CcLinkerCclFile:" + BitConverter.ToString(programBuffer), false);
                            }
                        }
                        else
                        {
                            this.FileParamater(programBuffer);
                            this.kakikomi();
                        }
                        msgWork = "\r\nComplete!";
                        serialINC = 0;
                        CasioStatus = 0;
                        break;
                    }
                // Case 6 shows the error details left in DispStatus together with the frame bytes,
                // then aborts.
                case 6:
                    MessageBox.Show(DispStatus + BitConverter.ToString(byteBuffer), serialPort1.PortName + " ByteBuffer CasioStatus " + CasioStatus.ToString());
                    msgWork = "\r\nAbort!";
                    serialWrite(Casio18h0106F);
                    BarLength = 0;
                    CasioStatus = 6;
                    break;
                default:
                    {
                        break;
                    }
            }
            PcStatusSubBusyFlag = false;
        }

        /// <summary>
        /// Applies the timer interval from timer1intervalBox and resends the parameter command to
        /// the adapter.
        /// </summary>
        private void ParameterSetButton_Click(object sender, EventArgs e)
        {
            int.Parse(WaitBox.Text);
            timer1.Interval = int.Parse(timer1intervalBox.Text);
            this.CcLinkerParameterSet();
        }

        /// <summary>
        /// Appends received text to the debug panel; it is called through Invoke from the serial
        /// thread.
        /// </summary>
        private void RcvDataToBuffer(string data)
        {
            if (data != null)
            {
                this.RcvTextBox.AppendText(data);
            }
        }

        /// <summary>
        /// Appends a received frame to kumitateBuffer. When the length is one more than a multiple
        /// of 64, the extra byte is dropped. If that byte is 0, the lead byte 64 places before it
        /// also loses bit 0x80. Example: 129 bytes ending in 0 clears bit 0x80 at index 64 and
        /// keeps 128 bytes. A 7-byte frame is kept whole.
        /// </summary>
        private void RxPack(byte[] b)
        {
            try
            {
                int length = b.Length;
                int destinationIndex = kumitateBuffer.Length;
                if ((length % 0x40) == 1)
                {
                    if ((b[length - 1] == 0) && (length >= 0x40))
                    {
                        b[length - 0x41] = (byte)(b[length - 0x41] & 0x7f);
                    }
                    length--;
                }
                Array.Resize<byte>(ref kumitateBuffer, destinationIndex + length);
                Array.Copy(b, 0, kumitateBuffer, destinationIndex, length);
            }
            catch (Exception exception)
            {
                DispStatus = "\n\rCasioStatus:" + CasioStatus.ToString() + "\n\rIndex:" + imanoIchi.ToString();
                MessageBox.Show("Code 06: " + exception.Message + DispStatus);
            }
        }

        /// <summary>
        /// Runs on the port's secondary thread. It reads everything available and appends it to
        /// serialBuffer. Before the link exists, it only judges the banner. After that, it passes
        /// each complete frame to DataReceiveSub and keeps incomplete ones for the next arrival.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Delegate method;
            int size = 0;
            try
            {
                int flag;
                serialINC = 0;
                size = serialPort1.BytesToRead;
                byte[] bData = new byte[size];
                serialPort1.Read(bData, 0, size);
                int destinationIndex = serialBuffer.Length;
                Array.Resize<byte>(ref serialBuffer, serialBuffer.Length + bData.Length);
                Array.Copy(bData, 0, serialBuffer, destinationIndex, bData.Length);
                if (CcLinkerFlag != 1)
                {
                    flag = 0xff;
                    if (size >= 0x0e)
                    {
                        flag = 1;
                        // The first 14 bytes of this chunk must equal the table, and its trailing
                        // 0 only ends the loop. A chunk under 14 bytes gives 0xff, and a mismatch
                        // gives 0x80.
                        byte[] banner = new byte[] { 13, 10, 0x43, 0x63, 0x4c, 0x69, 0x6e, 0x6B, 0x65, 0x72, 0x20, 0x56, 0x65, 0x72, 0 };
                        for (int i = 0; banner[i] != 0; i++)
                        {
                            if (banner[i] != bData[i])
                            {
                                flag = 0x80;
                                break;
                            }
                        }
                    }
                    serialBuffer = new byte[0];
                    CcLinkerFlag = flag;
                }
                else
                {
                    if (debugOnOffFlag)
                    {
                        method = new myDelegate(addTextHex);
                        for (int j = 0; j < bData.Length; j++)
                        {
                            base.Invoke(method, (int)bData[j]);
                        }
                        base.Invoke(new Delegate_RcvDataToBuffer(RcvDataToBuffer), Encoding.ASCII.GetString(bData));
                    }
                    Tugi = 0;
                    // Walks the lead bytes 64 apart. Example: with 70 bytes, where index 0 holds
                    // 0xBF and index 64 holds 0x05, the walk stops at 64 and the frame is
                    // complete. With only 64 bytes, the next lead would be at 64, past the end, so
                    // Tugi is set and the bytes wait. Fewer than 7 bytes are passed on at once.
                    if (serialBuffer.Length >= 7)
                    {
                        flag = 1;
                        int index = 0;
                        while (flag == 1)
                        {
                            if ((serialBuffer[index] & 0x80) != 0x80)
                            {
                                flag = 0;
                            }
                            else
                            {
                                index += 0x40;
                                if (index >= serialBuffer.Length)
                                {
                                    Tugi = 1;
                                    flag = 0;
                                }
                            }
                        }
                    }
                    if (Tugi == 0)
                    {
                        byteBuffer = serialBuffer;
                        serialBuffer = new byte[0];
                        this.DataReceiveSub();
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Code 0E: " + exception.Message);
            }
        }

        /// <summary>
        /// Writes the whole array. Exceptions, for example from a closed port, go to the caller.
        /// </summary>
        private void serialWrite(byte[] b)
        {
            serialPort1.Write(b, 0, b.Length);
        }

        /// <summary>
        /// UI-thread heartbeat. It shows queued messages and CasioStatus, polls the idle device and
        /// checks the clipboard. During transfers it moves the progress bar and counts silent
        /// ticks.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopped while it runs, so a MessageBox below, which pumps messages, cannot start
            // another tick inside this one.
            this.timer1.Enabled = false;
            if (msgWork != "")
            {
                // The serial thread may set the next message while this one is shown, so it is
                // taken and cleared in one step.
                this.textBox.AppendText(Interlocked.Exchange(ref msgWork, ""));
            }
            this.CasioStatus_textBox.Text = this.Byte2Hex(CasioStatus);
            if ((CcLinkerFlag == 1) && (CasioStatus == 0))
            {
                int polling = int.Parse(this.pollingTextBox.Text);
                if (polling <= 0)
                {
                    polling = 1;
                }
                // Post-increment means polling 20 sends on every 21st tick. At a 20 ms interval
                // that is one poll about every 420 ms. Values of 0 or below become 1, which polls
                // every second tick.
                if (TransmitSearchNo++ >= polling)
                {
                    try
                    {
                        TransmitSearchNo = 0;
                        serialWrite(Casio05h00070);
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message + "\r\nExit CcLinker");
                        if (this.serialPort1.IsOpen)
                        {
                            try
                            {
                                this.serialPort1.Close();
                            }
                            catch
                            {
                            }
                        }
                        base.Close();
                    }
                }
                this.ClipboardAutoTransmit();
            }
            if ((CasioStatus != 0) && !PcStatusSubBusyFlag)
            {
                // With a maximum of 50, the bar shows 0 to 50 and restarts at the minimum once
                // BarLength reaches 51.
                if (BarLength > this.progressBar1.Maximum)
                {
                    BarLength = this.progressBar1.Minimum;
                }
                this.progressBar1.Value = BarLength++;
                if (!PcStatusSubBusyFlag)
                {
                    serialINC++;
                }
                // serialINC counts ticks without incoming data. At 127 ticks the transfer is
                // abandoned, and in receive states the 64th silent tick re-sends an
                // acknowledgement. It is 0 here when a frame arrived during this tick, as the
                // serial thread resets it: no silence, so no acknowledgement.
                if (serialINC >= 0x7f)
                {
                    CasioStatus = 0;
                    BarLength = 0;
                    this.progressBar1.Value = 0;
                    this.textBox.AppendText("\r\nTime Out!");
                }
                else if ((serialINC == 0x40) && (CasioStatus >= 0x11))
                {
                    serialWrite(Casio06h00070);
                }
                this.serialIncLabel.Text = this.Byte2Hex(serialINC);
            }
            else
            {
                BarLength = 0;
                this.progressBar1.Value = 0;
            }
            this.timer1.Enabled = true;
        }

        /// <summary>
        /// One-shot handler. The starting SendMoji value starts the port search. Any other
        /// non-empty value is a file name set by GetFileMei, and Home is sent to the open file
        /// dialog.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            this.timer2.Enabled = false;
            if (SendMoji != "")
            {
                if (SendMoji == "CcLinkerAutoLinkStart")
                {
                    this.AutoLink();
                }
                else
                {
                    SendKeys.Send("{Home}");
                    SendMoji = "";
                }
            }
        }

        /// <summary>
        /// Runs SumCRCHikakuSub record by record from offset 0 until the end is reached (0x80) or a
        /// read fails (0x40). It leaves imanoIchi at the end of the buffer.
        /// </summary>
        private int SumCRCHikaku()
        {
            ErrStatus = 0;
            imanoIchi = 0;
            while ((ErrStatus & 0xc0) == 0)
            {
                ErrStatus = this.SumCRCHikakuSub();
            }
            return ErrStatus;
        }

        /// <summary>
        /// Checks one record at imanoIchi. The byte count comes from three hex digits at offsets 6
        /// to 8, plus 7. Bytes are summed from offset 2 onward, skipping each block's lead byte.
        /// The two checksum digits that follow must bring the low byte of the total to 0. It then
        /// moves imanoIchi past the record and sets 0x80 when at most one byte remains.
        /// </summary>
        private int SumCRCHikakuSub()
        {
            try
            {
                int sum = 0;
                int position = 2;
                int index = 0;
                // Example: digits "0", "1", "A" give 0x01A = 26, plus 7, so 33 bytes are summed.
                int count = ((this.byte2dec(programBuffer[imanoIchi + 8]) + (this.byte2dec(programBuffer[imanoIchi + 7]) * 0x10)) + (this.byte2dec(programBuffer[imanoIchi + 6]) * 0x100)) + 7;
                for (index = imanoIchi + 2; count != 0; count--)
                {
                    // position tracks the offset from imanoIchi. At every multiple of 64 it sits
                    // on a lead byte, which is skipped without being summed.
                    if ((position & 0x3f) == 0)
                    {
                        position++;
                        index++;
                    }
                    position++;
                    sum += programBuffer[index++];
                }
                sum &= 0xff;
                if ((position & 0x3f) == 0)
                {
                    index++;
                }
                // The two checksum digits are read with the same lead-byte skip. Example: data
                // summing to 0x3A5 keeps 0xA5, and digits "5B" add 0x5B, giving 0x100, whose low
                // byte is 0, so the record passes.
                int checksum = this.byte2dec(programBuffer[index]) * 0x10;
                if ((++position & 0x3f) == 0)
                {
                    index++;
                }
                index++;
                checksum += this.byte2dec(programBuffer[index]);
                index++;
                imanoIchi = index;
                sum += checksum;
                sum &= 0xff;
                if (sum != 0)
                {
                    ErrStatus++;
                }
                if ((imanoIchi + 1) >= programBuffer.Length)
                {
                    ErrStatus |= 0x80;
                }
                return ErrStatus;
            }
            catch (Exception exception)
            {
                DispStatus = "\n\rCasioStatus:" + CasioStatus.ToString() + "\n\rIndex:" + imanoIchi.ToString();
                MessageBox.Show("Code 0B: " + exception.Message + DispStatus);
                return (ErrStatus |= 0x40);
            }
        }

        #region all myDelegates
        /// <summary>
        /// Delegate types for Invoke from the serial thread: text for RcvDataToBuffer, one byte for
        /// addTextHex, and a request number for PcStatusSub.
        /// </summary>
        public delegate void Delegate_RcvDataToBuffer(string data);
        public delegate void myDelegate(int intdata);
        public delegate void serialDelegate(int i);
        #endregion

        #region all controls
        private IContainer components = null;
        /// <summary>
        /// A single port reused for every link attempt; LinkSub closes and reconfigures it each
        /// time.
        /// </summary>
        private SerialPort serialPort1;
        private System.Windows.Forms.GroupBox MsgGroupBox;
        private TextBox textBox;
        private TextBox RcvHexBox;
        private System.Windows.Forms.GroupBox RcvHexGroupBox;
        private TextBox CasioStatus_textBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;
        private Button CancelButton;
        private TextBox BaudRateTextBox;
        private System.Windows.Forms.GroupBox BaudRateGroupBox;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.GroupBox groupBox3;
        private TextBox ClkBox;
        private TextBox IntBox;
        private Button ParameterSetButton;
        private TextBox IntT2ConBox;
        private TextBox ClkT2ConBox;
        private OpenFileDialog openFileDialog1;
        private TextBox RcvTextBox;
        private System.Windows.Forms.GroupBox RcvTextGroupBox;
        private Label label1;
        private TextBox timer1intervalBox;
        private Label label2;
        private Label serialIncLabel;
        private System.Windows.Forms.GroupBox groupBox4;
        private Label addinLabel;
        private TextBox pollingTextBox;
        private Label label3;
        private TextBox WaitBox;
        private ComboBox comboBox1;
        /// <summary>
        /// Error details (state and cursor) built in catch blocks; PcStatusSub case 6 shows them.
        /// </summary>
        private string DispStatus = "";
        #endregion
    }
}
