using System;

namespace TempReport.API
{
	/// <summary>
	/// Structure to hold data for Node Event
	/// </summary>
	public class NodeEvent
	{
		public uint SerialNumber { get; set; }
		public string Name { get; set; }
		public DateTime Time { get; set; }
		public string Data { get; set; }
	}
}
