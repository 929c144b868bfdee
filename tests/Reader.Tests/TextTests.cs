/*
 * Tests reading text layers from a hand-built TySh block. TySh lays out the block's versions and
 * transform, then a descriptor whose Txt item holds the content and whose EngineData item holds
 * the engine text built by EngineData and EngineString. The export tests attach the block to a
 * pixel layer. They check that such a layer becomes a Text entry with no PNG, that a cut block
 * gives null text plus TextParseFailed, and that the export still exits with zero. The other tests
 * call PsdTextParser.ParseTySh directly: they check item order, escaping and version checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UiWorkbench.PsdReader;
using Xunit;

public class TextTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("reader-text").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    // Two style runs: the first in font 1 at 36 pt, half-transparent orange; the second in font 0.
    private const string Engine =
        "<<\n\t/EngineDict\n\t<<\n\t\t/Editor << /Text {TEXT} >>\n" +
        "\t\t/ParagraphRun << /RunArray [ << /ParagraphSheet << /DefaultStyleSheet 0 /Properties << /Justification 2 /Hyphenate true >> >> >> ] /RunLengthArray [ 11 ] >>\n" +
        "\t\t/StyleRun << /RunArray [ << /StyleSheet << /StyleSheetData << /Font 1 /FontSize 36.0 /FillColor << /Type 1 /Values [ .5 1.0 .5 0.0 ] >> >> >> >>" +
        " << /StyleSheet << /StyleSheetData << /Font 0 /FontSize 12.0 /FillColor << /Type 1 /Values [ 1.0 0.0 0.0 1.0 ] >> >> >> >> ] /RunLengthArray [ 5 6 ] >>\n\t>>\n" +
        "\t/ResourceDict << /FontSet [ << /Name {FONT0} /Script 0 >> << /Name {FONT1} /Synthetic 0 >> ] >>\n>>";

    /// <summary>A string of the text engine: FE FF, UTF-16 high byte first, ( ) and \ escaped.</summary>
    private static byte[] EngineString(string text)
    {
        // Escaping works per byte on the encoded UTF-16, so "(" (00 28) is written as 00 5C 28. A
        // non-ASCII character whose low byte is 0x28, 0x29 or 0x5C is escaped too, so the reader
        // must remove escapes before decoding the UTF-16.
        var bytes = new MemoryStream();
        bytes.WriteByte((byte)'(');
        foreach (byte b in new byte[] { 0xFE, 0xFF }.Concat(Encoding.BigEndianUnicode.GetBytes(text)))
        {
            if (b == '(' || b == ')' || b == '\\') bytes.WriteByte((byte)'\\');
            bytes.WriteByte(b);
        }
        bytes.WriteByte((byte)')');
        return bytes.ToArray();
    }

    private static byte[] EngineData(string font0, string font1)
    {
        var result = new MemoryStream();
        string rest = Engine;
        // Each marker is searched for only after the previous one, so they must appear in Engine
        // in this order. A missing marker gives -1 and makes Substring throw. The engine text is
        // always "Hello (world)\r", whatever content TySh gets.
        foreach (var (marker, value) in new[] { ("{TEXT}", "Hello (world)\r"), ("{FONT0}", font0), ("{FONT1}", font1) })
        {
            int at = rest.IndexOf(marker, StringComparison.Ordinal);
            result.Write(Encoding.ASCII.GetBytes(rest.Substring(0, at)));
            result.Write(EngineString(value));
            rest = rest.Substring(at + marker.Length);
        }
        result.Write(Encoding.ASCII.GetBytes(rest));
        return result.ToArray();
    }

    private static void Unicode(Stream s, string text)
    {
        // The count is in UTF-16 code units and includes the trailing null, so "" writes a count
        // of 1 and two zero bytes.
        s.Write(PsdBuilder.BigEndian(text.Length + 1));
        s.Write(Encoding.BigEndianUnicode.GetBytes(text + "\0"));
    }

    private static void Key(Stream s, string key)
    {
        // A four-character key is written with length 0, meaning a fixed four-byte ID. Any other
        // key, such as "EngineData", is written with its real length.
        s.Write(PsdBuilder.BigEndian(key.Length == 4 ? 0 : key.Length));
        s.Write(Encoding.ASCII.GetBytes(key));
    }

    /// <summary>
    /// A TySh block: version, transform, text and descriptor versions, then the descriptor.
    /// With otherItemsFirst, items of several types stand before Txt and EngineData.
    /// </summary>
    internal static byte[] TySh(string content, byte[] engineData, bool otherItemsFirst)
    {
        var s = new MemoryStream();
        // Layout: version 1 in two bytes, then six zero doubles (48 bytes), so text version 50
        // sits at bytes 50–51 and descriptor version 16 follows.
        s.Write(new byte[] { 0, 1 });
        s.Write(new byte[48]);
        s.Write(new byte[] { 0, 50, 0, 0, 0, 16 });
        Unicode(s, "");
        Key(s, "TxLr");
        // The count is 8 with the extra items (Ornt, AntA, bounds, Ref, List, Txt, Blob,
        // EngineData) and 2 without them. It must match, or the parser reads past or stops short.
        s.Write(PsdBuilder.BigEndian(otherItemsFirst ? 8 : 2));
        if (otherItemsFirst)
        {
            Key(s, "Ornt"); s.Write(Encoding.ASCII.GetBytes("enum")); Key(s, "Ornt"); Key(s, "Hrzn");
            Key(s, "AntA"); s.Write(Encoding.ASCII.GetBytes("UntF#Pxl")); s.Write(new byte[8]);
            Key(s, "bounds"); s.Write(Encoding.ASCII.GetBytes("Objc")); Unicode(s, ""); Key(s, "bounds");
            s.Write(PsdBuilder.BigEndian(2));
            Key(s, "Left"); s.Write(Encoding.ASCII.GetBytes("long")); s.Write(PsdBuilder.BigEndian(3));
            // This TEXT item is nested inside the bounds object, so a parser that scans for any
            // TEXT value would take "Txt decoy" instead of the top-level Txt.
            Key(s, "Name"); s.Write(Encoding.ASCII.GetBytes("TEXT")); Unicode(s, "Txt decoy");
            Key(s, "Ref"); s.Write(Encoding.ASCII.GetBytes("obj ")); s.Write(PsdBuilder.BigEndian(1));
            s.Write(Encoding.ASCII.GetBytes("Enmr")); Unicode(s, ""); Key(s, "Lyr "); Key(s, "Ordn"); Key(s, "Trgt");
            Key(s, "List"); s.Write(Encoding.ASCII.GetBytes("VlLs")); s.Write(PsdBuilder.BigEndian(2));
            s.Write(Encoding.ASCII.GetBytes("doub")); s.Write(new byte[8]);
            s.Write(Encoding.ASCII.GetBytes("bool")); s.WriteByte(1);
        }
        Key(s, "Txt "); s.Write(Encoding.ASCII.GetBytes("TEXT")); Unicode(s, content);
        if (otherItemsFirst)
        {
            // A tdta item before EngineData, so the parser must tell the two apart by key and not
            // by type.
            Key(s, "Blob"); s.Write(Encoding.ASCII.GetBytes("tdta")); s.Write(PsdBuilder.BigEndian(3)); s.Write(new byte[3]);
        }
        Key(s, "EngineData"); s.Write(Encoding.ASCII.GetBytes("tdta"));
        s.Write(PsdBuilder.BigEndian(engineData.Length)); s.Write(engineData);
        s.Write(new byte[] { 0, 1, 0, 0, 0, 16 }); // the warp descriptor follows
        return s.ToArray();
    }

    private JsonElement Export(byte[] tySh, out int exit)
    {
        var psd = new PsdBuilder();
        // The TySh block rides on a 4x2 pixel layer. The assertion below shows that these pixels
        // still produce no PNG, only document.json.
        psd.Pixel("Title", 1, 0, 0, 4, 2, PsdBuilder.Solid(4, 2, 1, 2, 3)).Blocks.Add(("TySh", tySh));
        var result = ProgramTests.Export(_dir, psd.Build());
        exit = result.Exit;
        Assert.Equal(new[] { "document.json" }, Directory.GetFiles(result.OutDir).Select(Path.GetFileName));
        return result.Json;
    }

    [Fact]
    public void TextLayerWritesContentAndFirstRunStyleButNoImage()
    {
        // The Content asserted below comes from the Txt item. The engine text is "Hello
        // (world)\r".
        var json = Export(TySh("Hello world", EngineData("MyriadPro-Regular", "Arial-BoldMT"), false), out int exit);

        Assert.Equal(0, exit);
        var layer = json.GetProperty("Layers")[0];
        Assert.Equal("Text", layer.GetProperty("Kind").GetString());
        Assert.Equal(JsonValueKind.Null, layer.GetProperty("Image").ValueKind);
        var text = layer.GetProperty("Text");
        Assert.Equal("Hello world", text.GetProperty("Content").GetString());
        // The first style run uses font 1, which is the second FontSet entry.
        Assert.Equal("Arial-BoldMT", text.GetProperty("Font").GetString());
        Assert.Equal(36, text.GetProperty("Size").GetDouble());
        // The values are read as alpha, red, green, blue. 1.0 gives 255, 0.5 × 255 = 127.5 rounds
        // to 128, and 0.0 gives 0.
        Assert.Equal((255, 128, 0, 128), (text.GetProperty("Red").GetInt32(), text.GetProperty("Green").GetInt32(),
            text.GetProperty("Blue").GetInt32(), text.GetProperty("Alpha").GetInt32()));
        Assert.Equal("Center", text.GetProperty("Alignment").GetString());
        // Even a text layer that parses well reports UnsupportedTextLayer.
        Assert.Equal(new[] { "UnsupportedTextLayer" },
            json.GetProperty("Issues").EnumerateArray().Select(i => i.GetProperty("Code").GetString()));
    }

    [Fact]
    public void CutTextBlockGivesNoTextAndTextParseFailed()
    {
        byte[] whole = TySh("Hello", EngineData("A", "B"), false);
        // Half the block cuts the descriptor, yet the export still succeeds with exit code 0.
        var json = Export(whole.Take(whole.Length / 2).ToArray(), out int exit);

        Assert.Equal(0, exit);
        Assert.Equal(JsonValueKind.Null, json.GetProperty("Layers")[0].GetProperty("Text").ValueKind);
        Assert.Equal(new[] { "TextParseFailed", "UnsupportedTextLayer" },
            json.GetProperty("Issues").EnumerateArray().Select(i => i.GetProperty("Code").GetString()));
    }

    [Fact]
    public void TxtAndEngineDataAreFoundAfterItemsOfOtherTypes()
    {
        // The content and font names carry non-ASCII characters, parentheses and a backslash, so
        // they test both EngineString's escapes and the skipping of every item type the extra
        // items add.
        UiPsdTextStyle style = PsdTextParser.ParseTySh(TySh("Ünïcode (text)", EngineData("F0", "Bold\\Font(1)"), true));

        Assert.Equal("Ünïcode (text)", style.Content);
        Assert.Equal("Bold\\Font(1)", style.FontPostScriptName);
        Assert.Equal(36f, style.FontSize);
        Assert.Equal(UiPsdTextAlignment.Center, style.Alignment);
    }

    [Fact]
    public void UnknownVersionOrTooShortGivesNull()
    {
        // Four bytes end before the transform, so the block is too short.
        Assert.Null(PsdTextParser.ParseTySh(new byte[] { 0, 1, 0, 0 }));
        byte[] wrongVersion = TySh("x", EngineData("A", "B"), false);
        // Sets the low byte of the block version to 2.
        wrongVersion[1] = 2;
        Assert.Null(PsdTextParser.ParseTySh(wrongVersion));
        byte[] wrongTextVersion = TySh("x", EngineData("A", "B"), false);
        // Byte 51 is the low byte of the text version, which becomes 49 in place of 50.
        wrongTextVersion[51] = 49;
        Assert.Null(PsdTextParser.ParseTySh(wrongTextVersion));
    }
}
