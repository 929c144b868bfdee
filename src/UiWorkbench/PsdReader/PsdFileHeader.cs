/*
 * Holds the values PsdHeaderParser reads from the fixed header and section lengths; Format is
 * derived from IsPsb alone.
 */
namespace UiWorkbench.PsdReader
{
    internal sealed class PsdFileHeader
    {
        public bool IsPsb;
        public int Version;
        public int ChannelCount;
        public int Width;
        public int Height;
        public int BitDepth;
        public UiPsdColorMode ColorMode;
        public long ColorModeDataLength;
        public long ImageResourcesLength;
        public long LayerAndMaskInfoOffset;
        public long LayerAndMaskInfoLength;

        public string Format
        {
            get { return IsPsb ? "PSB" : "PSD"; }
        }
    }
}
