/*
 * Holds the parsed layer records and the offsets where channel data starts and layer info ends.
 */
using System.Collections.Generic;

namespace UiWorkbench.PsdReader
{
    internal sealed class PsdLayerSection
    {
        public List<PsdRawLayer> Layers;
        public int LayerCount;
        public bool FirstAlphaContainsMergedTransparency;
        public long ChannelDataStart;
        public long LayerInfoEnd;
    }
}
