/*
 * Helpers that convert a MeasurementPeriod value to its length in seconds and format byte arrays
 * as uppercase hex text.
 */
using System;
using System.Text;
using TempReport.API.PlugIns;
using TempReport.API;

namespace TempReportCore
{
    public static class Extensions
    {
        /// <summary>
        /// SensorIsNotLogged maps to 0. Any enum value not listed throws rather than returning a
        /// default.
        /// </summary>
        public static int MeasurementPeriodToSeconds(Classes.MeasurementPeriod period)
        {
            switch (period)
            {
                case Classes.MeasurementPeriod.SensorIsNotLogged: return 0;
                case Classes.MeasurementPeriod._1_Sec: return 1;
                case Classes.MeasurementPeriod._2_Sec: return 2;
                case Classes.MeasurementPeriod._5_Sec: return 5;
                case Classes.MeasurementPeriod._10_Sec: return 10;
                case Classes.MeasurementPeriod._15_Sec: return 15;
                case Classes.MeasurementPeriod._30_Sec: return 30;
                case Classes.MeasurementPeriod._1_Min: return 60;
                case Classes.MeasurementPeriod._2_Min: return 120;
                case Classes.MeasurementPeriod._5_Min: return 300;
                case Classes.MeasurementPeriod._10_Min: return 600;
                case Classes.MeasurementPeriod._15_Min: return 900;
                case Classes.MeasurementPeriod._30_Min: return 1800;
                case Classes.MeasurementPeriod._1_Hour: return 3600;
                case Classes.MeasurementPeriod._2_Hours: return 7200;
                case Classes.MeasurementPeriod._6_Hours: return 21600;
                default: throw new Exception("Wrong MeasurementPeriod value = " + period.ToString());
            }
        }

        public static string ToHexString(byte[] array)
        {
            return (ToHexString(array, false));
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits. With isWithSpace, every byte, the last
        /// included, is followed by a space: {0x0A, 0xFF} gives "0AFF" or "0A FF ".
        /// </summary>
        public static string ToHexString(byte[] array, bool isWithSpace)
        {
            // The capacity is only an initial size and the builder grows when spaces are added. A
            // null array throws here.
            StringBuilder hex = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
            if (isWithSpace)
                hex.AppendFormat("{0:X2} ", b);
            else
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }
    }
}
