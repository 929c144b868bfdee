/*
 * The public model that PsdDocumentReader fills: read options, the result with its issues, the
 * document and its layer tree, rasters, text styles and per-layer capabilities, with the enums and
 * small helpers the reader shares.
 */
using System.Collections.Generic;
using System.IO;

namespace UiWorkbench.PsdReader
{
    public interface IUiPsdDocumentReader
    {
        UiPsdReadResult Read(Stream source, UiPsdReadOptions options);
    }

    public sealed class UiPsdReadOptions
    {
        public long MaxSourceBytes;
        public int MaxCanvasDimension;
        public int MaxLayerCount;
        public int MaxGroupDepth;
        /// <summary>
        /// Per channel; PsdChannelDecoder casts a width*height within it to int, so it must stay at
        /// most int.MaxValue.
        /// </summary>
        public long MaxLayerDecodedBytes;
        public long MaxDecodedPixelBytes;
        public bool ReadLayerPixels = true;
        public bool IncludeHiddenLayers = true;
        public string SourcePath;

        /// <summary>
        /// Limits an ordinary document never reaches: 300000 px is the largest PSB side, and a
        /// layer count field cannot exceed 32768.
        /// </summary>
        public static UiPsdReadOptions Default()
        {
            return new UiPsdReadOptions
            {
                MaxSourceBytes = 16L << 30,
                MaxCanvasDimension = 300000,
                MaxLayerCount = 32768,
                MaxGroupDepth = 100,
                MaxLayerDecodedBytes = int.MaxValue,
                MaxDecodedPixelBytes = 16L << 30
            };
        }
    }

    public sealed class UiPsdReadResult
    {
        public bool Success;
        public string ErrorMessage;
        public UiPsdDocument Document;
        public IReadOnlyList<UiPsdIssue> Issues;

        public static UiPsdReadResult Ok(UiPsdDocument document, IReadOnlyList<UiPsdIssue> issues)
        {
            return new UiPsdReadResult { Success = true, Document = document, Issues = issues };
        }

        /// <summary>
        /// ErrorMessage is the fatal issue's user-facing message, the text a caller shows.
        /// </summary>
        public static UiPsdReadResult Fail(UiPsdIssue issue)
        {
            return new UiPsdReadResult { ErrorMessage = issue.Message, Issues = new[] { issue } };
        }

        public static UiPsdReadResult Fail(UiPsdIssueCode code, string userMessage, string detail)
        {
            return Fail(UiPsdIssue.Fatal(code, userMessage, detail));
        }
    }

    public sealed class UiPsdDocument
    {
        public string Format;
        public int Width;
        public int Height;
        public int BitDepth;
        public UiPsdColorMode ColorMode;
        public IReadOnlyList<UiPsdLayer> RootLayers;
        public IReadOnlyList<UiPsdLayer> LayersInDrawOrder;
        public IReadOnlyList<UiPsdIssue> Issues;
        public UiPsdReadDiagnostics Diagnostics;
    }

    public sealed class UiPsdReadDiagnostics
    {
        public long SourceBytes;
        public double ElapsedMilliseconds;
        public long DecodedPixelBytes;
        public int LayerCount;
        public int SupportedLayerCount;
        public int DegradedLayerCount;
        public bool PixelsRequested;
    }

    public sealed class UiPsdLayer
    {
        public int LayerId;
        public int? ParentLayerId;
        public int SourceIndex;
        public int DrawOrder;
        public string Name;
        public UiPsdLayerKind Kind;
        public UiPsdBounds Bounds;
        public bool Visible;
        public bool EffectiveVisible;
        public float Opacity;
        public float FillOpacity;
        public float EffectiveOpacity;
        public float EffectiveAlpha;
        public string BlendModeKey;
        public UiPsdBlendMode BlendMode;
        public bool Clipping;
        public bool HasLayerMask;
        public bool HasVectorMask;
        public bool HasLayerEffects;
        public string UnknownAdditionalKeys;
        public UiPsdTextStyle Text;
        public UiPsdLayerCapability Capability;
        public UiPsdRaster Raster;
        public IReadOnlyList<UiPsdLayer> Children;
        /// <summary>
        /// The list the tree builder fills; Children is set to the same list.
        /// </summary>
        internal List<UiPsdLayer> MutableChildren;
    }

    public readonly struct UiPsdBounds
    {
        public readonly int Left;
        public readonly int Top;
        public readonly int Right;
        public readonly int Bottom;

        public UiPsdBounds(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }
        public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }

        public override string ToString()
        {
            return "(" + Left + ", " + Top + ", " + Right + ", " + Bottom + ")";
        }
    }

    /// <summary>
    /// Rgba32 holds Width*Height pixels row after row, four bytes each in R, G, B, A order.
    /// </summary>
    public sealed class UiPsdRaster
    {
        public int Width;
        public int Height;
        public byte[] Rgba32;
    }

    /// <summary>
    /// The primary style of a text layer: its first style run and first paragraph. Colour channels
    /// are 0..255.
    /// </summary>
    public sealed class UiPsdTextStyle
    {
        public string Content;
        public string FontPostScriptName;
        public float FontSize;
        public byte Red;
        public byte Green;
        public byte Blue;
        public byte Alpha;
        public UiPsdTextAlignment Alignment;
    }

    /// <summary>
    /// In the order of the paragraph Justification values 0 to 6.
    /// </summary>
    public enum UiPsdTextAlignment
    {
        Left,
        Right,
        Center,
        JustifyLastLeft,
        JustifyLastRight,
        JustifyLastCenter,
        JustifyAll
    }

    public sealed class UiPsdLayerCapability
    {
        public UiPsdLayerStatus Status;
        public UiPsdIssueCode ReasonCode;
        public string Detail;

        public bool CanRaster { get { return Status == UiPsdLayerStatus.Supported; } }

        public static UiPsdLayerCapability Supported()
        {
            return new UiPsdLayerCapability { Status = UiPsdLayerStatus.Supported };
        }

        public static UiPsdLayerCapability NotApplicable(string detail)
        {
            return new UiPsdLayerCapability { Status = UiPsdLayerStatus.NotApplicable, Detail = detail };
        }

        public static UiPsdLayerCapability Degraded(UiPsdIssueCode code, string detail)
        {
            return new UiPsdLayerCapability { Status = UiPsdLayerStatus.Degraded, ReasonCode = code, Detail = detail };
        }
    }

    /// <summary>
    /// Message is the user-facing text and Detail the technical one; LayerName is null for issues
    /// of the whole document.
    /// </summary>
    public sealed class UiPsdIssue
    {
        public UiPsdIssueCode Code;
        public int? LayerId;
        public string LayerName;
        public string Message;
        public string Detail;
        public string SourcePath;

        public static UiPsdIssue Fatal(UiPsdIssueCode code, string userMessage, string detail)
        {
            return new UiPsdIssue { Code = code, Message = userMessage, Detail = detail };
        }

        public static UiPsdIssue Info(UiPsdIssueCode code, string userMessage, string detail)
        {
            return new UiPsdIssue { Code = code, Message = userMessage, Detail = detail };
        }

        public static UiPsdIssue ForLayer(UiPsdIssueCode code, int layerId, string layerName, string userMessage, string detail)
        {
            return new UiPsdIssue { Code = code, LayerId = layerId, LayerName = layerName, Message = userMessage, Detail = detail };
        }
    }

    public enum UiPsdIssueCode
    {
        EmptySource,
        IoFailure,
        InvalidSignature,
        UnsupportedFormatVersion,
        UnsupportedBitDepth,
        UnsupportedDocumentFormat,
        TruncatedOrCorruptFile,
        InvalidChannelData,
        ResourceLimitExceeded,
        UnexpectedInternalError,
        LayerIdMissing,
        GroupDepthLimitReached,
        LayerEmptyBounds,
        LayerDecodeFailed,
        LayerResourceLimitExceeded,
        TextParseFailed,
        UnsupportedLayerMask,
        UnsupportedClippingMask,
        UnsupportedLayerEffects,
        UnsupportedSmartObject,
        UnsupportedAdjustmentLayer,
        UnsupportedVectorLayer,
        UnsupportedTextLayer,
        UnsupportedFillLayer,
        UnsupportedLayerKind
    }

    public enum UiPsdLayerStatus { Supported, NotApplicable, Degraded }

    public enum UiPsdLayerKind { Unknown, Pixel, Group, Text, SmartObject, Adjustment, Fill, Vector }

    public enum UiPsdBlendMode { Unknown, Normal, Other }

    public enum UiPsdColorMode { Bitmap, Grayscale, Indexed, Rgb, Cmyk, Multichannel, Duotone, Lab, Unknown }

    public enum UiPsdCompression { RawData, RleCompressed, ZipWithoutPrediction, ZipWithPrediction, Unknown }

    internal static class UiPsdGuard
    {
        /// <summary>
        /// NaN counts as 0, so a broken value can never pass through as a valid opacity.
        /// </summary>
        public static float Clamp01(float value)
        {
            if (float.IsNaN(value) || value < 0f)
            {
                return 0f;
            }
            return value > 1f ? 1f : value;
        }
    }

    internal static class UiPsdIssueText
    {
        /// <summary>
        /// User-facing text for the per-layer codes; any other code gets the generic message.
        /// </summary>
        public static string GetUserMessage(UiPsdIssueCode code)
        {
            switch (code)
            {
                case UiPsdIssueCode.LayerEmptyBounds: return "图层边界为空，未导出图像。";
                case UiPsdIssueCode.LayerDecodeFailed: return "图层像素数据解码失败。";
                case UiPsdIssueCode.LayerResourceLimitExceeded: return "图层像素数据超出读取上限。";
                case UiPsdIssueCode.TextParseFailed: return "文字图层的文本信息无法解析。";
                case UiPsdIssueCode.UnsupportedLayerMask: return "图层带有蒙版，暂不支持。";
                case UiPsdIssueCode.UnsupportedClippingMask: return "图层为剪贴蒙版，暂不支持。";
                case UiPsdIssueCode.UnsupportedLayerEffects: return "图层带有图层样式，暂不支持。";
                case UiPsdIssueCode.UnsupportedSmartObject: return "智能对象图层暂不支持。";
                case UiPsdIssueCode.UnsupportedAdjustmentLayer: return "调整图层暂不支持。";
                case UiPsdIssueCode.UnsupportedVectorLayer: return "矢量图层暂不支持。";
                case UiPsdIssueCode.UnsupportedTextLayer: return "文字图层不导出为图像，仅保留文本与样式。";
                case UiPsdIssueCode.UnsupportedFillLayer: return "填充图层暂不支持。";
                case UiPsdIssueCode.UnsupportedLayerKind: return "无法识别的图层类型。";
                default: return "图层读取出现问题。";
            }
        }
    }
}
