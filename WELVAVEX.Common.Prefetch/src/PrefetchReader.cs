using System;
using System.IO;
using System.Linq;
using System.Text;

namespace WELVAVEX.Common.Prefetch
{
    /// <summary>
    /// Reads Windows prefetch files: SCCA format versions 17 (XP/2003), 23 (Vista/7), 26 (8.1) and 30 (10/11),
    /// uncompressed or in the Windows 10 "MAM\x04" Xpress Huffman container.
    /// </summary>
    public static class PrefetchReader
    {
        private const int FILENAME_STRINGS_OFFSET = 0x64;
        private const int FILENAME_STRINGS_SIZE = 0x68;

        /// <summary>
        /// Reads the executable's name, path and last run time from the contents of a prefetch file.
        /// Throws InvalidDataException when the contents are not a prefetch file of a supported version
        /// (or are damaged): callers catch it and skip that file.
        /// </summary>
        public static PrefetchFile Read(string prefetchFileName, byte[] contents)
        {
            if (contents == null || contents.Length < 8)
                throw new InvalidDataException($"{prefetchFileName} is not a prefetch file (too short)");

            // Windows 10 and later: "MAM\x04", the decompressed size, then LZ77+Huffman compressed blocks
            if (contents[0] == 'M' && contents[1] == 'A' && contents[2] == 'M' && contents[3] == 4)
            {
                var size = BitConverter.ToUInt32(contents, 4);
                if (size < 8 || size > 0x10000000)
                    throw new InvalidDataException($"{prefetchFileName} has an invalid decompressed size {size}");
                contents = XpressHuffman.Decompress(contents, 8, (int)size);
            }

            if (contents.Length < 84 || Encoding.ASCII.GetString(contents, 4, 4) != "SCCA")
                throw new InvalidDataException($"{prefetchFileName} is not a prefetch file (no SCCA signature)");

            // the last run times follow the file information at 84: one for 17 and 23, eight for 26 and 30
            var version = BitConverter.ToUInt32(contents, 0);
            int runTimesOffset, runTimesCount;
            switch (version)
            {
                case 17:
                    runTimesOffset = 0x78;
                    runTimesCount = 1;
                    break;
                case 23:
                    runTimesOffset = 0x80;
                    runTimesCount = 1;
                    break;
                case 26:
                case 30:
                    runTimesOffset = 0x80;
                    runTimesCount = 8;
                    break;
                default:
                    throw new InvalidDataException($"{prefetchFileName} has the unsupported prefetch version {version}");
            }
            if (contents.Length < runTimesOffset + runTimesCount * 8)
                throw new InvalidDataException($"{prefetchFileName} is too short for prefetch version {version}");

            var prefetchFile = new PrefetchFile
            {
                PrefetchFileName = prefetchFileName,
                // executable name at 16: up to 29 characters and an end-of-string character
                FileName = Encoding.Unicode.GetString(contents, 16, 60).Split('\0')[0]
            };

            for (var i = 0; i < runTimesCount; i++)
            {
                var fileTime = BitConverter.ToInt64(contents, runTimesOffset + i * 8);
                if (fileTime <= 0 || fileTime > DateTime.MaxValue.ToFileTimeUtc())
                    continue;
                var runTime = DateTime.FromFileTimeUtc(fileTime);
                if (runTime > prefetchFile.LastUsed)
                    prefetchFile.LastUsed = runTime;
            }

            // the executable's full path is one of the file name strings (the files it loaded)
            var path = GetFileNameStrings(prefetchFileName, contents).FirstOrDefault(f => IsExecutablePath(f, prefetchFile.FileName));
            if (path != null)
            {
                prefetchFile.FileName = path.Substring(path.LastIndexOf('\\') + 1);
                prefetchFile.FilePath = RemoveVolume(path);
            }

            return prefetchFile;
        }

        #region Helpers

        private static string[] GetFileNameStrings(string prefetchFileName, byte[] contents)
        {
            long offset = BitConverter.ToUInt32(contents, FILENAME_STRINGS_OFFSET);
            long size = BitConverter.ToUInt32(contents, FILENAME_STRINGS_SIZE);
            if (offset + size > contents.Length)
                throw new InvalidDataException($"{prefetchFileName} has its file name strings outside the file");

            // UTF-16 strings, each with an end-of-string character
            return Encoding.Unicode.GetString(contents, (int)offset, (int)size)
                .Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool IsExecutablePath(string path, string executableName)
        {
            if (string.IsNullOrEmpty(executableName))
                return false;

            var name = path.Substring(path.LastIndexOf('\\') + 1);
            // the header keeps only the first 29 characters of a longer name
            return executableName.Length < 29
                ? name.Equals(executableName, StringComparison.OrdinalIgnoreCase)
                : name.StartsWith(executableName, StringComparison.OrdinalIgnoreCase);
        }

        // \VOLUME{01d2...-1a2b3c4d}\PROGRAM FILES\X.EXE or \DEVICE\HARDDISKVOLUME2\PROGRAM FILES\X.EXE -> \PROGRAM FILES\X.EXE
        private static string RemoveVolume(string path)
        {
            var parts = path.StartsWith(@"\DEVICE\", StringComparison.OrdinalIgnoreCase) ? 2
                : path.StartsWith(@"\VOLUME{", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            var pos = 0;
            for (var i = 0; i < parts && pos >= 0; i++)
                pos = path.IndexOf('\\', pos + 1);

            return pos > 0 ? path.Substring(pos) : path;
        }

        #endregion
    }
}
