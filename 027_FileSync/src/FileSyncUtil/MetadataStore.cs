using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Synchronization;

namespace FileSyncUtil
{
    /// <summary>
    /// What a file store knows of one item: its id and versions, its path relative to the sync
    /// folder (empty once the item has lost a conflict or is gone from both sides), whether it is
    /// a folder or a tombstone, and the last write time seen on disk.
    /// </summary>
    public class ItemMetadata
    {
        public SyncId ItemId;
        public SyncVersion CreationVersion;
        public SyncVersion ChangeVersion;
        public string Uri = String.Empty;
        public bool IsTombstone;
        public bool IsDir;
        public DateTime LastWriteTimeUtc;
    }

    /// <summary>
    /// The items of a file store, kept in a file. Save writes the file every BatchSaveCount calls
    /// (every call when the count is 0 or 1); _IsSaving is set while it writes.
    /// </summary>
    public class MetadataStore : IEnumerable<ItemMetadata>
    {
        private const int FileVersion = 1;
        private readonly Dictionary<SyncId, ItemMetadata> items = new Dictionary<SyncId, ItemMetadata>();
        private string filePath;
        private int unsavedCount;

        public int BatchSaveCount;
        public volatile bool _IsSaving;

        public void Create(string path)
        {
            filePath = path;
            items.Clear();
            Write();
        }

        public void Load(string path)
        {
            filePath = path;
            items.Clear();
            unsavedCount = 0;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadInt32() != FileVersion)
                {
                    throw new InvalidDataException("Unknown metadata file: " + path);
                }
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    ItemMetadata item = new ItemMetadata();
                    item.ItemId = new SyncId(reader.ReadBytes(reader.ReadInt32()), false);
                    item.CreationVersion = new SyncVersion(reader.ReadUInt32(), reader.ReadUInt64());
                    item.ChangeVersion = new SyncVersion(reader.ReadUInt32(), reader.ReadUInt64());
                    item.Uri = reader.ReadString();
                    item.IsTombstone = reader.ReadBoolean();
                    item.IsDir = reader.ReadBoolean();
                    item.LastWriteTimeUtc = DateTime.FromBinary(reader.ReadInt64());
                    items[item.ItemId] = item;
                }
            }
        }

        public void Save()
        {
            unsavedCount++;
            if (BatchSaveCount <= 1 || unsavedCount >= BatchSaveCount)
            {
                Write();
            }
        }

        private void Write()
        {
            _IsSaving = true;
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
                {
                    writer.Write(FileVersion);
                    writer.Write(items.Count);
                    foreach (ItemMetadata item in items.Values)
                    {
                        byte[] id = item.ItemId.RawId;
                        writer.Write(id.Length);
                        writer.Write(id);
                        writer.Write(item.CreationVersion.ReplicaKey);
                        writer.Write(item.CreationVersion.TickCount);
                        writer.Write(item.ChangeVersion.ReplicaKey);
                        writer.Write(item.ChangeVersion.TickCount);
                        writer.Write(item.Uri ?? String.Empty);
                        writer.Write(item.IsTombstone);
                        writer.Write(item.IsDir);
                        writer.Write(item.LastWriteTimeUtc.ToBinary());
                    }
                }
                unsavedCount = 0;
            }
            finally
            {
                _IsSaving = false;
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

        /// <summary>
        /// The live or deleted item at a path; an empty path matches nothing. Paths compare
        /// without regard to case, as Windows file names do.
        /// </summary>
        public bool TryGetItem(string uri, out ItemMetadata item)
        {
            item = null;
            if (!String.IsNullOrEmpty(uri))
            {
                foreach (ItemMetadata candidate in items.Values)
                {
                    if (String.Equals(candidate.Uri, uri, StringComparison.OrdinalIgnoreCase) && (item == null || item.IsTombstone))
                    {
                        item = candidate;
                    }
                }
            }
            return item != null;
        }

        public void SetItemInfo(ItemMetadata item)
        {
            items[item.ItemId] = item;
        }

        public IEnumerator<ItemMetadata> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
