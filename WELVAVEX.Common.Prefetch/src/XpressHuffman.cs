using System.IO;

namespace WELVAVEX.Common.Prefetch
{
    /// <summary>
    /// LZ77+Huffman decompression as [MS-XCA] section 2.2 describes it. The data is a series of blocks, each giving up to
    /// 65536 bytes of output: a 256 byte table of 4-bit Huffman code lengths for 512 symbols (0-255 literal bytes,
    /// 256-511 matches), then the codes read most significant bit first from little-endian 16-bit words.
    /// Matches may refer to the output of earlier blocks.
    /// </summary>
    internal static class XpressHuffman
    {
        private const int MAX_CODE_LENGTH = 15;

        public static byte[] Decompress(byte[] input, int position, int outputSize)
        {
            var output = new byte[outputSize];
            var outputPosition = 0;
            var lengths = new byte[512];
            var decodingTable = new ushort[1 << MAX_CODE_LENGTH];

            while (outputPosition < outputSize)
            {
                if (position + 256 > input.Length)
                    throw new InvalidDataException("The compressed data ends before its Huffman table");
                BuildDecodingTable(input, position, lengths, decodingTable);
                position += 256;

                var bits = new BitReader(input, position);
                var blockEnd = outputPosition + 65536;
                while (outputPosition < blockEnd && outputPosition < outputSize)
                {
                    int symbol = decodingTable[bits.NextBits >> (32 - MAX_CODE_LENGTH)];
                    bits.Skip(lengths[symbol]);
                    if (symbol < 256)
                    {
                        output[outputPosition++] = (byte)symbol;
                        continue;
                    }

                    // a match: low 4 bits the length (15: the length follows in the byte stream), high 4 bits the
                    // bit length of the distance
                    symbol -= 256;
                    var matchLength = symbol & 15;
                    var offsetBitLength = symbol >> 4;
                    if (matchLength == 15)
                    {
                        matchLength = bits.ReadByte();
                        if (matchLength == 255)
                        {
                            matchLength = bits.ReadByte() | (bits.ReadByte() << 8);
                            if (matchLength < 15)
                                throw new InvalidDataException("The compressed data has an invalid match length");
                            matchLength -= 15;
                        }
                        matchLength += 15;
                    }
                    matchLength += 3;

                    var matchOffset = (offsetBitLength == 0 ? 0 : (int)(bits.NextBits >> (32 - offsetBitLength))) + (1 << offsetBitLength);
                    bits.Skip(offsetBitLength);
                    if (matchOffset > outputPosition)
                        throw new InvalidDataException("The compressed data refers to data before its start");

                    // byte by byte: the match may overlap the bytes it writes
                    for (var i = 0; i < matchLength && outputPosition < outputSize; i++)
                    {
                        output[outputPosition] = output[outputPosition - matchOffset];
                        outputPosition++;
                    }
                }

                // the next block starts after the last 16-bit word read
                position = bits.Position;
            }

            return output;
        }

        // canonical Huffman codes: sorted by code length, then by symbol; a symbol of length L fills 2^(15-L) entries
        private static void BuildDecodingTable(byte[] input, int position, byte[] lengths, ushort[] decodingTable)
        {
            for (var i = 0; i < 256; i++)
            {
                lengths[i * 2] = (byte)(input[position + i] & 0x0F);
                lengths[i * 2 + 1] = (byte)(input[position + i] >> 4);
            }

            var entry = 0;
            for (var bitLength = 1; bitLength <= MAX_CODE_LENGTH; bitLength++)
            {
                for (var symbol = 0; symbol < 512; symbol++)
                {
                    if (lengths[symbol] != bitLength)
                        continue;
                    var count = 1 << (MAX_CODE_LENGTH - bitLength);
                    if (entry + count > decodingTable.Length)
                        throw new InvalidDataException("The compressed data has an invalid Huffman table");
                    for (var i = 0; i < count; i++)
                        decodingTable[entry++] = (ushort)symbol;
                }
            }
            if (entry != decodingTable.Length)
                throw new InvalidDataException("The compressed data has an invalid Huffman table");
        }

        #region BitReader

        private class BitReader
        {
            private readonly byte[] input;
            private int extraBitCount;

            // the next 32 bits of the stream, first bit highest
            public uint NextBits { get; private set; }

            public int Position { get; private set; }

            public BitReader(byte[] input, int position)
            {
                this.input = input;
                Position = position;
                NextBits = Read16() << 16 | Read16();
                extraBitCount = 16;
            }

            public void Skip(int count)
            {
                NextBits <<= count;
                extraBitCount -= count;
                if (extraBitCount < 0)
                {
                    NextBits |= Read16() << -extraBitCount;
                    extraBitCount += 16;
                }
            }

            // extended match lengths are plain bytes between the 16-bit words
            public int ReadByte()
            {
                if (Position >= input.Length)
                    throw new InvalidDataException("The compressed data ends within a match");
                return input[Position++];
            }

            // the last codes of a stream may end within the words read ahead: read zeros past the end
            private uint Read16()
            {
                uint value = 0;
                if (Position < input.Length)
                    value = input[Position];
                if (Position + 1 < input.Length)
                    value |= (uint)input[Position + 1] << 8;
                Position += 2;
                return value;
            }
        }

        #endregion
    }
}
