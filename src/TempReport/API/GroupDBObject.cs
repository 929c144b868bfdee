namespace TempReport.API
{
	/// <summary>
	/// Class for holding group's data in the DB
	/// </summary>
	public class GroupDBObject
	{
		public int ID { get; set; } //group id
		/// <summary>
		/// Stored separately from ID, so changing Idx keeps the group's identity.
		/// </summary>
		public int Idx { get; set; } // index of the group
		public string Name { get; set; } // group's name

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="ID">Group id</param>
		/// <param name="Idx">Group index</param>
		/// <param name="Name">Group name</param>
		public GroupDBObject(int ID, int Idx, string Name)
		{
			this.ID = ID;
			this.Idx = Idx;
			this.Name = Name;
		}
	}
}
