// Stand-in for SharpBits.Base, the managed wrapper of the Windows download service (BITS), which
// this machine lacks. Jobs are kept as XML records in %LOCALAPPDATA%\SharpBits, so a job outlives
// the process that made it. Resume downloads the job's files at once, in the caller's process,
// into "<local file>.bits"; Complete moves them to their local names and ends the job; Cancel
// deletes them and ends the job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace SharpBits.Base
{
    public enum JobState { Queued, Connecting, Transferring, Suspended, Error, TransientError, Transferred, Acknowledged, Cancelled }

    public enum JobOwner { CurrentUser, AllUsers }

    public enum JobType { Download, Upload, UploadReply }

    public enum JobPriority { ForeGround, High, Normal, Low }

    public class JobProgress
    {
        public ulong BytesTotal { get; internal set; }
        public ulong BytesTransferred { get; internal set; }
    }

    public class BitsManager
    {
        private readonly Dictionary<Guid, BitsJob> _jobs = new Dictionary<Guid, BitsJob>();

        internal static string StoreFolder
        {
            get
            {
                string local = Environment.GetEnvironmentVariable("LOCALAPPDATA");
                if (string.IsNullOrEmpty(local))
                {
                    local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                return Path.Combine(local, "SharpBits");
            }
        }

        internal static string CurrentOwner
        {
            get { return Environment.UserDomainName + "\\" + Environment.UserName; }
        }

        /// <summary>The jobs that the last EnumJobs or CreateJob found, by id.</summary>
        public Dictionary<Guid, BitsJob> Jobs
        {
            get { return _jobs; }
        }

        public Dictionary<Guid, BitsJob> EnumJobs(JobOwner owner)
        {
            _jobs.Clear();
            if (Directory.Exists(StoreFolder))
            {
                foreach (string file in Directory.GetFiles(StoreFolder, "*.xml"))
                {
                    BitsJob job = new BitsJob(XElement.Load(file));
                    if (owner == JobOwner.AllUsers || job.OwnerName == CurrentOwner)
                    {
                        _jobs[job.JobId] = job;
                    }
                }
            }
            return _jobs;
        }

        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            BitsJob job = new BitsJob(new XElement("Job",
                new XAttribute("Id", Guid.NewGuid()), new XAttribute("DisplayName", displayName),
                new XAttribute("Owner", CurrentOwner), new XAttribute("Type", jobType),
                new XAttribute("Priority", JobPriority.Normal), new XAttribute("State", JobState.Suspended),
                new XAttribute("Description", "")));
            job.Save();
            _jobs[job.JobId] = job;
            return job;
        }
    }

    public class BitsJob
    {
        private readonly XElement _record;
        private readonly JobProgress _progress = new JobProgress();

        internal BitsJob(XElement record)
        {
            _record = record;
        }

        public Guid JobId
        {
            get { return new Guid((string)_record.Attribute("Id")); }
        }

        public string DisplayName
        {
            get { return (string)_record.Attribute("DisplayName"); }
        }

        public string OwnerName
        {
            get { return (string)_record.Attribute("Owner"); }
        }

        public JobState State
        {
            get { return (JobState)Enum.Parse(typeof(JobState), (string)_record.Attribute("State")); }
            private set { _record.SetAttributeValue("State", value); }
        }

        public string Description
        {
            get { return (string)_record.Attribute("Description"); }
            set { _record.SetAttributeValue("Description", value); Save(); }
        }

        public JobPriority Priority
        {
            get { return (JobPriority)Enum.Parse(typeof(JobPriority), (string)_record.Attribute("Priority")); }
            set { _record.SetAttributeValue("Priority", value); Save(); }
        }

        public JobProgress Progress
        {
            get
            {
                _progress.BytesTotal = 0;
                _progress.BytesTransferred = 0;
                foreach (XElement file in _record.Elements("File"))
                {
                    _progress.BytesTotal += (ulong)file.Attribute("Size");
                    _progress.BytesTransferred += (ulong)file.Attribute("Transferred");
                }
                return _progress;
            }
        }

        private string RecordPath
        {
            get { return Path.Combine(BitsManager.StoreFolder, JobId + ".xml"); }
        }

        private bool Ended
        {
            get { return State == JobState.Acknowledged || State == JobState.Cancelled; }
        }

        internal void Save()
        {
            Directory.CreateDirectory(BitsManager.StoreFolder);
            _record.Save(RecordPath);
        }

        public void AddFile(string remoteName, string localName)
        {
            _record.Add(new XElement("File", new XAttribute("Remote", remoteName), new XAttribute("Local", localName),
                new XAttribute("Size", 0), new XAttribute("Transferred", 0)));
            Save();
        }

        /// <summary>Downloads every file of the job; the job ends Transferred, or Error on a failure.</summary>
        public void Resume()
        {
            if (Ended || State == JobState.Transferred)
            {
                return;
            }
            State = JobState.Transferring;
            Save();
            try
            {
                using (WebClient client = new WebClient())
                {
                    foreach (XElement file in _record.Elements("File"))
                    {
                        string remote = (string)file.Attribute("Remote");
                        string temp = (string)file.Attribute("Local") + ".bits";
                        // A URL may come with Windows separators after the server's address.
                        client.DownloadFile(remote.Contains("://") ? remote.Replace('\\', '/') : remote, temp);
                        long size = new FileInfo(temp).Length;
                        file.SetAttributeValue("Size", size);
                        file.SetAttributeValue("Transferred", size);
                    }
                }
                State = JobState.Transferred;
            }
            catch (Exception)
            {
                State = JobState.Error;
            }
            Save();
        }

        /// <summary>Ends a transferred job: its files take their local names.</summary>
        public void Complete()
        {
            if (Ended)
            {
                return;
            }
            bool transferred = State == JobState.Transferred;
            foreach (XElement file in _record.Elements("File"))
            {
                string local = (string)file.Attribute("Local");
                if (transferred && File.Exists(local + ".bits"))
                {
                    File.Delete(local);
                    File.Move(local + ".bits", local);
                }
            }
            End(JobState.Acknowledged);
        }

        /// <summary>Ends the job and drops what it downloaded.</summary>
        public void Cancel()
        {
            if (!Ended)
            {
                End(JobState.Cancelled);
            }
        }

        private void End(JobState state)
        {
            foreach (string temp in _record.Elements("File").Select(f => (string)f.Attribute("Local") + ".bits"))
            {
                File.Delete(temp);
            }
            State = state;
            File.Delete(RecordPath);
        }
    }
}
