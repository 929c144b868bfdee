/*
 * Reads one layered document from a stream and returns either a filled document with its non-fatal
 * issues or a failed result carrying one fatal issue. Read checks the source, copies a
 * non-seekable stream into memory under the byte cap, and peeks the version so the binary reader
 * knows whether IsPsb applies. It then parses the header and layer records, builds one node per
 * raw layer, checks the channel layout and builds the tree and draw order. Next it optionally
 * decodes pixels and optionally drops hidden layers. Whole-file errors are thrown and turned into
 * one fatal result. Per-layer pixel errors only degrade that layer and add an issue to the shared
 * list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UiWorkbench.PsdReader
{
    public sealed class PsdDocumentReader : IUiPsdDocumentReader
    {
        /// <summary>
        /// A null options object is replaced by defaults before anything else, so every later
        /// branch can read options. Anything thrown inside the try comes back as a failed result
        /// instead of escaping to the caller.
        /// </summary>
        public UiPsdReadResult Read(Stream source, UiPsdReadOptions options)
        {
            if (options == null)
            {
                options = UiPsdReadOptions.Default();
            }

            if (source == null)
            {
                return UiPsdReadResult.Fail(UiPsdIssueCode.EmptySource, "\u6ca1\u6709\u53ef\u8bfb\u53d6\u7684\u6570\u636e\u6e90\u3002", "Source stream is null.");
            }

            if (!source.CanRead)
            {
                return UiPsdReadResult.Fail(UiPsdIssueCode.EmptySource, "\u6570\u636e\u6e90\u4e0d\u53ef\u8bfb\u53d6\u3002", "Source stream is not readable.");
            }

            List<UiPsdIssue> issues = new List<UiPsdIssue>();
            Stopwatch stopwatch = Stopwatch.StartNew();
            long sourceBytes = 0;
            PsdBinaryReader reader = null;

            try
            {
                // A non-seekable stream cannot report its length, so it counts as 0 here and is
                // measured after the memory copy; its size cap is enforced while copying.
                sourceBytes = source.CanSeek ? source.Length : 0;
                if (sourceBytes > options.MaxSourceBytes)
                {
                    throw new PsdFormatException(UiPsdIssueCode.ResourceLimitExceeded, "Source is " + sourceBytes + " bytes, limit is " + options.MaxSourceBytes + ".");
                }

                Stream workingStream = source;
                // Set only for the memory copy made here; the caller's own stream is handed to the
                // reader with false.
                bool disposeWorkingStream = false;
                if (!source.CanSeek)
                {
                    workingStream = CopyToMemory(source, options.MaxSourceBytes);
                    disposeWorkingStream = true;
                    sourceBytes = workingStream.Length;
                }

                // 26 is the size of the fixed header that PsdHeaderParser reads, so anything
                // shorter cannot hold even the version field peeked next.
                if (workingStream.Length < 26)
                {
                    throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "File is smaller than the 26 byte header.");
                }

                // Peek the version so the reader knows PSB vs PSD while parsing the header.
                workingStream.Position = 0;
                // The peek restores the position it found, and the explicit reset that follows
                // puts the header parser back at byte 0 either way.
                bool isPsb = PeekIsPsb(workingStream);
                workingStream.Position = 0;
                reader = new PsdBinaryReader(workingStream, isPsb, disposeWorkingStream);

                PsdFileHeader header = PsdHeaderParser.Parse(reader, options);
                // Taken from the reader, so the diagnostics report the length the parser actually
                // worked on.
                sourceBytes = reader.Length;

                PsdLayerSection rawSection;
                // A section shorter than 4 bytes (8 when IsPsb) is not parsed; an empty section is
                // made instead, with both offsets at the current position and no layers.
                if (header.LayerAndMaskInfoLength >= (header.IsPsb ? 8 : 4))
                {
                    rawSection = PsdLayerRecordParser.Parse(reader, header, options);
                }
                else
                {
                    rawSection = new PsdLayerSection();
                    rawSection.Layers = new List<PsdRawLayer>();
                    rawSection.ChannelDataStart = reader.Position;
                    rawSection.LayerInfoEnd = reader.Position;
                }

                // nodes stays index-aligned with rawSection.Layers, and the pixel loops below rely
                // on nodes[i] belonging to Layers[i].
                List<UiPsdLayer> nodes = new List<UiPsdLayer>(rawSection.Layers.Count);
                for (int i = 0; i < rawSection.Layers.Count; i++)
                {
                    nodes.Add(PsdCapabilities.CreateLayer(rawSection.Layers[i], options, issues));
                }

                // A bad layout fails the whole file rather than single layers, because every
                // layer's channels would be read the same way.
                if (rawSection.Layers.Count > 0 && !ChannelLayoutIsValid(rawSection, header))
                {
                    throw new PsdFormatException(
                        UiPsdIssueCode.InvalidChannelData,
                        "Layer channel layout does not match a " + header.ChannelCount + " channel RGB document.");
                }

                PsdLayerTreeBuilder.BuildResult tree = PsdLayerTreeBuilder.Build(rawSection.Layers, nodes, options, issues);
                List<UiPsdLayer> roots = tree.Roots;
                List<UiPsdLayer> drawOrder = tree.DrawOrder;
                long decodedBytes = 0;
                int decodedCount = 0;
                int degradedCount = 0;

                // The first pass counts every rasterable layer as decoded in advance, and the
                // second pass moves each failure back. For example, three rasterable layers with
                // one failure end at 2 decoded and 1 more degraded.
                if (options.ReadLayerPixels)
                {
                    for (int i = 0; i < rawSection.Layers.Count; i++)
                    {
                        UiPsdLayer node = nodes[i];
                        if (node.Capability.CanRaster)
                        {
                            decodedCount++;
                        }
                        else if (node.Capability.Status == UiPsdLayerStatus.Degraded)
                        {
                            degradedCount++;
                        }
                    }

                    // Layers are decoded in record order and share one decodedBytes total, so an
                    // early large layer can use up the budget and make later layers fail the total
                    // limit.
                    for (int i = 0; i < rawSection.Layers.Count; i++)
                    {
                        PsdRawLayer raw = rawSection.Layers[i];
                        UiPsdLayer node = nodes[i];
                        if (!node.Capability.CanRaster)
                        {
                            continue;
                        }

                        DecodeLayerPixels(reader, header, raw, node, options, issues, ref decodedBytes);
                        // DecodeLayerPixels clears Raster on every failure, so a null here is the
                        // sign that this layer was degraded after being counted as decoded.
                        if (node.Raster == null)
                        {
                            decodedCount--;
                            degradedCount++;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        if (nodes[i].Capability.CanRaster)
                        {
                            decodedCount++;
                        }
                        else if (nodes[i].Capability.Status == UiPsdLayerStatus.Degraded)
                        {
                            degradedCount++;
                        }
                    }
                }

                // Filtering runs after decoding, so hidden layers are still decoded and included
                // in the counts and in LayerCount. The draw order is rebuilt because the tree
                // builder's list still holds the removed nodes.
                if (!options.IncludeHiddenLayers)
                {
                    roots = FilterHidden(roots);
                    drawOrder = BuildDrawOrder(roots);
                }

                UiPsdDocument document = new UiPsdDocument
                {
                    Format = header.Format,
                    Width = header.Width,
                    Height = header.Height,
                    BitDepth = header.BitDepth,
                    ColorMode = header.ColorMode,
                    RootLayers = roots,
                    LayersInDrawOrder = drawOrder,
                    Issues = issues,
                    Diagnostics = new UiPsdReadDiagnostics
                    {
                        SourceBytes = sourceBytes,
                        ElapsedMilliseconds = stopwatch.Elapsed.TotalMilliseconds,
                        DecodedPixelBytes = decodedBytes,
                        LayerCount = nodes.Count,
                        SupportedLayerCount = decodedCount,
                        DegradedLayerCount = degradedCount,
                        PixelsRequested = options.ReadLayerPixels
                    }
                };

                // Stamped last so every issue gets the path, including the ones added during node
                // creation and decoding.
                for (int i = 0; i < issues.Count; i++)
                {
                    issues[i].SourcePath = options.SourcePath;
                }

                return UiPsdReadResult.Ok(document, issues);
            }
            catch (PsdFormatException formatError)
            {
                // Only the fatal issue is returned, so issues gathered before the throw are
                // dropped. The code picks the user message, and the exception text becomes the
                // technical detail.
                UiPsdIssue issue = UiPsdIssue.Fatal(formatError.Code, ToUserMessage(formatError.Code), formatError.Message);
                issue.SourcePath = options.SourcePath;
                return UiPsdReadResult.Fail(issue);
            }
            catch (IOException ioError)
            {
                UiPsdIssue issue = UiPsdIssue.Fatal(UiPsdIssueCode.IoFailure, "\u8bfb\u53d6\u6587\u4ef6\u65f6\u53d1\u751f IO \u9519\u8bef\u3002", ioError.Message);
                issue.SourcePath = options.SourcePath;
                return UiPsdReadResult.Fail(issue);
            }
            catch (OutOfMemoryException memoryError)
            {
                UiPsdIssue issue = UiPsdIssue.Fatal(UiPsdIssueCode.ResourceLimitExceeded, "\u89e3\u7801\u6240\u9700\u5185\u5b58\u8d85\u51fa\u9650\u5236\u3002", memoryError.Message);
                issue.SourcePath = options.SourcePath;
                return UiPsdReadResult.Fail(issue);
            }
            catch (Exception ex)
            {
                // ex.ToString() keeps the exception type and stack trace in the technical detail.
                UiPsdIssue issue = UiPsdIssue.Fatal(UiPsdIssueCode.UnexpectedInternalError, "\u8bfb\u53d6\u5668\u5185\u90e8\u9519\u8bef\u3002", ex.ToString());
                issue.SourcePath = options.SourcePath;
                return UiPsdReadResult.Fail(issue);
            }
            finally
            {
                // Runs on success and on every caught failure, so the reader is released whichever
                // path returned.
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks the path, its existence and its size before opening, so an oversized file fails
        /// without being read. It writes the path into the given options object, which changes the
        /// caller's instance when one is passed. FileShare.ReadWrite lets other processes keep the
        /// file open for writing while it is read.
        /// </summary>
        public static UiPsdReadResult ReadFile(string path, UiPsdReadOptions options)
        {
            if (string.IsNullOrEmpty(path))
            {
                return UiPsdReadResult.Fail(UiPsdIssueCode.EmptySource, "\u6587\u4ef6\u8def\u5f84\u4e3a\u7a7a\u3002", "Path is null or empty.");
            }

            if (!File.Exists(path))
            {
                return UiPsdReadResult.Fail(UiPsdIssueCode.EmptySource, "\u6587\u4ef6\u4e0d\u5b58\u5728\u3002", "File not found: " + path);
            }

            if (options == null)
            {
                options = UiPsdReadOptions.Default();
            }

            options.SourcePath = path;

            FileInfo info = new FileInfo(path);
            if (info.Length > options.MaxSourceBytes)
            {
                return UiPsdReadResult.Fail(
                    UiPsdIssueCode.ResourceLimitExceeded,
                    "\u6e90\u6587\u4ef6\u8d85\u8fc7\u5927\u5c0f\u4e0a\u9650\u3002",
                    "File is " + info.Length + " bytes, limit is " + options.MaxSourceBytes + ".");
            }

            PsdDocumentReader reader = new PsdDocumentReader();
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return reader.Read(stream, options);
            }
        }

        /// <summary>
        /// Two rules must both hold. Every layer has all of channels 0, 1 and 2 or none of them,
        /// and at least one layer has them. For example, layers {0,1,2,-1} and {-1} pass, a layer
        /// with only {0,1} fails, and layers that all lack 0, 1 and 2 fail.
        /// </summary>
        private static bool ChannelLayoutIsValid(PsdLayerSection section, PsdFileHeader header)
        {
            bool[] has = new bool[4];
            for (int i = 0; i < section.Layers.Count; i++)
            {
                PsdRawLayer layer = section.Layers[i];
                for (int c = 0; c < layer.Channels.Count; c++)
                {
                    short id = layer.Channels[c].Id;
                    if (id == 0) has[0] = true;
                    else if (id == 1) has[1] = true;
                    else if (id == 2) has[2] = true;
                    else if (id == -1) has[3] = true;
                }
            }

            // Per-layer check: r, g and b must all be equal, meaning all present or all absent.
            for (int i = 0; i < section.Layers.Count; i++)
            {
                PsdRawLayer layer = section.Layers[i];
                bool r = false, g = false, b = false;
                for (int c = 0; c < layer.Channels.Count; c++)
                {
                    short id = layer.Channels[c].Id;
                    if (id == 0) r = true;
                    else if (id == 1) g = true;
                    else if (id == 2) b = true;
                }

                if (r != g || g != b)
                {
                    return false;
                }
            }

            return has[0] && has[1] && has[2];
        }

        /// <summary>
        /// Decodes one layer using node.Bounds, not the raw edges. Failures stay inside this layer:
        /// the raster is cleared, the capability becomes Degraded and a layer issue is added. The
        /// resource-limit code is kept, and any other code, including LayerEmptyBounds, is reported
        /// as LayerDecodeFailed.
        /// </summary>
        private static void DecodeLayerPixels(
            PsdBinaryReader reader,
            PsdFileHeader header,
            PsdRawLayer raw,
            UiPsdLayer node,
            UiPsdReadOptions options,
            List<UiPsdIssue> issues,
            ref long decodedBytes)
        {
            int width = node.Bounds.Width;
            int height = node.Bounds.Height;

            try
            {
                if (width <= 0 || height <= 0)
                {
                    throw new PsdFormatException(UiPsdIssueCode.LayerEmptyBounds, "Empty bounds.");
                }

                PsdRawChannel ch0 = FindChannel(raw, 0);
                PsdRawChannel ch1 = FindChannel(raw, 1);
                PsdRawChannel ch2 = FindChannel(raw, 2);
                PsdRawChannel chAlpha = FindChannel(raw, -1);

                if (ch0 == null || ch1 == null || ch2 == null)
                {
                    throw new PsdFormatException(
                        UiPsdIssueCode.LayerDecodeFailed,
                        "Missing RGB channel data (r=" + (ch0 != null) + ", g=" + (ch1 != null) + ", b=" + (ch2 != null) + ").");
                }

                // Each Decode call adds width*height to decodedBytes before decoding, so a 100x50
                // layer with alpha adds 4 x 5000 = 20000. Bytes counted for channels decoded
                // before a later failure stay counted.
                byte[] r = PsdChannelDecoder.Decode(reader, ch0, width, height, header.IsPsb, options.MaxLayerDecodedBytes, ref decodedBytes, options.MaxDecodedPixelBytes);
                byte[] g = PsdChannelDecoder.Decode(reader, ch1, width, height, header.IsPsb, options.MaxLayerDecodedBytes, ref decodedBytes, options.MaxDecodedPixelBytes);
                byte[] b = PsdChannelDecoder.Decode(reader, ch2, width, height, header.IsPsb, options.MaxLayerDecodedBytes, ref decodedBytes, options.MaxDecodedPixelBytes);
                // Alpha is optional; without channel -1 the composer receives null.
                byte[] alpha = chAlpha != null
                    ? PsdChannelDecoder.Decode(reader, chAlpha, width, height, header.IsPsb, options.MaxLayerDecodedBytes, ref decodedBytes, options.MaxDecodedPixelBytes)
                    : null;

                node.Raster = PsdRasterComposer.Compose(r, g, b, alpha, width, height);
            }
            catch (PsdFormatException pixelError)
            {
                UiPsdIssueCode code = pixelError.Code == UiPsdIssueCode.LayerResourceLimitExceeded
                    ? UiPsdIssueCode.LayerResourceLimitExceeded
                    : UiPsdIssueCode.LayerDecodeFailed;
                node.Raster = null;
                node.Capability = UiPsdLayerCapability.Degraded(code, pixelError.Message);
                issues.Add(UiPsdIssue.ForLayer(code, node.LayerId, node.Name, PsdCapabilities.UserMessage(code), pixelError.Message));
            }
            catch (Exception ex)
            {
                node.Raster = null;
                node.Capability = UiPsdLayerCapability.Degraded(UiPsdIssueCode.LayerDecodeFailed, ex.Message);
                issues.Add(UiPsdIssue.ForLayer(UiPsdIssueCode.LayerDecodeFailed, node.LayerId, node.Name, PsdCapabilities.UserMessage(UiPsdIssueCode.LayerDecodeFailed), ex.Message));
            }
        }

        /// <summary>
        /// Returns the first channel with a matching id, or null when the layer has none.
        /// </summary>
        private static PsdRawChannel FindChannel(PsdRawLayer raw, short id)
        {
            for (int i = 0; i < raw.Channels.Count; i++)
            {
                if (raw.Channels[i].Id == id)
                {
                    return raw.Channels[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A node that is not EffectiveVisible is dropped together with its whole subtree, because
        /// its children are never visited. Kept nodes are changed in place: MutableChildren and
        /// Children both get the same filtered list.
        /// </summary>
        private static List<UiPsdLayer> FilterHidden(List<UiPsdLayer> nodes)
        {
            List<UiPsdLayer> result = new List<UiPsdLayer>(nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
            {
                UiPsdLayer node = nodes[i];
                if (!node.EffectiveVisible)
                {
                    continue;
                }

                if (node.MutableChildren != null && node.MutableChildren.Count > 0)
                {
                    List<UiPsdLayer> filtered = FilterHidden(node.MutableChildren);
                    node.MutableChildren = filtered;
                    node.Children = filtered;
                }

                result.Add(node);
            }

            return result;
        }

        /// <summary>
        /// Roots are walked last to first, and each subtree emits its children last to first before
        /// the node itself. For example, roots [A, B] where B has [B1, B2] give B2, B1, B, A.
        /// DrawOrder is then set to each node's index in this list.
        /// </summary>
        private static List<UiPsdLayer> BuildDrawOrder(List<UiPsdLayer> roots)
        {
            List<UiPsdLayer> list = new List<UiPsdLayer>();
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                AppendDrawOrder(roots[i], list);
            }

            for (int i = 0; i < list.Count; i++)
            {
                list[i].DrawOrder = i;
            }

            return list;
        }

        private static void AppendDrawOrder(UiPsdLayer node, List<UiPsdLayer> output)
        {
            if (node.MutableChildren != null)
            {
                for (int i = node.MutableChildren.Count - 1; i >= 0; i--)
                {
                    AppendDrawOrder(node.MutableChildren[i], output);
                }
            }

            output.Add(node);
        }

        /// <summary>
        /// Reads the big-endian 16-bit value at bytes 4 and 5 and puts the stream back where it
        /// was. For example, bytes 00 02 give 2, which means IsPsb. A stream too short to reach
        /// those bytes counts as not IsPsb.
        /// </summary>
        private static bool PeekIsPsb(Stream stream)
        {
            long start = stream.Position;
            stream.Position = 4;
            int hi = stream.ReadByte();
            int lo = stream.ReadByte();
            stream.Position = start;
            if (hi < 0 || lo < 0)
            {
                return false;
            }

            return ((hi << 8) | lo) == 2;
        }

        /// <summary>
        /// Copies in 64 KiB chunks and checks the running total before writing each chunk. For
        /// example, with a cap of 100000, the second 65536-byte read makes 131072 and throws. The
        /// copy is rewound so parsing starts at byte 0.
        /// </summary>
        private static Stream CopyToMemory(Stream source, long maxBytes)
        {
            MemoryStream memory = new MemoryStream();
            byte[] buffer = new byte[65536];
            long totalRead = 0;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                totalRead += read;
                if (totalRead > maxBytes)
                {
                    throw new PsdFormatException(UiPsdIssueCode.ResourceLimitExceeded, "Source exceeds " + maxBytes + " bytes.");
                }

                memory.Write(buffer, 0, read);
            }

            memory.Position = 0;
            return memory;
        }

        /// <summary>
        /// Maps whole-file codes to user-facing text; any code not listed gets the generic failure
        /// message.
        /// </summary>
        private static string ToUserMessage(UiPsdIssueCode code)
        {
            switch (code)
            {
                case UiPsdIssueCode.InvalidSignature:
                    return "\u4e0d\u662f\u6709\u6548\u7684 PSD/PSB \u6587\u4ef6\uff08\u6587\u4ef6\u5934\u7b7e\u540d\u4e0d\u5339\u914d\uff09\u3002";
                case UiPsdIssueCode.UnsupportedFormatVersion:
                    return "\u4e0d\u652f\u6301\u7684 PSD/PSB \u7248\u672c\u3002";
                case UiPsdIssueCode.TruncatedOrCorruptFile:
                    return "\u6587\u4ef6\u5df2\u635f\u574f\u6216\u88ab\u622a\u65ad\u3002";
                case UiPsdIssueCode.ResourceLimitExceeded:
                    return "\u6587\u4ef6\u8d85\u51fa\u8bfb\u53d6\u4e0a\u9650\uff08\u5c3a\u5bf8 / \u56fe\u5c42\u6570 / \u5b57\u8282\u6570\uff09\u3002";
                case UiPsdIssueCode.UnsupportedDocumentFormat:
                    return "\u6587\u6863\u5168\u5c40\u683c\u5f0f\u4e0d\u53d7\u652f\u6301\uff08\u4ec5\u652f\u6301 8-bit RGB\uff09\u3002";
                case UiPsdIssueCode.UnsupportedBitDepth:
                    return "\u4e0d\u652f\u6301\u7684\u4f4d\u6df1\uff08\u4ec5\u652f\u6301 8-bit\uff09\u3002";
                case UiPsdIssueCode.InvalidChannelData:
                    return "\u901a\u9053\u6570\u636e\u975e\u6cd5\u6216\u4e0e\u6587\u6863\u4e0d\u5339\u914d\u3002";
                case UiPsdIssueCode.EmptySource:
                    return "\u6570\u636e\u6e90\u4e3a\u7a7a\u6216\u4e0d\u53ef\u8bfb\u3002";
                case UiPsdIssueCode.IoFailure:
                    return "\u8bfb\u53d6\u6587\u4ef6\u65f6\u53d1\u751f IO \u9519\u8bef\u3002";
                default:
                    return "\u6587\u6863\u8bfb\u53d6\u5931\u8d25\u3002";
            }
        }
    }
}
