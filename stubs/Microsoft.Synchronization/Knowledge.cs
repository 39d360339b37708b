// Stand-in for the Sync Framework core (Microsoft.Synchronization): what a replica knows.
// A knowledge is a clock vector (replica id -> highest tick known from it) plus item entries
// (item -> its own vector). An item marked "restricted" is known only through its entry, which is
// how an item that failed or was skipped stays unknown and is sent again next time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Synchronization
{
    [Serializable]
    public class SyncKnowledge
    {
        // Replica keys of this knowledge's owner: index 0 is the owner, the others were learned.
        private List<SyncId> replicaKeys = new List<SyncId>();
        private Dictionary<SyncId, ulong> clock = new Dictionary<SyncId, ulong>();
        private Dictionary<SyncId, Dictionary<SyncId, ulong>> items = new Dictionary<SyncId, Dictionary<SyncId, ulong>>();
        private HashSet<SyncId> restricted = new HashSet<SyncId>();

        protected SyncKnowledge() { }

        public SyncKnowledge(SyncIdFormatGroup idFormats, SyncId replicaId, ulong tickCount)
        {
            IdFormats = idFormats;
            replicaKeys.Add(replicaId);
            clock[replicaId] = tickCount;
        }

        public SyncIdFormatGroup IdFormats { get; private set; }

        public SyncId ReplicaId { get { return replicaKeys[0]; } }

        public void SetLocalTickCount(ulong tickCount)
        {
            clock[ReplicaId] = tickCount;
        }

        /// <summary>The replica id that a version's key stands for in this knowledge's key space.</summary>
        public SyncId ReplicaIdOf(uint replicaKey)
        {
            return replicaKeys[(int)replicaKey];
        }

        /// <summary>The key of a replica id in this knowledge's key space, added when new.</summary>
        public uint KeyOf(SyncId replicaId)
        {
            int key = replicaKeys.IndexOf(replicaId);
            if (key < 0)
            {
                replicaKeys.Add(replicaId);
                key = replicaKeys.Count - 1;
            }
            return (uint)key;
        }

        private Dictionary<SyncId, ulong> Vector(SyncId itemId)
        {
            Dictionary<SyncId, ulong> vector = restricted.Contains(itemId) ? new Dictionary<SyncId, ulong>() : new Dictionary<SyncId, ulong>(clock);
            Dictionary<SyncId, ulong> entry;
            if (items.TryGetValue(itemId, out entry))
            {
                Raise(vector, entry);
            }
            return vector;
        }

        private static void Raise(Dictionary<SyncId, ulong> target, Dictionary<SyncId, ulong> source)
        {
            foreach (KeyValuePair<SyncId, ulong> pair in source)
            {
                ulong tick;
                if (!target.TryGetValue(pair.Key, out tick) || tick < pair.Value)
                {
                    target[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>True when this knowledge holds the item's version made by the given replica id.</summary>
        public bool ContainsVersion(SyncId madeBy, SyncId itemId, ulong tickCount)
        {
            ulong known;
            return Vector(itemId).TryGetValue(madeBy, out known) && known >= tickCount;
        }

        /// <summary>
        /// True when this knowledge holds the version; key 0 of the version stands for replicaId,
        /// the other keys are read in this knowledge's key space.
        /// </summary>
        public bool Contains(SyncId replicaId, SyncId itemId, SyncVersion itemVersion)
        {
            if (itemVersion == null || itemVersion.Equals(SyncVersion.UnknownVersion))
            {
                return false;
            }
            SyncId madeBy = itemVersion.ReplicaKey == 0 ? replicaId : ReplicaIdOf(itemVersion.ReplicaKey);
            return ContainsVersion(madeBy, itemId, itemVersion.TickCount);
        }

        /// <summary>Records one item version as known.</summary>
        public void AddItemVersion(SyncId madeBy, SyncId itemId, ulong tickCount)
        {
            Dictionary<SyncId, ulong> entry;
            if (!items.TryGetValue(itemId, out entry))
            {
                entry = new Dictionary<SyncId, ulong>();
                items[itemId] = entry;
            }
            Raise(entry, new Dictionary<SyncId, ulong> { { madeBy, tickCount } });
        }

        /// <summary>Limits what is known of the item to what the given knowledge knew of it.</summary>
        public void RestrictItem(SyncId itemId, SyncKnowledge knownBefore)
        {
            items[itemId] = knownBefore.Vector(itemId);
            restricted.Add(itemId);
        }

        /// <summary>Adds everything the other knowledge knows to this one.</summary>
        public void Combine(SyncKnowledge other)
        {
            foreach (SyncId itemId in restricted.Union(other.restricted).ToList())
            {
                Dictionary<SyncId, ulong> vector = Vector(itemId);
                Raise(vector, other.Vector(itemId));
                // Known fully by at most one side: keep the exact vector, restricted.
                items[itemId] = vector;
                restricted.Add(itemId);
            }
            foreach (KeyValuePair<SyncId, Dictionary<SyncId, ulong>> pair in other.items)
            {
                if (!restricted.Contains(pair.Key))
                {
                    Dictionary<SyncId, ulong> entry;
                    if (!items.TryGetValue(pair.Key, out entry))
                    {
                        entry = new Dictionary<SyncId, ulong>();
                        items[pair.Key] = entry;
                    }
                    Raise(entry, pair.Value);
                }
            }
            Raise(clock, other.clock);
            foreach (SyncId replicaId in other.replicaKeys)
            {
                KeyOf(replicaId);
            }
        }

        /// <summary>The other replica's knowledge read in this replica's key space.</summary>
        public SyncKnowledge MapRemoteKnowledgeToLocal(SyncKnowledge remoteKnowledge)
        {
            SyncKnowledge mapped = remoteKnowledge.Clone();
            mapped.replicaKeys = new List<SyncId>(replicaKeys);
            foreach (SyncId replicaId in remoteKnowledge.replicaKeys)
            {
                mapped.KeyOf(replicaId);
            }
            return mapped;
        }

        public SyncKnowledge Clone()
        {
            SyncKnowledge copy = (SyncKnowledge)MemberwiseClone();
            CopyInto(copy);
            return copy;
        }

        protected void CopyInto(SyncKnowledge copy)
        {
            copy.IdFormats = IdFormats;
            copy.replicaKeys = new List<SyncId>(replicaKeys);
            copy.clock = new Dictionary<SyncId, ulong>(clock);
            copy.items = items.ToDictionary(p => p.Key, p => new Dictionary<SyncId, ulong>(p.Value));
            copy.restricted = new HashSet<SyncId>(restricted);
        }

        public override string ToString()
        {
            return string.Join(",", clock.Select(p => p.Key + "=" + p.Value)) + " items:" + items.Count;
        }
    }

    /// <summary>What a replica has forgotten (cleaned-up tombstones): tombstones are kept here, so it stays empty.</summary>
    [Serializable]
    public class ForgottenKnowledge : SyncKnowledge
    {
        public ForgottenKnowledge(SyncIdFormatGroup idFormats, SyncKnowledge knowledge)
            : base(idFormats, knowledge.ReplicaId, 0)
        {
        }
    }
}
