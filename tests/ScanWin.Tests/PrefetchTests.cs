using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WELVAVEX.Common.Prefetch;
using Xunit;

namespace ScanWin.Tests
{
    public class PrefetchTests
    {
        private const string VOLUME = @"\VOLUME{01d2a3b4c5d6e7f8-1a2b3c4d}";
        private static readonly DateTime Latest = new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Utc);

        [Theory]
        [InlineData(17, @"\DEVICE\HARDDISKVOLUME1")]
        [InlineData(23, @"\DEVICE\HARDDISKVOLUME2")]
        [InlineData(26, VOLUME)]
        public void Read_EachVersion_GivesExecutablePathAndLatestRun(int version, string volume)
        {
            var runs = version < 26 ? new[] { Latest } : new[] { Latest.AddDays(-2), Latest, Latest.AddDays(-9) };
            var file = PrefetchReader.Read("ACAD.EXE-1A2B3C4D.pf", Build(version, "ACAD.EXE", volume + @"\PROGRAM FILES\AUTODESK\ACAD.EXE", runs));

            Assert.Equal("ACAD.EXE", file.FileName);
            Assert.Equal(@"\PROGRAM FILES\AUTODESK\ACAD.EXE", file.FilePath);
            Assert.Equal(Latest, file.LastUsed);
        }

        [Fact]
        public void Read_MamCompressed_DecompressesWithFullLongName()
        {
            const string name = "AUTODESKDESKTOPCONNECTORSERVICE.EXE";
            var file = PrefetchReader.Read("X.pf", Compress(Build(30, name, VOLUME + @"\PROGRAM FILES\AUTODESK\" + name, Latest)));

            Assert.Equal(name, file.FileName);
            Assert.Equal(@"\PROGRAM FILES\AUTODESK\" + name, file.FilePath);
            Assert.Equal(Latest, file.LastUsed);
        }

        [Fact]
        public void Read_NotPrefetch_Throws()
        {
            Assert.Throws<InvalidDataException>(() => PrefetchReader.Read("X.pf", Encoding.ASCII.GetBytes("not a prefetch file")));
        }

        [Fact]
        public void CheckFile_WindowsExecutableFalse_ApplicationTrue()
        {
            Assert.False(PrefetchFilter.Instance.CheckFile("Explorer.EXE"));
            Assert.True(PrefetchFilter.Instance.CheckFile("acad.exe"));
        }

        // SCCA header, last run times at 0x78 (17) or 0x80, file name strings at 0x200
        internal static byte[] Build(int version, string name, string path, params DateTime[] runs)
        {
            var strings = Encoding.Unicode.GetBytes(VOLUME + @"\WINDOWS\SYSTEM32\NTDLL.DLL" + "\0" + path + "\0");
            var data = new byte[0x200 + strings.Length];
            BitConverter.GetBytes(version).CopyTo(data, 0);
            Encoding.ASCII.GetBytes("SCCA").CopyTo(data, 4);
            BitConverter.GetBytes(data.Length).CopyTo(data, 12);
            Encoding.Unicode.GetBytes(name.Substring(0, Math.Min(29, name.Length))).CopyTo(data, 16);
            BitConverter.GetBytes(0x200).CopyTo(data, 0x64);
            BitConverter.GetBytes(strings.Length).CopyTo(data, 0x68);
            for (var i = 0; i < runs.Length; i++)
                BitConverter.GetBytes(runs[i].ToFileTimeUtc()).CopyTo(data, (version == 17 ? 0x78 : 0x80) + i * 8);
            strings.CopyTo(data, 0x200);
            return data;
        }

        // MAM\x04 + Xpress Huffman, one block: literals 0-254 at 8 bits (code = byte), literal 255 (code 510) and
        // symbol 270 (match of 17 bytes at distance 1, code 511) at 9 bits
        private static byte[] Compress(byte[] data)
        {
            var output = new List<byte> { (byte)'M', (byte)'A', (byte)'M', 4 };
            output.AddRange(BitConverter.GetBytes(data.Length));
            var table = Enumerable.Repeat((byte)0x88, 127).Concat(new byte[129]).ToArray();
            table[127] = 0x98;
            table[135] = 0x09;
            output.AddRange(table);

            long bits = 0;
            var count = 0;
            void Put(int code, int length)
            {
                bits = (bits << length) | (long)code;
                count += length;
                if (count < 16)
                    return;
                count -= 16;
                output.Add((byte)(bits >> count));
                output.Add((byte)(bits >> (count + 8)));
                bits &= (1L << count) - 1;
            }

            for (var i = 0; i < data.Length; i++)
            {
                if (i > 0 && i + 17 <= data.Length && data.Skip(i).Take(17).All(b => b == data[i - 1]))
                {
                    Put(511, 9);
                    i += 16;
                }
                else
                    Put(data[i] == 255 ? 510 : data[i], data[i] == 255 ? 9 : 8);
            }
            Put(0, 16);
            return output.ToArray();
        }
    }
}
