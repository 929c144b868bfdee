/*
 * Converts sensor readings between physical values and the integer raw counts that carry them,
 * choosing the scale and offset from a DataFormat, and turns raw counts into short display text.
 * FormatValueText always decodes through DecodeValue, so both must change together when a format's
 * scaling changes. SensorTypeFormat pairs a sensor type with its data format, and Revision holds a
 * major/minor pair for the serializer.
 */
using System;

using Serializer;

namespace ClassesUsb
{
   public static class Converter
   {
       public static int EncodeValue(DataFormat format, double value)
       {
           switch (format)
           {
               // Shifts by 100 and scales by 10, so 25.0 °C encodes to (125 * 10) = 1250; the cast
               // truncates toward zero instead of rounding.
               case DataFormat.TEMP_M100_P309: return (int)((value + 100f) * 10f);
               case DataFormat.RHUM_0_100: return (int)(value * 10f);
               // Inverse of the decode's times ten: 57 encodes to 5, and the remainder is dropped.
               case DataFormat.AC_CURR_0_10A: return (int)(value / 10f);
               case DataFormat.LIQUID_0_100: return (int)(value * 10f);
               // Volts to 10 mV steps: 2.5 V encodes to 250.
               case DataFormat.VOLT_10mV: return (int)Math.Round(value * 100.0);
               // Hundredths of a degree above -202: 25.0 encodes to (227.0 * 100) = 22700.
               case DataFormat.TEMP16_M202_P453: return (int)((value+202.0) * 100.0);
               // Same offset at half the resolution: 25.0 encodes to (227.0 * 50) = 11350, so each
               // count is 0.02 degrees.
               case DataFormat.TEMP15_M202_P453: return (int)((value + 202.0) * 50.0);
           }
           // An unlisted format passes the value through unchanged and truncates it to an int.
           return (int)value;
       }
       
       public static double DecodeValue(DataFormat format, uint rawValue)
       {
           switch (format)
           {
               case DataFormat.TEMP_M100_P309:
                   // 1250 decodes to 125.0 - 100 = 25.0; raw counts of 10 or less land at -99 or
                   // below and become -273.15.
                   double temperature = ((float)rawValue) / 10f - 100f;
                   if (temperature <= -99) temperature = -273.15f; //ABSOLUTE_ZERO = -273.15
                   return temperature;

               case DataFormat.RHUM_0_100: return ((float)rawValue) / 10f;
               // Raw counts are 10 mV steps, shown in volts: 250 decodes to 2.5.
               case DataFormat.VOLT_10mV: return ((double)rawValue) / 100.0;
               case DataFormat.AC_CURR_0_10A: return ((float)rawValue) * 10f;
               case DataFormat.LIQUID_0_100: return ((float)rawValue) / 10f;
               case DataFormat.TEMP16_M202_P453: 
                   if (rawValue == 0) return -273.15f; // ABSOLUTE_ZERO = -273.15 – search tag as undefined   0
                   return ((double)rawValue - 20200.0) / 100.0;
               case DataFormat.TEMP15_M202_P453:
                   if (rawValue == 0) return -273.15f; // ABSOLUTE_ZERO = -273.15 – search tag as undefined   0
                   // The count is doubled back to hundredths: 11350 gives (22700 - 20200) / 100 =
                   // 25.0.
                   return (((double)rawValue)*2.0 - 20200.0) / 100.0;
           }

           // Unlisted formats return the raw count as is, matching EncodeValue's pass-through.
           return (double)rawValue;
       }

       /// <summary>
       /// Picks a prefix letter, unit and decimal count per format; String.Format without a
       /// provider uses the current culture, so the decimal separator can differ between machines.
       /// </summary>
       public static String FormatValueText(DataFormat format, uint rawValue)
       {
           switch (format)
           {
               case DataFormat.VOLT_10mV: return String.Format("V {0:0.0}V", DecodeValue(format, rawValue));
               case DataFormat.TEMP_M100_P309: return String.Format("T {0:0.0}°C", DecodeValue(format, rawValue));
               case DataFormat.TEMP16_M202_P453:
               case DataFormat.TEMP15_M202_P453:
                   return String.Format("T {0:0.00}°C", DecodeValue(format, rawValue));
               case DataFormat.RHUM_0_100: return String.Format("H {0:0.0}%", DecodeValue(format, rawValue));
               case DataFormat.AC_CURR_0_10A: return String.Format("A {0}mA", DecodeValue(format, rawValue));
               case DataFormat.LIQUID_0_100: return String.Format("L {0:0.0}%", DecodeValue(format, rawValue));
               default: return String.Format("? {0}", DecodeValue(format, rawValue));
           }
       } 
   }

   public class SensorTypeFormat : SerializedStuct
   {
       public SensorTypeFormat(SensorType Type, DataFormat Format)
       {
           this.Type = Type;
           this.Format = Format;
       }
       [w(q.Byte)]
       public SensorType Type { get; set; }
       [w(q.Byte)]
       public DataFormat Format { get; set; }
   }

   public class Revision : SerializedStuct
   {
       [w(q.Byte)]
       public byte Major { get; set; }

       [w(q.Byte)]
       public byte Minor { get; set; }

       /// <summary>
       /// Minor is a byte and stays below 1000, so comparing ToInt values orders revisions by
       /// Major, then Minor: 2.15 gives 2015, which is above 1.255 at 1255.
       /// </summary>
       public int ToInt()
       {
           return (this.Major*1000 + this.Minor);
       }

       public override string ToString()
       {
           return this.Major.ToString() + "." + this.Minor.ToString();
       }
   }
}
