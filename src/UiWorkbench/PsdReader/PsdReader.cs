/*
 * Reads the layer-and-mask block of a layered image file into raw layer records, then turns them
 * into a layer tree and decodes pixel data. PsdLayerRecordParser.Parse reads every fixed-size
 * record and its tagged extra blocks first, and only then walks the channel data that follows the
 * records to note each channel's compression and payload span. PsdLayerTreeBuilder takes those
 * records with parallel node objects, nests them using group and divider markers, passes
 * visibility and alpha down the tree and numbers the nodes in draw order. PsdRleDecoder and
 * PsdRasterComposer are called later to unpack one channel per plane and interleave the planes
 * into RGBA.
 */
using System;
using System.Collections.Generic;

namespace UiWorkbench.PsdReader
{
    /// <summary>
    /// Stateless parser that moves the shared reader's position forward; every read is checked
    /// against the section, extra-data or reader bounds before its length is trusted.
    /// </summary>
    internal static class PsdLayerRecordParser
    {
        /// <summary>
        /// Upper bound on the channel count a record may declare; a larger count is rejected as
        /// corrupt before any channel entry is read.
        /// </summary>
        private const int MaxChannelsPerLayer = 56;

        /// <summary>
        /// Reads the length-prefixed layer info section and leaves the reader at its end, or at the
        /// end of the stream if that comes first. Records come first, then channel data in the same
        /// layer and channel order, so channel offsets are only known once every record has been
        /// read.
        /// </summary>
        public static PsdLayerSection Parse(PsdBinaryReader reader, PsdFileHeader header, UiPsdReadOptions options)
        {
            long sectionStart = reader.Position;
            long sectionLength = reader.ReadSectionLength();
            // The declared length must fit inside what the reader still holds, so sectionEnd can
            // never point past the data.
            if (sectionLength < 0 || sectionLength > reader.Remaining)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                    "Layer info length " + sectionLength + " exceeds the remaining " + reader.Remaining + " bytes.");
            }
            long sectionEnd = reader.Position + sectionLength;

            PsdLayerSection section = new PsdLayerSection();
            section.LayerInfoEnd = sectionEnd;
            // An empty section has no count field: the result has zero layers, and channel data
            // starts right where the section began.
            if (sectionLength == 0)
            {
                section.Layers = new List<PsdRawLayer>();
                section.ChannelDataStart = reader.Position;
                return section;
            }

            short rawCount = reader.ReadInt16();
            // A negative layer count is a flag, not an error: its sign marks the first alpha
            // channel as holding the merged image's transparency, and its absolute value is the
            // count.
            bool negative = rawCount < 0;
            int count = Math.Abs((int)rawCount);
            if (count > options.MaxLayerCount)
            {
                throw new PsdFormatException(UiPsdIssueCode.ResourceLimitExceeded,
                    "Layer count " + count + " exceeds the limit of " + options.MaxLayerCount + ".");
            }
            section.LayerCount = count;
            section.FirstAlphaContainsMergedTransparency = negative;

            // Capacity is capped at 1024 so that a large declared count cannot force a large
            // allocation before any record has been read.
            List<PsdRawLayer> layers = new List<PsdRawLayer>(Math.Min(count, 1024));
            for (int index = 0; index < count; index++)
            {
                // Stops a count that overstates the records when the reader has already passed the
                // section end but the stream still has bytes.
                if (reader.Position >= sectionEnd && reader.Remaining > 0)
                {
                    // Layer count field overstates what is present.
                    throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                        "Layer record " + index + " starts beyond the layer info section.");
                }
                layers.Add(ParseRecord(reader, index, header, options));
            }
            section.Layers = layers;
            // Once the records are read, the reader sits on the first channel's data, so the walk
            // below starts there.
            section.ChannelDataStart = reader.Position;

            // Channel blocks are laid end to end. For example, lengths 10, 0 and 6 starting at
            // cursor 100 give payloads at 102 (8 bytes) and 112 (4 bytes), and the cursor ends at
            // 116. A zero-length channel takes no space and does not move the cursor.
            long cursor = section.ChannelDataStart;
            long totalChannelBytes = 0;
            for (int index = 0; index < layers.Count; index++)
            {
                PsdRawLayer layer = layers[index];
                for (int channelIndex = 0; channelIndex < layer.Channels.Count; channelIndex++)
                {
                    PsdRawChannel channel = layer.Channels[channelIndex];
                    // Length must fit an int because PayloadLength is stored as one, and a non-empty
                    // block holds at least its 2-byte compression code.
                    if (channel.Length < 0 || channel.Length == 1 || channel.Length > int.MaxValue)
                    {
                        throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData, "Channel length out of range.");
                    }
                    if (channel.Length == 0)
                    {
                        continue;
                    }
                    if (cursor + channel.Length > sectionEnd)
                    {
                        throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                            "Channel data of layer " + layer.LayerId + " exceeds the layer info section.");
                    }
                    // Each channel block starts with a 2-byte compression code; the payload is the
                    // rest of the block, so its offset is cursor + 2 and its length is Length − 2.
                    reader.Seek(cursor);
                    int compressionValue = reader.ReadUInt16();
                    channel.Compression = ToCompression(compressionValue);
                    channel.PayloadOffset = cursor + 2;
                    channel.PayloadLength = (int)(channel.Length - 2);
                    cursor += channel.Length;
                    totalChannelBytes += channel.Length;
                    // The running total is counted across all layers, so many small channels still
                    // hit the same MaxSourceBytes limit as one large channel.
                    if (totalChannelBytes > options.MaxSourceBytes)
                    {
                        throw new PsdFormatException(UiPsdIssueCode.ResourceLimitExceeded, "Channel data budget exceeded.");
                    }
                }
            }
            // The seek restores the position after the channel walk, so the caller continues after
            // the whole section whatever the walk read. Clamping to the reader length keeps the
            // seek inside the stream.
            reader.Seek(Math.Min(sectionEnd, reader.Length));
            return section;
        }

        /// <summary>
        /// Maps the 2-byte compression code; any value above 3 becomes Unknown instead of throwing,
        /// so later decoding decides what to do with it.
        /// </summary>
        private static UiPsdCompression ToCompression(int value)
        {
            switch (value)
            {
                case 0: return UiPsdCompression.RawData;
                case 1: return UiPsdCompression.RleCompressed;
                case 2: return UiPsdCompression.ZipWithoutPrediction;
                case 3: return UiPsdCompression.ZipWithPrediction;
                default: return UiPsdCompression.Unknown;
            }
        }

        /// <summary>
        /// Reads one fixed-layout record: bounds, channel table, blend signature and key, opacity,
        /// clipping, flags, then the length-prefixed extra data. Channel lengths are recorded here,
        /// but their bytes are located later by Parse.
        /// </summary>
        private static PsdRawLayer ParseRecord(PsdBinaryReader reader, int index, PsdFileHeader header, UiPsdReadOptions options)
        {
            PsdRawLayer raw = new PsdRawLayer();
            raw.SourceIndex = index;
            raw.Top = reader.ReadInt32();
            raw.Left = reader.ReadInt32();
            raw.Bottom = reader.ReadInt32();
            raw.Right = reader.ReadInt32();
            // The count is read unsigned, so only the MaxChannelsPerLayer bound can fail here.
            int channelCount = reader.ReadUInt16();
            if (channelCount < 0 || channelCount > MaxChannelsPerLayer)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                    "Layer " + index + " declares " + channelCount + " channels.");
            }
            for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
            {
                PsdRawChannel channel = new PsdRawChannel();
                channel.Id = reader.ReadInt16();
                // Each channel length is checked against MaxSourceBytes on its own; the total
                // across channels is checked later, in Parse.
                long channelLength = reader.ReadSectionLength();
                if (channelLength < 0 || channelLength > options.MaxSourceBytes)
                {
                    throw new PsdFormatException(UiPsdIssueCode.ResourceLimitExceeded,
                        "Channel length " + channelLength + " exceeds the source budget.");
                }
                channel.Length = channelLength;
                raw.Channels.Add(channel);
            }
            // A wrong signature here nearly always means the previous record was misread, so
            // parsing stops instead of reading shifted fields.
            string signature = reader.ReadFourCc();
            if (!string.Equals(signature, "8BIM", StringComparison.Ordinal))
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                    "Layer " + index + " has signature '" + signature + "', expected '8BIM'.");
            }
            raw.BlendModeKey = reader.ReadFourCc();
            raw.Opacity = reader.ReadUInt8();
            raw.Clipping = reader.ReadUInt8();
            raw.Flags = reader.ReadUInt8();
            // Flag value 2 set means hidden; for example, Flags 0x0A gives Visible false and Flags
            // 0x08 gives Visible true.
            raw.Visible = (raw.Flags & 2) == 0;
            // Skips the filler byte that follows the flags.
            reader.Skip(1);

            // The extra data holds the mask, blending ranges, name and tagged blocks; its end is
            // fixed here before anything inside it is read.
            long extraDataLength = reader.ReadUInt32();
            if (extraDataLength < 0 || extraDataLength > reader.Remaining)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile,
                    "Layer " + index + " extra data length " + extraDataLength + " is invalid.");
            }
            long extraEnd = reader.Position + extraDataLength;

            ParseExtraData(reader, extraEnd, raw, options);
            // Seeking to extraEnd whatever ParseExtraData used up keeps the next record aligned,
            // even when unknown or short blocks were read only in part.
            reader.Seek(extraEnd);
            return raw;
        }

        /// <summary>
        /// Reads the parts of a record's extra data in fixed order: mask data, blending ranges,
        /// Pascal name, then tagged blocks until fewer than 12 bytes of extra data remain. Blocks
        /// are only looked at or flagged, except the few whose values are stored on the layer.
        /// </summary>
        private static void ParseExtraData(PsdBinaryReader reader, long extraEnd, PsdRawLayer layer, UiPsdReadOptions options)
        {
            // An exhausted reader means there is no mask length to read; the layer keeps its
            // defaults, including a null Name.
            if (reader.Remaining <= 0)
            {
                return;
            }
            // Layer mask data.
            long maskLength = reader.ReadUInt32();
            // A zero mask length means no mask at all, and HasLayerMask stays unset.
            if (maskLength > 0)
            {
                if (maskLength > reader.Remaining)
                {
                    throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Layer mask data length is invalid.");
                }
                long maskEnd = reader.Position + maskLength;
                layer.HasLayerMask = true;
                layer.MaskDataLength = (int)Math.Min(maskLength, int.MaxValue);
                // Flags are read only when at least 18 bytes exist: 16 for the rectangle and 1 for
                // the default colour, so the flags byte is the 18th.
                if (maskLength >= 18)
                {
                    reader.Skip(16); // top/left/bottom/right
                    reader.Skip(1);  // default color
                    layer.MaskFlags = reader.ReadUInt8();
                    // Flag value 2 marks the mask as disabled. PsdMaskInspector still reports the
                    // mask when this is set.
                    layer.MaskDisabled = (layer.MaskFlags & 2) != 0;
                }
                // Jumps past any other mask fields, such as extended rectangles, that are not read
                // here.
                reader.Seek(maskEnd);
            }
            // Blending ranges.
            long blendingLength = reader.ReadUInt32();
            if (blendingLength < 0 || blendingLength > reader.Remaining)
            {
                throw new PsdFormatException(UiPsdIssueCode.TruncatedOrCorruptFile, "Blending ranges length is invalid.");
            }
            // Blending ranges are only skipped; no blend range values are kept.
            reader.Skip(blendingLength);

            // Legacy layer name (Pascal string padded to 4).
            if (reader.Position < extraEnd)
            {
                // The legacy name pads to a multiple of 4; it is replaced later if a Unicode name
                // block is found.
                layer.Name = reader.ReadPascalString(4);
            }

            // Additional layer information blocks.
            List<string> unknownKeys = new List<string>();
            string unicodeName = null;
            // Each tagged block needs at least 12 bytes: a 4-byte signature, a 4-byte key and a
            // 4-byte length. Anything shorter at the end is left for the seek in ParseRecord.
            while (extraEnd - reader.Position >= 12 && reader.Remaining >= 12)
            {
                long blockStart = reader.Position;
                string signature = reader.ReadFourCc();
                // An unexpected signature ends the block scan without failing the layer; rewinding
                // leaves the reader where the block would have started.
                if (!string.Equals(signature, "8BIM", StringComparison.Ordinal) && !string.Equals(signature, "8B64", StringComparison.Ordinal))
                {
                    reader.Seek(blockStart);
                    break;
                }
                string key = reader.ReadFourCc();
                // Blocks signed 8B64 read their length with ReadSectionLength, the same call used
                // for the section length, instead of a plain 4-byte read.
                long dataLength = string.Equals(signature, "8B64", StringComparison.Ordinal) ? reader.ReadSectionLength() : reader.ReadUInt32();
                // A length that runs past the reader also ends the scan quietly; flags already set
                // by earlier blocks are kept.
                if (dataLength < 0 || dataLength > reader.Remaining)
                {
                    reader.Seek(blockStart);
                    break;
                }
                long dataEnd = reader.Position + dataLength;
                switch (key)
                {
                    case "lyid":
                        // The layer id is kept here; the tree builder later copies a parent's
                        // LayerId into its children's ParentLayerId.
                        if (dataLength >= 4) { layer.LayerId = reader.ReadInt32(); }
                        break;
                    case "iOpa":
                        // Only the first byte is the fill opacity; any further bytes are skipped
                        // so the position matches dataEnd.
                        if (dataLength >= 1)
                        {
                            layer.FillOpacity = reader.ReadUInt8();
                            if (dataLength > 1)
                            {
                                reader.Skip(dataLength - 1);
                            }
                        }
                        break;
                    case "lsct":
                        // Values outside 0–3 are ignored and leave SectionDividerType as it was.
                        if (dataLength >= 4)
                        {
                            int dividerType = reader.ReadInt32();
                            if (dividerType >= 0 && dividerType <= 3)
                            {
                                layer.SectionDividerType = dividerType;
                            }
                        }
                        break;
                    case "lsdk":
                        if (dataLength >= 4)
                        {
                            int dividerType = reader.ReadInt32();
                            // The second divider key fills the type only while it is still
                            // negative, so a value from an earlier lsct block wins. A later lsct
                            // block always overwrites.
                            if (layer.SectionDividerType < 0 && dividerType >= 0 && dividerType <= 3)
                            {
                                layer.SectionDividerType = dividerType;
                            }
                        }
                        break;
                    case "luni":
                        if (dataLength >= 4)
                        {
                            // The count is in UTF-16 units. Counts of 0 or above 4096 are ignored,
                            // so the legacy name stays.
                            uint count = reader.ReadUInt32();
                            if (count > 0 && count <= 4096)
                            {
                                // Reads 2 bytes per unit, but never more than the reader holds;
                                // for example, a count of 5 reads 10 bytes.
                                byte[] utf16 = reader.ReadBytes((int)Math.Min((long)count * 2, reader.Remaining));
                                unicodeName = PsdText.DecodeUnicodeBigEndian(utf16, 0, (int)count);
                            }
                        }
                        break;
                    case "lrFX":
                        if (dataLength >= 4)
                        {
                            reader.Skip(2);
                            layer.LayerEffectCount = reader.ReadUInt16();
                        }
                        break;
                    case "lfx2":
                        layer.HasObjectBasedEffects = true;
                        // No count is read for these effects, so the layer is recorded as having
                        // at least one.
                        layer.LayerEffectCount = Math.Max(layer.LayerEffectCount, 1);
                        break;
                    case "TySh":
                        layer.HasText = true;
                        // The raw text block bytes are kept whole for later parsing; a block over
                        // int.MaxValue sets HasText but keeps no bytes.
                        if (dataLength > 0 && dataLength <= int.MaxValue)
                        {
                            layer.TyShBytes = reader.ReadBytes((int)dataLength);
                        }
                        break;
                    default:
                        // The sets are checked before the ignore list, so keys in both, such as
                        // PxSD, lnk2, brst and vogk, still set their flags.
                        if (SmartObjectKeys.Contains(key))
                        {
                            layer.HasSmartObject = true;
                        }
                        else if (AdjustmentKeys.Contains(key))
                        {
                            layer.HasAdjustment = true;
                        }
                        else if (VectorKeys.Contains(key))
                        {
                            layer.HasVectorMask = true;
                        }
                        else if (FillKeys.Contains(key))
                        {
                            layer.HasFill = true;
                        }
                        else if (key == "TySh")
                        {
                            layer.HasText = true;
                        }
                        else if (!IsKnownIgnoredKey(key))
                        {
                            unknownKeys.Add(key);
                        }
                        break;
                }
                // A case that read only part of its block, or none of it, is realigned to the
                // block end; if that end is past the stream, the scan stops.
                if (reader.Position != dataEnd)
                {
                    if (dataEnd > reader.Length) break;
                    reader.Seek(dataEnd);
                }
                // Additional layer info blocks are padded to an even length.
                if ((reader.Position - blockStart & 1) != 0 && reader.Position < extraEnd)
                {
                    // A padding byte is skipped only while still inside the extra data, so the
                    // final block never moves the reader past extraEnd.
                    reader.Skip(1);
                }
            }

            // A non-empty Unicode name always replaces the legacy Pascal name.
            if (!string.IsNullOrEmpty(unicodeName))
            {
                layer.Name = unicodeName;
            }
            // Name is never left null once the extra data has been read.
            if (layer.Name == null) layer.Name = string.Empty;
            if (unknownKeys.Count > 0)
            {
                // Unknown keys end up in one comma-separated string, in the order they appeared.
                layer.UnknownAdditionalKeys = string.Join(",", unknownKeys.ToArray());
            }
        }

        /// <summary>
        /// Keys here are either handled by a case above or not needed, so they are not reported as
        /// unknown.
        /// </summary>
        private static bool IsKnownIgnoredKey(string key)
        {
            switch (key)
            {
                case "luni": case "cinf": case "lyid": case "FEid": case "FXid": case "iOpa":
                case "Alph": case "lspf": case "lsct": case "lsdk": case "lrFX": case "lfx2":
                case "TySh": case "PxSD": case "lyvr": case "lclr": case "shmd": case "fxrp":
                case "Mtrn": case "lnsr": case "FMsk": case "brst": case "Lr16": case "Mt16":
                case "Lr32": case "Layr": case "lnk2": case "knko": case "anfx": case "infx":
                case "clbl": case "artb": case "artd": case "sn2P": case "vogk":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Keys whose presence alone marks a smart object layer; their contents are not read.
        /// </summary>
        private static readonly HashSet<string> SmartObjectKeys = new HashSet<string>(StringComparer.Ordinal)
        {
            "SoLd", "SoLE", "PlLd", "PxSD", "PxSc", "lnk2", "lnk3", "lnkD", "lnkE"
        };

        /// <summary>
        /// Adjustment layer keys; note that "hue " has a trailing space because every key is four
        /// characters long.
        /// </summary>
        private static readonly HashSet<string> AdjustmentKeys = new HashSet<string>(StringComparer.Ordinal)
        {
            "levl", "curv", "brit", "blnc", "hue2", "hue ", "satn", "thrs", "nvrt",
            "post", "phfl", "mixr", "clrL", "selc", "expA", "vibA", "blwh", "grdm", "CgEd", "brst"
        };

        /// <summary>
        /// Vector mask and stroke keys that set HasVectorMask.
        /// </summary>
        private static readonly HashSet<string> VectorKeys = new HashSet<string>(StringComparer.Ordinal)
        {
            "vmsk", "vsms", "vogk", "vstk", "vscg"
        };

        /// <summary>
        /// Solid, gradient and pattern fill keys.
        /// </summary>
        private static readonly HashSet<string> FillKeys = new HashSet<string>(StringComparer.Ordinal)
        {
            "SoCo", "GdFl", "PtFl"
        };
    }

    /// <summary>
    /// Builds the hierarchy from flat records, walked from the last (topmost) to the first, since a
    /// group's folder record follows its children and their divider: a group node opens a level,
    /// a divider record closes the innermost open level, and every other node joins the innermost
    /// open group, or the roots if none is open, in front of the nodes already there.
    /// </summary>
    internal static class PsdLayerTreeBuilder
    {
        /// <summary>
        /// Roots holds the top-level nodes in record order; DrawOrder lists every placed node in
        /// the order given by DrawOrder indexes.
        /// </summary>
        internal sealed class BuildResult
        {
            public List<UiPsdLayer> Roots;
            public List<UiPsdLayer> DrawOrder;
        }

        /// <summary>
        /// nodes must run parallel to rawLayers, with one node per record at the same index.
        /// Divider nodes never get children and never join the tree.
        /// </summary>
        public static BuildResult Build(List<PsdRawLayer> rawLayers, List<UiPsdLayer> nodes, UiPsdReadOptions options, List<UiPsdIssue> issues)
        {
            List<UiPsdLayer> roots = new List<UiPsdLayer>();
            List<UiPsdLayer> groupStack = new List<UiPsdLayer>();
            for (int index = rawLayers.Count - 1; index >= 0; index--)
            {
                PsdRawLayer raw = rawLayers[index];
                UiPsdLayer node = nodes[index];

                // A divider with no open group is dropped without error.
                if (PsdCapabilities.IsFolderDivider(raw))
                {
                    // Divider closes the innermost open group; its own name is usually a placeholder.
                    if (groupStack.Count > 0)
                    {
                        UiPsdLayer group = groupStack[groupStack.Count - 1];
                        groupStack.RemoveAt(groupStack.Count - 1);
                        // The divider's name is copied to the group only when the group has no
                        // name of its own or has the "</Layer group>" placeholder name.
                        if (!string.IsNullOrEmpty(raw.Name) && (string.IsNullOrEmpty(group.Name) || group.Name == "</Layer group>"))
                        {
                            group.Name = raw.Name;
                        }
                    }
                    continue;
                }

                // Children and MutableChildren are the same list, so later adds show up through
                // both.
                node.MutableChildren = new List<UiPsdLayer>();
                node.Children = node.MutableChildren;

                if (groupStack.Count > 0)
                {
                    UiPsdLayer parent = groupStack[groupStack.Count - 1];
                    parent.MutableChildren.Insert(0, node);
                    // ParentLayerId comes from the parent's lyid value, not from its record index.
                    node.ParentLayerId = parent.LayerId;
                }
                else
                {
                    roots.Insert(0, node);
                }

                if (node.Kind == UiPsdLayerKind.Group)
                {
                    // A group past MaxGroupDepth is still placed as a child but is not pushed; the
                    // layers beneath it join the enclosing group, which flattens that level.
                    if (groupStack.Count + 1 > options.MaxGroupDepth)
                    {
                        // issues may be null; the depth limit is then applied without a report.
                        if (issues != null)
                        {
                            issues.Add(UiPsdIssue.Info(UiPsdIssueCode.GroupDepthLimitReached,
                                "图层组层级超过上限，已按平级处理", "Group '" + node.Name + "' would exceed depth " + options.MaxGroupDepth + "."));
                        }
                        continue;
                    }
                    groupStack.Add(node);
                }
            }

            for (int index = 0; index < roots.Count; index++)
            {
                // Every root starts fully visible with alpha 1, so a root's effective values are
                // just its own.
                PropagateEffective(roots[index], true, 1f);
            }

            List<UiPsdLayer> drawOrder = new List<UiPsdLayer>(nodes.Count);
            // Roots are visited last to first, and AppendDrawOrder also visits children last to
            // first, placing each child before its parent. For roots [A, G] with G's children [B,
            // C], the order is C, B, G, A, which gets indexes 0 to 3.
            for (int index = roots.Count - 1; index >= 0; index--)
            {
                AppendDrawOrder(roots[index], drawOrder);
            }
            // DrawOrder matches the position in the list, with 0 drawn first.
            for (int index = 0; index < drawOrder.Count; index++)
            {
                drawOrder[index].DrawOrder = index;
            }

            BuildResult result = new BuildResult();
            result.Roots = roots;
            result.DrawOrder = drawOrder;
            return result;
        }

        /// <summary>
        /// Hidden and faded states pass down the tree: a child is visible only if every ancestor
        /// is, and its alpha is the product of all ancestor alphas.
        /// </summary>
        private static void PropagateEffective(UiPsdLayer node, bool parentVisible, float parentAlpha)
        {
            bool ownVisible = node.Visible;
            // Own alpha is opacity times fill opacity, each clamped with Clamp01. For example,
            // opacity 0.8 and fill 0.5 under a parent with alpha 0.5 give 0.8 × 0.5 × 0.5 = 0.2.
            float ownAlpha = UiPsdGuard.Clamp01(node.Opacity) * UiPsdGuard.Clamp01(node.FillOpacity);
            node.EffectiveVisible = parentVisible && ownVisible;
            node.EffectiveAlpha = UiPsdGuard.Clamp01(parentAlpha * ownAlpha);
            // Divider nodes never had a child list assigned, so they stop here.
            if (node.MutableChildren == null)
            {
                return;
            }
            for (int index = 0; index < node.MutableChildren.Count; index++)
            {
                PropagateEffective(node.MutableChildren[index], node.EffectiveVisible, node.EffectiveAlpha);
            }
        }

        /// <summary>
        /// Post-order walk in reverse: children, last first, are appended before the node itself.
        /// </summary>
        private static void AppendDrawOrder(UiPsdLayer node, List<UiPsdLayer> output)
        {
            if (node.MutableChildren != null)
            {
                for (int index = node.MutableChildren.Count - 1; index >= 0; index--)
                {
                    AppendDrawOrder(node.MutableChildren[index], output);
                }
            }
            output.Add(node);
        }
    }

    internal static class PsdMaskInspector
    {
        // Detection only: a layer mask is never composited. Any layer mask is a
        // visual-semantics change (it can crop, feather, or hide parts of the layer),
        // so the layer cannot be considered preserved at full fidelity. We degrade
        // regardless of whether the mask is disabled - even a disabled mask is real
        // data that this version neither reads nor reproduces.
        public static UiPsdLayerCapability Inspect(PsdRawLayer raw)
        {
            // Returns null for a layer without a mask, so callers treat a null result as "no
            // mask-related capability".
            if (raw == null || !raw.HasLayerMask)
            {
                return null;
            }
            // The detail includes the length, the flags in two-digit hex and whether the mask is
            // disabled.
            string detail = "Layer mask data present (" + raw.MaskDataLength + " bytes, flags 0x" + raw.MaskFlags.ToString("x2")
                + (raw.MaskDisabled ? ", disabled" : "") + "); the reader detects but never reads or composites masks, and still degrades even when disabled.";
            return UiPsdLayerCapability.Degraded(UiPsdIssueCode.UnsupportedLayerMask, detail);
        }

        /// <summary>
        /// Gives a short label for the mask, with a separate label when it is disabled, and null
        /// when there is no mask.
        /// </summary>
        public static string Describe(PsdRawLayer raw)
        {
            if (raw == null || !raw.HasLayerMask)
            {
                return null;
            }
            return raw.MaskDisabled ? "图层蒙版（已停用）" : "图层蒙版";
        }
    }

    /// <summary>
    /// Interleaves separate planes into one RGBA buffer with 4 bytes per pixel, in row-major order.
    /// </summary>
    internal static class PsdRasterComposer
    {
        /// <summary>
        /// Plane arrays may be null or short. Missing colour bytes become 0, and alpha is
        /// all-or-nothing: it is used only if it covers every pixel. Returns null for an empty
        /// size.
        /// </summary>
        public static UiPsdRaster Compose(byte[] red, byte[] green, byte[] blue, byte[] alpha, int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            long pixelCount = (long)width * height;
            // Keeping pixelCount at most Array.MaxLength / 4 means count * 4 fits both an int and
            // one array; for example, 2×1 pixels gives 8 bytes.
            if (pixelCount > Array.MaxLength / 4)
            {
                throw new PsdFormatException(UiPsdIssueCode.ResourceLimitExceeded,
                    "Layer raster " + width + "x" + height + " is too large.");
            }
            int count = (int)pixelCount;
            byte[] rgba = new byte[count * 4];
            // A short alpha plane is ignored completely, and the image is fully opaque at 255.
            bool hasAlpha = alpha != null && alpha.Length >= count;
            for (int index = 0; index < count; index++)
            {
                int offset = index * 4;
                // Each colour byte is checked on its own, so a short red plane gives 0 only for
                // the pixels past its end.
                rgba[offset] = red != null && index < red.Length ? red[index] : (byte)0;
                rgba[offset + 1] = green != null && index < green.Length ? green[index] : (byte)0;
                rgba[offset + 2] = blue != null && index < blue.Length ? blue[index] : (byte)0;
                rgba[offset + 3] = hasAlpha ? alpha[index] : (byte)255;
            }
            UiPsdRaster raster = new UiPsdRaster();
            raster.Width = width;
            raster.Height = height;
            raster.Rgba32 = rgba;
            return raster;
        }
    }

    /// <summary>
    /// Decodes one channel stored as a table of row byte counts followed by a PackBits stream for
    /// each row, writing height rows of width bytes.
    /// </summary>
    internal static class PsdRleDecoder
    {
        /// <summary>
        /// isPsb picks 4-byte big-endian row counts instead of 2-byte ones. Every row must expand
        /// to exactly width bytes in destination, which is laid out row after row.
        /// </summary>
        public static void Decode(byte[] source, int sourceOffset, int sourceLength, byte[] destination, int width, int height, bool isPsb)
        {
            if (source == null)
            {
                throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData, "RLE: null input.");
            }
            if (width <= 0 || height <= 0)
            {
                return;
            }
            // The destination is checked once up front, so row writes stay within width × height.
            if (destination == null || destination.Length < (long)width * height)
            {
                throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData,
                    "RLE: destination cannot hold " + width + "x" + height + " bytes.");
            }
            // For example, height 3 with 2-byte counts gives a 6-byte table, so row data starts at
            // sourceOffset + 6 and 6 fewer bytes remain.
            int rowCountFieldBytes = isPsb ? 4 : 2;
            long tableBytes = (long)height * rowCountFieldBytes;
            if (tableBytes > sourceLength)
            {
                throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData,
                    "RLE: row count table needs " + tableBytes + " bytes but only " + sourceLength + " available.");
            }
            int cursor = sourceOffset + checked((int)tableBytes);
            int remaining = sourceLength - checked((int)tableBytes);
            int destinationOffset = 0;
            for (int row = 0; row < height; row++)
            {
                // Table entries are big-endian, at a fixed stride from sourceOffset.
                int tableOffset = sourceOffset + row * rowCountFieldBytes;
                int rowBytes;
                if (isPsb)
                {
                    long value = ((long)source[tableOffset] << 24) | ((long)source[tableOffset + 1] << 16)
                        | ((long)source[tableOffset + 2] << 8) | source[tableOffset + 3];
                    if (value < 0 || value > int.MaxValue)
                    {
                        throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData, "RLE: row length out of range.");
                    }
                    rowBytes = (int)value;
                }
                else
                {
                    rowBytes = (source[tableOffset] << 8) | source[tableOffset + 1];
                }
                // Each row's count is checked against the bytes still unused, so all rows together
                // can never read past sourceLength.
                if (rowBytes < 0 || rowBytes > remaining)
                {
                    throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData,
                        "RLE: row " + row + " declares " + rowBytes + " bytes but only " + remaining + " remain.");
                }
                // UnpackRow writes from destinationOffset; the offset then advances by exactly
                // width.
                int produced = UnpackRow(source, cursor, rowBytes, destination, destinationOffset, width);
                if (produced != width)
                {
                    throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData, "RLE: row " + row + " produced " + produced + " bytes, expected " + width + ".");
                }
                destinationOffset += width;
                // The source cursor moves by the declared count, not by the bytes UnpackRow used,
                // so the table alone decides where each row starts.
                cursor += rowBytes;
                remaining -= rowBytes;
            }
        }

        // Unpacks one PackBits row. Expands up to `expected` bytes into `destination` starting at destinationOffset.
        private static int UnpackRow(byte[] source, int offset, int length, byte[] destination, int destinationOffset, int expected)
        {
            // produced counts bytes written; rowEdge is the end of this row in destination, which
            // stops runs that are too long from spilling into the next row.
            int sourceRead = 0;
            int produced = 0;
            int rowEdge = destinationOffset + expected;
            while (sourceRead < length)
            {
                // The control byte is read as signed. −128 is a no-op, −1 to −127 means one byte
                // repeated, and 0 to 127 means literal bytes follow.
                sbyte control = unchecked((sbyte)source[offset + sourceRead]);
                sourceRead++;
                if (control == -128)
                {
                    continue;
                }
                if (control < 0)
                {
                    // A control of −n repeats the next byte n + 1 times; for example, −3 writes it
                    // 4 times.
                    int repeat = 1 - control;
                    // A repeat control that is the row's last byte has no value to repeat, so the
                    // row stops there.
                    if (sourceRead >= length)
                    {
                        break;
                    }
                    byte value = source[offset + sourceRead];
                    sourceRead++;
                    // Runs are cut at the expected width; the extra count is dropped.
                    for (int index = 0; index < repeat && produced < expected; index++, produced++)
                    {
                        if (destinationOffset >= rowEdge) break;
                        destination[destinationOffset++] = value;
                    }
                }
                else
                {
                    // A control of n copies the next n + 1 bytes; for example, 2 copies 3 bytes.
                    int literal = control + 1;
                    // A literal that would read past the row's declared length is an error, unlike
                    // a cut-off repeat.
                    if (sourceRead + literal > length)
                    {
                        throw new PsdFormatException(UiPsdIssueCode.InvalidChannelData, "RLE: literal run overruns row.");
                    }
                    for (int index = 0; index < literal && produced < expected; index++, produced++)
                    {
                        if (destinationOffset >= rowEdge) break;
                        destination[destinationOffset++] = source[offset + sourceRead + index];
                    }
                    // sourceRead always moves past the whole literal, even when its output was cut
                    // at the row edge.
                    sourceRead += literal;
                }
            }
            // A short row is padded with zeros up to the expected width.
            if (produced < expected)
            {
                for (int index = produced; index < expected; index++)
                {
                    destination[destinationOffset + (index - produced)] = 0;
                }
                produced = expected;
            }
            // The return value is always the expected width, so every row ends up exactly width
            // bytes long.
            return expected;
        }
    }
}
