using System;

namespace TempReport.API
{
	/// <summary>
	/// Structure to hold data for Action Log row
	/// </summary>
	public class ActionLogRecord
	{
		public DateTime Timestamp { get; set; }
		public string LocalComputerName { get; set; }
		public string LocalUserName { get; set; }
		public string LocalUserDomain { get; set; }
		public string LocalMAC { get; set; }
		public string LocalIPAddress { get; set; }
		public string OperationID { get; set; }
		public string TargetDeviceSerial { get; set; }
		public string ExtraData { get; set; }
	}
}
