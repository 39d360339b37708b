using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Synchronization;

namespace SyncEngine
{
    /// <summary>What a provider remembers of one item: its sync id, where it is (Uri), its versions,
    /// whether it was deleted, and the write time it had when last seen.</summary>
    [Serializable]
    public class ItemMetadata
    {
        public SyncId ItemId;
        public string Uri = string.Empty;
        public bool IsTombstone;
        public SyncVersion CreationVersion;
        public SyncVersion ChangeVersion;
        public DateTime LastWriteTimeUtc;
    }

    /// <summary>The metadata of a provider's items, kept in one file.</summary>
    public class MetadataStore : IEnumerable<ItemMetadata>
    {
        private Dictionary<SyncId, ItemMetadata> items = new Dictionary<SyncId, ItemMetadata>();
        private string path;

        public int NumEntries { get { return items.Count; } }

        public void Load(string filePath)
        {
            path = filePath;
            using (FileStream stream = File.OpenRead(filePath))
            {
                List<ItemMetadata> list = (List<ItemMetadata>)new BinaryFormatter().Deserialize(stream);
                items = list.ToDictionary(i => i.ItemId);
            }
        }

        public void Create(string filePath)
        {
            path = filePath;
            items.Clear();
            Save();
        }

        public void Save()
        {
            using (FileStream stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, items.Values.ToList());
            }
        }

        public bool Has(SyncId itemId)
        {
            return items.ContainsKey(itemId);
        }

        public bool TryGetItem(SyncId itemId, out ItemMetadata item)
        {
            return items.TryGetValue(itemId, out item);
        }

        /// <summary>The item at that Uri; a live one is preferred to a tombstone.</summary>
        public bool TryGetItem(string uri, out ItemMetadata item)
        {
            item = items.Values.Where(i => i.Uri == uri && !string.IsNullOrEmpty(uri)).OrderBy(i => i.IsTombstone).FirstOrDefault();
            return item != null;
        }

        public void SetItemInfo(ItemMetadata item)
        {
            items[item.ItemId] = item;
        }

        public void Remove(SyncId itemId)
        {
            items.Remove(itemId);
        }

        public IEnumerator<ItemMetadata> GetEnumerator()
        {
            return items.Values.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
