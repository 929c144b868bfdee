using System;
using System.Collections;
using System.Collections.Generic;
using TempReport.API;
using TempReport.API.PlugIns;

namespace TempReportCore
{
    /// <summary>
    /// List of functions that work with Groups
    /// </summary>
    public class LoggerGroupDisplay
    {
        public int ID { get; set; }
        public int Idx { get; set; }
        public string Name { get; set; }
        public int LoggersCount { get; set; }
    }

    /// <summary>
    /// Keeps two mirrored maps, logger to groups and group to loggers; every change must update
    /// both, or counts and memberships disagree.
    /// </summary>
    public class Groups
    {
        Dictionary<uint, List<int>> _LoggerGroups = new Dictionary<uint, List<int>>();

        Dictionary<int, List<uint>> _GroupLoggers = new Dictionary<int, List<uint>>();

        private Dictionary<int, GroupDBObject> _GroupNames = new Dictionary<int, GroupDBObject>(); // keys always equal to the group's ID

        /// <summary>
        /// Returns the live stored list when present, so callers editing it change this state
        /// directly.
        /// </summary>
        public List<int> GetLoggerGroups(uint serial)
        {
            if (_LoggerGroups.ContainsKey(serial) == false)
                return new List<int>();

            return _LoggerGroups[serial];
        }



        /// <summary>Returns the list to be displayed in the Group Manager window</summary>
        public List<LoggerGroupDisplay> GetDisplayGroups()
        {
            // create the return list
            List<LoggerGroupDisplay> display_groups = new List<LoggerGroupDisplay>();

            // LoggersCount stays 0 for groups with no members.
            foreach (var kvp in this._GroupNames)
            {
                LoggerGroupDisplay display_group = new LoggerGroupDisplay();

                display_group.ID = kvp.Key;
                display_group.Name = kvp.Value.Name;
                display_group.Idx = kvp.Value.Idx;
                display_group.LoggersCount = 0;

                if (this._GroupLoggers.ContainsKey(display_group.ID))
                    display_group.LoggersCount = this._GroupLoggers[display_group.ID].Count;

                display_groups.Add(display_group);
            }

            // sort by index
            display_groups.Sort(delegate(LoggerGroupDisplay o1, LoggerGroupDisplay o2) {
                return o1.Idx.CompareTo(o2.Idx);
            }
            );

            return (display_groups);
        }

        /// <summary>
        /// Drops the group from both maps and from every logger's list before removing it from the
        /// database.
        /// </summary>
        public void DeleteGroup(int selectedGroupId)
        {
            this._GroupNames.Remove(selectedGroupId);
            this._GroupLoggers.Remove(selectedGroupId);

            foreach (var kvp in this._LoggerGroups)
                if (kvp.Value != null)
                    kvp.Value.Remove(selectedGroupId);

            Database.RemoveNodeGroup(selectedGroupId);
        }

        /// <summary>
        /// Swaps Idx with the group holding the smallest Idx above the selected one, so gaps in Idx
        /// do not matter; does nothing for the last group or an unknown ID.
        /// </summary>
        public void MoveDown(int selectedGroupId)
        {
            GroupDBObject group1 = null; // group at the selectedGroupId
            GroupDBObject group2 = null; // group to be moved down

            // find the selected group itself
            foreach (var kvp in this._GroupNames)
            {
                if (kvp.Key == selectedGroupId)
                    group1 = kvp.Value;
            }

            // no active group? return.
            if (group1 == null)
                return;


            // find the group above the selected group
            foreach (var kvp in this._GroupNames)
            {
                // first time?
                if (group2 == null)
                {
                    // grp2 must be higher than grp1 to be selected
                    if (group1.Idx < kvp.Value.Idx)
                        group2 = kvp.Value;
                    // Skipping the comparison below until a first candidate exists avoids reading
                    // Idx of a null group2.
                    continue;
                }


                if (group2.Idx > kvp.Value.Idx) // the group is smaller than selected?
                    if (group1.Idx < kvp.Value.Idx) // and bigger than the current grp1 ?
                        group2 = kvp.Value; // change the selected group to this one
            }

            // there is no group higher than the selected group? return.
            if (group2 == null)
                return;

            {

                // change indexes of selected group and its target
                int swap = group1.Idx;
                group1.Idx = group2.Idx;
                group2.Idx = swap;



                
                // write to db
                Database.UpdateGroup(group1.ID, group1.Idx, group1.Name);
                Database.UpdateGroup(group2.ID, group2.Idx, group2.Name);
            }
        }

        /// <summary>
        /// Mirror of MoveDown: swaps with the largest Idx below the selected one; does nothing for
        /// the first group.
        /// </summary>
        public void MoveUp(int selectedGroupId)
        {
            GroupDBObject group1 = null; // group at the selectedGroupId
            GroupDBObject group2 = null; // group to be moved up

            // find the selected group itself
            foreach (var kvp in this._GroupNames)
            {
                if (kvp.Key == selectedGroupId)
                    group1 = kvp.Value;
            }

            // no active group? return.
            if (group1 == null)
                return;


            // find the group below the selected group
            foreach (var kvp in this._GroupNames)
            {
                // first time?
                if (group2 == null)
                {
                    // grp2 must be lower than grp1 to be selected
                    if (group1.Idx > kvp.Value.Idx)
                        group2 = kvp.Value;
                    continue;
                }


                if (group2.Idx < kvp.Value.Idx) // the group is bigger than selected group
                    if (group1.Idx > kvp.Value.Idx) // and smaller than the current grp1 ?
                        group2 = kvp.Value; // change the selected group to this one
            }

            // there is no group lower than the selected group? return.
            if (group2 == null)
                return;


            {

                // change indexes of selected group and its target
                int swap = group1.Idx;
                group1.Idx = group2.Idx;
                group2.Idx = swap;

                
                // write to db
                Database.UpdateGroup(group1.ID, group1.Idx, group1.Name);
                Database.UpdateGroup(group2.ID, group2.Idx, group2.Name);
            }
        }

        /// <summary>
        /// Unknown IDs are ignored and nothing is written to the database.
        /// </summary>
        public void RenameGroup(int groupId, string newGroupName)
        {
            if (this._GroupNames.ContainsKey(groupId) == false)
                return;

            this._GroupNames[groupId].Name = newGroupName;

            Database.UpdateGroup(groupId, this._GroupNames[groupId].Idx, newGroupName);

        }

        /// <summary>
        /// New ID and Idx are one above the current maxima, so the lowest new ID is 2 and the first
        /// Idx is 1, e.g. IDs {2,5} and Idx {1,3} give ID 6, Idx 4. Gaps are never reused.
        /// </summary>
        public int AddGroup(string newGroupName)
        {
            int maxIDSoFar = 1;
            int maxIdxSoFar = 0;

            foreach (var kvp in this._GroupNames)
            {
                if (kvp.Key > maxIDSoFar)
                    maxIDSoFar = kvp.Key;

                if (kvp.Value.Idx > maxIdxSoFar)
                    maxIdxSoFar = kvp.Value.Idx;
            }

            maxIDSoFar++;
            maxIdxSoFar++;


            this._GroupNames.Add(maxIDSoFar, new GroupDBObject(maxIDSoFar, maxIdxSoFar, newGroupName));

            Database.AddNodeGroup(maxIDSoFar, maxIdxSoFar, newGroupName);

            return maxIDSoFar;
        }

        /// <summary>
        /// Name comparison is exact and case-sensitive; groups whose IDs are in exclude are
        /// ignored, e.g. the one being renamed.
        /// </summary>
        public bool IsNameExists(string newGroupName, List<int> exclude = null)
        {
            foreach (var kvp in this._GroupNames)
            {
                if (kvp.Value.Name.Equals(newGroupName))
                {
                    if (exclude == null)
                        return true;

                    if (exclude.Contains(kvp.Key) == false)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads groups and memberships from the database; a duplicate group ID there throws on
        /// Add.
        /// </summary>
        public Groups()
        {
            List<GroupDBObject> groups = Database.GetNodeGroups();

            foreach (var item in groups)
            {
                this._GroupNames.Add(item.ID, item);
            }

            List<NodeGroupRelation> nodegroups = Database.GetNodeGroupRelations();

            foreach (var item in nodegroups)
            {
                this.AddToGroup(item.serial, item.groupid);
            }
        }

        /// <summary>
        /// Membership is added once in each direction; repeated calls do not create duplicates. The
        /// parameter is a group ID, as used as a key in both maps.
        /// </summary>
        public void AddToGroup(uint logger, int groupIdx)
        {
            if (this._LoggerGroups.ContainsKey(logger) == false)
            {
                this._LoggerGroups.Add(logger, new List<int> { groupIdx });
            }
            else
            {
                List<int> groups = this._LoggerGroups[logger];

                if (groups.Contains(groupIdx) == false)
                    groups.Add(groupIdx);
            }

            if (this._GroupLoggers.ContainsKey(groupIdx) == false)
            {
                this._GroupLoggers.Add(groupIdx, new List<uint> { logger });
            }
            else
            {
                List<uint> loggers = this._GroupLoggers[groupIdx];

                if (loggers.Contains(logger) == false)
                    loggers.Add(logger);
            }
        }

        /// <summary>
        /// Yields nothing for an unknown group; the live list is enumerated, so changing membership
        /// during enumeration throws.
        /// </summary>
        public IEnumerable<uint> GetGroupNodes(int activeGroup)
        {
            if (this._GroupLoggers.ContainsKey(activeGroup))
                foreach (var nodeserial in this._GroupLoggers[activeGroup])
                    yield return nodeserial;
        }

        /// <summary>
        /// The database is updated even when the pair is absent from memory.
        /// </summary>
        public void ExcludeFromGroup(uint serialNumber, int groupId)
        {
            if (_LoggerGroups.ContainsKey(serialNumber))
                _LoggerGroups[serialNumber].Remove(groupId);

            if (_GroupLoggers.ContainsKey(groupId))
                _GroupLoggers[groupId].Remove(serialNumber);

            Database.ExcludeFromGroup(serialNumber, groupId);

        }
    }


    /// <summary>
    /// Manages all RFM350 paired with dongle
    /// </summary>
    public class NodeList : IEnumerable
    {
        /// <summary>
        /// The Tree Control on Main window should be bind to this collection by DataSource property
        /// </summary>

        public Groups Groups = new Groups();

        /// <summary>
        /// Loaded once at construction and replaced only by Refresh.
        /// </summary>
        List<uint> Numbers = Database.GetAllNodes(); //List of RFM350 serial numbers, e.g. 1355923245. This list is uesed for autoincremented id of ListView (@1, @2, ...)
        Dictionary<uint, RFNode> rfnodes = new Dictionary<uint, RFNode>();  // hash: serial-number <-> TransceiverNode object
        private object GetEnumeratorLocker = new object();
        public bool _IsChanged = true; // has been changed after the Dyna_GetStatus request

        public NodeList()
        {
        }

        /// <summary>
        /// Implementation for IEnumerable interface.
        /// Returns the list of RFM350 serial numbers, e.g. 1355923245
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Group 0 means no filter and lists every node; otherwise only members of the active
            // group.
            if (this.activeGroup == 0)
            {
                foreach (uint nodeserial in Numbers)
                    yield return this.Get(nodeserial);
            }
            else
            {
                foreach (uint nodeserial in this.Groups.GetGroupNodes(this.activeGroup))
                    yield return this.Get(nodeserial);
            }

        }

        int activeGroup = 0;
        public void SetActiveGroup(int activeGroup, object groupId)
        {
            // A null group ID selects the unfiltered view.
            this.activeGroup = groupId == null ? 0 : (int)groupId;
            this._IsChanged = true; // so the GUI would update
        }

        public bool isInTheList(uint nodeSerial)
        {
            return Numbers.Contains(nodeSerial);
        }

        /// <summary>
        /// Creates and caches a node on first request, so every caller gets the same instance for a
        /// serial until Refresh clears the cache.
        /// </summary>
        public RFNode Get(uint nodeSerial)
        {
            RFNode node = null;
            lock (GetEnumeratorLocker)
            {
                if (rfnodes.ContainsKey(nodeSerial))
                {
                    node = rfnodes[nodeSerial];
                }
                else
                {
                    node = new RFNode(nodeSerial);
                    rfnodes[nodeSerial] = node;
                }
            }
            return (node);
        }

        public bool IsEmpty()
        {
            // Only checks whether the current view, filtered by the active group, yields any node.
            return !this.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// Returns true if list was changed since the last call of IsChanged() function
        /// </summary>
        public bool IsChanged()
        {
            // Read-and-clear, so only the first caller after a change sees true.
            bool result = _IsChanged;
            _IsChanged = false;
            return result;
        }

        public void SetChanged()
        {
            _IsChanged = true;
        }

        /// <summary>
        /// Reloads the list from the database
        /// </summary>
        public void Refresh()
        {
            Numbers = Database.GetAllNodes();
            // Drops cached nodes so nodes are rebuilt against the reloaded serial list.
            rfnodes = new Dictionary<uint, RFNode>();
            _IsChanged = true;
        }
    }
}
