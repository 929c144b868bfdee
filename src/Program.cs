/*
 * Reads a PSD or PSB file through PsdDocumentReader, writes each distinct non-text layer raster
 * once as a PNG into an empty output directory, then writes document.json describing the layer
 * tree, text styles and reported issues. Main walks the layer tree depth first with a local Export
 * function, which shares three collections across the whole walk: the file names already taken, a
 * map from exact content hash to file name, and the list of written rasters with their perceptual
 * hashes. A raster reuses an earlier file when its exact hash was already seen. It also reuses one
 * when a written raster is within one bit of its perceptual hash and passes IsNearDuplicate.
 * Otherwise WritePng encodes it by hand under a name built by SanitizeFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UiWorkbench.PsdReader;

internal class Program
{
    /// <summary>
    /// Exit codes are 2 for a wrong argument count and 1 for any exception, including a failed read
    /// or a non-empty output directory. On success it returns 0 and prints the number of PNGs
    /// actually written; reused images do not raise that count.
    /// </summary>
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("用法：Reader <PSD/PSB 文件> <空输出目录>");
            return 2;
        }
        try
        {
            // The directory is created if absent and must then hold no entries, so the name
            // choices below, which start from an empty usedNames set, cannot collide with files
            // already on disk.
            string output = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(output);
            if (Directory.EnumerateFileSystemEntries(output).Any())
            {
                throw new Exception("输出目录必须为空。");
            }
            UiPsdReadResult result = PsdDocumentReader.ReadFile(args[0], UiPsdReadOptions.Default());
            if (!result.Success)
            {
                throw new Exception(result.ErrorMessage);
            }
            int imageCount = 0;
            // Names are compared ignoring case, so Icon.png and icon.png count as the same name
            // and stay distinct on file systems that ignore case.
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Keys are the SHA-256 hex of width, height and RGBA bytes. Near-duplicate hits are
            // recorded here too, so later identical content skips the perceptual search.
            var canonicalByHash = new Dictionary<string, string>(StringComparer.Ordinal);
            var nearCandidates = new List<(UiPsdRaster Raster, ulong Hash, string FileName)>();

            // Runs recursively through Select over the children, so layers are named and
            // deduplicated in document order with parents before children. An earlier layer always
            // gets the plain name.
            object Export(UiPsdLayer layer)
            {
                string fileName = null;
                // Text layers are never exported as images even when they carry a raster. Their
                // Image field stays null, as it does for any layer without a raster.
                if (layer.Raster != null && layer.Text == null)
                {
                    // Width and height are hashed with the pixels, so a 2x8 raster and a 4x4
                    // raster with the same bytes get different keys.
                    string hash = Convert.ToHexString(SHA256.HashData(
                        BitConverter.GetBytes(layer.Raster.Width)
                            .Concat(BitConverter.GetBytes(layer.Raster.Height))
                            .Concat(layer.Raster.Rgba32 ?? Array.Empty<byte>())
                            .ToArray()));
                    if (!canonicalByHash.TryGetValue(hash, out fileName))
                    {
                        ulong perceptual = PerceptualHash(layer.Raster);
                        // When nothing matches, FirstOrDefault on a value tuple yields a default
                        // tuple whose FileName is null, which the next check tests. The cheap
                        // Hamming filter runs before the costlier sampled comparison.
                        var near = nearCandidates.FirstOrDefault(c =>
                            HammingDistance(c.Hash, perceptual) <= 1 && IsNearDuplicate(c.Raster, layer.Raster));
                        if (near.FileName != null)
                        {
                            fileName = near.FileName;
                        }
                    }
                    if (fileName == null)
                    {
                        string baseName = SanitizeFileName(layer.Name);
                        fileName = baseName + ".png";
                        // Example: two layers named Button with ids 5 and 9 give Button.png and
                        // Button_9.png. If Button_9.png were also taken, the loop would try
                        // Button_9_2.png, then Button_9_3.png, until Add succeeds.
                        if (!usedNames.Add(fileName))
                        {
                            fileName = baseName + "_" + layer.LayerId + ".png";
                            int suffix = 2;
                            while (!usedNames.Add(fileName))
                            {
                                fileName = baseName + "_" + layer.LayerId + "_" + suffix++ + ".png";
                            }
                        }
                        canonicalByHash.Add(hash, fileName);
                        WritePng(Path.Combine(output, fileName), layer.Raster);
                        nearCandidates.Add((layer.Raster, PerceptualHash(layer.Raster), fileName));
                        imageCount++;
                    }
                    else
                    {
                        // Reached only for a near-duplicate hit; the exact hash now points at the
                        // reused file.
                        canonicalByHash[hash] = fileName;
                    }
                }
                return new
                {
                    Id = layer.LayerId,
                    Name = layer.Name,
                    Kind = layer.Kind.ToString(),
                    Visible = layer.Visible,
                    Opacity = layer.EffectiveOpacity,
                    Image = fileName,
                    Bounds = new
                    {
                        Left = layer.Bounds.Left,
                        Top = layer.Bounds.Top,
                        Width = layer.Bounds.Width,
                        Height = layer.Bounds.Height
                    },
                    Text = layer.Text == null ? null : new
                    {
                        Content = layer.Text.Content,
                        Font = layer.Text.FontPostScriptName,
                        Size = layer.Text.FontSize,
                        Red = layer.Text.Red,
                        Green = layer.Text.Green,
                        Blue = layer.Text.Blue,
                        Alpha = layer.Text.Alpha,
                        Alignment = layer.Text.Alignment.ToString()
                    },
                    Children = layer.Children == null
                        ? Array.Empty<object>()
                        : layer.Children.Select(Export).ToArray()
                };
            }

            // ToArray runs Export eagerly, so every PNG is on disk before document.json is
            // written.
            var document = new
            {
                Width = result.Document.Width,
                Height = result.Document.Height,
                Layers = result.Document.RootLayers.Select(Export).ToArray(),
                Issues = result.Issues.Select(i => new
                {
                    Code = i.Code.ToString(),
                    Layer = i.LayerName,
                    Message = i.Message
                }).ToArray()
            };
            File.WriteAllText(Path.Combine(output, "document.json"), JsonSerializer.Serialize(document));
            Console.WriteLine("完成：" + imageCount + " 张图片");
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    /// <summary>
    /// Encodes the raster as an 8-bit RGBA PNG made of the signature, IHDR, one zlib-compressed
    /// IDAT holding every row, and IEND. Rgba32 must hold at least Width*Height*4 bytes in row
    /// order.
    /// </summary>
    internal static void WritePng(string path, UiPsdRaster raster)
    {
        using (FileStream file = File.Create(path))
        {
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteInt32BigEndian(header, 0, raster.Width);
            WriteInt32BigEndian(header, 4, raster.Height);
            // Bit depth 8 and colour type 6, which is truecolour with alpha. The last three header
            // bytes stay zero, selecting the standard compression and filter methods and no
            // interlacing.
            header[8] = 8;
            header[9] = 6;
            WriteChunk(file, "IHDR", header);
            using (var compressed = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream alive after the zlib stream is disposed. That
                // dispose must happen first, because it flushes the final compressed block and
                // checksum before ToArray reads the buffer.
                using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                {
                    int stride = raster.Width * 4;
                    for (int y = 0; y < raster.Height; y++)
                    {
                        // Each scanline begins with filter type 0, so the row's bytes follow
                        // unfiltered; a 3-pixel row is 1 + 12 bytes.
                        zlib.WriteByte(0);
                        zlib.Write(raster.Rgba32, y * stride, stride);
                    }
                }
                WriteChunk(file, "IDAT", compressed.ToArray());
                WriteChunk(file, "IEND", Array.Empty<byte>());
            }
        }
    }

    /// <summary>
    /// Replaces characters invalid on the current platform plus the Windows-reserved set listed
    /// here, so a name comes out the same on any operating system. Example: " a/b. " becomes "a_b":
    /// the slash is replaced, Trim drops the outer spaces and TrimEnd drops the trailing dot. A
    /// null, blank or all-dot name falls back to a fixed default.
    /// </summary>
    internal static string SanitizeFileName(string value)
    {
        HashSet<char> invalid = Path.GetInvalidFileNameChars()
            .Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' })
            .ToHashSet();
        string cleaned = new string((value ?? string.Empty)
            .Select(c => invalid.Contains(c) ? '_' : c)
            .ToArray()).Trim().TrimEnd('.');
        if (!string.IsNullOrWhiteSpace(cleaned))
        {
            return cleaned;
        }
        return "图层";
    }

    /// <summary>
    /// Builds a 64-bit average hash over an 8x8 grid. Each cell's mean grey level is taken over
    /// pixels whose alpha exceeds 8, and bit i is set when cell i is at least the mean of the
    /// non-empty cells. Empty cells never set a bit. A missing, zero-sized or fully transparent
    /// raster returns 0.
    /// </summary>
    internal static ulong PerceptualHash(UiPsdRaster raster)
    {
        if (raster?.Rgba32 == null || raster.Width <= 0 || raster.Height <= 0)
        {
            return 0;
        }
        double[] sums = new double[64];
        int[] counts = new int[64];
        for (int y = 0; y < raster.Height; y++)
        {
            for (int x = 0; x < raster.Width; x++)
            {
                int p = (y * raster.Width + x) * 4;
                if (raster.Rgba32[p + 3] > 8)
                {
                    // Example for a 100x50 raster: pixel (99, 49) gives row 49*8/50 = 7 and column
                    // 99*8/100 = 7, so cell 63.
                    int cell = y * 8 / raster.Height * 8 + x * 8 / raster.Width;
                    sums[cell] += (raster.Rgba32[p] + raster.Rgba32[p + 1] + raster.Rgba32[p + 2]) / 3d;
                    counts[cell]++;
                }
            }
        }
        double total = 0;
        int filled = 0;
        for (int i = 0; i < 64; i++)
        {
            if (counts[i] > 0)
            {
                sums[i] /= counts[i];
                total += sums[i];
                filled++;
            }
        }
        if (filled == 0)
        {
            return 0;
        }
        double mean = total / filled;
        ulong bits = 0;
        for (int i = 0; i < 64; i++)
        {
            if (counts[i] > 0 && sums[i] >= mean)
            {
                bits |= 1UL << i;
            }
        }
        return bits;
    }

    /// <summary>
    /// Clears the lowest set bit on each pass, so the loop runs once per differing bit; for a XOR b
    /// = 0b1010 it returns 2.
    /// </summary>
    internal static int HammingDistance(ulong a, ulong b)
    {
        ulong diff = a ^ b;
        int count = 0;
        while (diff != 0)
        {
            diff &= diff - 1;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Compares two rasters of any size on a 32x32 grid of bilinear samples. First, their aspect
    /// ratios may differ by at most a factor of two; 100x50 against 60x50 gives 2.0 / 1.2 ≈ 1.67,
    /// which passes. At least 98% of samples opaque in either raster must be opaque in both. Mean
    /// alpha difference over all 1024 samples must be at most 2% of 255, and mean channel
    /// difference over the covered samples at most 2.5%.
    /// </summary>
    internal static bool IsNearDuplicate(UiPsdRaster a, UiPsdRaster b)
    {
        if (a == null || b == null || a.Width <= 0 || a.Height <= 0 || b.Width <= 0 || b.Height <= 0)
        {
            return false;
        }
        double ratioA = (double)a.Width / a.Height;
        double ratioB = (double)b.Width / b.Height;
        if (Math.Max(ratioA, ratioB) / Math.Min(ratioA, ratioB) > 2)
        {
            return false;
        }
        int shared = 0;
        int covered = 0;
        int colorSamples = 0;
        double alphaDiff = 0;
        double colorDiff = 0;
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                double[] pa = Sample(a, x, y);
                double[] pb = Sample(b, x, y);
                bool opaqueA = pa[3] > 8;
                bool opaqueB = pb[3] > 8;
                if (opaqueA | opaqueB)
                {
                    covered++;
                }
                if (opaqueA & opaqueB)
                {
                    shared++;
                }
                alphaDiff += Math.Abs(pa[3] - pb[3]);
                if (opaqueA | opaqueB)
                {
                    colorDiff += Math.Abs(pa[0] - pb[0]) + Math.Abs(pa[1] - pb[1]) + Math.Abs(pa[2] - pb[2]);
                    colorSamples++;
                }
            }
        }
        return covered > 0 && colorSamples > 0 &&
            (double)shared / covered >= 0.98 &&
            alphaDiff / (32 * 32 * 255d) <= 0.02 &&
            colorDiff / (colorSamples * 3 * 255) <= 0.025;
    }

    /// <summary>
    /// Maps grid point 0..31 so that 0 and 31 land on the first and last pixel. Example: width 10
    /// and x = 16 give fx = 144/31 ≈ 4.65, which blends pixels 4 and 5 with weights 0.35 and 0.65.
    /// At x = 31, fx is 9, x1 clamps to 9 and tx is 0.
    /// </summary>
    internal static double[] Sample(UiPsdRaster r, int x, int y)
    {
        double fx = x * (r.Width - 1) / 31d;
        double fy = y * (r.Height - 1) / 31d;
        int x0 = (int)fx;
        int y0 = (int)fy;
        int x1 = Math.Min(x0 + 1, r.Width - 1);
        int y1 = Math.Min(y0 + 1, r.Height - 1);
        double tx = fx - x0;
        double ty = fy - y0;
        double[] result = new double[4];
        for (int row = 0; row < 2; row++)
        {
            for (int col = 0; col < 2; col++)
            {
                int px = col == 0 ? x0 : x1;
                int p = ((row == 0 ? y0 : y1) * r.Width + px) * 4;
                double weight = (col == 0 ? 1d - tx : tx) * (row == 0 ? 1d - ty : ty);
                for (int channel = 0; channel < 4; channel++)
                {
                    result[channel] += r.Rgba32[p + channel] * weight;
                }
            }
        }
        return result;
    }

    internal static void WriteInt32BigEndian(byte[] buffer, int offset, int value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    /// <summary>
    /// A chunk is the 4-byte big-endian data length, the ASCII type, the data, then a CRC-32 over
    /// the type and data but not the length.
    /// </summary>
    internal static void WriteChunk(Stream output, string type, byte[] data)
    {
        byte[] length = new byte[4];
        WriteInt32BigEndian(length, 0, data.Length);
        output.Write(length);
        byte[] typeBytes = Encoding.ASCII.GetBytes(type);
        output.Write(typeBytes);
        output.Write(data);
        uint crc = uint.MaxValue;
        foreach (byte value in typeBytes.Concat(data))
        {
            crc ^= value;
            for (int bit = 0; bit < 8; bit++)
            {
                // -(crc & 1) is all ones only when the low bit is set, so the polynomial is XORed
                // in without a branch.
                crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1u));
            }
        }
        byte[] crcBytes = new byte[4];
        WriteInt32BigEndian(crcBytes, 0, ~(int)crc);
        output.Write(crcBytes);
    }
}
