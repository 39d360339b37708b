// Stand-in for the PIM application's calendar (AlririoPIM.CalendarAccess), a host program that
// can't be had here. Its XtraScheduler appointments are kept one file each, <uid>.apt, in the
// folder named by the ALRIRIO_PIM_STORE environment variable (default: LOCALAPPDATA\AlririoPIM),
// with the UID and the last-modified time that the sync reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DevExpress.XtraScheduler;

namespace AlririoPIM.CalendarAccess
{
    public class AlririoPIMCalendarAccess
    {
        [Serializable]
        private class Record
        {
            public string Uid;
            public DateTime LastModifiedUtc;
            public Appointment Appointment;
        }

        private readonly string folder;
        // The records of the appointments handed out, so their UID and time can be found again.
        private readonly Dictionary<Appointment, Record> records = new Dictionary<Appointment, Record>();

        public AlririoPIMCalendarAccess()
        {
            folder = Environment.GetEnvironmentVariable("ALRIRIO_PIM_STORE");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlririoPIM");
            }
            folder = Path.Combine(folder, "Calendar");
            Directory.CreateDirectory(folder);
        }

        /// <summary>Opens a session of changes; the store writes through, so nothing is held back.</summary>
        public void SyncStart() { }

        public void SyncEnd() { }

        private Record Load(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                Record record = (Record)new BinaryFormatter().Deserialize(stream);
                records[record.Appointment] = record;
                return record;
            }
        }

        public List<Appointment> GetAppointmentsWithLabelId(int labelId)
        {
            return Directory.GetFiles(folder, "*.apt").OrderBy(f => f).Select(Load)
                .Where(r => r.Appointment.LabelId == labelId).Select(r => r.Appointment).ToList();
        }

        public Appointment AppointmentGet(string uid)
        {
            string file = Path.Combine(folder, uid + ".apt");
            return !string.IsNullOrEmpty(uid) && uid.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(file) ? Load(file).Appointment : null;
        }

        public Appointment AppointmentNew(bool isRecurring)
        {
            Appointment appointment = new Appointment(isRecurring ? AppointmentType.Pattern : AppointmentType.Normal);
            records[appointment] = new Record { Appointment = appointment };
            return appointment;
        }

        /// <summary>The UID, given on the first save; empty before it.</summary>
        public string AppointmentUID(Appointment appointment)
        {
            Record record;
            return records.TryGetValue(appointment, out record) && record.Uid != null ? record.Uid : string.Empty;
        }

        public DateTime AppointmentLastModifiedTimeUTC(Appointment appointment)
        {
            Record record;
            return records.TryGetValue(appointment, out record) ? record.LastModifiedUtc : DateTime.MinValue;
        }

        public void AppointmentSave(Appointment appointment)
        {
            Record record;
            if (!records.TryGetValue(appointment, out record))
            {
                record = new Record { Appointment = appointment };
                records[appointment] = record;
            }
            if (record.Uid == null)
            {
                record.Uid = Guid.NewGuid().ToString("N");
            }
            // Times are kept to the second, as the PIM database does.
            DateTime now = DateTime.UtcNow;
            DateTime stamp = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Utc);
            record.LastModifiedUtc = stamp > record.LastModifiedUtc ? stamp : record.LastModifiedUtc.AddSeconds(1);
            using (FileStream stream = File.Create(Path.Combine(folder, record.Uid + ".apt")))
            {
                new BinaryFormatter().Serialize(stream, record);
            }
        }

        public bool AppointmentDelete(Appointment appointment)
        {
            string uid = AppointmentUID(appointment);
            string file = Path.Combine(folder, uid + ".apt");
            if (string.IsNullOrEmpty(uid) || !File.Exists(file))
            {
                return false;
            }
            File.Delete(file);
            records.Remove(appointment);
            return true;
        }
    }
}
