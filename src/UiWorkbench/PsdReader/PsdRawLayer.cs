/*
 * Holds one layer record as parsed: its edge coordinates, flags, name, channel list and feature
 * markers. Width and Height are derived from the edges.
 */
using System.Collections.Generic;

namespace UiWorkbench.PsdReader
{
    internal sealed class PsdRawLayer
    {
        public List<PsdRawChannel> Channels = new List<PsdRawChannel>();
        public int Top;
        public int Left;
        public int Bottom;
        public int Right;
        public string BlendModeKey;
        public byte Opacity;
        public byte Clipping;
        public byte Flags;
        public bool Visible;
        public string Name;
        public int? LayerId;
        public int SourceIndex;
        public bool HasLayerMask;
        public int MaskDataLength;
        public byte MaskFlags;
        public bool MaskDisabled;
        public bool HasSmartObject;
        public bool HasText;
        public bool HasVectorMask;
        public bool HasAdjustment;
        public bool HasFill;
        public int LayerEffectCount;
        public bool HasObjectBasedEffects;
        public string UnknownAdditionalKeys;
        public byte[] TyShBytes;
        public int SectionDividerType = -1;

        /// <summary>
        /// Computed from the edges each time, for example Left 10 and Right 40 give 30. Edges with
        /// Right below Left give zero or a negative value.
        /// </summary>
        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }
        public int FillOpacity = 255;
    }
}
