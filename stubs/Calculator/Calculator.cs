// Stand-in for the USB serial adapter and the fx-5800P calculator behind it, a device that is not
// rebuilt: it reads the program's frames on stdin, answers each on stdout in one write, and logs
// every frame it reads as a line of hex on stderr, after a line "reading" just before its first
// read.
//   (no arguments)         not in link mode: answers only the adapter's parameter packet
//   send DIR [lose]        the calculator's Send, with the programs of the .ccl files in DIR;
//                          with lose, the line loses the PC's first acknowledgement of a packet
//   receive DIR [BYTES]    the calculator's Receive, into DIR; memory is full at BYTES
namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public static class Calculator
    {
        private static readonly byte[] Banner = { 0x0d, 0x0a, 0x43, 0x63, 0x4c, 0x69, 0x6e, 0x6b, 0x65, 0x72, 0x20, 0x56, 0x65, 0x72, 0x20, 0x31, 0x2e, 0x30, 0x0d, 0x0a };
        private static readonly byte[] Poll = Frame(5, "00070");
        private static readonly byte[] Ack = Frame(6, "00070");
        private static readonly byte[] Start = Frame(1, "0106F");
        private static readonly byte[] Identity = Frame(6, "02100");
        private static readonly byte[] Exists = Frame(0x15, "0206E");
        private static readonly byte[] Full = Frame(0x15, "05062");
        private static readonly byte[] Overwrite = Frame(6, "0106F");
        private static readonly byte[] Skip = Frame(0x15, "0306D");
        private static readonly byte[] NoMore = Frame(1, "32100");
        private static readonly byte[] End = Frame(0x18, "00070");
        private static Stream input;
        private static Stream output;

        public static void Main(string[] args)
        {
            input = Console.OpenStandardInput();
            output = Console.OpenStandardOutput();
            string mode = args.Length > 0 ? args[0] : "";
            string dir = args.Length > 1 ? args[1] : "";
            Queue<byte[]> packets = new Queue<byte[]>();
            if (mode == "send")
            {
                foreach (string file in Directory.GetFiles(dir, "*.ccl").OrderBy(f => f, StringComparer.Ordinal))
                {
                    foreach (byte[] packet in Packets(File.ReadAllBytes(file)))
                    {
                        packets.Enqueue(packet);
                    }
                }
            }
            List<KeyValuePair<string, List<byte>>> programs = new List<KeyValuePair<string, List<byte>>>();
            List<byte> program = null;
            byte[] waiting = null;
            int step = 0;
            bool lose = mode == "send" && args.Length > 2 && args[2] == "lose";
            byte[] frame;
            Console.Error.WriteLine("reading");
            while ((frame = ReadFrame()) != null)
            {
                Console.Error.WriteLine(BitConverter.ToString(frame).Replace('-', ' '));
                if (frame[0] == 0xc0)
                {
                    if (frame.Length == 10 && Enumerable.Range(1, 4).All(i => (frame[2 * i] ^ frame[2 * i + 1]) == 0xff))
                    {
                        Write(Banner);
                    }
                }
                else if (step == 0 && mode != "" && Same(frame, Poll))
                {
                    step = 1;
                    Write(mode == "send" ? Poll : Ack);
                }
                else if (step == 0 || step == 9)
                {
                    // Idle or finished: nothing answers, an 18h reset included.
                }
                else if (frame[1] == 0x18)
                {
                    Write(Ack);
                    step = 9;
                }
                else if (mode == "send")
                {
                    if (step == 1 && Same(frame, Ack))
                    {
                        Write(Start);
                        step = 2;
                    }
                    else if (step == 3 && Same(frame, Ack) && lose)
                    {
                        lose = false;
                    }
                    else if (step == 2 || (step == 3 && Same(frame, Ack)))
                    {
                        // After the PC's identity, and on each ack: the next packet, then the end.
                        step = packets.Count > 0 ? 3 : 4;
                        Write(packets.Count > 0 ? packets.Dequeue() : NoMore);
                    }
                    else if (step == 4 && Same(frame, Ack))
                    {
                        Write(End);
                        step = 9;
                    }
                }
                else if (Same(frame, Start))
                {
                    Write(Identity);
                }
                else if (Same(frame, Overwrite))
                {
                    program = Begin(programs, waiting);
                    Write(Ack);
                }
                else if (Same(frame, Skip))
                {
                    program = null;
                    Write(Ack);
                }
                else if (frame.Length > 7)
                {
                    byte[] content = Content(frame);
                    int length = Convert.ToInt32(Encoding.ASCII.GetString(content, 4, 4), 16);
                    int sum = content.Skip(1).Take(7 + length).Sum(b => b) + Convert.ToInt32(Encoding.ASCII.GetString(content, 8 + length, 2), 16);
                    if ((sum & 0xff) != 0)
                    {
                        Console.Error.WriteLine("checksum error");
                    }
                    else if (content[0] == 2)
                    {
                        if (program != null)
                        {
                            program.AddRange(frame);
                        }
                        Write(Ack);
                    }
                    else if (File.Exists(Path.Combine(dir, Name(frame) + ".ccl")))
                    {
                        waiting = frame;
                        program = null;
                        Write(Exists);
                    }
                    else if (args.Length > 2 && Directory.GetFiles(dir, "*.ccl").Sum(f => new FileInfo(f).Length) >= long.Parse(args[2]))
                    {
                        Write(Full);
                        step = 9;
                    }
                    else
                    {
                        program = Begin(programs, frame);
                        Write(Ack);
                    }
                }
                if (step == 9 && mode == "receive")
                {
                    foreach (KeyValuePair<string, List<byte>> whole in programs)
                    {
                        File.WriteAllBytes(Path.Combine(dir, whole.Key + ".ccl"), whole.Value.ToArray());
                    }
                    programs.Clear();
                }
            }
        }

        /// <summary>Starts a program that the calculator keeps, with its header packet.</summary>
        private static List<byte> Begin(List<KeyValuePair<string, List<byte>>> programs, byte[] header)
        {
            List<byte> program = new List<byte>(header);
            programs.Add(new KeyValuePair<string, List<byte>>(Name(header), program));
            return program;
        }

        private static byte[] Frame(byte code, string text)
        {
            return new byte[] { 6, code }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();
        }

        private static bool Same(byte[] a, byte[] b)
        {
            return a.SequenceEqual(b);
        }

        /// <summary>A frame without its block headers.</summary>
        private static byte[] Content(byte[] frame)
        {
            List<byte> content = new List<byte>();
            for (int i = 0; i < frame.Length; i += 1 + (frame[i] & 0x3f))
            {
                content.AddRange(frame.Skip(i + 1).Take(frame[i] & 0x3f));
            }
            return content.ToArray();
        }

        /// <summary>The program name in a header packet: its length digit at 0x18, the name at 0x21.</summary>
        private static string Name(byte[] header)
        {
            return Encoding.ASCII.GetString(header, 0x21, Convert.ToInt32(((char)header[0x18]).ToString(), 16));
        }

        /// <summary>
        /// Splits a .ccl file into its packets. A packet that fills its last block goes out with
        /// 0x80 on that block's header and one 00 byte after it.
        /// </summary>
        private static IEnumerable<byte[]> Packets(byte[] file)
        {
            int start = 0;
            for (int i = 0; i < file.Length; i += 1 + (file[i] & 0x3f))
            {
                if ((file[i] & 0x80) == 0)
                {
                    byte[] packet = file.Skip(start).Take(i + 1 + (file[i] & 0x3f) - start).ToArray();
                    if ((file[i] & 0x3f) == 0x3f)
                    {
                        packet[i - start] |= 0x80;
                        packet = packet.Concat(new byte[] { 0 }).ToArray();
                    }
                    yield return packet;
                    start = i + 1 + (file[i] & 0x3f);
                }
            }
        }

        /// <summary>
        /// Reads one frame: a chain of blocks, or the adapter's 10-byte parameter packet (C0 3F
        /// and four values, each with its complement). Returns null at the end of the input.
        /// </summary>
        private static byte[] ReadFrame()
        {
            List<byte> frame = new List<byte>();
            int header = input.ReadByte();
            if (header < 0)
            {
                return null;
            }
            frame.Add((byte)header);
            if (header == 0xc0)
            {
                frame.AddRange(Read(9));
                return frame.ToArray();
            }
            while (true)
            {
                frame.AddRange(Read(header & 0x3f));
                if ((header & 0x80) == 0)
                {
                    return frame.ToArray();
                }
                header = input.ReadByte();
                if (header < 0)
                {
                    return frame.ToArray();
                }
                frame.Add((byte)header);
            }
        }

        private static byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            int n;
            while (done < count && (n = input.Read(buffer, done, count - done)) > 0)
            {
                done += n;
            }
            return buffer.Take(done).ToArray();
        }

        private static void Write(byte[] bytes)
        {
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }
    }
}
