/*
 * Stores downloaded log pages in the database, then updates per-log metadata from each page.
 * RegisterPages and RegisterPage both write through Database.setPages first and then run
 * ProcessMetadata on each page. ProcessMetadata parses the page into a DataLog and raises the
 * stored "LastMeasurement" parameter when the page carries a later date. It takes a location from
 * the page or, failing that, from the node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TempReport.API;
using TempReport.API.PlugIns;
using System.Globalization;

namespace TempReportCore
{
    public static class DataLogHistory
    {
        /// <summary>
        /// Returns false if building the DataLog or reading its properties throws, leaving
        /// lastMeasurement null and log untouched. The location is copied only when non-empty.
        /// </summary>
        private static bool extractLocationAndLastMeasurement(byte[] data, out DateTime? lastMeasurement, ref DatalogObject log)
        {
            lastMeasurement = null;
            try
            {
                var ret = 0;
                var datalog = new DataLog(new List<byte[]>() { data }, false, out ret);
                if (datalog.LastMeasurementDate.HasValue)
                {
                    lastMeasurement = datalog.LastMeasurementDate.Value.ToLocalTime();
                }

                if (!string.IsNullOrEmpty(datalog.Location))
                {
                    log.Location = datalog.Location;
                }
                return true;
            }
            catch (Exception ) 
            {
            }
            return false;
        }

        private static void ProcessMetadata(uint serialNumber, string logId, byte[] data)
        {
            var logDBObject = new DatalogObject(serialNumber, logId);

            DateTime? lastMeasurementDate = null;
            if (extractLocationAndLastMeasurement(data, out lastMeasurementDate, ref logDBObject))
            {
                // Checking of the last measurement
                if (lastMeasurementDate.HasValue)
                {
                    var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // If the stored text is missing or doesn't match dd/MM/yyyy HH:mm:ss,
                    // TryParseExact sets dateTime to DateTime.MinValue, so any page date is then
                    // written.
                    DateTime.TryParseExact(
                        Database.getLogsParameter(serialNumber, logId, "LastMeasurement", null),
                        "dd/MM/yyyy HH:mm:ss",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeLocal,
                        out dateTime);
                    // Only a later date overwrites, so pages registered out of order cannot move
                    // LastMeasurement backwards. For example, a stored 10:00:00 and a page time of
                    // 09:59:00 on the same day keep the stored value.
                    if (lastMeasurementDate > dateTime)
                    {
                        var value = lastMeasurementDate.Value.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        Database.setLogsParameter(serialNumber, logId, "LastMeasurement", value);
                    }
                }
                // Checking of the location
                if ( logDBObject.Location == null )
                {
                    var date = Database.getNodeDateValue(serialNumber, "MissionTimeStamp");
                    // The node's Location is used only when the log id equals its MissionTimeStamp
                    // formatted as ddMMyyyyHHmmss.
                    if ((date != null) && (logId == date.Value.ToString("ddMMyyyyHHmmss")))
                        logDBObject.Location = Database.getNodeValue(serialNumber, "Location");
                }
            }
        }

        public static void RegisterPages(List<uint> serialNumbers, List<string> logids, List<uint> pageNumbers, List<byte[]> pages)
        {
            Database.setPages(serialNumbers, logids, pageNumbers, pages);

            // Indexes all four lists by position up to pages.Count, so they must be parallel and
            // at least that long.
            for (int i = 0; i < pages.Count; i++)
                ProcessMetadata(serialNumbers[i], logids[i], pages[i]);
        }

        public static void RegisterPage(uint serialNumber, string logId, uint pageNumber, byte[] data)
        {
            Database.setPages(new List<uint> { serialNumber }, new List<string> { logId }, new List<uint> { pageNumber }, new List<byte[]> { data });
            ProcessMetadata(serialNumber, logId, data);
        }
    }
}
