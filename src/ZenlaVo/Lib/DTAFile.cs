/*
 * Writes a series of logged readings as a line-based text file and computes the 16-bit checksum
 * stored in its header. Save writes the header fields in a fixed order, then calls DTAChecksum
 * with the same values so the stored sum matches the file. After the header come the comments up
 * to an end marker, then the numbered readings. Both methods convert the rate through
 * Utilities.TranslateSeconds, so the header and the sum use the same unit text and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace ZenlaVo.Lib
{
    /// <summary>
    /// Contains a method for saving a DTA file.
    /// </summary>
    public static class DTAFile
    {
        /// <summary>
        /// saves a data steam into a DTA file
        /// </summary>
        public static void Save(Stream stream, double[] data, int rate, string serialString, string[] comments, DateTime timeOfLog, string DTASymbol)
        {
            // Disposing the writer at the end also closes the caller's stream.
            using (StreamWriter sw = new StreamWriter(stream))
            {
                sw.WriteLine("#DL SOFTWARE#");
                // The symbol and the serial share one line, with no separator between them.
                sw.Write(DTASymbol);
                sw.WriteLine(serialString);
                KeyValuePair<int, string> rates = Utilities.TranslateSeconds(rate);
                sw.WriteLine(rates.Value);
                sw.WriteLine(rates.Key);
                int numberOfPoints = 0;
                if (data != null)
                {
                    numberOfPoints = data.Length;
                }
                // A null data array is written as zero points with no data lines; this count also
                // bounds the checksum loop, so data is never read when it is null.
                sw.WriteLine(numberOfPoints);
                sw.WriteLine(timeOfLog.Year);
                sw.WriteLine(timeOfLog.Month);
                sw.WriteLine(timeOfLog.Day);
                sw.WriteLine(timeOfLog.Hour);
                sw.WriteLine(timeOfLog.Minute);
                sw.WriteLine(timeOfLog.Second);
                // The ushort checksum is written as a plain integer from 0 to 65535.
                sw.WriteLine((int)DTAChecksum(data, rate, serialString, comments, timeOfLog, numberOfPoints, DTASymbol));
                for (int i = 0; i < comments.Length; i++)
                {
                    sw.WriteLine(comments[i]);
                }
                sw.WriteLine("#Endcom");
                if (data != null)
                {
                    int j = 1;
                    foreach (var item in data)
                    {
                        sw.Write(j++); // numbering starts from 1
                        sw.Write(' ');
                        // Values are rounded to two decimals with trailing zeros dropped, e.g.
                        // 21.50 becomes "21.5" and 3.0 becomes "3".
                        sw.WriteLine(Math.Round(item, 2).ToString("0.##", Utilities.getNumberInfo()));
                    }
                }
            }
        }
        /// <summary>
        /// gets the checksum of a string by encoding it to ASCII and adding the values
        /// </summary>
        static int DTAStringChecksum(string str)
        {
            if (str == null)
            {
                return 0;
            }
            int ret = 0;
            // Each ASCII byte value is added; characters outside ASCII are encoded as '?' (63).
            foreach (byte b in Encoding.ASCII.GetBytes(str))
            {
                ret += b;
            }
            return ret;
        }
        /// <summary>
        /// calculates the checksum for a good DTA file
        /// </summary>
        public static ushort DTAChecksum(double[] data, int rate, string serialString, string[] comments, DateTime timeOfLog, int numOfPoints, string DTASymbol)
        {
            float dataSum = 0;
            for (int i = 0; i < numOfPoints; i++)
            {
                dataSum += (float)Math.Round(data[i], 2);
            }
            // The rounded readings are summed as a float and truncated, e.g. 1.234 and 2.5 give
            // 1.23 + 2.5 = 3.73, which contributes 3; only the low 16 bits are kept.
            ushort sum = (ushort)((short)((int)dataSum & 0xffff));
            // Because sum is a ushort, every addition below wraps modulo 65536.
            sum += (ushort)numOfPoints;
            sum += (ushort)((short)timeOfLog.Year);
            sum += (ushort)((short)timeOfLog.Month);
            sum += (ushort)((short)timeOfLog.Day);
            sum += (ushort)((short)timeOfLog.Hour);
            sum += (ushort)((short)timeOfLog.Minute);
            sum += (ushort)((short)timeOfLog.Second);
            KeyValuePair<int, string> timeUnitRateAndStr = Utilities.TranslateSeconds(rate);
            sum += (ushort)((short)timeUnitRateAndStr.Key);
            sum += (ushort)DTAStringChecksum((timeUnitRateAndStr.Value));
            sum += (ushort)DTAStringChecksum((DTASymbol));
            sum += (ushort)DTAStringChecksum((serialString));
            foreach (string str in comments)
            {
                sum += (ushort)DTAStringChecksum((str));
            }
            return (ushort)((sum) < 0 ? -(sum) : sum);
        }
    }
}
