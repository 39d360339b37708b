using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace SyncEngine.Data
{
    /// <summary>
    /// The pair table: one row per sync pair (a local application, a device and a sync type),
    /// with the device password, the last sync times, the default conflict action and the schedule.
    /// </summary>
    public class PairTableDataSet : DataSet
    {
        public PairTableDataSet()
        {
            DataSetName = "PairTableDataSet";
            PairTable = new PairTableDataTable();
            Tables.Add(PairTable);
        }

        public PairTableDataTable PairTable { get; private set; }

        public class PairTableDataTable : DataTable, IEnumerable<PairTableRow>
        {
            public PairTableDataTable() : base("PairTable")
            {
                Columns.Add("PID", typeof(string));
                Columns.Add("LocalApp", typeof(string));
                Columns.Add("Device", typeof(string));
                Columns.Add("Password", typeof(string));
                Columns.Add("SyncType", typeof(string));
                Columns.Add("LastSyncTimeL", typeof(DateTime));
                Columns.Add("LastSyncTimeD", typeof(DateTime));
                Columns.Add("DefaultAction", typeof(string));
                Columns.Add("ScheduleSync", typeof(int));
                PrimaryKey = new[] { Columns["PID"] };
            }

            public int Count { get { return Rows.Count; } }

            public PairTableRow this[int index] { get { return (PairTableRow)Rows[index]; } }

            /// <summary>Adds a row read from the database.</summary>
            internal void AddPairTableRow(IDataRecord record)
            {
                PairTableRow row = (PairTableRow)NewRow();
                for (int i = 0; i < record.FieldCount; i++)
                {
                    string name = record.GetName(i);
                    if (record.IsDBNull(i))
                    {
                        row[name] = DBNull.Value;
                    }
                    else if (Columns[name].DataType == typeof(DateTime))
                    {
                        row[name] = record.GetDateTime(i);
                    }
                    else if (Columns[name].DataType == typeof(int))
                    {
                        row[name] = record.GetInt32(i);
                    }
                    else
                    {
                        row[name] = record.GetString(i);
                    }
                }
                Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PairTableRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(PairTableRow);
            }

            public new IEnumerator<PairTableRow> GetEnumerator()
            {
                foreach (DataRow row in Rows)
                {
                    yield return (PairTableRow)row;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        public class PairTableRow : DataRow
        {
            internal PairTableRow(DataRowBuilder builder) : base(builder) { }

            public string PID { get { return (string)this["PID"]; } set { this["PID"] = value; } }
            public string LocalApp { get { return (string)this["LocalApp"]; } set { this["LocalApp"] = value; } }
            public string Device { get { return (string)this["Device"]; } set { this["Device"] = value; } }
            public string Password { get { return IsPasswordNull() ? null : (string)this["Password"]; } set { this["Password"] = (object)value ?? DBNull.Value; } }
            public string SyncType { get { return (string)this["SyncType"]; } set { this["SyncType"] = value; } }
            public DateTime LastSyncTimeL { get { return (DateTime)this["LastSyncTimeL"]; } set { this["LastSyncTimeL"] = value; } }
            public DateTime LastSyncTimeD { get { return (DateTime)this["LastSyncTimeD"]; } set { this["LastSyncTimeD"] = value; } }
            public string DefaultAction { get { return IsDefaultActionNull() ? null : (string)this["DefaultAction"]; } set { this["DefaultAction"] = (object)value ?? DBNull.Value; } }
            public int ScheduleSync { get { return (int)this["ScheduleSync"]; } set { this["ScheduleSync"] = value; } }

            public bool IsPasswordNull()
            {
                return IsNull("Password");
            }

            public bool IsDefaultActionNull()
            {
                return IsNull("DefaultAction");
            }
        }
    }
}

namespace SyncEngine.Data.PairTableDataSetTableAdapters
{
    /// <summary>The queries of the pair table; every value goes in as a parameter.</summary>
    public class PairTableTableAdapter
    {
        private const string SelectAll = "SELECT PID, LocalApp, Device, Password, SyncType, LastSyncTimeL, LastSyncTimeD, DefaultAction, ScheduleSync FROM PairTable";

        public SqlCeConnection Connection { get; set; }

        private PairTableDataSet.PairTableDataTable Query(string sql, params object[] values)
        {
            PairTableDataSet.PairTableDataTable table = new PairTableDataSet.PairTableDataTable();
            Command(sql, values).ExecuteReader(table.AddPairTableRow);
            return table;
        }

        private int Execute(string sql, params object[] values)
        {
            return Command(sql, values).ExecuteNonQuery();
        }

        /// <summary>The values fill @p0, @p1, ... in order.</summary>
        private SqlCeCommand Command(string sql, object[] values)
        {
            SqlCeCommand command = new SqlCeCommand(sql, Connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        public PairTableDataSet.PairTableDataTable GetAllData()
        {
            return Query(SelectAll);
        }

        public PairTableDataSet.PairTableDataTable GetData(string localApp, string device, string syncType)
        {
            return Query(SelectAll + " WHERE LocalApp = @p0 AND Device = @p1 AND SyncType = @p2", localApp, device, syncType);
        }

        public PairTableDataSet.PairTableDataTable GetDataByPID(string pid)
        {
            return Query(SelectAll + " WHERE PID = @p0", pid);
        }

        public int Insert1(string pid, string localApp, string device, string password, string syncType,
            DateTime lastSyncTimeL, DateTime lastSyncTimeD, string defaultAction, int scheduleSync)
        {
            return Execute("INSERT INTO PairTable (PID, LocalApp, Device, Password, SyncType, LastSyncTimeL, LastSyncTimeD, DefaultAction, ScheduleSync) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                pid, localApp, device, password, syncType, lastSyncTimeL, lastSyncTimeD, defaultAction, scheduleSync);
        }

        public int UpdatePassword(string device, string password)
        {
            return Execute("UPDATE PairTable SET Password = @p1 WHERE Device = @p0", device, password);
        }

        public int UpdateDefaultAction(string pid, string defaultAction)
        {
            return Execute("UPDATE PairTable SET DefaultAction = @p1 WHERE PID = @p0", pid, defaultAction);
        }

        public int UpdateScheduleSync(string pid, int scheduleSync)
        {
            return Execute("UPDATE PairTable SET ScheduleSync = @p1 WHERE PID = @p0", pid, scheduleSync);
        }

        public int UpdateLastSyncTime(string pid, DateTime lastSyncTimeL, DateTime lastSyncTimeD)
        {
            return Execute("UPDATE PairTable SET LastSyncTimeL = @p1, LastSyncTimeD = @p2 WHERE PID = @p0", pid, lastSyncTimeL, lastSyncTimeD);
        }

        public int DeleteByPID(string pid)
        {
            return Execute("DELETE FROM PairTable WHERE PID = @p0", pid);
        }

        public int Delete1(string localApp, string device, string syncType)
        {
            return Execute("DELETE FROM PairTable WHERE LocalApp = @p0 AND Device = @p1 AND SyncType = @p2", localApp, device, syncType);
        }

        public int DeleteDevice(string device)
        {
            return Execute("DELETE FROM PairTable WHERE Device = @p0", device);
        }

        public int DeleteApp(string localApp)
        {
            return Execute("DELETE FROM PairTable WHERE LocalApp = @p0", localApp);
        }
    }

    public class TableAdapterManager
    {
        public PairTableTableAdapter PairTableTableAdapter { get; set; }
    }
}
