/*
 * Exports a log page only when it now holds more measurements than the count stored for it under
 * the "MQTT" key in the database, then stores the new count. Pages are tracked by serial, log ID
 * and page number.
 */
using System.Net.Sockets;
using System.Collections.Generic;
using TempReport.API;

namespace TempReportCore
{
    public class MQTTExport
    {
        public static void MarkAllPagesAsProcessed()
        {
        }

        public static void RegisterPage(uint serial, string logID, uint pageNumber, byte[] pageData)
        {
            int existingCommitedRows = PlugIns.Database.getLogPageExportedValue("MQTT", serial, logID, pageNumber);
            int currentReadRows = DataLog.GetAmountOfMeasurements(new List<byte[]> { pageData });

            // For example, a page stored at 40 rows and now read with 45 is processed again; at 40
            // or fewer nothing happens.
            if (currentReadRows > existingCommitedRows)
            {
                int processedPages=0;
                
                DataLog.getLog(new List<byte[]> { pageData }, serial, false, out processedPages);
                // The count is stored only when getLog reports processedPages as 1.
                if(processedPages==1)
                    PlugIns.Database.setLogPageExportedValue("MQTT", serial, logID, pageNumber, currentReadRows);
            }
        }
    }
}
