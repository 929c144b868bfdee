/*
 * Decodes one channel into exactly width*height bytes. It first checks the per-layer and total
 * byte budgets, then reads the payload from its absolute offset and branches on the compression.
 * Budget and size failures throw LayerResourceLimitExceeded, and bad data throws
 * LayerDecodeFailed, so the caller can degrade just that layer.
 */
using System;

namespace UiWorkbench.PsdReader
{
    internal static class PsdChannelDecoder
    {
        /// <summary>
        /// The total is increased before the array is allocated or the payload is read. The bytes
        /// therefore stay counted even when this channel fails to decode. For example, 2000x1500
        /// adds 3000000.
        /// </summary>
        public static byte[] Decode(PsdBinaryReader reader, PsdRawChannel channel, int width, int height, bool isPsb, long maxLayerBytes, ref long decodedBudget, long maxTotalDecodedBytes)
        {
            if (width <= 0 || height <= 0)
            {
                throw new PsdFormatException(UiPsdIssueCode.LayerDecodeFailed, "Channel has zero size.");
            }

            long channelBytes = (long)width * height;
            if (channelBytes > maxLayerBytes)
            {
                throw new PsdFormatException(UiPsdIssueCode.LayerResourceLimitExceeded, "Channel needs " + channelBytes + " bytes, layer budget is " + maxLayerBytes + ".");
            }

            decodedBudget += channelBytes;
            if (decodedBudget > maxTotalDecodedBytes)
            {
                throw new PsdFormatException(UiPsdIssueCode.LayerResourceLimitExceeded, "Total decoded pixel budget of " + maxTotalDecodedBytes + " bytes exceeded.");
            }

            int byteCount = (int)channelBytes;
            byte[] output = new byte[byteCount];

            // An empty payload returns all zeros before the compression is examined, so even an
            // Unknown compression succeeds here.
            if (channel.PayloadLength <= 0)
            {
                // Zero-length channel decodes as all zeros.
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 0;
                }

                return output;
            }

            // The seek is absolute, so channels can be decoded in any order no matter where the
            // reader was left.
            reader.Seek(channel.PayloadOffset);
            byte[] payload = reader.ReadBytes(channel.PayloadLength);

            switch (channel.Compression)
            {
                case UiPsdCompression.RawData:
                    // Raw data must hold at least byteCount bytes; any extra bytes are ignored.
                    if (payload.Length < byteCount)
                    {
                        throw new PsdFormatException(UiPsdIssueCode.LayerDecodeFailed, "Raw channel is " + payload.Length + " bytes, expected " + byteCount + ".");
                    }

                    Buffer.BlockCopy(payload, 0, output, 0, byteCount);
                    return output;

                case UiPsdCompression.RleCompressed:
                    PsdRleDecoder.Decode(payload, 0, payload.Length, output, width, height, isPsb);
                    return output;

                case UiPsdCompression.ZipWithoutPrediction:
                    PsdZipDecoder.DecompressZlib(payload, 0, payload.Length, output, byteCount);
                    return output;

                case UiPsdCompression.ZipWithPrediction:
                    DecodeZipWithPrediction(payload, output, width, height);
                    return output;

                default:
                    throw new PsdFormatException(UiPsdIssueCode.LayerDecodeFailed, "Unsupported compression method for channel data.");
            }
        }

        /// <summary>
        /// Each inflated row is one filter byte followed by width data bytes, so height*(width+1)
        /// bytes are expected, for example 10 for a 4x2 channel. Filter 0 copies the bytes and
        /// filter 1 adds the previous output byte on the row, so deltas 10,5,5 give 10,15,20.
        /// Filter 2 adds the byte directly above, which is 0 on the first row. Sums wrap modulo
        /// 256.
        /// </summary>
        private static void DecodeZipWithPrediction(byte[] payload, byte[] output, int width, int height)
        {
            int inflatedBytes = height * (width + 1);
            byte[] inflated = new byte[inflatedBytes];
            PsdZipDecoder.DecompressZlib(payload, 0, payload.Length, inflated, inflatedBytes);

            int src = 0;
            int dst = 0;
            for (int row = 0; row < height; row++)
            {
                byte filter = inflated[src++];
                if (filter == 0)
                {
                    for (int col = 0; col < width; col++)
                    {
                        output[dst + col] = inflated[src + col];
                    }
                }
                else if (filter == 1)
                {
                    byte prev = 0;
                    for (int col = 0; col < width; col++)
                    {
                        byte value = (byte)(inflated[src + col] + prev);
                        output[dst + col] = value;
                        prev = value;
                    }
                }
                else if (filter == 2)
                {
                    for (int col = 0; col < width; col++)
                    {
                        byte above = row > 0 ? output[dst - width + col] : (byte)0;
                        output[dst + col] = (byte)(inflated[src + col] + above);
                    }
                }
                else
                {
                    throw new PsdFormatException(UiPsdIssueCode.LayerDecodeFailed, "Unknown ZIP prediction filter " + filter + ".");
                }

                src += width;
                dst += width;
            }
        }
    }

    /// <summary>
    /// Id follows the values the reader looks up: 0, 1 and 2 for colour and -1 for alpha.
    /// PayloadOffset is the absolute position passed to Seek.
    /// </summary>
    internal sealed class PsdRawChannel
    {
        public short Id;
        public long Length;
        public long PayloadOffset;
        public int PayloadLength;
        public UiPsdCompression Compression = UiPsdCompression.Unknown;
    }
}
