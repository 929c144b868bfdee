/*
 * Tests how channel data decodes and how export names and shares PNG files. The RLE and zip tests
 * call PsdChannelDecoder directly through Decode, over payloads built in memory. They cover good
 * rows, bad RLE data that fails with InvalidChannelData, and broken zip data that fails with
 * LayerDecodeFailed. The naming and near-duplicate tests build whole documents with PsdBuilder,
 * run them through ProgramTests.Export, and read the layer image names back from the JSON.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UiWorkbench.PsdReader;
using Xunit;

public class RulesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder, and
    /// Dispose deletes it with all its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("reader-rules").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The channel covers the whole payload from offset zero. The two limit arguments get the
    /// largest values of their types, and budget starts at zero and is passed by ref so the decoder
    /// can change it.
    /// </summary>
    private static byte[] Decode(UiPsdCompression compression, byte[] payload, int width, int height, bool psb = false)
    {
        var reader = new PsdBinaryReader(new MemoryStream(payload), psb, true);
        var channel = new PsdRawChannel { Compression = compression, PayloadOffset = 0, PayloadLength = payload.Length };
        long budget = 0;
        return PsdChannelDecoder.Decode(reader, channel, width, height, psb, int.MaxValue, ref budget, long.MaxValue);
    }

    private static byte[] Zlib(params byte[] data)
    {
        var zipped = new MemoryStream();
        // leaveOpen is true, so zipped can still be read after the ZLibStream is disposed.
        // Disposing at the end of the using writes the final block, so ToArray must come after it.
        using (var zlib = new ZLibStream(zipped, CompressionLevel.Optimal, true)) zlib.Write(data);
        return zipped.ToArray();
    }

    [Fact]
    public void RleRowsExpandRepeatsLiteralsAndNoOps()
    {
        // Row 0: repeat 7 four times. Row 1: no-op, literal 1 2, repeat 9 twice.
        byte[] psd = { 0, 2, 0, 6, 0xFD, 7, 0x80, 1, 1, 2, 0xFF, 9 };
        // Each row's byte count is two big-endian bytes, here 2 and 6. 0xFD is -3 and repeats the
        // next byte 1 - (-3) = 4 times. 0x80 (-128) emits nothing, 1 copies the next 2 bytes, and
        // 0xFF (-1) repeats 9 twice.
        Assert.Equal(new byte[] { 7, 7, 7, 7, 1, 2, 9, 9 }, Decode(UiPsdCompression.RleCompressed, psd, 4, 2));

        // In PSB mode the counts take four bytes each, here 2 and 3. Row 1 yields only 1, 2 for a
        // width of four, and the expected output leaves the last two bytes zero.
        byte[] psb = { 0, 0, 0, 2, 0, 0, 0, 3, 0xFD, 7, 1, 1, 2 };
        Assert.Equal(new byte[] { 7, 7, 7, 7, 1, 2, 0, 0 }, Decode(UiPsdCompression.RleCompressed, psb, 4, 2, psb: true));
    }

    [Theory]
    [InlineData(new byte[] { 0, 9, 0xFD, 7 })]
    [InlineData(new byte[] { 0, 2, 3, 1 })]
    [InlineData(new byte[] { 0 })]
    public void BadRleDataIsRejected(byte[] payload)
    {
        // The cases are: a row count of 9 with only 2 bytes after it; a literal header of 3 that
        // asks for 4 bytes when 1 remains; and a count cut off after one byte.
        var error = Assert.Throws<PsdFormatException>(() => Decode(UiPsdCompression.RleCompressed, payload, 4, 1));
        Assert.Equal(UiPsdIssueCode.InvalidChannelData, error.Code);
    }

    [Fact]
    public void ZipChannelsInflateWithAndWithoutPrediction()
    {
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, Decode(UiPsdCompression.ZipWithoutPrediction, Zlib(1, 2, 3, 4), 2, 2));
        // Filter 1 adds the previous byte on the row, filter 2 the byte above.
        byte[] predicted = Zlib(1, 10, 5, 5, 2, 1, 1, 1);
        // Each row starts with its filter byte, so 3x2 takes 8 bytes. Row 0 (filter 1) becomes 10,
        // 10+5 = 15, 15+5 = 20. Row 1 (filter 2) adds 1 to each byte above, giving 11, 16, 21.
        Assert.Equal(new byte[] { 10, 15, 20, 11, 16, 21 }, Decode(UiPsdCompression.ZipWithPrediction, predicted, 3, 2));
    }

    [Fact]
    public void ShortOrBrokenZipDataFailsTheLayer()
    {
        // Three bytes fall short of the 2x2 = 4 needed, and the garbage bytes are not a zlib
        // stream. Unlike the RLE failures above, both report LayerDecodeFailed.
        var shortData = Assert.Throws<PsdFormatException>(() => Decode(UiPsdCompression.ZipWithoutPrediction, Zlib(1, 2, 3), 2, 2));
        var garbage = Assert.Throws<PsdFormatException>(() => Decode(UiPsdCompression.ZipWithoutPrediction, new byte[] { 1, 2, 3, 4, 5 }, 2, 2));
        Assert.Equal(UiPsdIssueCode.LayerDecodeFailed, shortData.Code);
        Assert.Equal(UiPsdIssueCode.LayerDecodeFailed, garbage.Code);
    }

    [Fact]
    public void FileNamesAreCleanedAndClashesGetTheLayerIdThenACounter()
    {
        // Surrounding spaces and the trailing dot go, and the slash becomes an underscore. A name
        // of only dots is left empty and falls back to a fixed default.
        Assert.Equal("a_b", Program.SanitizeFileName(" a/b. "));
        Assert.Equal("图层", Program.SanitizeFileName("..."));

        var psd = new PsdBuilder();
        psd.Pixel("x", 1, 0, 0, 2, 2, PsdBuilder.Solid(2, 2, 10, 0, 0));
        psd.Pixel("x_7", 2, 0, 0, 2, 2, PsdBuilder.Solid(2, 2, 0, 10, 0));
        psd.Pixel("X", 7, 0, 0, 2, 2, PsdBuilder.Solid(2, 2, 0, 0, 10));
        psd.Pixel("a:b", 8, 0, 0, 2, 2, PsdBuilder.Solid(2, 2, 90, 90, 0));
        // "X" clashes with "x.png" without regard to case, so it tries its id as "X_7". That
        // matches "x_7.png", so a counter gives "X_7_2". The colon in "a:b" becomes an underscore.
        var (exit, _, _, _, json) = ProgramTests.Export(_dir, psd.Build());

        Assert.Equal(0, exit);
        var layers = json.GetProperty("Layers");
        Assert.Equal(new[] { "x.png", "x_7.png", "X_7_2.png", "a_b.png" },
            layers.EnumerateArray().Select(l => l.GetProperty("Image").GetString()));
    }

    [Fact]
    public void NearDuplicatesReuseThePngAndDifferentRastersDoNot()
    {
        // The same horizontal ramp at 8x8 and 16x16.
        var small = PsdBuilder.Solid(8, 8, 0, 0, 128);
        var large = PsdBuilder.Solid(16, 16, 0, 0, 128);
        // The first channel runs 0, 32, ..., 224 across 8 columns and 0 to 224 across 16 columns,
        // so Large is Small scaled up two times.
        for (int i = 0; i < 64; i++) small[0][i] = (byte)(i % 8 * 32);
        for (int i = 0; i < 256; i++) large[0][i] = (byte)(i % 16 * 224 / 15);
        var psd = new PsdBuilder { Width = 32, Height = 32 };
        psd.Pixel("Small", 1, 0, 0, 8, 8, small);
        psd.Pixel("Large", 2, 0, 0, 16, 16, large);
        psd.Pixel("Other", 3, 0, 0, 8, 8, PsdBuilder.Solid(8, 8, 255, 255, 255));
        var (exit, output, _, _, json) = ProgramTests.Export(_dir, psd.Build());

        Assert.Equal(0, exit);
        // Three layers but only two PNGs are written, because Large reuses Small.png.
        Assert.Equal("完成：2 张图片", output.Trim());
        var layers = json.GetProperty("Layers");
        Assert.Equal(new[] { "Small.png", "Small.png", "Other.png" },
            layers.EnumerateArray().Select(l => l.GetProperty("Image").GetString()));

        var wide = new UiPsdRaster { Width = 40, Height = 8, Rgba32 = new byte[40 * 8 * 4] };
        var square = new UiPsdRaster { Width = 8, Height = 8, Rgba32 = new byte[8 * 8 * 4] };
        // Both rasters are all zero bytes, so only the shape, 40x8 against 8x8, keeps them from
        // matching.
        Assert.False(Program.IsNearDuplicate(wide, square));
    }
}
