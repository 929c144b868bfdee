/*
 * Tests of the PSD/PSB exporter's command line, run inside the test process. Run invokes the
 * non-public Program.Main with the console redirected to string writers and restores it
 * afterwards. Export writes a PsdBuilder file into the test's temporary folder, runs it against an
 * "out" folder and parses document.json if one was written. ReadPng, AssertPng and Interleave
 * compare the written images pixel by pixel with the planes the file was built from. Parallel runs
 * are off because Console.Out and Console.Error are shared by the whole process.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UiWorkbench.PsdReader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests : IDisposable
{
    /// <summary>
    /// A fresh temporary folder for each test; Dispose deletes it with its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("reader-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Runs Program.Main in this process with the console captured.</summary>
    internal static (int Exit, string Out, string Error) Run(params string[] args)
    {
        var output = new StringWriter();
        var error = new StringWriter();
        TextWriter oldOut = Console.Out, oldError = Console.Error;
        Console.SetOut(output);
        Console.SetError(error);
        try
        {
            // Main takes a string[] and returns the exit code, so the args array is passed as its
            // single parameter.
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            int exit = (int)main.Invoke(null, new object[] { args });
            // The captured output is read before the finally block restores the real console.
            return (exit, output.ToString(), error.ToString());
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
    }

    /// <summary>Writes the file into dir, exports it to dir/out and reads document.json back.</summary>
    internal static (int Exit, string Out, string Error, string OutDir, JsonElement Json) Export(string dir, byte[] file, bool psb = false)
    {
        // The extension follows the psb flag, so PSB content is given to the exporter as in.psb.
        string input = Path.Combine(dir, psb ? "in.psb" : "in.psd");
        File.WriteAllBytes(input, file);
        string output = Path.Combine(dir, "out");
        var (exit, stdout, stderr) = Run(input, output);
        string json = Path.Combine(output, "document.json");
        // Gives default(JsonElement) when the exporter wrote no document.json.
        return (exit, stdout, stderr, output, File.Exists(json) ? JsonDocument.Parse(File.ReadAllText(json)).RootElement : default);
    }

    /// <summary>Decodes an unfiltered 8-bit RGBA PNG as Program writes it.</summary>
    internal static (int Width, int Height, byte[] Rgba) ReadPng(string path)
    {
        byte[] file = File.ReadAllBytes(path);
        // The file must start with the eight-byte PNG signature.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, file.Take(8));
        int width = 0, height = 0;
        var idat = new MemoryStream();
        for (int p = 8; p < file.Length;)
        {
            // Each chunk is a 4-byte big-endian length, a 4-byte type, the data and a 4-byte CRC,
            // hence the step of 12 + length at the end of the loop. CRCs are not checked.
            int length = (file[p] << 24) | (file[p + 1] << 16) | (file[p + 2] << 8) | file[p + 3];
            string type = System.Text.Encoding.ASCII.GetString(file, p + 4, 4);
            if (type == "IHDR")
            {
                // Width and height are the first two big-endian integers of the IHDR data.
                width = (file[p + 8] << 24) | (file[p + 9] << 16) | (file[p + 10] << 8) | file[p + 11];
                height = (file[p + 12] << 24) | (file[p + 13] << 16) | (file[p + 14] << 8) | file[p + 15];
            }
            // IDAT data from all chunks is joined before inflating, because PNG allows the
            // compressed stream to be split across chunks.
            if (type == "IDAT") idat.Write(file, p + 8, length);
            p += 12 + length;
        }
        idat.Position = 0;
        var raw = new MemoryStream();
        using (var zlib = new ZLibStream(idat, CompressionMode.Decompress)) zlib.CopyTo(raw);
        byte[] rows = raw.ToArray();
        var rgba = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
        {
            // Each row is a filter byte, which must be 0, followed by width * 4 bytes. For width 5
            // a row starts every 21 bytes.
            Assert.Equal(0, rows[y * (width * 4 + 1)]);
            Array.Copy(rows, y * (width * 4 + 1) + 1, rgba, y * width * 4, width * 4);
        }
        return (width, height, rgba);
    }

    internal static void AssertPng(string path, int width, int height, byte[][] planes)
    {
        var png = ReadPng(path);
        Assert.Equal((width, height), (png.Width, png.Height));
        Assert.Equal(Interleave(planes), png.Rgba);
    }

    /// <summary>
    /// Turns R, G, B and alpha planes into interleaved RGBA pixels. Example: the planes {1,2},
    /// {3,4}, {5,6} and {7,8} give 1,3,5,7,2,4,6,8.
    /// </summary>
    internal static byte[] Interleave(byte[][] planes)
    {
        var rgba = new byte[planes[0].Length * 4];
        for (int i = 0; i < planes[0].Length; i++)
            for (int c = 0; c < 4; c++) rgba[i * 4 + c] = planes[c][i];
        return rgba;
    }

    [Fact]
    public void WrongArgumentCountPrintsUsageAndExits2()
    {
        // One argument instead of two gives exit code 2 and the usage text on standard error.
        var (exit, _, error) = Run("only-one.psd");
        Assert.Equal(2, exit);
        Assert.Contains("用法：Reader", error);
    }

    [Fact]
    public void NonEmptyOutputDirectoryIsRefusedAndNothingIsWritten()
    {
        string input = Path.Combine(_dir, "in.psd");
        var psd = new PsdBuilder();
        psd.Pixel("A", 1, 0, 0, 2, 2, PsdBuilder.Solid(2, 2, 1, 2, 3));
        File.WriteAllBytes(input, psd.Build());
        string output = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
        // A file already in the output folder makes the exporter refuse to run.
        File.WriteAllText(Path.Combine(output, "keep.txt"), "x");

        var (exit, _, error) = Run(input, output);

        Assert.Equal(1, exit);
        Assert.Contains("输出目录必须为空。", error);
        // The folder still holds only its original file, so no output was written.
        Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(output).Select(Path.GetFileName));
    }

    [Theory]
    [InlineData("missing", "文件不存在。")]
    [InlineData("empty", "文件已损坏或被截断。")]
    [InlineData("truncated", "文件已损坏或被截断。")]
    [InlineData("signature", "文件头签名不匹配")]
    [InlineData("version", "不支持的 PSD/PSB 版本。")]
    [InlineData("depth", "不支持的位深")]
    [InlineData("mode", "仅支持 8-bit RGB")]
    [InlineData("channels", "通道数据非法")]
    public void UnreadableInputPrintsOneMessageAndExits1(string fault, string message)
    {
        // Builds a valid 4×4 file and then damages it according to fault; "missing" writes no file
        // at all.
        var psd = new PsdBuilder();
        psd.Pixel("A", 1, 0, 0, 4, 4, PsdBuilder.Solid(4, 4, 1, 2, 3));
        byte[] bytes = psd.Build();
        switch (fault)
        {
            case "empty": bytes = Array.Empty<byte>(); break;
            // 60 bytes keep the 26-byte header, the two empty section lengths, the two layer
            // section lengths, the layer count and the layer's four bounds. The file breaks off
            // just before the channel count.
            case "truncated": bytes = bytes.Take(60).ToArray(); break;
            case "signature": bytes[0] = (byte)'X'; break;
            // Byte 5 is the low byte of the version field at offsets 4–5, so the version reads 3.
            case "version": bytes[5] = 3; break;
            // Depth is the 16-bit field at offsets 22–23, after 4 signature, 2 version, 6
            // reserved, 2 channel, 4 height and 4 width bytes. Setting its low byte makes the
            // depth 16.
            case "depth": bytes[23] = 16; break;
            // Colour mode is the 16-bit field at offsets 24–25; this makes it 4 instead of the
            // builder's 3.
            case "mode": bytes[25] = 4; break;
            case "channels":
                // The layer keeps only its first two planes, so its record lists two channels.
                psd.Layers[0].Planes = psd.Layers[0].Planes.Take(2).ToArray();
                bytes = psd.Build();
                break;
        }
        string input = Path.Combine(_dir, "in.psd");
        if (fault != "missing") File.WriteAllBytes(input, bytes);

        var (exit, output, error) = Run(input, Path.Combine(_dir, "out"));

        Assert.Equal(1, exit);
        Assert.Contains(message, error);
        // Exactly one line of error output and nothing on standard output.
        Assert.Single(error.Trim().Split('\n'));
        Assert.Equal("", output);
    }

    [Fact]
    public void ExportWritesLayerPngsAndTheLayerTree()
    {
        var psd = new PsdBuilder();
        byte[][] background = PsdBuilder.Gradient(16, 16);
        byte[][] first = PsdBuilder.Solid(4, 3, 200, 10, 10, 128);
        byte[][] second = PsdBuilder.Gradient(5, 2);
        byte[][] hidden = PsdBuilder.Solid(2, 2, 0, 0, 255);
        psd.Pixel("Background", 1, 0, 0, 16, 16, background);
        // The records between this type-3 marker and the type-1 record "Panel" come out as Panel's
        // children, as the Children assertions show.
        psd.Marker("</Layer group>", 2, 3);
        psd.Pixel("Icon", 3, 1, 2, 4, 3, first, compression: 1);
        // A second layer named Icon; its image name takes its id, giving Icon_4.png.
        psd.Pixel("Icon", 4, 6, 6, 5, 2, second, compression: 1);
        // Flags 2 makes the layer come out as not visible.
        psd.Pixel("Hidden", 5, 8, 8, 2, 2, hidden).Flags = 2;
        psd.Marker("Panel", 6, 1).Flags = 2;

        var (exit, stdout, _, output, json) = Export(_dir, psd.Build(), psd.Psb);

        Assert.Equal(0, exit);
        // Four images: Background, both Icons and Hidden. The two group records get none.
        Assert.Equal("完成：4 张图片", stdout.Trim());
        Assert.Equal(16, json.GetProperty("Width").GetInt32());
        var layers = json.GetProperty("Layers");
        Assert.Equal(2, layers.GetArrayLength());
        Assert.Equal("Background.png", layers[0].GetProperty("Image").GetString());
        var group = layers[1];
        Assert.Equal("Panel", group.GetProperty("Name").GetString());
        Assert.Equal("Group", group.GetProperty("Kind").GetString());
        // The group is the named folder record (lsct 1), with its own id and hidden flag.
        Assert.Equal(6, group.GetProperty("Id").GetInt32());
        Assert.False(group.GetProperty("Visible").GetBoolean());
        Assert.Equal(JsonValueKind.Null, group.GetProperty("Image").ValueKind);
        var children = group.GetProperty("Children");
        Assert.Equal(new[] { "Icon.png", "Icon_4.png", "Hidden.png" },
            children.EnumerateArray().Select(c => c.GetProperty("Image").GetString()));
        Assert.False(children[2].GetProperty("Visible").GetBoolean());
        var bounds = children[0].GetProperty("Bounds");
        // Left, top, width and height, matching the builder's left 1, top 2 and 4×3 size.
        Assert.Equal((1, 2, 4, 3), (bounds.GetProperty("Left").GetInt32(), bounds.GetProperty("Top").GetInt32(),
            bounds.GetProperty("Width").GetInt32(), bounds.GetProperty("Height").GetInt32()));

        AssertPng(Path.Combine(output, "Background.png"), 16, 16, background);
        AssertPng(Path.Combine(output, "Icon.png"), 4, 3, first);
        AssertPng(Path.Combine(output, "Icon_4.png"), 5, 2, second);
        AssertPng(Path.Combine(output, "Hidden.png"), 2, 2, hidden);
    }

    [Fact]
    public void ExactDuplicateReusesTheFirstPng()
    {
        var psd = new PsdBuilder();
        psd.Pixel("Star", 1, 0, 0, 6, 6, PsdBuilder.Gradient(6, 6));
        // Same pixels as Star, but at another position and zlib-compressed; the exporter still
        // detects the match.
        psd.Pixel("Star copy", 2, 8, 8, 6, 6, PsdBuilder.Gradient(6, 6), compression: 2);

        var (exit, stdout, _, output, json) = Export(_dir, psd.Build(), psd.Psb);

        Assert.Equal(0, exit);
        Assert.Equal("完成：1 张图片", stdout.Trim());
        // The copy points at Star.png rather than getting a new file.
        Assert.Equal("Star.png", json.GetProperty("Layers")[1].GetProperty("Image").GetString());
        // Only Star.png and document.json, in ordinal order.
        Assert.Equal(new[] { "Star.png", "document.json" }, Directory.GetFiles(output).Select(Path.GetFileName).Order(StringComparer.Ordinal));
    }

    [Fact]
    public void LayersTheReaderCannotReproduceGetNoImageAndAnIssue()
    {
        var psd = new PsdBuilder();
        psd.Pixel("Base", 1, 0, 0, 4, 4, PsdBuilder.Solid(4, 4, 9, 9, 9));
        // Mask makes the builder add a 20-byte layer mask record.
        psd.Pixel("Masked", 2, 0, 0, 4, 4, PsdBuilder.Gradient(4, 4)).Mask = true;
        psd.Pixel("Clipped", 3, 0, 0, 3, 3, PsdBuilder.Gradient(3, 3)).Clipping = 1;
        // Zero width and height, and no channels.
        psd.Pixel("Empty", 4, 5, 5, 0, 0, Array.Empty<byte[]>());
        var broken = psd.Pixel("Broken", 5, 0, 0, 4, 4, PsdBuilder.Solid(4, 4, 1, 1, 1), compression: 2);

        byte[] bytes = psd.Build();
        // Corrupt the zlib header of the broken layer's first channel so that it cannot inflate.
        int zip = FindLast(bytes, new byte[] { 0, 2, 0x78 });
        // zip + 2 is that 0x78 byte; zeroing it leaves an invalid zlib header.
        bytes[zip + 2] = 0x00;
        var (exit, _, _, _, json) = Export(_dir, bytes);

        Assert.Equal(0, exit);
        var layers = json.GetProperty("Layers");
        Assert.Equal("Base.png", layers[0].GetProperty("Image").GetString());
        // Layers 1 to 4, Masked through Broken, get no image.
        for (int i = 1; i < 5; i++)
        {
            Assert.Equal(JsonValueKind.Null, layers[i].GetProperty("Image").ValueKind);
        }
        var issues = json.GetProperty("Issues").EnumerateArray()
            .Select(i => (i.GetProperty("Code").GetString(), i.GetProperty("Layer").GetString())).ToArray();
        // One issue for each layer without an image, in layer order.
        Assert.Equal(new[]
        {
            ("UnsupportedLayerMask", "Masked"), ("UnsupportedClippingMask", "Clipped"),
            ("LayerEmptyBounds", "Empty"), ("LayerDecodeFailed", "Broken")
        }, issues);
    }

    private static int FindLast(byte[] haystack, byte[] needle)
    {
        // Scans from the last possible start position down to 0, and throws if there is no match.
        for (int i = haystack.Length - needle.Length; i >= 0; i--)
            if (haystack.AsSpan(i, needle.Length).SequenceEqual(needle)) return i;
        throw new InvalidOperationException("pattern not found");
    }

    [Fact]
    public void PsbReadsLikePsd()
    {
        // Psb makes the builder write version 2, 8-byte section and channel lengths, and 4-byte
        // PackBits row counts.
        var psd = new PsdBuilder { Psb = true };
        byte[][] planes = PsdBuilder.Gradient(7, 5);
        // PackBits in PSB form, placed at left 2, top 3.
        psd.Pixel("Wide", 1, 2, 3, 7, 5, planes, compression: 1);
        psd.Pixel("Raw", 2, 0, 0, 3, 3, PsdBuilder.Solid(3, 3, 4, 5, 6));

        var (exit, _, _, output, json) = Export(_dir, psd.Build(), psd.Psb);

        Assert.Equal(0, exit);
        Assert.Equal(2, json.GetProperty("Layers").GetArrayLength());
        AssertPng(Path.Combine(output, "Wide.png"), 7, 5, planes);
        Assert.True(File.Exists(Path.Combine(output, "Raw.png")));
    }
}
