using System;
using System.Collections.Generic;
using System.Linq;

namespace TempReport.API
{
	/// <summary>
	/// Implements IDatabase without storage: every write is ignored and every read returns an
	/// empty, zero, false or null result, so callers see a database that never holds any loggers,
	/// groups or logs.
	/// </summary>
	public class DummyDBCl : IDatabase
	{
		#region IDatabase Members

		/// <summary>
		/// The audit entry is discarded, so GetLogRecords still yields nothing after this call.
		/// </summary>
		public void AddLogRecord(DateTime timestamp, string localComputerName, string localUserName, string localUserDomain, string localMAC, string localiPAddress, string operationID, string targetDeviceSerial, string extraData)
		{
		}

		/// <summary>
		/// The serial is not kept, so IsNodeInList and GetAllNodes never report it.
		/// </summary>
		public void addNode(uint serial)
		{
		}

		public void addNodeEvent(uint serialNumber, string eventName, DateTime eventTime, string eventData)
		{
		}

		/// <summary>
		/// Adds a new group record into the DB
		/// </summary>
		/// <param name="groupId">Id of the added group</param>
		/// <param name="groupIdx">Idx of the added group</param>
		/// <param name="newGroupName">Name of the added group</param>
		public void AddNodeGroup(int groupId, int groupIdx, string newGroupName)
		{
		}

		/// <summary>
		/// Assigns the provided logger to the provided group's id
		/// </summary>
		/// <param name="serial">Serial of the Logger</param>
		/// <param name="groupId">Id of the group to assign the logger to</param>
		public void AssignLoggerToGroup(uint serial, int groupId)
		{
		}

		public void DeleteAll()
		{
		}

		public void deleteAllLogs()
		{
		}

		public void deleteAllLogs(uint serialNumber)
		{
		}

		public void deleteGateway(string mac)
		{
		}

		public void deleteLogPage(uint serialNumber, string logId, uint pageNumber)
		{
		}

		public void deleteLogs(uint serialNumber, string logId)
		{
		}

		/// <summary>
		/// Excludes the provided logger from all group relations
		/// </summary>
		/// <param name="serialNumber">Serial of the Logger</param>
		/// <param name="groupId">Id of the group</param>
		public void ExcludeFromGroup(uint serialNumber, int groupId)
		{
		}

		/// <summary>
		/// Returns a new list on each call, so callers may modify it without affecting later
		/// results.
		/// </summary>
		public List<uint> GetAllNodes()
		{
			return new List<uint>();
		}

		/// <summary>
		/// An iterator with yield break gives an empty sequence, never null, so foreach loops over
		/// it run zero times.
		/// </summary>
		public IEnumerable<GatewayInfo> getGateways()
		{
			yield break;
		}

		public int getLogPageExportedValue(string destinationSystem, uint serialNumber, string logid, uint pageNumber)
		{
			return 0;
		}

		public IEnumerable<ActionLogRecord> GetLogRecords()
		{
			yield break;
		}

		/// <summary>
		/// Returns null even when defaultValue is given, so callers that rely on the default get
		/// null instead.
		/// </summary>
		public string getLogsParameter(uint serialNumber, string logid, string parameter, string defaultValue = null)
		{
			return null;
		}

		/// <summary>
		/// Every missing-value read gives the type's default: false here, 0 for long, null for
		/// strings and dates.
		/// </summary>
		public bool getNodeBoolValue(uint serialNumber, string key)
		{
			return false;
		}

		public DateTime? getNodeDateValue(uint serialNumber, string key)
		{
			return null;
		}

		public IEnumerable<NodeEvent> getNodeEvents()
		{
			yield break;
		}

		/// <summary>
		/// Gets the logger to group relations from the DB
		/// </summary>
		/// <returns>Enumerator of the relations objects</returns>
		public IEnumerable<NodeGroupRelation> GetNodeGroupRelations()
		{
			yield break;
		}

		/// <summary>
		/// Gets all logger groups from the DB
		/// </summary>
		/// <returns>Enumerator of the groups objects</returns>
		public IEnumerable<GroupDBObject> GetNodeGroups()
		{
			yield break;
		}

		public long getNodeLongValue(uint serialNumber, string key)
		{
			return 0;
		}

		public string getNodeValue(uint serialNumber, string key)
		{
			return null;
		}

		public List<string> getNodeValueNames(uint serialNumber)
		{
			return new List<string>();
		}

		/// <summary>
		/// Returns null rather than an empty array, so callers must check for null before reading
		/// page bytes.
		/// </summary>
		public byte[] getPage(uint serialNumber, string logid, uint pageNumber)
		{
			return null;
		}

		/// <summary>
		/// Always false, so code that tests for a log first will never try to read its pages.
		/// </summary>
		public bool isLogExist(uint serialNumber, string logID)
		{
			return false;
		}

		public bool IsNodeInList(uint serial)
		{
			return false;
		}

		public void removeNode(uint serial)
		{
		}

		/// <summary>
		/// Removes the provided group from the DB
		/// </summary>
		/// <param name="groupId">Id of the group to remove</param>
		public void RemoveNodeGroup(int groupId)
		{
		}

		public void setLogPageExportedValue(string destinationSystem, uint serialNumber, string logid, uint pageNumber, int amountOfMeasurements)
		{
		}

		public void setLogsParameter(uint serialNumber, string logid, string parameter, string value)
		{
		}

		public void setNodeValue(uint serialNumber, string key, long value)
		{
		}

		public void setNodeValue(uint serialNumber, string key, DateTime? value)
		{
		}

		public void setNodeValue(uint serialNumber, string key, bool value)
		{
		}

		public void setNodeValue(uint serialNumber, string key, string value)
		{
		}

		public void setNodeValue(uint serialNumber, string key, DateTime value)
		{
		}

		/// <summary>
		/// The nested dictionaries are not read or checked, so null or mismatched input raises no
		/// error.
		/// </summary>
		public void setNodeValues(Dictionary<uint, Dictionary<string, object>> values)
		{
		}

		/// <summary>
		/// The four lists are not compared, so differing lengths are accepted silently.
		/// </summary>
		public void setPages(List<uint> serialNumber, List<string> logid, List<uint> pageNumber, List<byte[]> pageData)
		{
		}

		public void updateGatewayInfo(string mac, string name, string ipaddress)
		{
		}


		/// <summary>
		/// Updates the group record in the DB (the function finds it using the id, presumming Idx and Name might have been changed)
		/// </summary>
		/// <param name="iD">Id of the group</param>
		/// <param name="idx">New Idx of the group</param>
		/// <param name="name">New name of the group</param>
		public void UpdateGroup(int iD, int idx, string name)
		{
		}

		public IEnumerable<string> _getLogs(uint serialNumber)
		{
			yield break;
		}

		public IEnumerable<string> _getLogsFromPages(uint serialNumber)
		{
			yield break;
		}

		public IEnumerable<uint> _getLogsPages(uint serialNumber, string logId)
		{
			yield break;
		}

		#endregion
	}
}
