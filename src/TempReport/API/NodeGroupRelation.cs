namespace TempReport.API
{
	/// <summary>
	/// Class for holding logger serial number and group id combinations
	/// </summary>
	public class NodeGroupRelation
	{
		public uint serial {get; set;} //serial numer of the logger
		public int groupid {get; set;} //id of the group

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="serial">Serial of the Logger</param>
		/// <param name="groupid">Id of the group</param>
		public NodeGroupRelation(uint serial, int groupid)
		{
			this.serial = serial;
			this.groupid = groupid;
		}
	}
}
