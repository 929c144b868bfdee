/*
 * Represents one logger node keyed by its serial number. Almost every property reads or writes the
 * database directly under a named per-node key, so an instance holds little of its own besides the
 * serial number, the transmit power, a lazily loaded status and a lazily built log collection. The
 * batch methods fill a request struct and pass it to runBatch. runBatch adds addressing, power,
 * echoed timestamps and password hashes, sends the request through the gateway, and writes the
 * returned fields back into the stored properties. syncLogBatch builds a bitmap of pages still
 * missing locally, publishes the expected page list in the gateway's shared dictionaries, and can
 * run a background thread that polls them to report progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using TempReport.API;

using Classes;

using TempReport.API.PlugIns;


using ZenlaVo.Lib;
using Timer = System.Timers.Timer;

namespace TempReportCore
{
    /// <summary>
    /// An instance can be created for any serial and discarded freely, because apart from the
    /// fields noted below its state lives in the database under the serial number.
    /// </summary>
    public class RFNode:ICloneable
    {
        /// <summary>
        /// Progress figures passed to the syncLogBatch callback. CurrentPage is computed there as
        /// the gateway's initial total minus its current count for this serial, so a total of 40
        /// and a count of 15 reports 25 of 40.
        /// </summary>
        public class ProgressCallbackResult
        {
            public Int32 CurrentPage;
            public Int32 TotalPages;
            public ProgressCallbackResult(Int32 currentPage, Int32 totalPages)
            {
                CurrentPage = currentPage;
                TotalPages = totalPages;
            }
        }
        /// <summary>
        /// One stored mission of a node, identified by serial number plus a log ID string. The log
        /// ID also encodes the mission start time. Every property except LogID and the two date
        /// properties goes back to the database on each read.
        /// </summary>
        public class Log
        {
            uint serialNumber;
            string logID;
            public Log(uint serialNumber,string logID)
            {
                this.serialNumber = serialNumber;
                this.logID = logID;
            }
            public string MissionStartDate
            {
                get
                {
                    // Goes through StartDate, so a malformed log ID throws the same
                    // FormatException here.
                    return StartDate.ToString("dd/MM/yyyy HH:mm:ss");
                }
            }
            public string LastMeasurement
            {
                get
                {
                    // Looked up by serial number and log ID together, with an empty string as the
                    // last argument, as Location below does too.
                    return Database.getLogsParameter(serialNumber,LogID,"LastMeasurement", "");
                }
            }
            public string Location
            {
                get
                {
                    return Database.getLogsParameter(serialNumber, LogID, "Location", "");
                }
            }
            public string LogID
            {
                get
                {
                    return logID;
                }
            }
            public DateTime StartDate
            {
                get{
                    // The log ID must be exactly fourteen digits in ddMMyyyyHHmmss form, or
                    // ParseExact throws FormatException. syncLogBatch builds log IDs from
                    // MissionTimeStamp with the same format, which is how a node's current mission
                    // maps to its stored log.
                    return DateTime.ParseExact(logID,"ddMMyyyyHHmmss",null);
                }
            }

            public IEnumerable<uint> Pages
            {
                get
                {
                    // Page numbers stored for this mission, fetched again on every enumeration.
                    // syncLogBatch uses the same database call to find the highest page already
                    // held.
                    return Database._getLogsPages(serialNumber, logID);
                }
            }
        }
        /// <summary>
        /// Enumerates a node's stored missions without caching. Each enumeration asks the database
        /// for the current list of log IDs and wraps each in a new Log, so the results reflect
        /// changes made between enumerations.
        /// </summary>
        public class LogCollection : IEnumerable<RFNode.Log>
        {
            uint serialNumber;
            public LogCollection(uint serialNumber)
            {
                this.serialNumber = serialNumber;
            }
            public bool Contains(string logId)
            {
                // Asks the database about the given ID directly instead of walking the
                // enumeration.
                return Database.isLogExist(serialNumber, logId);
            }
            public IEnumerator<Log> GetEnumerator()
            {
                // Because this is an iterator, the database query runs when enumeration first
                // advances, not when GetEnumerator is called.
                foreach (string a in Database._getLogs(serialNumber))
                {
                    yield return new Log(serialNumber, a);
                }
          }
           #region IEnumerable Members

           /// <summary>
           /// The non-generic path forwards to the generic enumerator, so both kinds of foreach see
           /// the same sequence.
           /// </summary>
           System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
           {
               return GetEnumerator();
           }

           #endregion
       }

         /// <summary>
         /// Created on the first read of Logs and reused afterwards. It keeps the serial number
         /// that was current when it was created, but still sees current data because enumeration
         /// queries the database each time.
         /// </summary>
         RFNode.LogCollection _Logs;

        /// <summary>
        /// This is the key for every database read and write in the class. The constructor sets it.
        /// Changing it later points all stored properties at the other serial, while the cached
        /// Status and the Logs collection keep what they held before.
        /// </summary>
        public UInt32 SerialNumber { get; set;}
        public bool IsAlarm1Triggered
        {
            // Stored flag. runBatch sets it after each successful batch from bit 0x10 of the
            // node's LogStat byte.
            get { return Database.getNodeBoolValue(SerialNumber, "IsAlarm1Triggered"); }
            set { Database.setNodeValue(SerialNumber, "IsAlarm1Triggered", value); }
        }

        public bool IsAlarm2Triggered
        {
            // Stored flag. runBatch sets it from bit 0x20 of LogStat.
            get { return Database.getNodeBoolValue(SerialNumber, "IsAlarm2Triggered"); }
            set { Database.setNodeValue(SerialNumber, "IsAlarm2Triggered", value); }
        }



        public string LocalName
        {
            // Optional alias. When it is null or empty, SerialNumberHuman falls back to the
            // decoded serial.
            get { return Database.getNodeValue(SerialNumber, "LocalName"); }
            set { Database.setNodeValue(SerialNumber, "LocalName", value); }
        }


        public string SerialNumberHumanNoAlias
        {
            // Ignores LocalName, unlike SerialNumberHuman, and always decodes the numeric serial.
            get { return Utilities.DecodeSerialToHuman(SerialNumber); }
        }

        public string SerialNumberHuman
        {
            get
            {
                // An empty alias counts as none, so setting LocalName to an empty string brings
                // back the decoded serial.
                if (String.IsNullOrEmpty(LocalName))
                    return Utilities.DecodeSerialToHuman(SerialNumber);
                return LocalName;
            }
        }

        public Classes.RFNodeType Type
        {
            // Stored as a 64-bit integer and cast to the enum. runBatch overwrites it with the
            // node type from each reply, and the constructor writes a default when the stored
            // value is None.
            get { return (Classes.RFNodeType)Database.getNodeLongValue(SerialNumber, "Type"); }
            set { Database.setNodeValue(SerialNumber, "Type", (Int64)value); }
        }

        public DateTime? Updated
        {
            // Stored under the key Updated_New. runBatch sets it to local time as the last step of
            // a successful batch, and Warning measures staleness from it.
            get { return Database.getNodeDateValue(SerialNumber, "Updated_New"); }
            set { Database.setNodeValue(SerialNumber, "Updated_New", value); }
        }


        /// <summary>
        /// Status cache. With isStatusLoaded it also caches a null result, so a node with no stored
        /// status does not query the database on every read.
        /// </summary>
        Classes.GetNodeStatusAnswer _Status = null;
        bool isStatusLoaded = false;

        /// <summary>
        /// Loaded once per instance from the serialized text stored under Status, so later changes
        /// written through another instance are not seen here. The setter updates the cache and
        /// persists the value's ToString form, which is the form the getter parses.
        /// </summary>
        public Classes.GetNodeStatusAnswer Status
        {
            get
            {
                if (isStatusLoaded)
                    return _Status;
                string s = Database.getNodeValue(SerialNumber, "Status");
                _Status = (SerializedStuct.fromString<Classes.GetNodeStatusAnswer>(s));
                isStatusLoaded = true;
                return _Status;
            }
            set
            {
                _Status = value;
                isStatusLoaded = true;
                Database.setNodeValue(SerialNumber, "Status", _Status.ToString());
            }
        }


        public string CurrentValues
        {
            get { return Database.getNodeValue(SerialNumber, "CurrentValues"); }
            set { Database.setNodeValue(SerialNumber, "CurrentValues", value); }
        }
        public string CurrentValues1
        {
            get { return Database.getNodeValue(SerialNumber, "CurrentValues1"); }
            set { Database.setNodeValue(SerialNumber, "CurrentValues1", value); }
        }
        public string CurrentValues2
        {
            get { return Database.getNodeValue(SerialNumber, "CurrentValues2"); }
            set { Database.setNodeValue(SerialNumber, "CurrentValues2", value); }
        }
        public string CurrentValues3
        {
            get { return Database.getNodeValue(SerialNumber, "CurrentValues3"); }
            set { Database.setNodeValue(SerialNumber, "CurrentValues3", value); }
        }

        /// <summary>
        /// Joins the formatted values of active sensors as index:value pairs separated by single
        /// spaces, so sensors 1 and 3 active give "1:v1 3:v3". Returns empty when no status is
        /// stored or no sensor is active. Every check reads Status, which is cached after the first
        /// load.
        /// </summary>
        public String SensorsStatus
        {
            get
            {
                if (Status == null) return "";
                string b = "";
                if (Status.Sensor1.isActive)
                {
                    // A separator goes in only once something has been written, so the result
                    // never starts with a space.
                    if (b.Length > 0) b += " ";
                    b += "1:" + Status.Sensor1.FormatedValue;
                }
                if (Status.Sensor2.isActive)
                {
                    if (b.Length > 0) b += " ";
                    b += "2:" + Status.Sensor2.FormatedValue;
                }
                if (Status.Sensor3.isActive)
                {
                    if (b.Length > 0) b += " ";
                    b += "3:" + Status.Sensor3.FormatedValue;
                }
                return b;
            }
        }
        /// <summary>
        /// Just sensor 1's formatted value, or empty when status is missing or the sensor is
        /// inactive. The properties for sensors 2 and 3 follow the same rule.
        /// </summary>
        public string SensorsStatus1
        {
            get
            {
                if (Status == null) return "";

                if (!Status.Sensor1.isActive) return "";
                return Status.Sensor1.FormatedValue;
            }
        }
        public string SensorsStatus2
        {
            get
            {
                if (Status == null) return "";
                if (!Status.Sensor2.isActive) return "";
                return Status.Sensor2.FormatedValue;
            }
        }
        public string SensorsStatus3
        {
            get
            {
                if (Status == null) return "";
                if (!Status.Sensor3.isActive) return "";
                return Status.Sensor3.FormatedValue;
            }
        }



        public bool IsDownloadAfterAlarmNeeded
        {
            get { return Database.getNodeBoolValue(SerialNumber, "IsDownloadAfterAlarmNeeded"); }
            set { Database.setNodeValue(SerialNumber, "IsDownloadAfterAlarmNeeded", value); }
        }

        public bool IsAutomaticDownloadRequested
        {
            get { return Database.getNodeBoolValue(SerialNumber, "IsAutomaticDownloadRequested"); }
            set { Database.setNodeValue(SerialNumber, "IsAutomaticDownloadRequested", value); }
        }

        public DateTime? SuppressAutomaticDownloadDate
        {
            get { return Database.getNodeDateValue(SerialNumber, "SuppressAutomaticDownloadDate"); }
            set { Database.setNodeValue(SerialNumber, "SuppressAutomaticDownloadDate", value); }
        }

        /// <summary>
        /// The contact and notification settings from here on pass values straight through to
        /// per-node keys, with no validation or formatting in this class.
        /// </summary>
        public string Phone1
        {
            get { return Database.getNodeValue(SerialNumber, "Phone1"); }
            set { Database.setNodeValue(SerialNumber, "Phone1", value); }
        }

        public string Phone2
        {
            get { return Database.getNodeValue(SerialNumber, "Phone2"); }
            set { Database.setNodeValue(SerialNumber, "Phone2", value); }
        }

        public string Phone3
        {
            get { return Database.getNodeValue(SerialNumber, "Phone3"); }
            set { Database.setNodeValue(SerialNumber, "Phone3", value); }
        }



        public string Email1
        {
            get { return Database.getNodeValue(SerialNumber, "Email1"); }
            set { Database.setNodeValue(SerialNumber, "Email1", value); }
        }

        public string Email2
        {
            get { return Database.getNodeValue(SerialNumber, "Email2"); }
            set { Database.setNodeValue(SerialNumber, "Email2", value); }
        }

        public string Email3
        {
            get { return Database.getNodeValue(SerialNumber, "Email3"); }
            set { Database.setNodeValue(SerialNumber, "Email3", value); }
        }

        public string EmailForAlarms
        {
            get { return Database.getNodeValue(SerialNumber, "EmailForAlarms"); }
            set { Database.setNodeValue(SerialNumber, "EmailForAlarms", value); }
        }

        public bool IsSendEmail
        {
            get { return Database.getNodeBoolValue(SerialNumber, "IsSendEmail"); }
            set { Database.setNodeValue(SerialNumber, "IsSendEmail", value); }
        }

        public bool IsSendSMS
        {
            get { return Database.getNodeBoolValue(SerialNumber, "IsSendSMS"); }
            set { Database.setNodeValue(SerialNumber, "IsSendSMS", value); }
        }

        public string MissionComment
        {
            get { return Database.getNodeValue(SerialNumber, "MissionComment"); }
            set { Database.setNodeValue(SerialNumber, "MissionComment", value); }
        }

        public string EmailAdditionalComment
        {
            get { return Database.getNodeValue(SerialNumber, "EmailAdditionalComment"); }
            set { Database.setNodeValue(SerialNumber, "EmailAdditionalComment", value); }
        }

        public bool IncludeMissionCommentEmail
        {
            get { return Database.getNodeBoolValue(SerialNumber, "IncludeMissionCommentEmail"); }
            set { Database.setNodeValue(SerialNumber, "IncludeMissionCommentEmail", value); }
        }

        public bool IncludeMissionCommentSMS
        {
            get { return Database.getNodeBoolValue(SerialNumber, "IncludeMissionCommentSMS"); }
            set { Database.setNodeValue(SerialNumber, "IncludeMissionCommentSMS", value); }
        }

        public string SMSAdditionalComment
        {
            get { return Database.getNodeValue(SerialNumber, "SMSAdditionalComment"); }
            set { Database.setNodeValue(SerialNumber, "SMSAdditionalComment", value); }
        }

        public string SMSForAlarms
        {
            get { return Database.getNodeValue(SerialNumber, "SMSForAlarms"); }
            set { Database.setNodeValue(SerialNumber, "SMSForAlarms", value); }
        }


        /// <summary>
        /// True if either alarm flag is set. Each flag is a separate database read, and the second
        /// read is skipped when the first flag is already true.
        /// </summary>
        public bool IsAlarmExist
        {
            get
            {
                if (IsAlarm1Triggered)
                    return true;
                if (IsAlarm2Triggered)
                    return true;
                return false;
            }
        }


        /// <summary>
        /// The getter prefers the stored CachedWarning and only derives a staleness message from
        /// Updated when that is null or empty. Age is truncated to whole hours: Updated 30.5 hours
        /// ago gives 30 and a "30 hours" message, while 20 hours gives null. The setter writes
        /// CachedWarning, so assigning null clears the override and brings the derived text back.
        /// </summary>
        public string Warning
        {
            get {

                if (!string.IsNullOrEmpty(CachedWarning))
                    return CachedWarning;
                if (Updated != null)
                {
                    TimeSpan ts = DateTime.Now - (DateTime)Updated;
                    int hours = (int)ts.TotalHours;
                    // The threshold is 365 * 24 * 10 = 87600 hours. Anything older reports the
                    // never-updated text instead of an hour count. Exactly 24 hours or less gives
                    // no message, because the test below is strict.
                    if (hours > 365 * 24 * 10)
                    {
                        return "The data were never updated.";
                    }
                    else if (hours > 24)
                    {
                        return "The data have not been updated for " + hours.ToString() + " hours.";
                    }
                }
                return null;
            }

            set { CachedWarning = value; }
        }

        /// <summary>
        /// Stored override text for Warning. runBatch clears it on success and sets a failure
        /// message on timeout.
        /// </summary>
        public string CachedWarning
        {
            get { return Database.getNodeValue(SerialNumber, "CachedWarning"); }
            set { Database.setNodeValue(SerialNumber, "CachedWarning", value); }
        }
        public string Location
        {
            get { return Database.getNodeValue(SerialNumber, "Location"); }
            set { Database.setNodeValue(SerialNumber, "Location", value); }
        }
        public string RunningStatus
        {
            get { return Database.getNodeValue(SerialNumber, "RunningStatus"); }
            set { Database.setNodeValue(SerialNumber, "RunningStatus", value); }
        }
        public Int64 SoftwareRevision
        {
            get { return Database.getNodeLongValue(SerialNumber, "SoftwareRevision"); }
            set { Database.setNodeValue(SerialNumber, "SoftwareRevision", value); }
        }

        public TempReport.API.Permissions HomeDomainPermission
        {
            // Permission flags go through uint to Int64 on write, so the stored number is never
            // negative even when the top bit is set. Reading casts back through uint, which keeps
            // only the low 32 bits.
            get { return (TempReport.API.Permissions)(uint)Database.getNodeLongValue(SerialNumber, "HomeDomainPermission"); }
            set { Database.setNodeValue(SerialNumber, "HomeDomainPermission", (Int64)((uint)value)); }
        }
        public TempReport.API.Permissions AlienDomainPermission
        {
            get { return (TempReport.API.Permissions)(uint)Database.getNodeLongValue(SerialNumber, "AlienDomainPermission"); }
            set { Database.setNodeValue(SerialNumber, "AlienDomainPermission", (Int64)((uint)value)); }
        }
        public string Password0Comment
        {
            get { return Database.getNodeValue(SerialNumber, "Password0Comment"); }
            set { Database.setNodeValue(SerialNumber, "Password0Comment", value); }
        }

        public string Password1Comment
        {
            get { return Database.getNodeValue(SerialNumber, "Password1Comment"); }
            set { Database.setNodeValue(SerialNumber, "Password1Comment", value); }
        }

        public string Password2Comment
        {
            get { return Database.getNodeValue(SerialNumber, "Password2Comment"); }
            set { Database.setNodeValue(SerialNumber, "Password2Comment", value); }
        }

        public string Password3Comment
        {
            get { return Database.getNodeValue(SerialNumber, "Password3Comment"); }
            set { Database.setNodeValue(SerialNumber, "Password3Comment", value); }
        }

        public TempReport.API.Permissions Password0Permission
        {
            // Permissions of each password slot. runBatch refreshes them only when the reply
            // includes that slot's read-back field.
            get { return (TempReport.API.Permissions)(uint)Database.getNodeLongValue(SerialNumber, "Password0Permission"); }
            set { Database.setNodeValue(SerialNumber, "Password0Permission", (Int64)((uint)value)); }
        }

        public TempReport.API.Permissions Password1Permission
        {
            get { return (TempReport.API.Permissions)(uint)Database.getNodeLongValue(SerialNumber, "Password1Permission"); }
            set { Database.setNodeValue(SerialNumber, "Password1Permission", (Int64)((uint)value)); }
        }

        public TempReport.API.Permissions Password2Permission
        {
            get { return (TempReport.API.Permissions)(uint)Database.getNodeLongValue(SerialNumber, "Password2Permission"); }
            set { Database.setNodeValue(SerialNumber, "Password2Permission", (Int64)((uint)value)); }
        }

        public TempReport.API.Permissions Password3Permission
        {
            get { return (TempReport.API.Permissions)(uint)Database.getNodeLongValue(SerialNumber, "Password3Permission"); }
            set { Database.setNodeValue(SerialNumber, "Password3Permission", (Int64)((uint)value));  }
        }

        public Int64 HardwareRevision
        {
            get { return Database.getNodeLongValue(SerialNumber, "HardwareRevision"); }
            set { Database.setNodeValue(SerialNumber, "HardwareRevision", value); }
        }
        public Int64 BootloaderRevision
        {
            get { return Database.getNodeLongValue(SerialNumber, "BootloaderRevision"); }
            set { Database.setNodeValue(SerialNumber, "BootloaderRevision", value); }
        }

        /// <summary>
        /// True only for the two node types tested here. Each comparison reads Type from the
        /// database again.
        /// </summary>
        public bool IsPt100()
        {
            if (Type == Classes.RFNodeType.Logger_WEC_02_P)
                return true;
            if (Type == Classes.RFNodeType.Logger_WEC_02_Q)
                return true;
            return false;
        }
        /// <summary>
        /// Stored as the enum's integer written in decimal text. A null or empty stored value means
        /// unknown and reads as null, and Int32.Parse throws FormatException if the text is not an
        /// integer. runBatch writes the low four bits of the reply's battery field, or null when
        /// that field is absent.
        /// </summary>
        public BatteryImpedance? BatteryState
        {
            get {
                string v = Database.getNodeValue(SerialNumber, "BatteryState");
                if (string.IsNullOrEmpty(v))
                    return null;
                return (BatteryImpedance)(Int32.Parse(v));
            }
            set
            {
                // Null is stored as a null string, not a number, and the getter turns that back
                // into null.
                if (value == null)
                {
                    Database.setNodeValue(SerialNumber, "BatteryState", (string)null);
                    return;
                }
                Database.setNodeValue(SerialNumber, "BatteryState", ((Int32)(value)).ToString());
            }
        }
        /// <summary>
        /// Same test as "Warning is neither null nor empty". Each reference to Warning runs its
        /// getter again, database reads included.
        /// </summary>
        public bool IsAnyWarningExist
        {
            get {
                if (Warning == null)
                    return false;
                if (Warning.Length== 0)
                    return false;
                return true;
            }
        }
        public AlarmTasks AlarmTask
        {
            // Round-trips through the serialized-struct text form: the setter stores ToString and
            // the getter parses it with fromString.
            get { return SerializedStuct.fromString<AlarmTasks>(Database.getNodeValue(SerialNumber, "AlarmTask")); }
            set { Database.setNodeValue(SerialNumber, "AlarmTask", value.ToString()); }
        }

     public string Alarm1Icon
     {
        get
        {
            // Returns an image key name chosen by the first alarm flag.
            if (IsAlarm1Triggered)
                return "alarm1_gif";
            return "alarm1_disabled";
        }
     }

     public string Alarm2Icon
     {
        get
        {
            // Chosen by the second alarm flag.
            if (IsAlarm2Triggered)
                return "alarm1_gif";
            return "alarm1_disabled";
        }
     }

     public string WarningIcon
     {
        get
        {          

            // Alarms take precedence over warnings. Either alarm gives the alarm icon, otherwise a
            // non-empty Warning gives the warning icon, and the result is null when neither
            // applies.
            if (IsAlarm1Triggered)
                return "alarm_small";

            if (IsAlarm2Triggered)
                return "alarm_small";

             if (Warning != null)
                if (Warning.Length > 0)
                    return "warning_small";
            return null;
        }
     }

        /// <summary>
        /// Transmit power sent with every batch and passed by ref to direct node messages, which
        /// can update it. It is a field so it can be passed by ref. It is not persisted, so each
        /// new instance starts at Low.
        /// </summary>
        public Classes.Range TXPower = Classes.Range.Low;

        public bool isNew
        {
            get{
                // True when any bit under the mask 0xFF0000 of the serial is set. For example,
                // 0x00012345 gives true and 0x0000ABCD gives false.
                if ((SerialNumber & 0xFF0000) != 0)
                    return true;
                return false;
            }
        }
        public RFNode(uint nodeSerialID)
        {
            this.SerialNumber = nodeSerialID;
            // Reading Type and possibly writing a default means that just constructing a node can
            // write to the database for that serial.
            if (Type == RFNodeType.None)
                Type = RFNodeType.LoggerWEC_01;


        }
        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public RFNode Clone()
        {
            // MemberwiseClone copies fields shallowly. The copy has the same SerialNumber, and
            // therefore every stored property, the same cached status object and the same log
            // collection. Its own TXPower field can change independently afterwards.
            return (this.MemberwiseClone() as RFNode);
        }


        #endregion
        public Int32 MemoryUsedPercents
        {
            get
            {
                // Bytes as a percentage of 125256, truncated toward zero and capped at 100. For
                // example, 62628 bytes gives 50, and anything above 125256 gives 100.
                Int32 p = (Int32)(((float)(Bytes) / 125256f) * 100f);
                if (p > 100)
                    p = 100;
                return p;
            }
        }

        public Int64 Bytes
        {
            // Set by runBatch from the page count, as (LoggedPages + 1) * 256, or 0 when all four
            // log counters are zero.
            get { return Database.getNodeLongValue(SerialNumber, "Bytes"); }
            set { Database.setNodeValue(SerialNumber, "Bytes", value);  }
        }
        public UInt32 LoggedPages
        {
            get{
                // Page count from the cached status, or 0 when none is stored.
                if (Status == null)
                    return 0;
                return Status.Pages;
                }
        }
        public Int64 BatteryLogCount
        {
            get { return Database.getNodeLongValue(SerialNumber, "BatteryLogCount"); }
            set { Database.setNodeValue(SerialNumber, "BatteryLogCount", value); }
        }

        public Int64 Sensor1LogCount
        {
            get { return Database.getNodeLongValue(SerialNumber, "Sensor1LogCount"); }
            set { Database.setNodeValue(SerialNumber, "Sensor1LogCount", value); }
        }

        public Int64 Sensor2LogCount
        {
            get { return Database.getNodeLongValue(SerialNumber, "Sensor2LogCount"); }
            set { Database.setNodeValue(SerialNumber, "Sensor2LogCount", value); }
        }

        public Int64 Sensor3LogCount
        {
            get { return Database.getNodeLongValue(SerialNumber, "Sensor3LogCount"); }
            set { Database.setNodeValue(SerialNumber, "Sensor3LogCount", value); }
        }

        public Classes.WrapAroundState IsWrapAroundEnabled
        {
            // Enum stored as an integer. runBatch derives it from bits 6 and 7 of LogStat.
            get { return (Classes.WrapAroundState)Database.getNodeLongValue(SerialNumber,"IsWrapAroundEnabled"); }
            set { Database.setNodeValue(SerialNumber, "IsWrapAroundEnabled", (Int64)value); }
        }

        public Classes.MeasurementPeriod Sensor1MeasurementPeriod
        {
            get { return (Classes.MeasurementPeriod)Database.getNodeLongValue(SerialNumber, "Sensor1MeasurementPeriod"); }
            set { Database.setNodeValue(SerialNumber, "Sensor1MeasurementPeriod", (Int64)value); }
        }
        public Classes.MeasurementPeriod Sensor2MeasurementPeriod
        {
            get { return (Classes.MeasurementPeriod)Database.getNodeLongValue(SerialNumber, "Sensor2MeasurementPeriod"); }
            set { Database.setNodeValue(SerialNumber, "Sensor2MeasurementPeriod", (Int64)value); }
        }
        public Classes.MeasurementPeriod Sensor3MeasurementPeriod
        {
            get { return (Classes.MeasurementPeriod)Database.getNodeLongValue(SerialNumber, "Sensor3MeasurementPeriod"); }
            set { Database.setNodeValue(SerialNumber, "Sensor3MeasurementPeriod", (Int64)value); }
        }

        public DateTime? MissionTimeStamp
        {
            // Start time of the node's current mission as reported in the last reply. syncLogBatch
            // formats it into the log ID used to look up stored pages and also sends it in the
            // download request.
            get { return Database.getNodeDateValue(SerialNumber, "MissionTimeStamp"); }
            set { Database.setNodeValue(SerialNumber, "MissionTimeStamp", value); }
        }

        public DateTime? CachedInfoTimestampBatch
        {
            // Info timestamp saved from the last successful reply. runBatch echoes it in the next
            // request, but when it is null or a full refresh is forced it sends a fixed early UTC
            // timestamp instead.
            get { return Database.getNodeDateValue(SerialNumber, "CachedInfoTimestampBatch"); }
            set { Database.setNodeValue(SerialNumber, "CachedInfoTimestampBatch", value); }
        }

        public DateTime? SecurityTimestampBatch
        {
            // Security counterpart of CachedInfoTimestampBatch, saved from the access-control
            // timestamp field and echoed in the same way.
            get { return Database.getNodeDateValue(SerialNumber, "SecurityTimestampBatch"); }
            set { Database.setNodeValue(SerialNumber, "SecurityTimestampBatch", value); }
        }

        public DateTime? SecurityTimeStamp
        {
            // Set by runBatch from the reply's access-control timestamp, only when access control
            // is supported and the field is present. The same value is then stamped on every
            // password entry whose permissions are updated.
            get { return Database.getNodeDateValue(SerialNumber, "SecurityTimeStamp"); }
            set { Database.setNodeValue(SerialNumber, "SecurityTimeStamp", value); }
        }
        public Int64 LowBatteryState
        {
            get { return Database.getNodeLongValue(SerialNumber, "LowBatteryState"); }
            set { Database.setNodeValue(SerialNumber, "LowBatteryState", value); }
        }

        public bool IsLogExist
        {
            // Depends on Bytes, which runBatch sets to zero when all log counters are zero.
            get { return Bytes != 0; }
        }
        public bool IsRunning
        {
            get { return Database.getNodeBoolValue(SerialNumber, "IsRunning"); }
            // runBatch sets this to true whenever the two low LogStat bits are non-zero, which
            // includes the delayed-start and full states as well as active logging.
            set { Database.setNodeValue(SerialNumber, "IsRunning", value); }
        }
        public string СachedInfoTimeStamp
        {
            get { return Database.getNodeValue(SerialNumber, "СachedInfoTimeStamp"); }
            set { Database.setNodeValue(SerialNumber, "СachedInfoTimeStamp", value); }
        }
        /// <summary>
        /// Reads four bytes at offset 0 of the node's owner text block with a direct message and
        /// returns them as an unsigned integer via extractInt4. Any other data length throws. power
        /// is passed by ref to the gateway call, so the caller's value can change.
        /// </summary>
        public static uint readDomain(AccessControl.Password access, uint serial, ref Classes.Range power)
        {

            Classes.ReadNodeTextUDBRequest req = new Classes.ReadNodeTextUDBRequest();
            req.Group = 0;
            req.NodeSerialID = serial;
            req.TextUDBNo = Classes.TextUDBNo.OwnerUserID;
            req.Offset = 0;
            req.Cnt = 4;
            Classes.ReadNodeTextUDBAnswer ans = Gateway.sendMessageToNode(access, serial, ref power, req);
            if (ans.Dat.Length != 4)
                throw new Exception("Wrong domain data.");
            return (uint)DataLog.extractInt4(ans.Dat, 0);
        }




        /// <summary>
        /// The batch methods here differ only in the request type they fill and the batch number.
        /// All of them go through runBatch, so each one also refreshes every stored node property
        /// from the reply.
        /// </summary>
        public void stopLoggerBatch(AccessControl.Password  access)
        {
            Classes.RefreshBatchRequest req = new Classes.RefreshBatchRequest();
            runBatch(req, access, (byte)Classes.BatchNumber.LogsStop,false);
        }
        public void clearAlarmsBatch(AccessControl.Password access)
        {
            Classes.RefreshBatchRequest req = new Classes.RefreshBatchRequest();
            runBatch(req, access, (byte)Classes.BatchNumber.AlarmsClear,false);
        }
        public void readSecurityBatch(AccessControl.Password access)
        {
            Classes.ReadSecurityBatchRequest req = new Classes.ReadSecurityBatchRequest();
            runBatch(req, access, (byte)Classes.BatchNumber.SecurityRead,false);

        }
        public void Sync(bool doForce)
        {
            // When no default access exists for this serial, the method returns without contacting
            // the node and without touching Warning.
            AccessControl.Password access = AccessControl.GetDefaultAccess(SerialNumber);
            if (access != null)
                _refreshBatch(access, doForce);
            
        }
        public void _refreshBatch(AccessControl.Password access, bool forceRefreshEverything)
        {
            Classes.RefreshBatchRequest req = new Classes.RefreshBatchRequest();
            // forceRefreshEverything makes runBatch send the fixed early timestamps instead of the
            // stored ones.
            runBatch(req, access, (byte)Classes.BatchNumber.Sync,forceRefreshEverything);
        }


        public void writeSecurityBatch(AccessControl.Password access,UInt32 Domain)
        {
            Classes.WriteSecurityBatchRequest req = new Classes.WriteSecurityBatchRequest();
            // Mask 0x01 with only Domain assigned. The request's other security fields are not set
            // here.
            req.Mask = 0x01;
            req.Domain = Domain;
            runBatch(req, access, (byte)Classes.BatchNumber.SecurityWrite, false);

        }

        /// <summary>
        /// Starts from mask 0x07 with the domain and both domain permission sets, then ORs in one
        /// bit for each password slot present: 0x10, 0x20, 0x40 and 0x80 for slots 0 to 3. Slots 0
        /// and 2 present give 0x07 | 0x10 | 0x40 = 0x57. The comment of a present slot must not be
        /// null and is cut to 31 characters before UTF-8 encoding.
        /// </summary>
        public void writeSecurityBatch(AccessControl.Password access, UInt32 Domain,
                                                                 Permissions homeDomainPermissions,
                                                                 Permissions alienDomainPermissions,
                                                                 bool isPassword0Exists,
                                                                 UInt32 password0,
                                                                 Permissions password0Permissions,
                                                                 String password0Comment,
                                                                 bool isPassword1Exists,
                                                                 UInt32 password1,
                                                                 Permissions password1Permissions,
                                                                 String password1Comment,
                                                                 bool isPassword2Exists,
                                                                 UInt32 password2,
                                                                 Permissions password2Permissions,
                                                                 String password2Comment,
                                                                 bool isPassword3Exists,
                                                                 UInt32 password3,
                                                                 Permissions password3Permissions,
                                                                 String password3Comment
                                                                 )
        {
            Classes.WriteSecurityBatchRequest req = new Classes.WriteSecurityBatchRequest();
            req.Mask = 0x07;
            req.Domain = Domain;
            req.DomainAccessRights = homeDomainPermissions;
            req.AlienDomainAccessRights = alienDomainPermissions;

            if (isPassword0Exists)
            {
                req.Mask|= 0x10;
                req.Password0 = password0;
                req.Password0AccessRights = password0Permissions;
                // The limit counts characters, not bytes, and non-ASCII characters encode to more
                // than one UTF-8 byte each.
                if (password0Comment.Length > 31)
                    password0Comment = password0Comment.Substring(0, 31);
                req.Password0Comment = System.Text.Encoding.UTF8.GetBytes(password0Comment);
            }
            if (isPassword1Exists)
            {
                req.Mask |= 0x20;
                req.Password1 = password1;
                req.Password1AccessRights = password1Permissions;
                if (password1Comment.Length > 31)
                    password1Comment = password1Comment.Substring(0, 31);
                req.Password1Comment = System.Text.Encoding.UTF8.GetBytes(password1Comment);
            }
            if (isPassword2Exists)
            {
                req.Mask |= 0x40;
                req.Password2 = password2;
                req.Password2AccessRights = password2Permissions;
                if (password2Comment.Length > 31)
                    password2Comment = password2Comment.Substring(0, 31);
                req.Password2Comment = System.Text.Encoding.UTF8.GetBytes(password2Comment);
            }
            if (isPassword3Exists)
            {
                req.Mask |= 0x80;
                req.Password3 = password3;
                req.Password3AccessRights = password3Permissions;
                if (password3Comment.Length > 31)
                    password3Comment = password3Comment.Substring(0, 31);
                req.Password3Comment = System.Text.Encoding.UTF8.GetBytes(password3Comment);
            }


            runBatch(req, access, (byte)Classes.BatchNumber.SecurityWrite, false);
        }

        
        public void startLoggerBatch(AccessControl.Password  access, Classes.LoggerTask Task, string Location, string MissionComment)
        {

            // Copies the task's start time and three sensor intervals and UTF-8 encodes location
            // and comment with no truncation. It picks the wrap-around start batch only when the
            // task's state equals Enabled, and the end-of-memory start batch otherwise.
            Classes.StartLoggerBatchRequest req = new Classes.StartLoggerBatchRequest();
            req.MissionTimeStamp = Task.MissionTimeStamp;
            req.Sensor1Interval = Task.Sensor1MeasurementPeriod;
            req.Sensor2Interval = Task.Sensor2MeasurementPeriod;
            req.Sensor3Interval = Task.Sensor3MeasurementPeriod;
            req.Location = Encoding.UTF8.GetBytes(Location);
            req.MissionComment = Encoding.UTF8.GetBytes(MissionComment);
            runBatch(req, access, Task.isWrapAroundEnabled == Classes.WrapAroundState.Enabled ? (byte)Classes.BatchNumber.LogsStartWA : (byte)Classes.BatchNumber.LogsStartEoM,false);
        }
        public void setReportBatch(AccessControl.Password access, Classes.MeasurementPeriod ReportTask, byte DatalogTask)
        {

            Classes.SetReportBatchRequest req = new Classes.SetReportBatchRequest();
            req.ReportTask = ReportTask;
            // DatalogTask is passed to the node unchanged as a raw byte.
            req.DatalogTask = DatalogTask;
            runBatch(req, access, (byte)Classes.BatchNumber.SetReportRate,false);

        }

        public void setAlarmTaskBatch(AccessControl.Password access, AlarmTasks task)
        {
            Classes.SetAlarmBatchRequest req = new Classes.SetAlarmBatchRequest();
            req.Task = task;

            runBatch(req, access, (byte)Classes.BatchNumber.SetAlarmTask,false);

        }


        /// <summary>
        /// Shared send-and-store path. It completes the caller's partly filled request with
        /// addressing, power, fixed retry settings, echoed timestamps, the home-domain hash and up
        /// to four password hashes, sends it, and writes most reply fields into the stored
        /// properties. A null reply becomes a TimeoutException, which sets the failure Warning and
        /// is rethrown. Other exceptions leave Warning as it was and propagate.
        /// </summary>
        public void runBatch(Classes.BatchStruct request, AccessControl.Password access,byte BatchNumber,bool forceRefreshEverything)
        {
            
            try
            {
            // This same descriptor list goes out with every batch as ReplyDescriptors. Every field
            // read from the reply below is in it, and the permission and battery fields are read
            // only after an IsFieldExist check.
            Classes.BatchFields[] replyDescriptors = new Classes.BatchFields[]{                                            BatchFields.FLD_NODE_TYPE,
                                            BatchFields.FLD_SW_REV,
                                            BatchFields.FLD_HW_REV,
                                            BatchFields.FLD_BOOT_REV,

			                                BatchFields.FLD_RSSI,          
			                                BatchFields.FLD_BVOLT,         
			                                BatchFields.FLD_PAGES,         
			                                BatchFields.FLD_INFO_TIMESTAMP,
			                                BatchFields.FLD_ACS_TIMESTAMP, 
                                            BatchFields.FLD_TIME,
			                                BatchFields.FLD_LOGSTAT,       
			                                BatchFields.FLD_RF_REPORTS,
                                            
			                                BatchFields.FLD_SNS1_VAL,      
			                                BatchFields.FLD_SNS2_VAL,      
			                                BatchFields.FLD_SNS3_VAL,      
			                                BatchFields.FLD_SNS1_DESCR,    
			                                BatchFields.FLD_SNS2_DESCR,    
			                                BatchFields.FLD_SNS3_DESCR,    
			                                                                
			                                BatchFields.FLD_STARTTIME,     
			                                BatchFields.FLD_SNS1_PER,      
			                                BatchFields.FLD_SNS2_PER,      
			                                BatchFields.FLD_SNS3_PER,      
			                                BatchFields.FLD_BATLOG_CNT,    
			                                BatchFields.FLD_SNS1LOG_CNT,   
			                                BatchFields.FLD_SNS2LOG_CNT,   
			                                BatchFields.FLD_SNS3LOG_CNT,   
			                                BatchFields.FLD_DOMAIN_AR,     
			                                BatchFields.FLD_ALIEN_AR,      
			                                BatchFields.FLD_PASS0_AR,      
			                                BatchFields.FLD_PASS1_AR,      
			                                BatchFields.FLD_PASS2_AR,      
			                                BatchFields.FLD_PASS3_AR,      
			                                BatchFields.FLD_ORRV_BATT,
                                            BatchFields.FLD_DOMAIN_AR_RD,     
			                                BatchFields.FLD_ALIEN_AR_RD,      
			                                BatchFields.FLD_PASS0_AR_RD,      
			                                BatchFields.FLD_PASS1_AR_RD,      
			                                BatchFields.FLD_PASS2_AR_RD,
			                                BatchFields.FLD_PASS3_AR_RD}; 

            // The home-domain password entry is fetched before sending. Its hash goes into
            // SecurityCheckDomain, and on supported firmware its permissions are updated from the
            // reply.
            AccessControl.Password homePass = AccessControl.getDomainAccess(AccessControl.ItemType.Logger, SerialNumber, AccessControl.Domain);
           
         
            // Holds up to four stored password hashes for this logger, in the order getPasswords
            // yields them; unused slots stay 0. The same order matches each reply slot back to a
            // password entry later, so both getPasswords calls must return the entries in the same
            // sequence.
            UInt32[] passwordHashes = new UInt32[4];
            int index = 0;
            foreach (AccessControl.Password pass in AccessControl.getPasswords(AccessControl.ItemType.Logger, SerialNumber))
            {
            passwordHashes[index] = pass.passwordHash;
		        index++;
                
		        if (index >= 4)
			    break;
            }
            request.Group = 0;
            request.NodeSerialID = SerialNumber;
            request.RFPower = TXPower;
            // WakeupDiration, WkpRtrLim and NumberOfRetries are the same fixed values for every
            // batch.
            request.WakeupDiration = (byte)4;
            if (access != null)
                request.DomPass = access.DomPass;
            request.DomainOrPassword = access.passwordHash;
            request.BatchNumber = BatchNumber;
            request.WkpRtrLim = (byte)42;
            request.NumberOfRetries = (byte)16;

            // A forced refresh or a missing stored timestamp sends a fixed early UTC timestamp in
            // place of the echoed one.
            request.InfoTimeStamp = CachedInfoTimestampBatch == null || forceRefreshEverything? new DateTime(2001, 1, 1, 0, 0, 1, DateTimeKind.Utc) : (DateTime)CachedInfoTimestampBatch;
            request.SecurityTimeStamp = SecurityTimestampBatch == null || forceRefreshEverything ?  new DateTime(2001, 1, 1, 0, 0, 1, DateTimeKind.Utc) : (DateTime)SecurityTimestampBatch;

            request.SecurityCheckDomain = homePass.passwordHash;
            request.SecurityCheckPassword1 = passwordHashes[0];
            request.SecurityCheckPassword2 = passwordHashes[1];
            request.SecurityCheckPassword3 = passwordHashes[2];
            request.SecurityCheckPassword4 = passwordHashes[3];
            // Sends the computer's local time, not UTC.
            request.NewDateTime = DateTime.Now;


        request.ReplyDescriptors = replyDescriptors;

                // The gateway's reply is cast directly, so a reply of another non-null type throws
                // InvalidCastException, which is not turned into a timeout warning.
                Classes.RefreshBatchAnswer answ = (Classes.RefreshBatchAnswer)Gateway.sendMessage(request as SerializedStuct);
				if (answ == null) 
					throw new TimeoutException();

                // Identity and revisions are stored first, because IsAccessControlSupported below
                // reads Type and SoftwareRevision back from the database.
                Type = answ.GetField<Classes.RFNodeType>(Classes.BatchFields.FLD_NODE_TYPE);
                SoftwareRevision = answ.GetField<Classes.Revision>(Classes.BatchFields.FLD_SW_REV).ToInt();
                HardwareRevision = answ.GetField<Classes.Revision>(Classes.BatchFields.FLD_HW_REV).ToInt();
                BootloaderRevision = answ.GetField<Classes.Revision>(Classes.BatchFields.FLD_BOOT_REV).ToInt();


           

                // The read-back permission fields are stored only when present, so values from an
                // earlier sync survive a reply that omits them.
                if (answ.IsFieldExist(Classes.BatchFields.FLD_DOMAIN_AR_RD))
                    HomeDomainPermission = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_DOMAIN_AR_RD);

                if (answ.IsFieldExist(Classes.BatchFields.FLD_ALIEN_AR_RD))
                    AlienDomainPermission = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_ALIEN_AR_RD);
                if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS0_AR_RD))
                    Password0Permission = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS0_AR_RD);
                if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS1_AR_RD))
                    Password1Permission = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS1_AR_RD);
                if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS2_AR_RD))
                    Password2Permission = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS2_AR_RD);
                if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS3_AR_RD))
                    Password3Permission = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS3_AR_RD);


                    // The reply's access-control fields are used only on firmware that supports
                    // them. For older revisions the home-domain entry instead gets a fixed broad
                    // permission set stamped with local time.
                    if (IsAccessControlSupported())
                    {
                        // Without an access-control timestamp in the reply, no password
                        // permissions are changed.
                        if (answ.IsFieldExist(Classes.BatchFields.FLD_ACS_TIMESTAMP))
                        {
                            this.SecurityTimeStamp = answ.GetField<DateTime?>(Classes.BatchFields.FLD_ACS_TIMESTAMP);

                            if (answ.IsFieldExist(Classes.BatchFields.FLD_DOMAIN_AR))
                            {
                                homePass.permissions = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_DOMAIN_AR);
                                homePass.SecurityTimeStamp = SecurityTimeStamp;
                            }
                            // Each stored password is matched by hash to the slot it had in the
                            // request and takes that slot's permissions. The continue statements
                            // mean an entry updates at most once, from the first slot whose hash
                            // equals its own.
                            foreach (AccessControl.Password pass in AccessControl.getPasswords(AccessControl.ItemType.Logger, SerialNumber))
                            {

                                if (passwordHashes[0] == pass.passwordHash)
                                {
                                    if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS0_AR))
                                    {
                                    pass.permissions = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS0_AR);
                                    pass.SecurityTimeStamp = this.SecurityTimeStamp;
                                   
                                    }
                                    continue;
                                }

                                if (passwordHashes[1] == pass.passwordHash)
                                {

                                    if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS1_AR))
                                    {
                                 
                                    pass.permissions = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS1_AR);
                                    pass.SecurityTimeStamp = this.SecurityTimeStamp;
                                    }
                                    continue;
                                }

                                if (passwordHashes[2] == pass.passwordHash)
                                {

                                    if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS2_AR))
                                    {
                                    
                                    pass.permissions = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS2_AR);
                                    pass.SecurityTimeStamp = this.SecurityTimeStamp;
                                    }
                                    continue;
                                }
                                if (passwordHashes[3] == pass.passwordHash)
                                {
                                    if (answ.IsFieldExist(Classes.BatchFields.FLD_PASS3_AR))
                                    {
                                    pass.permissions = answ.GetField<TempReport.API.Permissions>(Classes.BatchFields.FLD_PASS3_AR);
                                    pass.SecurityTimeStamp = this.SecurityTimeStamp;
                                    }
                                    continue;
                                }

                                
                            }
                        }
                    }
                    else
                    {
                        // for old versions of firmware allow only access with domain password
                        AccessControl.Password homePass2 = AccessControl.getDomainAccess(AccessControl.ItemType.Logger, SerialNumber, AccessControl.Domain);
                        // Only the home-domain entry gets these rights; other stored passwords
                        // keep whatever permissions they already had.
                        homePass2.permissions = Permissions.Download | Permissions.CaptureLogs | Permissions.TravelerSetting | Permissions.ReportSetting | Permissions.AlarmSetting | Permissions.IntervalSetting | Permissions.ReadLogs | Permissions.ReadFirstPage | Permissions.ReadAllPages | Permissions.ForceFirstPage | Permissions.TopOfMemorySetting | Permissions.ReadAdvanceSensors;
                        homePass2.SecurityTimeStamp = DateTime.Now;

                    }

                    // Only the low four bits of the ORRV value become BatteryState, so 0x3A stores
                    // 0x0A, which is 10.
                    if (answ.IsFieldExist(Classes.BatchFields.FLD_ORRV_BATT))
                        this.BatteryState = (BatteryImpedance)(answ.GetField<OrrvBatt>(Classes.BatchFields.FLD_ORRV_BATT).ORRV & 0x0F);
                    else
                        this.BatteryState = null;




                    // A new status object is built from the reply and stored through the Status
                    // setter, which both caches and persists it. The properties derived below then
                    // read this new status.
                    Classes.GetNodeStatusAnswer st = new Classes.GetNodeStatusAnswer();

                    st.RSSI = answ.GetField<Classes.RSSI>(Classes.BatchFields.FLD_RSSI);
                    st.Bvolt =answ.GetField<UInt32>(Classes.BatchFields.FLD_BVOLT);
                    st.Pages=answ.GetField<UInt32>(Classes.BatchFields.FLD_PAGES);
                    st.LogStat =answ.GetField<Byte>(Classes.BatchFields.FLD_LOGSTAT);
                    st.ReportDescription = answ.GetField<Classes.RF_Reports>(Classes.BatchFields.FLD_RF_REPORTS);
                    st.Sensor1 = new Classes.SensorStruct();
                    st.Sensor1.Type =answ.GetField<Classes.SensorTypeFormat>(Classes.BatchFields.FLD_SNS1_DESCR).Type;
                    st.Sensor1.Format = answ.GetField<Classes.SensorTypeFormat>(Classes.BatchFields.FLD_SNS1_DESCR).Format;
                    st.Sensor1.Value =answ.GetField<UInt32>(Classes.BatchFields.FLD_SNS1_VAL);
                    st.Sensor2 = new Classes.SensorStruct();
                    st.Sensor2.Type = answ.GetField<Classes.SensorTypeFormat>(Classes.BatchFields.FLD_SNS2_DESCR).Type;
                    st.Sensor2.Format = answ.GetField<Classes.SensorTypeFormat>(Classes.BatchFields.FLD_SNS2_DESCR).Format;
                    st.Sensor2.Value =answ.GetField<UInt32>(Classes.BatchFields.FLD_SNS2_VAL);
                    st.Sensor3 = new Classes.SensorStruct();
                    st.Sensor3.Type = answ.GetField<Classes.SensorTypeFormat>(Classes.BatchFields.FLD_SNS3_DESCR).Type;
                    st.Sensor3.Format =answ.GetField<Classes.SensorTypeFormat>(Classes.BatchFields.FLD_SNS3_DESCR).Format;
                    st.Sensor3.Value =answ.GetField<UInt32>(Classes.BatchFields.FLD_SNS3_VAL);
                    st.NodeTime =answ.GetField<DateTime>(Classes.BatchFields.FLD_TIME);
                    st.InfoTimeStamp =answ.GetField<DateTime?>(Classes.BatchFields.FLD_INFO_TIMESTAMP);
                    this.Status = st;

                    // The two low LogStat bits give the run state: 0 stopped, 1 delayed start, 2
                    // logging, 3 full. LogStat 0x92 has low bits 2, so the node is logging and
                    // running; bit 0x10 is set, so alarm 1 is triggered; and bits 6 and 7 give
                    // wrap-around state 2.
                    IsRunning = (Status.LogStat & 0x3) != 0x00 ? true : false;
                    switch (Status.LogStat & 0x3)
                    {
                        case 0: RunningStatus = "stopped";
                            break;
                        case 1: RunningStatus = "not logging (delayed start)";
                            break;
                        case 2: RunningStatus = "logging";
                            break;
                        case 3: RunningStatus = "full";
                            break;
                        default: RunningStatus = "";
                            break;
                    }

                    IsAlarm1Triggered = ((Status.LogStat & 0x10) != 0x00) ? true : false;
                    IsAlarm2Triggered = ((Status.LogStat & 0x20) != 0x00) ? true : false;
                    // These are refreshed after the new status is assigned, so the stored text
                    // matches this reply.
                    CurrentValues = this.SensorsStatus;
                    CurrentValues1 = this.SensorsStatus1;
                    CurrentValues2 = this.SensorsStatus2;
                    CurrentValues3 = this.SensorsStatus3;
                    MissionTimeStamp =answ.GetField<DateTime?>(Classes.BatchFields.FLD_STARTTIME);
                    // Bits 6 and 7 of LogStat are masked with 0xC0 and shifted down, giving a
                    // value from 0 to 3.
                    IsWrapAroundEnabled = (Classes.WrapAroundState)((Status.LogStat & 0xc0) >> 6);
                    Sensor1MeasurementPeriod =answ.GetField<Classes.MeasurementPeriod>(Classes.BatchFields.FLD_SNS1_PER);
                    Sensor2MeasurementPeriod =answ.GetField<Classes.MeasurementPeriod>(Classes.BatchFields.FLD_SNS2_PER);
                    Sensor3MeasurementPeriod =answ.GetField<Classes.MeasurementPeriod>(Classes.BatchFields.FLD_SNS3_PER);

                    BatteryLogCount =answ.GetField<UInt32>(Classes.BatchFields.FLD_BATLOG_CNT);
                    Sensor1LogCount =answ.GetField<UInt32>(Classes.BatchFields.FLD_SNS1LOG_CNT);
                    Sensor2LogCount =answ.GetField<UInt32>(Classes.BatchFields.FLD_SNS2LOG_CNT);
                    Sensor3LogCount =answ.GetField<UInt32>(Classes.BatchFields.FLD_SNS3LOG_CNT);
                    // Counts one page beyond the reported number: 9 pages gives (9 + 1) * 256 =
                    // 2560 bytes. The result is then forced to 0 when all four log counters are
                    // zero, even if pages are reported.
                    Bytes = (LoggedPages + 1) * 256;
                    if (Sensor1LogCount + Sensor2LogCount + Sensor3LogCount + BatteryLogCount == 0)
                        Bytes = 0;
                    // Both timestamps are saved so the next request that is not forced echoes them
                    // back.
                    CachedInfoTimestampBatch = Status.InfoTimeStamp;
                    SecurityTimestampBatch =answ.GetField<DateTime?>(Classes.BatchFields.FLD_ACS_TIMESTAMP);
                
                    // Success clears the stored warning, so Warning falls back to the staleness
                    // check. Updated is stamped last, so an exception anywhere above leaves the
                    // previous sync time in place.
                    Warning = null;
                    
                    Updated = DateTime.Now;
            }
            catch (TimeoutException exc)
            {
                // Only timeouts, which include a null reply, record this text before rethrowing.
                Warning = "Last synchronization was unsuccessful.";
                throw exc;
            }

        }
        public bool IsAccessControlSupported()
        {
            // The listed logger types need a SoftwareRevision of at least 2018: a listed type at
            // 2017 returns false and at 2018 returns true. Any type not listed, None included,
            // counts as supported whatever its revision.
            switch (Type)
            {
                case RFNodeType.LoggerWEC_01:
                case RFNodeType.Logger_WEC_02_C:
                case RFNodeType.Logger_WEC_02_D:
                case RFNodeType.Logger_WEC_02_F:
                case RFNodeType.Logger_WEC_02_P:
                case RFNodeType.Logger_WEC_02_Q:
                case RFNodeType.Logger_WEC_02_T:
                    if (this.SoftwareRevision < 2018)
                        return false;
                    break;
            }
            return true;
        }

        public RFNode.LogCollection Logs
        {
            get
            {
                // Created once per instance with the serial number current at that moment.
                if (_Logs == null)
                    _Logs = new RFNode.LogCollection(SerialNumber);
                return _Logs;
            }
        }

      /// <summary>
      /// Builds a download request carrying the known mission start, the highest stored page of
      /// that mission and a bitmap of pages still missing. It resets this serial's entries in the
      /// gateway's shared download dictionaries, optionally starts a progress-polling thread, runs
      /// the LogsSync batch, and stops the thread however the batch ends. With no known mission,
      /// the request goes out with top page 0 and an empty map.
      /// </summary>
      public void syncLogBatch(Action<ProgressCallbackResult> ProgressCallback,AccessControl.Password access)
      {

          Classes.DownloadLogBatchRequest req = new Classes.DownloadLogBatchRequest();
          req.LastKnownMissionTimeStamp = this.MissionTimeStamp;
          req.TopPageNumber = 0;
          req.PageWindowMap = new byte[0];

      
             // The gateway dictionaries are shared across threads and guarded by locking
             // pagesToDownload. An init value of -1 means the total is not known yet, and the
             // watcher waits for it to change.
             lock(Gateway.pagesToDownload)
             {
                 // Replacing the list drops any pages queued for this serial by an earlier call.
                 Gateway.pagesToDownload[this.SerialNumber] = new List<uint>();
                 Gateway.pagesToDownload_init[this.SerialNumber] = -1;
                 Gateway.pagesToDownload_count[this.SerialNumber] = 0;
             }

           if (MissionTimeStamp != null)
           {
              

               // The same ddMMyyyyHHmmss form that Log.StartDate parses, so only pages of the
               // current mission are looked up.
               string logId = ((DateTime)MissionTimeStamp).ToString("ddMMyyyyHHmmss");
               // TopPageNumber becomes the highest page number already stored, or stays 0 if there
               // is none.
               foreach (uint j in Database._getLogsPages(this.SerialNumber, logId))
               {
                   if (j > req.TopPageNumber)
                       req.TopPageNumber = j;
               }

               // Walks down from TopPageNumber over at most 512 pages, one bit per page, packed
               // most significant bit first into bytes of eight, so the first page checked lands
               // in the top bit of the first byte. A page counts as missing when it is absent or
               // not exactly 256 bytes, and missing pages are also added to the gateway's list.
               // Top page 3 with pages 3 and 1 missing gives the single byte 0xA0.
               byte sequenceBlock = 0;
               {
                   List<byte> listBlocks = new List<byte>();

                   for (uint i = 0; i < 512; sequenceBlock <<= 1, i++)
                   {
                       if (i > req.TopPageNumber)
                         break;

                       uint pageRealID = req.TopPageNumber - i;
                       byte[] data = Database.getPage(this.SerialNumber, logId, pageRealID);
                       bool isNeeded = false;
                       if (data == null)
                           isNeeded = true;
                       else
                       {
                           if (data.Length != 256)
                               isNeeded = true;
                       }
                       if (isNeeded)
                       {
                           // The bit goes in at the bottom and is moved up by the shift in the
                           // loop's increment, which also runs after the continue below.
                           sequenceBlock |= 0x01;
                           lock (Gateway.pagesToDownload)
                           {
                               Gateway.pagesToDownload[this.SerialNumber].Add(pageRealID);
                           }
                       }
                 
                     
                       if ((i % 8) == 7)
                       {
                           listBlocks.Add(sequenceBlock);
                           sequenceBlock = 0;
                           continue;
                       }

                       // When the walk reaches page 0 or the 512th page partway through a byte,
                       // zeros are shifted in for the remaining positions so the last byte keeps
                       // the same top-first layout.
                       if ((pageRealID == 0) || (i == 511))
                       {
                           for (; (i % 8) != 7; i++)
                               sequenceBlock <<= 1;
                           listBlocks.Add(sequenceBlock);
                           break;
                       }
                   }
                   // Trailing zero bytes are dropped, so a mission with nothing missing sends an
                   // empty map, and a map of 0xA0 0x00 becomes just 0xA0.
                   while (listBlocks.Count>0)
                   {
                       if (listBlocks[listBlocks.Count - 1] != 0)
                           break;
                       listBlocks.RemoveAt(listBlocks.Count - 1);
                   }
               

                   req.PageWindowMap = listBlocks.ToArray();
               }
           }

           System.Threading.Thread watcher = null;

           if (ProgressCallback!=null )
           {
               // Polls every 100 ms until the gateway sets a total for this serial, then reports
               // each time the gateway's count changes. Exceptions from the callback are swallowed
               // so they cannot stop the polling. The loop has no exit of its own: it ends only
               // through the Abort in the finally block, and IsBackground keeps it from holding
               // the process open.
               watcher = new System.Threading.Thread(delegate()
               {
                   Int32 totalPageCount = 0;
                  
                   while (true)
                   {
                       System.Threading.Thread.Sleep(100);
                       lock (Gateway.pagesToDownload)
                       {
                           if (Gateway.pagesToDownload_init[this.SerialNumber] != -1)
                           {
                            
                               totalPageCount = Gateway.pagesToDownload_init[this.SerialNumber];
                               break;
                           }
                       }
                   }
                   Int32 lastPageCount = -1;
                   for (; ; )
                   {
                       System.Threading.Thread.Sleep(100);
                       lock (Gateway.pagesToDownload)
                       {
                            if (Gateway.pagesToDownload_count[this.SerialNumber] != lastPageCount)
                        {
                            lastPageCount= Gateway.pagesToDownload_count[this.SerialNumber];
                            try
                            {
                                // With an initial total of 40 and a current count of 15, this
                                // reports 25 of 40.
                                ProgressCallback(new ProgressCallbackResult(totalPageCount-lastPageCount,totalPageCount));
                            }
                            catch
                            {
                               
                            }
                        }


                       }


                   }
               });
               watcher.IsBackground = true;
               watcher.Start();
           }

           
           // The finally block aborts and joins the watcher whether runBatch returns or throws, so
           // no polling thread outlives this call.
           try
           {
               runBatch(req, access, (byte)Classes.BatchNumber.LogsSync, false);
               
              
           }
           finally
           {

               if (watcher != null)
               {
                   watcher.Abort();
                   watcher.Join();
               }
           }

      }

		/// <summary>
		/// A page counts as valid when DataLog.getLog parses it on its own without throwing. The
		/// valid-entry count it outputs is ignored.
		/// </summary>
		public static bool ValidatePage(byte[] data)
		{
			try
			{
				int numValid = 0;
				DataLog.getLog(new List<byte[]>(new byte[][]{data}),0,true,out numValid);
			}
			catch
			{
			    return false;
			}
			return true;
		}
        /// <summary>
        /// Reads the first three 256-byte blocks of the node's EEPROM data in order and returns the
        /// first one that carries the requested page number in bytes 1 to 3 and, when logid is
        /// given, that id in byte 0. A missing reply, missing data or wrong length moves on to the
        /// next block. Requests are sent only when SoftwareRevision is from 2026 up to but not
        /// including 2035; otherwise, or when no block matches, it throws with errorText.
        /// </summary>
        public byte[] RetrieveSystemPage(uint serialNumber, AccessControl.Password access, int requestedPage, String errorText, byte? logid, System.DateTime? missionStartTime)
        {
            for (uint i = 0; i < 3; i++)
            {
                if (this.SoftwareRevision >= 2026 && this.SoftwareRevision < 2035)
                {
                    Classes.ReadNodeBinaryUDBRequest req = new Classes.ReadNodeBinaryUDBRequest();
                    req.NodeSerialID = this.SerialNumber;
                    req.LogsUDBNo = Classes.BinaryUDBNo.EEPROM;
                    // Block i starts at byte i * 256, so i = 2 reads bytes 512 to 767.
                    req.Offset = i * 256; // measured in bytes
                    req.Cnt = 256;// measured in bytes ;
                    Classes.ReadNodeBinaryUDBAnswer ans = Gateway.sendMessageToNode(access, this.SerialNumber, ref this.TXPower, req);
                    if (ans == null)
                        continue;
                    if (ans.Dat == null)
                        continue;
                    if (ans.Dat.Length != 256)
                        continue;
                    if (logid != null)
                        if (logid != ans.Dat[0])
                            continue;

                    if (ZenlaVo.Lib.Utilities.extractInt3(ans.Dat, 1) == requestedPage)
                    {
                        // Page 0 is also parsed as a log. When a mission start is given, its UTC
                        // value must equal the parsed start date.
                        if (requestedPage == 0)
                        {
                            try
                            {
                                Int32 valid = 0;
                                DataLog log = new DataLog(new List<byte[]>(new byte[][] { ans.Dat }), false, out valid);
                                if (missionStartTime != null)
                                {
                                    // The comparison is exact, so a start time that differs by any
                                    // fraction of a second skips the block. A parse failure skips
                                    // it as well.
                                    if (((DateTime)missionStartTime).ToUniversalTime() != log.MissionStartDate)
                                        continue;
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }

                        return ans.Dat;
                    }
                }
            }
            throw new Exception(errorText);
        }

        public static void DumpPage(string pageSource, int page, byte[] data)
        {
            // Passes 16 as the size argument to the hex dump.
            DumpPage(pageSource, page, data, 16);
        }

        public static void DumpPage(string pageSource, int page, byte[] data,int pageSize)
        {
            // Appends a separator line, a header and a hex dump of the page to pages.txt in the
            // configured folder. It does nothing when no folder is set, and any I/O exception is
            // swallowed so the caller is never interrupted.
            try
            {
                if (String.IsNullOrEmpty(Settings.PagesLogPath))
                    return;
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(
                    System.IO.Path.Combine(Settings.PagesLogPath, "pages.txt"), true))
                {
                    sw.WriteLine("-----------------------------------------------------");    
                    sw.WriteLine("Page #" + page + " from " + pageSource);
                    sw.Write(Utilities.HexDump(data, pageSize));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Held in memory only, unlike most properties here, so it is lost when the instance is
        /// recreated and is copied along by Clone.
        /// </summary>
        public Int32 DownloadProcent
        {
            get; set;
        }

        /// <summary>
        /// Automatic-download scheduling settings. This class only stores and returns them.
        /// </summary>
        public bool IsAutomaticDownloadEnabled
        {
            get { return Database.getNodeBoolValue(this.SerialNumber, "IsAutomaticDownloadEnabled"); }
            set { Database.setNodeValue(this.SerialNumber, "IsAutomaticDownloadEnabled", value); }
        }

        public DateTime? LastSuccessfulDownload
        {
            get { return Database.getNodeDateValue(this.SerialNumber, "LastSuccessfulDownload"); }
            set { Database.setNodeValue(this.SerialNumber, "LastSuccessfulDownload", value); }
        }

        public Int64 ScheduledAutomaticDownloadDay
        {
            get { return Database.getNodeLongValue(this.SerialNumber, "ScheduledAutomaticDownloadDay"); }
            set { Database.setNodeValue(this.SerialNumber, "ScheduledAutomaticDownloadDay", value); }
        }

        public Int64 ScheduledAutomaticDownloadTime
        {
            get { return Database.getNodeLongValue(this.SerialNumber, "ScheduledAutomaticDownloadTime"); }
            set { Database.setNodeValue(this.SerialNumber, "ScheduledAutomaticDownloadTime", value); }
        }

        public Int64 AutomaticDownloadInterval
        {
            get { return Database.getNodeLongValue(this.SerialNumber, "AutomaticDownloadInterval"); }
            set { Database.setNodeValue(this.SerialNumber, "AutomaticDownloadInterval", value); }
        }

        /// <summary>
        /// Gets access that must allow ChangeSecurity, sends the three password commands in the
        /// order shown, then sends a sleep prescript with parameter 1. The return value is always
        /// true.
        /// </summary>
        public bool Capture()
        {
            AccessControl.Password access = AccessControl.GetAccessFor(TempReport.API.Permissions.ChangeSecurity, SerialNumber);
            Classes.SetRFPasswordRequest.Send(access, ref TXPower, SerialNumber, Classes.PassCmd.RD_DOMAIN_AR, 0, Permissions.NoAccess);  // to put the bit the node need
            Classes.SetRFPasswordRequest.Send(access, ref TXPower, SerialNumber, Classes.PassCmd.WR_DOMAIN, AccessControl.Domain, Permissions.NoAccess); // set the domain to default
            Classes.SetRFPasswordRequest.Send(access, ref TXPower, SerialNumber, Classes.PassCmd.WR_ALIEN_AR, 0, Permissions.NoAccess); // reset alien access

            Gateway.sendMessage(new Classes.RunPrescriptRequest() { NodeSerialID = this.SerialNumber, Group = 0, PrescriptParam = 1, PrescriptCommand = Classes.PrescriptCommand.Sleep });
            return true;

        }

        public void sleep()
        {
            // Waits for an answer by default.
            sleep(true);
        }

        /// <summary>
        /// Waits for any running script on the port to finish, then sends a sleep prescript with
        /// parameter 0, setting PrescriptParam2 to 1 when no answer is awaited. Every exception is
        /// swallowed, so callers cannot tell whether the request was sent.
        /// </summary>
        public void sleep(bool isWaitForAnswer)
        {
            try
            {

               RFPort.WaitForScriptComplete();
                Classes.RunPrescriptRequest req = new Classes.RunPrescriptRequest();
                req.NodeSerialID = SerialNumber;
                req.Group = 0;
                req.PrescriptParam = 0;
                req.PrescriptCommand = Classes.PrescriptCommand.Sleep;
                if (!isWaitForAnswer)
                    req.PrescriptParam2 = 1;
                Gateway.sendMessage(req);
                return;

            }
            catch (System.Exception)
            {
            }
            return;
        }
    }

}
