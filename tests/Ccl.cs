namespace CcLinker.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>Builds .ccl programs as NOTES.md describes them: packets of 64-byte blocks with checksums.</summary>
    internal static class Ccl
    {
        /// <summary>A program of a header packet and one data packet of length bytes.</summary>
        public static byte[] Program(string name, int length)
        {
            // Builds the header text, for example Program("FIRST", 10) gives
            // "000B0000000A000500000400FIRSTBASE". The name length takes one hex digit only up to
            // 15 characters, so longer names widen the field.
            string header = "000B0000" + length.ToString("X4") + "000" + name.Length.ToString("X") + "00000400" + name + "BASE";
            // The data cycles A to Z, so 179 bytes wraps round the alphabet and stays predictable.
            byte[] data = Enumerable.Range(0, length).Select(i => (byte)('A' + (i % 26))).ToArray();
            return Packet(1, Encoding.ASCII.GetBytes(header)).Concat(Packet(2, data)).ToArray();
        }

        /// <summary>The name Form1 gives the program's file: "NAME MODE SIZE.ccl".</summary>
        public static string FileName(string name, int length)
        {
            return name + " BASE " + length.ToString("X4") + ".ccl";
        }

        public static byte[] Packet(byte type, byte[] data)
        {
            // The length takes four hex digits only up to 0xFFFF bytes.
            byte[] text = Encoding.ASCII.GetBytes("251" + data.Length.ToString("X4")).Concat(data).ToArray();
            // Two's complement of the low byte of the sum, so the text plus the checksum value sum
            // to 0 mod 256. A sum of 0x1F3 gives "0D", and a low byte of 0 gives "00" through the
            // outer mask.
            string checksum = ((0x100 - (text.Sum(b => b) & 0xff)) & 0xff).ToString("X2");
            // The type byte leads the packet but is outside the checksum.
            byte[] content = new byte[] { type }.Concat(text).Concat(Encoding.ASCII.GetBytes(checksum)).ToArray();
            List<byte> blocks = new List<byte>();
            // Splits the packet into blocks of a length byte and at most 63 bytes. Bit 0x80 marks
            // that another block follows, so 70 bytes give 0xBF plus 63 bytes, then 0x07 plus 7
            // bytes.
            for (int i = 0; i < content.Length; i += 0x3f)
            {
                int n = Math.Min(0x3f, content.Length - i);
                blocks.Add((byte)(n | (i + n < content.Length ? 0x80 : 0)));
                blocks.AddRange(content.Skip(i).Take(n));
            }
            return blocks.ToArray();
        }

        /// <summary>The same program with one checksum digit changed.</summary>
        public static byte[] Damaged(byte[] program)
        {
            byte[] damaged = (byte[])program.Clone();
            // The last byte is the final checksum digit of the data packet. Setting it to '0' or
            // '1' always changes it, so the checksum no longer matches.
            damaged[damaged.Length - 1] = (byte)(damaged[damaged.Length - 1] == '0' ? '1' : '0');
            return damaged;
        }

        public static string Folder(params byte[][] programs)
        {
            // A fresh random folder keeps tests from seeing each other's files. With no programs
            // it is an empty folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            for (int i = 0; i < programs.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(folder, "P" + i + ".ccl"), programs[i]);
            }
            return folder;
        }
    }
}
