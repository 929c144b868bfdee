/*
 * Parses the fixed 26-byte header and steps over the color-mode and image-resource sections,
 * checking each declared length against the bytes left. It stops on the first unsupported or
 * invalid value and throws a PsdFormatException with a matching code. It returns the header with
 * the reader left just after the layer-and-mask length field.
 */
using System;

namespace UiWorkbench.PsdReader
{
    internal static class PsdHeaderParser
    {
        public const string Signature = "8BPS";

        /// <summary>
        /// The reads follow the file layout in a fixed order: signature 4, version 2, reserved 6,
        /// channels 2, height 4, width 4, depth 2, mode 2, which makes 26 bytes. Reordering any
        /// read shifts every field after it.
        /// </summary>
        public static PsdFileHeader Parse(PsdBinaryReader reader, UiPsdReadOptions options)
        {
            if (reader.Remaining < 26)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "File is smaller than the 26 byte PSD header.");
            }

            string signature = reader.ReadFourCc();
            if (!string.Equals(signature, Signature, StringComparison.Ordinal))
            {
                throw new PsdFormatException(UiPsdIssueCode.InvalidSignature, "Signature is '" + signature + "', expected '8BPS'.");
            }

            int version = reader.ReadUInt16();
            if (version != 1 && version != 2)
            {
                throw new PsdFormatException(UiPsdIssueCode.UnsupportedFormatVersion, "Version is " + version + ", expected 1 (PSD) or 2 (PSB).");
            }

            bool isPsb = version == 2;
            reader.Skip(6); // reserved

            int channels = reader.ReadUInt16();
            // Height comes before width in the file.
            int height = reader.ReadInt32();
            int width = reader.ReadInt32();
            int bitDepth = reader.ReadUInt16();
            int rawColorMode = reader.ReadUInt16();

            if (channels <= 0 || channels > 56)
            {
                throw new PsdFormatException(UiPsdIssueCode.UnsupportedDocumentFormat, "Channel count " + channels + " is outside the supported range 1..56.");
            }

            if (width <= 0 || height <= 0)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Canvas size is invalid: " + width + "x" + height + ".");
            }

            if (width > options.MaxCanvasDimension || height > options.MaxCanvasDimension)
            {
                throw new PsdFormatException(
                    UiPsdIssueCode.ResourceLimitExceeded,
                    "Canvas " + width + "x" + height + " exceeds the limit of " + options.MaxCanvasDimension + " px per side.");
            }

            // The bit depth is checked before the color mode, so a file with neither 8 bits nor
            // RGB is reported as a bit-depth problem.
            UiPsdColorMode colorMode = ToColorMode(rawColorMode);
            if (bitDepth != 8)
            {
                throw new PsdFormatException(UiPsdIssueCode.UnsupportedBitDepth, "Bit depth " + bitDepth + " is not supported (only 8-bit).");
            }

            if (colorMode != UiPsdColorMode.Rgb)
            {
                throw new PsdFormatException(
                    UiPsdIssueCode.UnsupportedDocumentFormat,
                    "Color mode " + colorMode + " (" + rawColorMode + ") is not supported (only RGB).");
            }

            long colorModeDataLength = reader.ReadUInt32();
            if (colorModeDataLength < 0 || colorModeDataLength > reader.Remaining)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Color mode data length is invalid.");
            }

            // Only the length is kept; the color-mode data itself is skipped.
            reader.Skip(colorModeDataLength);

            long imageResourcesLength = reader.ReadUInt32();
            if (imageResourcesLength < 0 || imageResourcesLength > reader.Remaining)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Image resource section length is invalid.");
            }

            reader.Skip(imageResourcesLength);

            if (reader.Remaining <= 0)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "File has no layer and mask information section.");
            }

            // Read through the reader, which was built knowing IsPsb, so this length field's width
            // follows the format version.
            long layerInfoLength = reader.ReadSectionLength();
            PsdFileHeader header = new PsdFileHeader
            {
                IsPsb = isPsb,
                Version = version,
                ChannelCount = channels,
                Width = width,
                Height = height,
                BitDepth = bitDepth,
                ColorMode = colorMode,
                ColorModeDataLength = colorModeDataLength,
                ImageResourcesLength = imageResourcesLength,
                LayerAndMaskInfoOffset = reader.Position,
                LayerAndMaskInfoLength = layerInfoLength
            };

            // The header object is built before this check, but it is returned only when the
            // section fits in the bytes that remain.
            if (layerInfoLength < 0 || layerInfoLength > reader.Remaining)
            {
                throw new PsdFormatException(
                    UiPsdIssueCode.TruncatedOrCorruptFile,
                    "Layer and mask section length " + layerInfoLength + " exceeds the remaining " + reader.Remaining + " bytes.");
            }

            return header;
        }

        /// <summary>
        /// Values with no case, such as 5, 6 or anything above 9, become Unknown and are then
        /// rejected as not RGB.
        /// </summary>
        private static UiPsdColorMode ToColorMode(int value)
        {
            switch (value)
            {
                case 0: return UiPsdColorMode.Bitmap;
                case 1: return UiPsdColorMode.Grayscale;
                case 2: return UiPsdColorMode.Indexed;
                case 3: return UiPsdColorMode.Rgb;
                case 4: return UiPsdColorMode.Cmyk;
                case 7: return UiPsdColorMode.Multichannel;
                case 8: return UiPsdColorMode.Duotone;
                case 9: return UiPsdColorMode.Lab;
                default: return UiPsdColorMode.Unknown;
            }
        }
    }
}
