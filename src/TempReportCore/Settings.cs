/*
 * Exposes the application's user preferences as static properties, each reading from and writing
 * straight through to the TempReport.API.PlugIns.UserSettings store under a string key equal to
 * the property's own name. Each getter picks getString, getBoolean or getDateTime to match the
 * property type and passes a per-type second argument: null, false or a fixed early date. Each
 * setter calls set with the same key. A third boolean argument is always the same in a getter and
 * its setter, and is true only for the five password and subscription-key entries. No field holds
 * any value here, so every read and write reaches the store directly and no call order has to be
 * kept.
 */
namespace TempReportCore
{
    using System;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using TempReportCore;

    /// <summary>
    /// The class has no fields and no caching, so each property access is a separate call into
    /// UserSettings. Code that reads a setting repeatedly in a loop makes one store call per read.
    /// There is nothing to initialize or reset before first use.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The getter and setter of each property must use the same key literal. If only one were
        /// changed, the setter would write under a key the getter never reads, and assigned values
        /// would no longer be seen on reading.
        /// </summary>
        public static string MQTTTopic { get { return TempReport.API.PlugIns.UserSettings.getString("MQTTTopic", null, false); } set { TempReport.API.PlugIns.UserSettings.set("MQTTTopic", value, false); } }
        public static string MQTTClient { get { return TempReport.API.PlugIns.UserSettings.getString("MQTTClient", null, false); } set { TempReport.API.PlugIns.UserSettings.set("MQTTClient", value, false); } }
        public static string MQTTUsername { get { return TempReport.API.PlugIns.UserSettings.getString("MQTTUsername", null, false); } set { TempReport.API.PlugIns.UserSettings.set("MQTTUsername", value, false); } }
        public static string MQTTPassword { get { return TempReport.API.PlugIns.UserSettings.getString("MQTTPassword", null, false); } set { TempReport.API.PlugIns.UserSettings.set("MQTTPassword", value, false); } }
        public static string MQTTHost { get { return TempReport.API.PlugIns.UserSettings.getString("MQTTHost", null, false); } set { TempReport.API.PlugIns.UserSettings.set("MQTTHost", value, false); } }

        /// <summary>
        /// Host and port are separate keys, so a caller building a connection must read both.
        /// Nothing here joins or validates them.
        /// </summary>
        public static string SMTPHost { get { return TempReport.API.PlugIns.UserSettings.getString("SMTPHost", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPHost", value, false); } }
        /// <summary>
        /// Ports are kept as strings, so SMTPPort, ProxyPort and LanExportTargetPort must be parsed
        /// by the caller. The getter passes null as its second argument, so a caller should be
        /// ready for a missing or non-numeric value.
        /// </summary>
        public static string SMTPPort { get { return TempReport.API.PlugIns.UserSettings.getString("SMTPPort", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPPort", value, false); } }
        /// <summary>
        /// DirectSMTPFrom and SMTPFrom are separate keys, and nothing in this class copies one to
        /// the other.
        /// </summary>
        public static string DirectSMTPFrom { get { return TempReport.API.PlugIns.UserSettings.getString("DirectSMTPFrom", null, false); } set { TempReport.API.PlugIns.UserSettings.set("DirectSMTPFrom", value, false); } }
        public static string SMTPLogin { get { return TempReport.API.PlugIns.UserSettings.getString("SMTPLogin", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPLogin", value, false); } }
        /// <summary>
        /// The third argument is true here and for SMSExpressPassword, SMSGlobalPassword,
        /// CloudSubscriptionKey and ProxyPassword. A new entry of the same kind should pass the
        /// same flag in both its getter and its setter, as these five do.
        /// </summary>
        public static string SMTPPassword { get { return TempReport.API.PlugIns.UserSettings.getString("SMTPPassword", null, true); } set { TempReport.API.PlugIns.UserSettings.set("SMTPPassword", value, true); } }
        public static string SMTPFrom { get { return TempReport.API.PlugIns.UserSettings.getString("SMTPFrom", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPFrom", value, false); } }
        /// <summary>
        /// This value changes only when a caller assigns it; no code here updates it when a message
        /// is sent.
        /// </summary>
        public static string SMTPLastTestEmail { get { return TempReport.API.PlugIns.UserSettings.getString("SMTPLastTestEmail", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPLastTestEmail", value, false); } }
        /// <summary>
        /// Each SMS provider keeps its own user name and password keys, and nothing here shares
        /// credentials between providers.
        /// </summary>
        public static string SMSExpressUserName { get { return TempReport.API.PlugIns.UserSettings.getString("SMSExpressUserName", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMSExpressUserName", value, false); } }
        public static string SMSExpressPassword { get { return TempReport.API.PlugIns.UserSettings.getString("SMSExpressPassword", null, true); } set { TempReport.API.PlugIns.UserSettings.set("SMSExpressPassword", value, true); } }
        public static string SMSGlobalUserName { get { return TempReport.API.PlugIns.UserSettings.getString("SMSGlobalUserName", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMSGlobalUserName", value, false); } }
        public static string SMSGlobalPassword { get { return TempReport.API.PlugIns.UserSettings.getString("SMSGlobalPassword", null, true); } set { TempReport.API.PlugIns.UserSettings.set("SMSGlobalPassword", value, true); } }
        public static string SMSGlobalSenderID { get { return TempReport.API.PlugIns.UserSettings.getString("SMSGlobalSenderID", null, false); } set { TempReport.API.PlugIns.UserSettings.set("SMSGlobalSenderID", value, false); } }

        /// <summary>
        /// Proxy host, port, user name and password are four independent keys with no check that
        /// they are filled in together.
        /// </summary>
        public static string ProxyHost { get { return TempReport.API.PlugIns.UserSettings.getString("ProxyHost", null, false); } set { TempReport.API.PlugIns.UserSettings.set("ProxyHost", value, false); } }
        public static string ProxyPort { get { return TempReport.API.PlugIns.UserSettings.getString("ProxyPort", null, false); } set { TempReport.API.PlugIns.UserSettings.set("ProxyPort", value, false); } }
        public static string CloudUrl { get { return TempReport.API.PlugIns.UserSettings.getString("CloudUrl", null, false); } set { TempReport.API.PlugIns.UserSettings.set("CloudUrl", value, false); } }
        public static string ProxyUserName { get { return TempReport.API.PlugIns.UserSettings.getString("ProxyUserName", null, false); } set { TempReport.API.PlugIns.UserSettings.set("ProxyUserName", value, false); } }

        /// <summary>
        /// The property type is a non-nullable DateTime, so a fixed early date is supplied as the
        /// second argument where string getters pass null. The setter wraps the value in a nullable
        /// DateTime before calling set.
        /// </summary>
        public static DateTime LastCloudPagesSync { get { return TempReport.API.PlugIns.UserSettings.getDateTime("LastCloudPagesSync", new DateTime(2001, 1, 1), false); } set { TempReport.API.PlugIns.UserSettings.set("LastCloudPagesSync", new DateTime?(value), false); } }
        /// <summary>
        /// Page and report sync times are separate keys, so updating one leaves the other
        /// unchanged.
        /// </summary>
        public static DateTime LastCloudReportsSync { get { return TempReport.API.PlugIns.UserSettings.getDateTime("LastCloudReportsSync", new DateTime(2001, 1, 1), false); } set { TempReport.API.PlugIns.UserSettings.set("LastCloudReportsSync", new DateTime?(value), false); } }

        /// <summary>
        /// The subscription key is read and written with the third argument set to true, like the
        /// password entries, and is separate from CloudUrl.
        /// </summary>
        public static string CloudSubscriptionKey { get { return TempReport.API.PlugIns.UserSettings.getString("CloudSubscriptionKey", null, true); } set { TempReport.API.PlugIns.UserSettings.set("CloudSubscriptionKey", value, true); } }
        public static string ProxyPassword { get { return TempReport.API.PlugIns.UserSettings.getString("ProxyPassword", null, true); } set { TempReport.API.PlugIns.UserSettings.set("ProxyPassword", value, true); } }
        /// <summary>
        /// Paths are returned as stored text. Nothing here checks that a folder exists or
        /// normalizes the path, and null is passed as the second argument.
        /// </summary>
        public static string BinaryLogsPath { get { return TempReport.API.PlugIns.UserSettings.getString("BinaryLogsPath", null, false); } set { TempReport.API.PlugIns.UserSettings.set("BinaryLogsPath", value, false); } }
        public static string MessageLogsPath { get { return TempReport.API.PlugIns.UserSettings.getString("MessageLogsPath", null, false); } set { TempReport.API.PlugIns.UserSettings.set("MessageLogsPath", value, false); } }
        /// <summary>
        /// The stored text is returned unchanged; interpreting it as a factory choice is left to
        /// the code that reads it.
        /// </summary>
        public static string CurrentGatewayFactory { get { return TempReport.API.PlugIns.UserSettings.getString("CurrentGatewayFactory", null, false); } set { TempReport.API.PlugIns.UserSettings.set("CurrentGatewayFactory", value, false); } }
        public static string DumpErrorPath { get { return TempReport.API.PlugIns.UserSettings.getString("DumpErrorPath", null, false); } set { TempReport.API.PlugIns.UserSettings.set("DumpErrorPath", value, false); } }
        public static string PagesLogPath { get { return TempReport.API.PlugIns.UserSettings.getString("PagesLogPath", null, false); } set { TempReport.API.PlugIns.UserSettings.set("PagesLogPath", value, false); } }

        /// <summary>
        /// Every boolean getter passes false as both its second and third arguments. A flag that
        /// needs a different second argument only needs the getter changed, since the setter passes
        /// the value itself.
        /// </summary>
        public static bool IsPreventToSleep { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsPreventToSleep", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsPreventToSleep", value, false); } }
        public static bool IsDisableAlarmPopup { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsDisableAlarmPopup", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsDisableAlarmPopup", value, false); } }
        public static bool IsLanExportEnabled { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsLanExportEnabled", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsLanExportEnabled", value, false); } }
        public static bool IsLanExportBroadcast { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsLanExportBroadcast", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsLanExportBroadcast", value, false); } }
        public static bool IsWatchdogDisabled { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsWatchdogDisabled", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsWatchdogDisabled", value, false); } }
        /// <summary>
        /// IsUseCustomProxy, IsNoProxy and IsUseCustomProxyCredentials are independent booleans, so
        /// this class allows the custom-proxy and no-proxy flags to be true together.
        /// </summary>
        public static bool IsUseCustomProxy { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsUseCustomProxy", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsUseCustomProxy", value, false); } }
        public static bool IsNoProxy { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsNoProxy", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsNoProxy", value, false); } }
        public static bool SMTPUseAuthentication { get { return TempReport.API.PlugIns.UserSettings.getBoolean("SMTPUseAuthentication", false, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPUseAuthentication", value, false); } }
        /// <summary>
        /// SMTPUseSSLTLS and SMTPUseSSL are stored under separate keys with no check between them,
        /// so both can be true at once.
        /// </summary>
        public static bool SMTPUseSSLTLS { get { return TempReport.API.PlugIns.UserSettings.getBoolean("SMTPUseSSLTLS", false, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPUseSSLTLS", value, false); } }
        public static bool SMTPUseSSL { get { return TempReport.API.PlugIns.UserSettings.getBoolean("SMTPUseSSL", false, false); } set { TempReport.API.PlugIns.UserSettings.set("SMTPUseSSL", value, false); } }
        /// <summary>
        /// The mail route flags IsUseDirectSMTP and IsUseEMailWebService are independent, like the
        /// three SMS flags below. Nothing here enforces that only one of each group is set.
        /// </summary>
        public static bool IsUseDirectSMTP { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsUseDirectSMTP", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsUseDirectSMTP", value, false); } }
        public static bool IsUseEMailWebService { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsUseEMailWebService", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsUseEMailWebService", value, false); } }
        public static bool IsUseSMSGlobal { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsUseSMSGlobal", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsUseSMSGlobal", value, false); } }
        public static bool IsUseSMSExpress { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsUseSMSExpress", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsUseSMSExpress", value, false); } }
        public static bool IsUseSMSWebService { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsUseSMSWebService", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsUseSMSWebService", value, false); } }

        /// <summary>
        /// IsDumpAllMessages and DumpErrorPath are separate keys, so setting the flag does not set
        /// a path.
        /// </summary>
        public static bool IsDumpAllMessages { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsDumpAllMessages", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsDumpAllMessages", value, false); } }

        /// <summary>
        /// Each of these display and help flags is a single stored boolean with no link to any
        /// other setting here.
        /// </summary>
        public static bool IsHelpHelperEnabled { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsHelpHelperEnabled", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsHelpHelperEnabled", value, false); } }


        public static bool IsShowBatteryState { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsShowBatteryState", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsShowBatteryState", value, false); } }

        /// <summary>
        /// ExportDownloadedFilesPath and IsExportDownloadedFiles are independent, so the path can
        /// be unset while the flag is true.
        /// </summary>
        public static string ExportDownloadedFilesPath { get { return TempReport.API.PlugIns.UserSettings.getString("ExportDownloadedFilesPath", null, false); } set { TempReport.API.PlugIns.UserSettings.set("ExportDownloadedFilesPath", value, false); } }
        public static bool IsExportDownloadedFiles { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsExportDownloadedFiles", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsExportDownloadedFiles", value, false); } }

        /// <summary>
        /// This flag is independent of ProxyUserName and ProxyPassword, so those keys keep their
        /// stored values whether the flag is on or off.
        /// </summary>
        public static bool IsUseCustomProxyCredentials { get { return TempReport.API.PlugIns.UserSettings.getBoolean("IsUseCustomProxyCredentials", false, false); } set { TempReport.API.PlugIns.UserSettings.set("IsUseCustomProxyCredentials", value, false); } }

        /// <summary>
        /// Recent phone and e-mail entries use three fixed keys each. No shifting between slots
        /// happens here, so any rotation of recent entries is done by the callers that assign them.
        /// </summary>
        public static string LastPhone1 { get { return TempReport.API.PlugIns.UserSettings.getString("LastPhone1", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LastPhone1", value, false); } }
        /// <summary>
        /// LanExportTarget and its port are plain strings that can be read and written regardless
        /// of IsLanExportEnabled or IsLanExportBroadcast.
        /// </summary>
        public static string LanExportTargetPort { get { return TempReport.API.PlugIns.UserSettings.getString("LanExportTargetPort", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LanExportTargetPort", value, false); } }
        public static string LanExportTarget { get { return TempReport.API.PlugIns.UserSettings.getString("LanExportTarget", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LanExportTarget", value, false); } }
        public static string LastPhone2 { get { return TempReport.API.PlugIns.UserSettings.getString("LastPhone2", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LastPhone2", value, false); } }
        public static string LastPhone3 { get { return TempReport.API.PlugIns.UserSettings.getString("LastPhone3", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LastPhone3", value, false); } }

        /// <summary>
        /// The e-mail history keys follow the same pattern as the phone ones: each slot is read and
        /// written on its own.
        /// </summary>
        public static string LastEmail1 { get { return TempReport.API.PlugIns.UserSettings.getString("LastEmail1", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LastEmail1", value, false); } }
        public static string LastEmail2 { get { return TempReport.API.PlugIns.UserSettings.getString("LastEmail2", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LastEmail2", value, false); } }
        public static string LastEmail3 { get { return TempReport.API.PlugIns.UserSettings.getString("LastEmail3", null, false); } set { TempReport.API.PlugIns.UserSettings.set("LastEmail3", value, false); } }
    }
}
