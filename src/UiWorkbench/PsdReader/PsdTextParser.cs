/*
 * Reads the text descriptor of a TySh block into the layer's text content and primary style. The
 * block starts with version 1, a six-double transform, text version 50 and descriptor version 16;
 * the descriptor's "Txt " item is the content and its "EngineData" item a dictionary in the text
 * engine's own syntax, from which the first style run and the first paragraph are taken. Any other
 * descriptor item is stepped over by its type. A block that does not fit this layout gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UiWorkbench.PsdReader
{
    internal static class PsdTextParser
    {
        /// <summary>
        /// Returns null for a null block, a wrong version, missing content, or a PsdFormatException
        /// or OverflowException raised while reading; any other exception type leaves the method.
        /// </summary>
        public static UiPsdTextStyle ParseTySh(byte[] block)
        {
            if (block == null)
            {
                return null;
            }

            try
            {
                using (PsdBinaryReader reader = new PsdBinaryReader(new MemoryStream(block), false, true))
                {
                    if (reader.ReadUInt16() != 1)
                    {
                        return null;
                    }

                    // Six doubles of 8 bytes each, so 48 bytes. Nothing here uses the transform.
                    reader.Skip(48); // transform: xx, xy, yx, yy, tx, ty
                    // The descriptor version is only read when the text version is 50, because the
                    // || stops early.
                    if (reader.ReadUInt16() != 50 || reader.ReadUInt32() != 16)
                    {
                        return null;
                    }

                    UiPsdTextStyle style = new UiPsdTextStyle();
                    byte[] engineData = null;
                    // The class name and class id are read only to move the reader to the item
                    // count.
                    ReadUnicode(reader); // class name
                    ReadKey(reader); // class id
                    // Each item is a key, a four-character type and then a value whose layout
                    // depends on that type.
                    uint count = reader.ReadUInt32();
                    for (uint i = 0; i < count; i++)
                    {
                        string key = ReadKey(reader);
                        string type = reader.ReadFourCc();
                        // A key is taken only with its expected type. For example, "Txt " with any
                        // other type is skipped by SkipValue. If a key occurs twice, the later
                        // value replaces the earlier one.
                        if (key == "Txt " && type == "TEXT")
                        {
                            style.Content = ReadUnicode(reader);
                        }
                        else if (key == "EngineData" && type == "tdta")
                        {
                            // The checked cast turns a length above int.MaxValue into an
                            // OverflowException, which the catch below maps to null.
                            engineData = reader.ReadBytes(checked((int)reader.ReadUInt32()));
                        }
                        else
                        {
                            // SkipValue throws on a type it cannot size. That aborts the whole
                            // block, even when "Txt " was already read.
                            SkipValue(reader, type);
                        }
                    }

                    // A block with engine data but no "Txt " item still gives null.
                    if (style.Content == null)
                    {
                        return null;
                    }

                    if (engineData != null)
                    {
                        // A syntax error in the engine data throws PsdFormatException. The whole
                        // result then becomes null, and the content that was already read is lost
                        // with it.
                        ReadPrimaryStyle(new EngineDataParser(engineData).ParseValue(), style);
                    }

                    return style;
                }
            }
            catch (PsdFormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// The font is an index into the resource font set; FillColor values are alpha, red, green
        /// and blue from 0 to 1. A value that is missing keeps the style's default.
        /// </summary>
        private static void ReadPrimaryStyle(object engine, UiPsdTextStyle style)
        {
            // If any step of this path is missing, styleData is null. Find(null, ...) with a
            // non-empty path also returns null, so every check below fails and the style's
            // defaults stay.
            object styleData = Find(engine, "EngineDict", "StyleRun", "RunArray", 0, "StyleSheet", "StyleSheetData");
            if (Find(styleData, "Font") is double font)
            {
                // Engine numbers arrive as doubles, so the cast truncates (1.0 gives set entry 1).
                // A failed lookup or a non-string name stores null here.
                style.FontPostScriptName = Find(engine, "ResourceDict", "FontSet", (int)font, "Name") as string;
            }

            if (Find(styleData, "FontSize") is double size)
            {
                style.FontSize = (float)size;
            }

            // For example, Values [1 0.5 0 0] gives Alpha 255, Red 128 (127.5 rounds to even),
            // Green 0 and Blue 0. A list with any other length leaves all four channels unchanged.
            if (Find(styleData, "FillColor", "Values") is List<object> argb && argb.Count == 4)
            {
                style.Alpha = ToByte(argb[0]);
                style.Red = ToByte(argb[1]);
                style.Green = ToByte(argb[2]);
                style.Blue = ToByte(argb[3]);
            }

            // A value such as 2 gives Center. Values such as 7 or -1 are not defined in the enum
            // and leave the default. A fractional 2.9 truncates to 2.
            if (Find(engine, "EngineDict", "ParagraphRun", "RunArray", 0, "ParagraphSheet", "Properties", "Justification") is double justification
                && Enum.IsDefined(typeof(UiPsdTextAlignment), (int)justification))
            {
                style.Alignment = (UiPsdTextAlignment)(int)justification;
            }
        }

        private static byte ToByte(object value)
        {
            // A non-number gives 0. Through Clamp01, NaN gives 0 and 1.2 gives 255.
            return value is double number ? (byte)Math.Round(UiPsdGuard.Clamp01((float)number) * 255) : (byte)0;
        }

        /// <summary>
        /// Walks dictionaries by string key and lists by int index; null when any step is missing.
        /// </summary>
        private static object Find(object node, params object[] path)
        {
            // An empty path returns the node itself. A string step only matches a dictionary and
            // an int step only matches a list, so a step of the wrong kind also gives null.
            foreach (object step in path)
            {
                if (step is string key && node is Dictionary<string, object> dictionary && dictionary.TryGetValue(key, out object value))
                {
                    node = value;
                }
                else if (step is int index && node is List<object> list && index >= 0 && index < list.Count)
                {
                    node = list[index];
                }
                else
                {
                    return null;
                }
            }

            return node;
        }

        /// <summary>
        /// A 4-byte count of UTF-16 code units, high byte first.
        /// </summary>
        private static string ReadUnicode(PsdBinaryReader reader)
        {
            // The count is in code units, so 3 units take 6 bytes. Both the cast and the doubling
            // throw OverflowException rather than wrap.
            int count = checked((int)reader.ReadUInt32());
            return PsdText.DecodeUnicodeBigEndian(reader.ReadBytes(checked(count * 2)), 0, count);
        }

        /// <summary>
        /// A length of 0 means a four-character key follows; otherwise a key of that many bytes.
        /// </summary>
        private static string ReadKey(PsdBinaryReader reader)
        {
            int length = checked((int)reader.ReadUInt32());
            // For example, a length of 10 reads 10 bytes as the key, and a length of 0 reads a
            // 4-byte code instead.
            return length == 0 ? reader.ReadFourCc() : PsdText.DecodeAnsi(reader.ReadBytes(length));
        }

        /// <summary>
        /// Steps over one descriptor value of the given type; an unknown type cannot be stepped
        /// over and ends the parse.
        /// </summary>
        private static void SkipValue(PsdBinaryReader reader, string type)
        {
            // Compound types recurse through this method, so a nested descriptor is consumed fully
            // before the caller reads its next key.
            switch (type)
            {
                case "Objc":
                case "GlbO":
                    ReadUnicode(reader);
                    ReadKey(reader);
                    uint items = reader.ReadUInt32();
                    for (uint i = 0; i < items; i++)
                    {
                        ReadKey(reader);
                        SkipValue(reader, reader.ReadFourCc());
                    }
                    break;
                case "VlLs":
                    uint count = reader.ReadUInt32();
                    for (uint i = 0; i < count; i++)
                    {
                        SkipValue(reader, reader.ReadFourCc());
                    }
                    break;
                case "obj ":
                    uint references = reader.ReadUInt32();
                    for (uint i = 0; i < references; i++)
                    {
                        SkipReference(reader, reader.ReadFourCc());
                    }
                    break;
                case "doub":
                case "comp":
                    // Both types are stepped over as 8 fixed bytes.
                    reader.Skip(8);
                    break;
                case "UntF":
                    // Stepped over as 12 fixed bytes.
                    reader.Skip(12);
                    break;
                case "UnFl":
                    reader.Skip(4);
                    // A 4-byte field comes first, then a count of 8-byte values. The product is
                    // computed in long, so a large count cannot wrap uint. For example, a count of
                    // 3 skips 24 bytes.
                    reader.Skip(reader.ReadUInt32() * 8L);
                    break;
                case "long":
                    reader.Skip(4);
                    break;
                case "bool":
                    reader.Skip(1);
                    break;
                case "TEXT":
                    ReadUnicode(reader);
                    break;
                case "enum":
                    ReadKey(reader);
                    ReadKey(reader);
                    break;
                case "type":
                case "GlbC":
                    ReadUnicode(reader);
                    ReadKey(reader);
                    break;
                case "alis":
                case "tdta":
                case "Pth ":
                    // These three types are a 4-byte length followed by that many bytes, which are
                    // skipped unread.
                    reader.Skip(reader.ReadUInt32());
                    break;
                default:
                    throw new PsdFormatException(UiPsdIssueCode.TextParseFailed, "Unknown descriptor type '" + type + "'.");
            }
        }

        /// <summary>
        /// Same contract as SkipValue: each known form is consumed exactly, and an unknown form
        /// throws and aborts the parse.
        /// </summary>
        private static void SkipReference(PsdBinaryReader reader, string form)
        {
            switch (form)
            {
                case "prop":
                    ReadUnicode(reader);
                    ReadKey(reader);
                    ReadKey(reader);
                    break;
                case "Clss":
                    ReadUnicode(reader);
                    ReadKey(reader);
                    break;
                case "Enmr":
                    ReadUnicode(reader);
                    ReadKey(reader);
                    ReadKey(reader);
                    ReadKey(reader);
                    break;
                case "rele":
                    ReadUnicode(reader);
                    ReadKey(reader);
                    reader.Skip(4);
                    break;
                case "Idnt":
                case "indx":
                    reader.Skip(4);
                    break;
                case "name":
                    ReadUnicode(reader);
                    break;
                default:
                    throw new PsdFormatException(UiPsdIssueCode.TextParseFailed, "Unknown reference form '" + form + "'.");
            }
        }

        /// <summary>
        /// Parses the text engine's data: &lt;&lt; /Key value &gt;&gt; dictionaries, [ ] lists,
        /// (…) strings, /Names, numbers and booleans. A string that starts with the byte-order
        /// mark FE FF is UTF-16, high byte first; a backslash takes the next byte as it is.
        /// </summary>
        private sealed class EngineDataParser
        {
            private readonly byte[] _data;
            private int _position;

            public EngineDataParser(byte[] data)
            {
                _data = data;
            }

            /// <summary>
            /// The first non-blank byte picks the kind. The results are Dictionary&lt;string,
            /// object&gt;, List&lt;object&gt;, string, bool or double. A /Name comes back as a
            /// string without its slash, so callers cannot tell it from a (…) string.
            /// </summary>
            public object ParseValue()
            {
                SkipWhitespace();
                if (StartsWith("<<"))
                {
                    _position += 2;
                    // Keys compare ordinally, and a repeated key keeps its last value.
                    Dictionary<string, object> dictionary = new Dictionary<string, object>(StringComparer.Ordinal);
                    while (true)
                    {
                        SkipWhitespace();
                        if (StartsWith(">>"))
                        {
                            _position += 2;
                            return dictionary;
                        }

                        // Next consumes the slash, so ReadToken starts at the key's first
                        // character.
                        if (Next() != '/')
                        {
                            throw Corrupt("Dictionary key expected");
                        }

                        string key = ReadToken();
                        // The value is parsed recursively right after the key, so nesting depth
                        // follows the data.
                        dictionary[key] = ParseValue();
                    }
                }

                byte first = Next();
                if (first == '[')
                {
                    List<object> list = new List<object>();
                    while (true)
                    {
                        SkipWhitespace();
                        // Peek throws at the end of the data, so an unclosed list raises Corrupt
                        // instead of looping.
                        if (Peek() == ']')
                        {
                            _position++;
                            return list;
                        }

                        list.Add(ParseValue());
                    }
                }

                if (first == '(')
                {
                    return ReadString();
                }

                if (first == '/')
                {
                    return ReadToken();
                }

                // Steps back so the byte already consumed becomes the token's first character. For
                // example, "12.5" gives 12.5, "-1" gives -1 and "true" gives a bool.
                _position--;
                string token = ReadToken();
                if (token == "true" || token == "false")
                {
                    return token == "true";
                }

                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    return number;
                }

                // A bare word such as "abc" that is neither a boolean nor a number ends the parse.
                throw Corrupt("Unexpected token '" + token + "'");
            }

            private string ReadString()
            {
                MemoryStream bytes = new MemoryStream();
                while (true)
                {
                    byte value = Next();
                    if (value == ')')
                    {
                        break;
                    }

                    // After a backslash the next byte is kept literally. For example, "\)" keeps
                    // ")" without ending the string, and "\n" stores just "n".
                    bytes.WriteByte(value == '\\' ? Next() : value);
                }

                byte[] raw = bytes.ToArray();
                if (raw.Length >= 2 && raw[0] == 0xFE && raw[1] == 0xFF)
                {
                    // The decoded length is the whole number of code units after the mark. For
                    // example, 7 raw bytes give 2 units and the last byte is not decoded.
                    return PsdText.DecodeUnicodeBigEndian(raw, 2, (raw.Length - 2) / 2);
                }

                return PsdText.DecodeAnsi(raw);
            }

            private string ReadToken()
            {
                int start = _position;
                // The delimiter that ends the token is left unread for the caller.
                while (_position < _data.Length && !IsDelimiter(_data[_position]))
                {
                    _position++;
                }

                // For example, "//" or "/ " where a key is expected yields an empty token here.
                if (_position == start)
                {
                    throw Corrupt("Empty token");
                }

                return Encoding.ASCII.GetString(_data, start, _position - start);
            }

            private static bool IsDelimiter(byte value)
            {
                // Every byte at or below space, control bytes included, counts as whitespace.
                return value <= ' ' || value == '/' || value == '[' || value == ']' || value == '<' || value == '>' || value == '(' || value == ')';
            }

            private void SkipWhitespace()
            {
                while (_position < _data.Length && _data[_position] <= ' ')
                {
                    _position++;
                }
            }

            private bool StartsWith(string marker)
            {
                // Two bytes must remain. A lone "<" at the very end fails this test and is then
                // read as an ordinary token.
                return _position + 1 < _data.Length && _data[_position] == marker[0] && _data[_position + 1] == marker[1];
            }

            private byte Peek()
            {
                // Every read past the end comes through here, so truncated data always ends in
                // Corrupt.
                if (_position >= _data.Length)
                {
                    throw Corrupt("Unexpected end");
                }

                return _data[_position];
            }

            private byte Next()
            {
                byte value = Peek();
                _position++;
                return value;
            }

            private PsdFormatException Corrupt(string what)
            {
                // The reported position is where the problem was noticed, which may be past the
                // offending byte.
                return new PsdFormatException(UiPsdIssueCode.TextParseFailed, what + " in text engine data at byte " + _position + ".");
            }
        }
    }
}
