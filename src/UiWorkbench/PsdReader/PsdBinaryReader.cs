/*
 * Provides the low-level reading layer for PSD and PSB files and the rules that decide whether a
 * parsed layer can be reproduced. PsdBinaryReader reads big-endian integers, four-character codes
 * and Pascal strings, checking every read, skip and seek against the stream length. On any overrun
 * it throws PsdFormatException with an issue code, and IsPsb only changes how section lengths are
 * read. PsdText turns byte runs into strings. PsdCapabilities converts a PsdRawLayer into a
 * UiPsdLayer, resolving kind before Evaluate, which depends on it, and appends problems to the
 * caller's issue list when one is given.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UiWorkbench.PsdReader;

/// <summary>
/// Pairs each failure message with a UiPsdIssueCode. Every throw in this file uses
/// TruncatedOrCorruptFile except the PSB length overflow, which uses ResourceLimitExceeded.
/// </summary>
internal sealed class PsdFormatException : Exception
{
    public UiPsdIssueCode Code;

    public PsdFormatException(UiPsdIssueCode code, string message) : base(message)
    {
        Code = code;
    }
}

/// <summary>
/// Every fixed-width read goes through the shared 8-byte _scratch buffer, so one instance must not
/// be used by several threads at once. The bounds checks read Length and Position, so the stream
/// must be seekable.
/// </summary>
internal sealed class PsdBinaryReader : IDisposable
{
    private readonly Stream _stream;
    private readonly bool _ownsStream;
    private readonly bool _isPsb;
    private readonly byte[] _scratch = new byte[8];

    /// <summary>
    /// Returned for every zero-length read, so callers receive a shared array that they must not
    /// write into.
    /// </summary>
    internal static readonly byte[] EmptyArray = new byte[0];

    public PsdBinaryReader(Stream stream, bool isPsb, bool ownsStream)
    {
        _stream = stream;
        _isPsb = isPsb;
        _ownsStream = ownsStream;
    }

    public bool IsPsb { get { return _isPsb; } }
    public long Length { get { return _stream.Length; } }
    public long Position { get { return _stream.Position; } }
    public long Remaining { get { return _stream.Length - _stream.Position; } }

    public void Seek(long absoluteOffset)
    {
        // An offset equal to the length is allowed and leaves the reader at end of data.
        if (absoluteOffset < 0 || absoluteOffset > _stream.Length)
        {
            throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                "Seek outside of file bounds: " + absoluteOffset);
        }
        _stream.Position = absoluteOffset;
    }

    public void Skip(long count)
    {
        if (count < 0)
        {
            throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Negative skip: " + count);
        }
        if (count == 0)
        {
            return;
        }
        if (count > Remaining)
        {
            throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                "Skip of " + count + " bytes exceeds remaining " + Remaining + " bytes.");
        }
        Seek(_stream.Position + count);
    }

    public void AlignTo2()
    {
        if (Remaining <= 0)
        {
            return;
        }
        if ((Position & 1L) != 0)
        {
            Skip(1);
        }
    }

    /// <summary>
    /// Like AlignTo2, it does nothing at end of data. Example: Position 13 gives (4 - 1) &amp; 3 =
    /// 3 bytes to skip, while Position 12 gives (4 - 0) &amp; 3 = 0. A pad longer than what remains
    /// is left unread instead of throwing.
    /// </summary>
    public void AlignTo4()
    {
        if (Remaining <= 0)
        {
            return;
        }
        long pad = (4 - (Position & 3)) & 3;
        if (pad > Remaining)
        {
            return;
        }
        Skip(pad);
    }

    /// <summary>
    /// Stream.Read may return fewer bytes than asked, so this loops until count bytes are in
    /// _scratch. The count must be at most 8, the scratch size.
    /// </summary>
    private void Fill(int count)
    {
        int filled = 0;
        while (filled < count)
        {
            int read = _stream.Read(_scratch, filled, count - filled);
            if (read <= 0)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                    "Unexpected end of file while reading " + count + " bytes.");
            }
            filled += read;
        }
    }

    public byte[] ReadBytes(int count)
    {
        if (count < 0)
        {
            throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Negative read count.");
        }
        // The check runs before allocation, so a huge count taken from a corrupt length field
        // throws instead of allocating a buffer of that size.
        if (count > Remaining)
        {
            throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                "Read of " + count + " bytes exceeds remaining " + Remaining + " bytes.");
        }
        if (count == 0)
        {
            return EmptyArray;
        }
        var buffer = new byte[count];
        int filled = 0;
        while (filled < count)
        {
            int read = _stream.Read(buffer, filled, count - filled);
            if (read <= 0)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Unexpected end of file.");
            }
            filled += read;
        }
        return buffer;
    }

    public byte ReadUInt8()
    {
        Fill(1);
        return _scratch[0];
    }

    public sbyte ReadInt8()
    {
        return (sbyte)ReadUInt8();
    }

    public ushort ReadUInt16()
    {
        Fill(2);
        // The first byte is the high byte, so 0x01 0x02 reads as 258.
        return (ushort)((_scratch[0] << 8) | _scratch[1]);
    }

    public short ReadInt16()
    {
        return (short)ReadUInt16();
    }

    public uint ReadUInt32()
    {
        Fill(4);
        return ((uint)_scratch[0] << 24) | ((uint)_scratch[1] << 16) | ((uint)_scratch[2] << 8) | _scratch[3];
    }

    public int ReadInt32()
    {
        // Reinterprets the bits, so 0xFFFFFFFF reads as -1; ReadInt8, ReadInt16 and ReadInt64
        // behave the same way.
        return (int)ReadUInt32();
    }

    public ulong ReadUInt64()
    {
        Fill(8);
        ulong value = 0;
        for (int i = 0; i < 8; i++)
        {
            value = (value << 8) | _scratch[i];
        }
        return value;
    }

    public long ReadInt64()
    {
        return (long)ReadUInt64();
    }

    /// <summary>
    /// Section lengths are 4-byte unsigned values in PSD and 8-byte values in PSB. An 8-byte value
    /// above long.MaxValue is rejected because the result is returned as a long.
    /// </summary>
    public long ReadSectionLength()
    {
        if (!_isPsb)
        {
            return ReadUInt32();
        }
        ulong value = ReadUInt64();
        if (value > long.MaxValue)
        {
            throw new PsdFormatException(UiPsdIssueCode.ResourceLimitExceeded, "PSB section length overflow.");
        }
        return (long)value;
    }

    /// <summary>
    /// Each byte becomes the char with the same code and no decoding is applied, so results compare
    /// ordinally against ASCII literals.
    /// </summary>
    public string ReadFourCc()
    {
        Fill(4);
        return new string(new[] { (char)_scratch[0], (char)_scratch[1], (char)_scratch[2], (char)_scratch[3] });
    }

    /// <summary>
    /// Reads a Pascal string (1-byte length + bytes) then skips the pad so the total
    /// (1 + length) is rounded up to <paramref name="padTo"/>. Pass <c>padTo = 1</c> for no padding.
    /// </summary>
    public string ReadPascalString(int padTo)
    {
        int length = ReadUInt8();
        // A zero length still consumes the length byte, so the pad is computed from one consumed
        // byte.
        if (length == 0)
        {
            SkipPad(1, padTo);
            return string.Empty;
        }
        byte[] bytes = ReadBytes(length);
        SkipPad(1 + length, padTo);
        return PsdText.DecodeAnsi(bytes);
    }

    /// <summary>
    /// The pad brings consumed up to the next multiple of padTo. Example: a 5-byte string with
    /// padTo 4 consumes 6 bytes, giving pad (4 - 6 % 4) % 4 = 2; a 7-byte string consumes 8 and
    /// needs no pad. A pad past the end of data is left unread without error.
    /// </summary>
    private void SkipPad(int consumed, int padTo)
    {
        if (padTo <= 1)
        {
            return;
        }
        int pad = (padTo - (consumed % padTo)) % padTo;
        if (pad > 0 && pad <= Remaining)
        {
            Skip(pad);
        }
    }

    public void Dispose()
    {
        // Only a reader built with ownsStream true disposes the stream; otherwise the caller keeps
        // ownership.
        if (_ownsStream && _stream != null)
        {
            _stream.Dispose();
        }
    }
}

internal static class PsdText
{
    /// <summary>
    /// Maps each byte to the char of equal value with no code page, so bytes above 127 come out as
    /// Latin-1 characters.
    /// </summary>
    public static string DecodeAnsi(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return string.Empty;
        }
        var chars = new char[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
        {
            chars[i] = (char)bytes[i];
        }
        return new string(chars);
    }

    /// <summary>
    /// Reads UTF-16 code units high byte first, capped at the whole units left after offset, then
    /// drops trailing NUL characters. Example: bytes 00 41 00 42 00 00 with a count of 3 give "AB".
    /// Surrogate pairs pass through as two separate code units.
    /// </summary>
    public static string DecodeUnicodeBigEndian(byte[] bytes, int offset, int codeUnitCount)
    {
        if (bytes == null || codeUnitCount <= 0)
        {
            return string.Empty;
        }
        int available = (bytes.Length - offset) / 2;
        int count = Math.Min(codeUnitCount, available);
        var chars = new char[count];
        for (int i = 0; i < count; i++)
        {
            int p = offset + i * 2;
            if (p + 1 >= bytes.Length)
            {
                break;
            }
            chars[i] = (char)((bytes[p] << 8) | bytes[p + 1]);
        }
        int end = chars.Length;
        while (end > 0 && chars[end - 1] == '\0')
        {
            end--;
        }
        return new string(chars, 0, end);
    }
}

internal static class PsdCapabilities
{
    /// <summary>
    /// Copies the raw fields, then derives id, opacities, blend mode, kind and text in that order.
    /// Evaluate runs last because it reads Kind, Bounds, Clipping and HasLayerEffects as set above.
    /// Passing null for issues skips every issue report but leaves the layer itself unchanged.
    /// </summary>
    public static UiPsdLayer CreateLayer(PsdRawLayer raw, UiPsdReadOptions options, List<UiPsdIssue> issues)
    {
        var layer = new UiPsdLayer();
        layer.SourceIndex = raw.SourceIndex;
        layer.Name = raw.Name ?? string.Empty;
        layer.Bounds = new UiPsdBounds(raw.Left, raw.Top, raw.Right, raw.Bottom);
        layer.Visible = raw.Visible;
        layer.Clipping = raw.Clipping != 0;
        layer.HasLayerMask = raw.HasLayerMask;
        layer.HasVectorMask = raw.HasVectorMask;
        layer.HasLayerEffects = raw.LayerEffectCount > 0;

        layer.UnknownAdditionalKeys = raw.UnknownAdditionalKeys;

        if (raw.LayerId.HasValue)
        {
            layer.LayerId = raw.LayerId.Value;
        }
        else
        {
            // Without an lyid block the id is the index plus one, negated, so index 0 becomes -1
            // and index 4 becomes -5. Synthetic ids are always negative and differ per index.
            layer.LayerId = -(raw.SourceIndex + 1);
            if (issues != null)
            {
                issues.Add(UiPsdIssue.Info(UiPsdIssueCode.LayerIdMissing,
                    "图层缺少 lyid，已使用索引派生 ID",
                    "Layer index " + raw.SourceIndex + " has no 'lyid' block; synthetic id " + layer.LayerId + " assigned."));
            }
        }

        // Raw values are 0–255, and dividing by 255 before Clamp01 brings them to 0–1. The
        // effective opacity is their product: opacity 128 with fill 255 gives about 0.502 × 1 =
        // 0.502.
        layer.Opacity = UiPsdGuard.Clamp01(raw.Opacity / 255f);
        layer.FillOpacity = UiPsdGuard.Clamp01(raw.FillOpacity / 255f);
        layer.EffectiveOpacity = UiPsdGuard.Clamp01(layer.Opacity) * UiPsdGuard.Clamp01(layer.FillOpacity);
        layer.BlendModeKey = raw.BlendModeKey ?? string.Empty;
        layer.BlendMode = ResolveBlendMode(raw);

        layer.Kind = ResolveKind(raw);

        // A failed parse leaves Text null and records TextParseFailed, but Kind is unaffected, so
        // Evaluate still treats the layer like any other text layer.
        if (raw.HasText)
        {
            layer.Text = PsdTextParser.ParseTySh(raw.TyShBytes);
            if (layer.Text == null && issues != null)
            {
                issues.Add(UiPsdIssue.ForLayer(UiPsdIssueCode.TextParseFailed, layer.LayerId, layer.Name,
                    UserMessage(UiPsdIssueCode.TextParseFailed),
                    "Text layer '" + layer.Name + "' has a TySh block but its text descriptor could not be parsed."));
            }
        }

        Evaluate(layer, raw, issues);
        return layer;
    }

    public static UiPsdBlendMode ResolveBlendMode(PsdRawLayer raw)
    {
        // Only the exact key "norm", or "pass" on a folder divider, maps to Normal. Any other
        // non-empty key, including "pass" on a group or ordinary layer, becomes Other, while a
        // null or empty key becomes Unknown.
        string key = raw.BlendModeKey ?? string.Empty;
        if (string.Equals(key, "norm", StringComparison.Ordinal))
        {
            return UiPsdBlendMode.Normal;
        }
        // A group's root/divider rows carry the folder-divider code with a
        // pass-through blend mode; they are not individually renderable.
        if (IsFolderDivider(raw) && string.Equals(key, "pass", StringComparison.Ordinal))
        {
            return UiPsdBlendMode.Normal;
        }
        return string.IsNullOrEmpty(key) ? UiPsdBlendMode.Unknown : UiPsdBlendMode.Other;
    }

    public static bool IsGroup(PsdRawLayer raw)
    {
        // Only an open or closed folder section tag marks a group.
        return raw.SectionDividerType == 1 || raw.SectionDividerType == 2;
    }

    public static bool IsFolderDivider(PsdRawLayer raw)
    {
        return raw.SectionDividerType == 3;
    }

    /// <summary>
    /// The checks run in priority order and the first match wins. A smart object with a vector mask
    /// resolves to SmartObject, and a text layer with a vector mask resolves to Text. Only a layer
    /// with none of these markers becomes Pixel.
    /// </summary>
    public static UiPsdLayerKind ResolveKind(PsdRawLayer raw)
    {
        if (IsGroup(raw))
        {
            return UiPsdLayerKind.Group;
        }
        if (raw.HasSmartObject)
        {
            return UiPsdLayerKind.SmartObject;
        }
        if (raw.HasText)
        {
            return UiPsdLayerKind.Text;
        }
        if (raw.HasAdjustment)
        {
            return UiPsdLayerKind.Adjustment;
        }
        if (raw.HasFill)
        {
            return UiPsdLayerKind.Fill;
        }
        if (raw.HasVectorMask)
        {
            return UiPsdLayerKind.Vector;
        }
        return UiPsdLayerKind.Pixel;
    }

    /// <summary>
    /// Determines which block still prevents an honest, automatic pixel decode of this
    /// layer, or leaves it Supported when nothing does.
    /// </summary>
    public static void Evaluate(UiPsdLayer layer, PsdRawLayer raw, List<UiPsdIssue> issues)
    {
        // The order of checks decides the result. Dividers return first with no issue, then any
        // blocking reason applies, so a clipped or masked group is reported as degraded rather
        // than not applicable. Plain groups and empty bounds are checked after that.
        bool isGroup = layer.Kind == UiPsdLayerKind.Group;

        // A folder divider row is a marker, not a thing with content.
        if (IsFolderDivider(raw))
        {
            layer.Capability = UiPsdLayerCapability.NotApplicable(
                "Group folder divider carries no raster of its own.");
            return;
        }

        UiPsdLayerCapability blocking = FirstBlockingReason(layer, raw);
        if (blocking != null)
        {
            layer.Capability = blocking;
            if (issues != null)
            {
                issues.Add(UiPsdIssue.ForLayer(blocking.ReasonCode, layer.LayerId, layer.Name,
                    UserMessage(blocking.ReasonCode), blocking.Detail));
            }
            return;
        }

        if (isGroup)
        {
            layer.Capability = UiPsdLayerCapability.NotApplicable(
                "Group container has no raster of its own.");
            return;
        }

        // Only Pixel layers reach this point, because every other kind that ResolveKind produces
        // either returns above or has a blocking reason.
        if (layer.Bounds.IsEmpty)
        {
            layer.Capability = UiPsdLayerCapability.Degraded(UiPsdIssueCode.LayerEmptyBounds,
                "Layer bounds are empty: " + layer.Bounds + ".");
            if (issues != null)
            {
                issues.Add(UiPsdIssue.ForLayer(UiPsdIssueCode.LayerEmptyBounds, layer.LayerId, layer.Name,
                    UserMessage(UiPsdIssueCode.LayerEmptyBounds),
                    "Empty bounds " + layer.Bounds + "."));
            }
            return;
        }

        layer.Capability = UiPsdLayerCapability.Supported();
    }

    /// <summary>
    /// The first condition that makes this layer's pixels untrustworthy, in priority order.
    /// Mask problems come first.
    /// </summary>
    private static UiPsdLayerCapability FirstBlockingReason(UiPsdLayer layer, PsdRawLayer raw)
    {
        UiPsdLayerCapability maskProblem = PsdMaskInspector.Inspect(raw);
        if (maskProblem != null)
        {
            return maskProblem;
        }
        // Any non-zero raw clipping byte counts, and the raw value is included in the detail text.
        if (layer.Clipping)
        {
            return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedClippingMask,
                "Clipping flag is " + raw.Clipping + "; the layer is clipped to the layer below.");
        }
        // Text layers skip this check, so they always report the text-specific reason below
        // instead of an effects reason.
        if (layer.HasLayerEffects && layer.Kind != UiPsdLayerKind.Text)
        {
            return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedLayerEffects,
                "Layer effects block declares " + raw.LayerEffectCount + " effect(s)" +
                (raw.HasObjectBasedEffects ? " (object based 'lfx2')" : "") + ".");
        }
        // Pixel and Group fall through to default and return null, so only the mask, clipping and
        // effects checks can block them. Every Text layer returns a reason here, so a text layer
        // is never Supported.
        switch (layer.Kind)
        {
            case UiPsdLayerKind.SmartObject:
                return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedSmartObject,
                    "Smart object placed layer data is present.");
            case UiPsdLayerKind.Adjustment:
                return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedAdjustmentLayer,
                    "Adjustment layer data is present.");
            case UiPsdLayerKind.Vector:
                return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedVectorLayer,
                    "Vector mask / shape data is present.");
            case UiPsdLayerKind.Text:
                return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedTextLayer,
                    "Text layer: content and primary style are recovered, but text is not rasterised by the reader.");
            case UiPsdLayerKind.Fill:
                return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedFillLayer,
                    "Solid / gradient / pattern fill layer.");
            case UiPsdLayerKind.Unknown:
                return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedLayerKind,
                    "Layer kind could not be determined.");
            default:
                return null;
        }
    }

    public static string UserMessage(UiPsdIssueCode code)
    {
        return UiPsdIssueText.GetUserMessage(code);
    }
}

internal static class PsdZipDecoder
{
    /// <summary>
    /// Inflates a zlib stream (2-byte header, deflate data, Adler-32) into exactly expected bytes
    /// of destination. Data that is not zlib, or that inflates to fewer bytes, throws
    /// LayerDecodeFailed; bytes past expected are ignored.
    /// </summary>
    public static void DecompressZlib(byte[] source, int offset, int length, byte[] destination, int expected)
    {
        try
        {
            using (var zlib = new ZLibStream(new MemoryStream(source, offset, length), CompressionMode.Decompress))
            {
                int filled = 0;
                while (filled < expected)
                {
                    int read = zlib.Read(destination, filled, expected - filled);
                    if (read <= 0)
                    {
                        throw new PsdFormatException(UiPsdIssueCode.LayerDecodeFailed,
                            "ZIP data inflated to " + filled + " bytes, expected " + expected + ".");
                    }
                    filled += read;
                }
            }
        }
        catch (InvalidDataException ex)
        {
            throw new PsdFormatException(UiPsdIssueCode.LayerDecodeFailed, "ZIP data is invalid: " + ex.Message);
        }
    }
}
