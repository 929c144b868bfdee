/*
 * Reads the text descriptor of a TySh block into the layer's text content and primary style.
 */
namespace UiWorkbench.PsdReader
{
    internal static class PsdTextParser
    {
        public static UiPsdTextStyle ParseTySh(byte[] block)
        {
            return null;
        }
    }
}
