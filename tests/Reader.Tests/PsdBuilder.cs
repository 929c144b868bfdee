/*
 * Collects layer descriptions and turns them, in Build, into a complete file: the header, empty
 * colour-mode and image-resource sections, the layer and mask section, and a blank merged image.
 * Pixel and Marker append layers in list order, which is also their record order in the file, and
 * Solid and Gradient make their planes. In one pass, layer records and channel data go to separate
 * streams that are joined afterwards, because all records come before any channel data. In PSB
 * mode, Length widens the length fields to 8 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

// Builds small 8-bit RGB PSD or PSB files for the tests: layer records with their channels
// (raw, PackBits or zlib), flags, ids, group markers, masks and extra tagged blocks.
internal sealed class PsdBuilder
{
    /// <summary>
    /// Bounds are edges in document pixels. SectionType -1 marks an ordinary layer; 0 or more marks
    /// a group record that gets an lsct block. Blocks are written ahead of lyid.
    /// </summary>
    internal sealed class Layer
    {
        public string Name;
        public int Top, Left, Bottom, Right;
        public int Id;
        public int Compression;
        public byte Flags;
        public byte Clipping;
        public int SectionType = -1;
        public bool Mask;
        public byte[][] Planes = Array.Empty<byte[]>();
        public List<(string Key, byte[] Data)> Blocks = new List<(string, byte[])>();
    }

    public bool Psb;
    public int Width = 16, Height = 16;
    public List<Layer> Layers = new List<Layer>();

    /// <summary>Adds a pixel layer whose four planes are R, G, B and alpha.</summary>
    public Layer Pixel(string name, int id, int left, int top, int width, int height, byte[][] planes, int compression = 0)
    {
        // Right and Bottom are exclusive edges: left 1 with width 4 gives Right 5.
        var layer = new Layer { Name = name, Id = id, Left = left, Top = top, Right = left + width, Bottom = top + height, Planes = planes, Compression = compression };
        Layers.Add(layer);
        return layer;
    }

    public Layer Marker(string name, int id, int sectionType)
    {
        // Markers have zero bounds and no channels.
        var layer = new Layer { Name = name, Id = id, SectionType = sectionType };
        Layers.Add(layer);
        return layer;
    }

    public static byte[][] Solid(int width, int height, byte r, byte g, byte b, byte a = 255)
    {
        return new[] { Fill(width * height, r), Fill(width * height, g), Fill(width * height, b), Fill(width * height, a) };
    }

    public static byte[][] Gradient(int width, int height)
    {
        // Starts as black with alpha 255, then fills only R, G and B, with values wrapping at 256.
        // Example: pixel 1 is R 7, G 18, B 252.
        var planes = Solid(width, height, 0, 0, 0);
        for (int i = 0; i < width * height; i++)
        {
            planes[0][i] = (byte)(i * 7);
            planes[1][i] = (byte)(i * 13 + 5);
            planes[2][i] = (byte)(255 - i * 3);
        }
        return planes;
    }

    private static byte[] Fill(int count, byte value)
    {
        var bytes = new byte[count];
        Array.Fill(bytes, value);
        return bytes;
    }

    public byte[] Build()
    {
        var records = new MemoryStream();
        var channelData = new MemoryStream();
        foreach (Layer layer in Layers)
        {
            // Record bounds in the order top, left, bottom, right.
            Int32(records, layer.Top); Int32(records, layer.Left); Int32(records, layer.Bottom); Int32(records, layer.Right);
            Int16(records, layer.Planes.Length);
            for (int c = 0; c < layer.Planes.Length; c++)
            {
                byte[] payload = Encode(layer, layer.Planes[c]);
                // Planes 0–2 get channel ids 0–2, and the fourth plane gets -1, the transparency
                // channel.
                Int16(records, c == 3 ? -1 : c);
                // The length includes the 2-byte compression code written ahead of each channel's
                // data.
                Length(records, payload.Length + 2);
                Int16(channelData, layer.Compression);
                channelData.Write(payload);
            }
            // Blend-mode signature and key: "pass" for group records, "norm" for all others.
            records.Write(Encoding.ASCII.GetBytes("8BIM" + (layer.SectionType >= 0 ? "pass" : "norm")));
            // Opacity 255, then clipping, flags and a filler byte.
            records.Write(new byte[] { 255, layer.Clipping, layer.Flags, 0 });
            var extra = new MemoryStream();
            // Mask data is length 20 with 20 zero bytes when Mask is set and length 0 otherwise;
            // an empty blending-ranges section follows.
            Int32(extra, layer.Mask ? 20 : 0);
            extra.Write(new byte[layer.Mask ? 20 : 0]);
            Int32(extra, 0);
            byte[] name = Encoding.ASCII.GetBytes(layer.Name);
            extra.WriteByte((byte)name.Length);
            extra.Write(name);
            // The Pascal name, length byte included, is padded to a multiple of 4: "Icon" takes 5
            // bytes plus 3 bytes of padding.
            extra.Write(new byte[(4 - (name.Length + 1) % 4) % 4]);
            // The caller's blocks come first, then lyid with the id; group records also get lsct
            // with the section type.
            var blocks = new List<(string Key, byte[] Data)>(layer.Blocks) { ("lyid", BigEndian(layer.Id)) };
            if (layer.SectionType >= 0)
            {
                blocks.Add(("lsct", BigEndian(layer.SectionType)));
            }
            foreach (var (key, data) in blocks)
            {
                extra.Write(Encoding.ASCII.GetBytes("8BIM" + key));
                // Block data is padded to an even length, and the length field includes the
                // padding.
                Int32(extra, data.Length + data.Length % 2);
                extra.Write(data);
                extra.Write(new byte[data.Length % 2]);
            }
            // The extra-data length comes before the data, which is why the data is built in its
            // own stream first.
            Int32(records, (int)extra.Length);
            extra.WriteTo(records);
        }
        var info = new MemoryStream();
        Int16(info, Layers.Count);
        records.WriteTo(info);
        channelData.WriteTo(info);
        // The layer info section is padded to an even length.
        if (info.Length % 2 != 0) info.WriteByte(0);

        var file = new MemoryStream();
        file.Write(Encoding.ASCII.GetBytes("8BPS"));
        // Version 1 for PSD, 2 for PSB.
        Int16(file, Psb ? 2 : 1);
        file.Write(new byte[6]);
        // Three channels, then height, width, depth 8 and colour mode 3.
        Int16(file, 3); Int32(file, Height); Int32(file, Width); Int16(file, 8); Int16(file, 3);
        // Empty colour-mode data and image-resource sections.
        Int32(file, 0); Int32(file, 0);
        // The layer and mask section spans the layer-info length field, the layer info itself and
        // the 4-byte global mask length written after it.
        Length(file, (Psb ? 8 : 4) + (int)info.Length + 4);
        Length(file, (int)info.Length);
        info.WriteTo(file);
        Int32(file, 0);
        // Merged image: compression 0 followed by three zero-filled planes.
        Int16(file, 0);
        file.Write(new byte[Width * Height * 3]);
        return file.ToArray();
    }

    private byte[] Encode(Layer layer, byte[] plane)
    {
        int width = layer.Right - layer.Left, height = layer.Bottom - layer.Top;
        switch (layer.Compression)
        {
            case 1: return PackBits(plane, width, height, Psb);
            case 2:
                var zipped = new MemoryStream();
                // leaveOpen is true so that zipped can still be read after disposing the zlib
                // stream, which flushes its final block.
                using (var zlib = new ZLibStream(zipped, CompressionLevel.Optimal, true)) zlib.Write(plane);
                return zipped.ToArray();
            default: return plane;
        }
    }

    /// <summary>Row byte counts, then each row as repeat runs of equal bytes and literal runs.</summary>
    public static byte[] PackBits(byte[] plane, int width, int height, bool psb)
    {
        var table = new MemoryStream();
        var rows = new MemoryStream();
        for (int y = 0; y < height; y++)
        {
            var row = new MemoryStream();
            int x = 0;
            while (x < width)
            {
                // Runs stop at the end of the row and at 128 bytes, the longest run a header can
                // express.
                int run = 1;
                while (x + run < width && run < 128 && plane[y * width + x + run] == plane[y * width + x]) run++;
                if (run > 1)
                {
                    // The repeat header is 257 - run, which as a signed byte is 1 - run: a run of
                    // 3 gives 254.
                    row.WriteByte((byte)(257 - run));
                    row.WriteByte(plane[y * width + x]);
                }
                else
                {
                    // Header 0 is a literal run of one byte.
                    row.WriteByte(0);
                    row.WriteByte(plane[y * width + x]);
                }
                x += run;
            }
            // Each row's byte count goes into the table, 2 bytes wide in PSD and 4 in PSB, and all
            // counts come before all rows. Example: the row 5,5,5,9 encodes as 254,5,0,9 with a
            // count of 4.
            if (psb) Int32(table, (int)row.Length); else Int16(table, (int)row.Length);
            row.WriteTo(rows);
        }
        rows.WriteTo(table);
        return table.ToArray();
    }

    private void Length(Stream s, int value)
    {
        // PSB lengths are 8 bytes wide; their upper 4 bytes are written as zero.
        if (Psb) Int32(s, 0);
        Int32(s, value);
    }

    public static byte[] BigEndian(int value)
    {
        // Big-endian: most significant byte first.
        return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    private static void Int32(Stream s, int value) => s.Write(BigEndian(value));

    private static void Int16(Stream s, int value)
    {
        s.WriteByte((byte)(value >> 8));
        s.WriteByte((byte)value);
    }
}
