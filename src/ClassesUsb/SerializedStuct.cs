/*
 * Base for the tagged message types: objects are turned into bytes through Serializer.z and into
 * hex text. ToString shows ToBytes as hex without spaces, and fromString parses hex with
 * StringToByteArray before passing the bytes to fromBytes at offset 0.
 */
using System;
using System.Text;

namespace ClassesUsb
{
   public abstract class SerializedStuct
   {
      public static string ToHexString(byte[] array)
      {
         return ToHexString(array, false);
      }

      /// <summary>
      /// Each byte becomes two uppercase hex digits, with a space after every byte when isWithSpace
      /// is set: {0x0A, 0xFF} gives "0AFF", or "0A FF " with its trailing space.
      /// </summary>
      public static string ToHexString(byte[] array, bool isWithSpace)
      {
         StringBuilder hex = new StringBuilder(array.Length * 2);
         foreach (byte b in array)
         {
            if (isWithSpace)
            {
               hex.AppendFormat("{0:X2} ", b);
            }
            else
            {
               hex.AppendFormat("{0:X2}", b);
            }
         }
         return hex.ToString();
      }

      public override string ToString()
      {
         return ToHexString(ToBytes());
      }

      public byte[] ToBytes()
      {
         return Serializer.z.toBytes(this);
      }

      public static int GetHexVal(char hex)
      {
         int val = (int)hex;
         // ASCII arithmetic: '0'-'9' minus 48, 'A'-'F' minus 55, 'a'-'f' minus 87, so 'b' (98)
         // gives 11; no other characters are rejected.
         return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
      }

      public static byte[] StringToByteArray(string hex)
      {
         if (hex == null)
         {
            return null;
         }

         if (hex.Length % 2 == 1)
         {
            throw new Exception("The binary key cannot have an odd number of digits");
         }

         byte[] result = new byte[hex.Length >> 1];

         for (int i = 0; i < hex.Length >> 1; i++)
         {
            // Each pair of digits makes one byte, high digit first: "1aFF" gives {0x1A, 0xFF}, and
            // an empty string gives an empty array.
            result[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + GetHexVal(hex[(i << 1) + 1]));
         }

         return result;
      }

      public static T fromString<T>(string hex) where T : SerializedStuct
      {
         return fromBytes<T>(StringToByteArray(hex), 0);
      }

      public static T fromBytes<T>(byte[] data, int offset = 0) where T : SerializedStuct
      {
         return (T)Serializer.z.fromStream(typeof(T), data, offset);
      }
   }
}
