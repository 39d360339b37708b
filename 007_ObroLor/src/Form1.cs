/*
 * Runs a one-shot update check for one of two named products and keeps its progress in a Windows
 * BITS download job plus a small XML state file. The constructor maps the product name to a GUID,
 * a cache path and a BITS job name, then calls RunLiveUpdate. RunLiveUpdate reads the installed
 * version and the saved state, then takes one of two paths. If a BITS job with that name already
 * exists, it resumes the job, or finishes it and unzips the download. Otherwise, at most once a
 * day, it fetches the update XML, picks the newest matching node, clears old cache folders, checks
 * disk space and queues a new job. The public fields are the shared state: they are loaded at the
 * start of a run and written back by SaveLocalDeviceInfo at each outcome.
 */
using System;
using System.Xml;
using AcrHttp;
using System.ComponentModel;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using Utilities;


namespace ObroLor
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Outcome of the latest run, saved as text in the LiveUpdateState element. Only Success
        /// makes SaveLocalDeviceInfo stamp LastUpdateTime with the current time, and that stamp
        /// drives the one-day throttle in CheckEnvirmentCondition.
        /// </summary>
        public enum LiveUpdateState
        {
            Success = 0,
            Downloading = 1,
            SpaceNotEnough = 2,
            DownloadError = 3,
            UnknownError = 0xFFFF
        }
                
        /// <summary>
        /// Unset until RunLiveUpdate assigns it the common application data folder plus
        /// TargetLocalUpdateCachePath, so the two file-name properties below and the open-folder
        /// button depend on a run having happened.
        /// </summary>
        public string LocalUpdateCachePath;
        /// <summary>
        /// Read near the start of each run and in CheckEnvirmentCondition, and rewritten whole by
        /// SaveLocalDeviceInfo; its root element is EvreLinUpdateInfo for both products.
        /// </summary>
        public string LocalDeviceInfoXMLFileName
        {
            get { return LocalUpdateCachePath + "\\LocalDeviceInfo.xml"; }
        }
        /// <summary>
        /// Holds the last successful server response, written by GetAlririoLiveUpdateXML; nothing
        /// in this class reads it back.
        /// </summary>
        public string UpdateInfoXMLFileName
        {
            get { return LocalUpdateCachePath + "\\UpdateInfo.xml"; }  
        }

        /// <summary>
        /// These three survive between runs through LocalDeviceInfo.xml. The path points at the
        /// first file unzipped from the last finished download, the version is that download's
        /// version, and the node text is the OuterXml of the server node chosen for the current
        /// download.
        /// </summary>
        public string LastDownloadFileVersion = "";
        public string LastDownloadFilePath = "";
        public string LastDownloadingNodeText = "";
        /// <summary>
        /// RunLiveUpdate resets this to UnknownError each run. Any save made before a branch
        /// assigns a state, such as after an exception inside ResumeOrCompleteJob's transferred
        /// branch, records UnknownError and a default LastUpdateTime.
        /// </summary>
        public LiveUpdateState State = LiveUpdateState.UnknownError;

        /// <summary>
        /// Filled only by InitParamByProductName; if any of the four stays empty, the constructor
        /// skips the update entirely.
        /// </summary>
        public string TargetProductName = "";
        public string TargetLocalUpdateCachePath = "";
        public string TargetGUID = "";
        public string TargetBitsDisplayName = "";

        /// <summary>
        /// One manager serves the whole form; GetExistJobFromBitsQueue refreshes its Jobs
        /// dictionary, and AddDownloadJobToBitsQueue both searches and creates jobs through it.
        /// </summary>
        SharpBits.Base.BitsManager _bitsmanager = new SharpBits.Base.BitsManager();



        /// <summary>
        /// argv[0] is the product name and argv[1] == "-ui" keeps the window. The update runs
        /// synchronously here, before the form is shown, so without "-ui" the process exits right
        /// after the check. For example, "EvreLin" alone checks and exits; "EvreLin -ui" checks and
        /// then shows the log; "Other -ui" logs the unknown name and shows the form without doing
        /// anything.
        /// </summary>
        public Form1(string[] argv)
        {
            // Has to come first because myPrint writes every message into listBox_info.
            InitializeComponent();

            if (argv.Length >= 1)
            {
                myPrint("Product name : " + argv[0]);
                InitParamByProductName(argv[0]);
            }

            // An empty target value means InitParamByProductName did not recognise the name.
            if (string.IsNullOrEmpty(TargetProductName) || string.IsNullOrEmpty(TargetLocalUpdateCachePath) || string.IsNullOrEmpty(TargetGUID) || string.IsNullOrEmpty(TargetBitsDisplayName))
            {
                myPrint("Unknown product name,do nothing...");
            }
            else
            {
                RunLiveUpdate();
            }

            //if argv includes '-ui', show the update listbox
            bool showListBoxUI = false;
            if (argv.Length >= 2 && argv[1] == "-ui")
            {
                showListBoxUI = true;
            }

            // Exit ends the process with the current exit code before the form's message loop ever
            // shows the window.
            if (showListBoxUI == false)
            {
                //close the console
                System.Environment.Exit(System.Environment.ExitCode);
            }


        }

        /// <summary>
        /// Recognises only the two exact, case-sensitive names; any other input leaves all four
        /// targets empty. The cache path is relative and gets the common application data folder
        /// prefixed later. For EvreLin it is \Alririo\EvreLin\EvreLinLiveUpdate, and the job name
        /// is EvreLinLiveUpdateJob.
        /// </summary>
        void InitParamByProductName(string inputProductName)
        {
            if (inputProductName == "EvreLin")
            {
                TargetProductName = "EvreLin";
                TargetGUID = "1FA08A70-6E60-4E06-90B6-7B96A741E9E0";
                TargetLocalUpdateCachePath = @"\Alririo\" + TargetProductName + @"\" + TargetProductName + @"LiveUpdate";
                TargetBitsDisplayName = TargetProductName + @"LiveUpdateJob";
            }
            else
            {
                if (inputProductName == "AlririoPIM")
                {
                    TargetProductName = "AlririoPIM";
                    TargetGUID = "DBBB192F-7D23-40FA-A076-D33DA8E9A02C";
                    TargetLocalUpdateCachePath = @"\Alririo\" + TargetProductName + @"\" + TargetProductName + @"LiveUpdate";
                    TargetBitsDisplayName = TargetProductName + @"LiveUpdateJob";                    
                }
            }
        }

                    
        /// <summary>
        /// Runs the same logic as the automatic start, including the one-day throttle, so a click
        /// soon after a successful check usually just logs that it is exiting. Selecting the last
        /// item scrolls the list to the newest message.
        /// </summary>
        private void button_runLiveUpdate_Click(object sender, EventArgs e)
        {
            myPrint("=============Manual Launch====================");
            RunLiveUpdate();
            myPrint("==============================================");

            listBox_info.SelectedIndex = listBox_info.Items.Count - 1;     
        }

        
        /// <summary>
        /// Opens Explorer on the cache folder computed by the most recent RunLiveUpdate.
        /// </summary>
        private void button_openLocalFolder_Click(object sender, EventArgs e)
        {
            ProcessStartInfo info = new ProcessStartInfo("explorer.exe");
            info.Arguments = LocalUpdateCachePath;
            Process.Start(info); 
        }

        /// <summary>
        /// Step order matters here. The installed version and saved state must be loaded before the
        /// BITS queue is checked, and an existing job always takes priority over a new check. Any
        /// exception that reaches the outer catch ends the run at that point, without saving state.
        /// </summary>
        void RunLiveUpdate()
        {

            try
            {
//1. Check CurrentVersion
                System.Version CurrentVersion = new System.Version(InstallUpdate.GetAppVersion(this.TargetGUID));
                // If the installed version string cannot be parsed, the Version constructor above
                // throws and the outer catch ends the run before anything is saved.
                myPrint("LiveUpdate launched. CurrentVersion ="+CurrentVersion.ToString());

//2. Check Local File Info
                State = LiveUpdateState.UnknownError;


                //Local Update cache path
                LocalUpdateCachePath = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_COMMON_APPDATA) + this.TargetLocalUpdateCachePath;

                // CreateDirectory builds every missing level of the path, not just the last
                // folder.
                if (!Directory.Exists(LocalUpdateCachePath))
                {
                    Directory.CreateDirectory(LocalUpdateCachePath);
                }

                // Cleared first so that values from an earlier manual run in the same process
                // cannot survive a missing or unreadable state file.
                LastDownloadFileVersion = "";
                LastDownloadFilePath = "";
                LastDownloadingNodeText = "";

                //Check LocalDeviceInfoXML Exist
                try
                {
                    XmlDocument xmlOnClient = new XmlDocument();
                    xmlOnClient.Load(LocalDeviceInfoXMLFileName);
                    // If any of the three elements is missing, SelectSingleNode gives no node,
                    // dereferencing it throws, and the catch below falls back to empty path and
                    // version.
                    LastDownloadFilePath = xmlOnClient.SelectSingleNode("/EvreLinUpdateInfo/LastDownloadFilePath").InnerText;
                    LastDownloadFileVersion = xmlOnClient.SelectSingleNode("/EvreLinUpdateInfo/LastDownloadFileVersion").InnerText;
                    LastDownloadingNodeText = xmlOnClient.SelectSingleNode("/EvreLinUpdateInfo/LastDownloadingNodeText").InnerText;

                    myPrint("Get back LastDownloadFilePath = \"" + LastDownloadFilePath+"\"");
                    myPrint("Get back LastDownloadFileVersion = \"" + LastDownloadFileVersion + "\"");
                    myPrint("Get back LastDownloadingNodeText = \"" + LastDownloadingNodeText + "\"");
                }
                catch(Exception ex)
                {
                    myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " Parse LastDownloadFilePath &  LastDownloadFileVersion has Exception:" + ex.Message);
                    myPrint("Set LastDownloadFilePath &  LastDownloadFileVersion to empty value");
                    LastDownloadFilePath = "";
                    LastDownloadFileVersion = "";
                }

//3. Check if there is an exist Job in Bits queue

                SharpBits.Base.BitsJob existJob = GetExistJobFromBitsQueue(TargetBitsDisplayName);

                // When a job exists, the daily throttle is never consulted. State is saved
                // whatever ResumeOrCompleteJob decided, and no new check is made on this run.
                if (existJob != null)
                {
                // a.Found Jobs
                    ResumeOrCompleteJob(existJob);
    
                    SaveLocalDeviceInfo();
                    return;
                }
                else
                {
//4. If not, Start New download,
                    myPrint("Can not find any exist job,start check update");

                    //4_1. Check Environment Condition
                    if (CheckEnvirmentCondition() == false)
                    {
                        // Returns without saving, so the stored timestamp and state stay exactly
                        // as they were.
                        myPrint("CheckEnvirmentCondition = False, exit...");
                        return;
                    }

                    myPrint("CheckEnvirmentCondition = True");

                    //4_2. Get the update xml
                    Form1.LiveUpdateDownloadError resultError = Form1.LiveUpdateDownloadError.UnknownError;
                    // The second and third arguments are passed to the server query unchanged.
                    XmlDocument xml_UpdateInfo = GetAlririoLiveUpdateXML(this.TargetProductName, "X01", "en",out resultError);

                    // A document object comes back even on failure, so only resultError decides
                    // whether to go on.
                    if (resultError != LiveUpdateDownloadError.Success)
                    {
                        myPrint("Can not get the lastest version information from server, exit...");
                        return;
                    }

                    //4_3. Get the available lastest node
                    XmlNode drNode = GetLastestVersionXmlNode(CurrentVersion, xml_UpdateInfo);
                    
                    //4_4. no available lastest node, stop   
                    if (drNode == null)
                    {
                        // Nothing newer counts as Success, so LastUpdateTime becomes now and the
                        // next automatic check waits a day.
                        myPrint("Can not find version newer than the current version, exit...");
                        State = LiveUpdateState.Success;
                        SaveLocalDeviceInfo();
                        return;
                    }

                    //4_5. Get the available lastest node information
                    string downloadVersion = drNode.Attributes["Version"].Value;
                    string downloadRemotePath = drNode.Attributes["InstallFile"].Value;
                    string guid = drNode.Attributes["GUID"].Value;
                    // A missing Version, InstallFile, GUID or FileSize attribute, or a non-numeric
                    // size, throws into the outer catch.
                    Int64 totalSpace = Convert.ToInt64(drNode.Attributes["FileSize"].Value);
                    // Kept so the saved state records which server node the queued download came
                    // from.
                    LastDownloadingNodeText = drNode.OuterXml;

                    // Old cache folders are removed before the space check, so the space they held
                    // already counts as free.
                    myPrint("Found the lastest version : " + downloadVersion + " newer than the current version. Path = " + downloadRemotePath);

                    //4_6.Clean the cache folder
                    CleanDownloadCache();

                    //4_7.Check if the disk space available or not
                    if (CheckDiskSpace(LocalUpdateCachePath, totalSpace*4) == false)
                    {
                        // The request was four times the advertised size. For example, a FileSize
                        // of 50000000 needs 200000000 bytes free on the cache drive.
                        myPrint("Check disk space fail.There is not enough disk space available on LocalUpdateCachePath, exit...");
                        State = LiveUpdateState.SpaceNotEnough;
                        SaveLocalDeviceInfo();
                        return;
                    }
                    myPrint("Check disk space pass.");

                    //4_8. Start new Bits download job
                    AddDownloadJobToBitsQueue(downloadVersion, downloadRemotePath);
              
                    // Downloading is not Success, so the saved LastUpdateTime is the default date;
                    // the next run finds the queued job before the throttle would matter.
                    State = LiveUpdateState.Downloading;


                    SaveLocalDeviceInfo();
                }


            }
            catch (Exception ex)
            {
                // Catches failures from any step above, including the server-side attribute
                // parsing and job creation; the error is only logged.
                myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " Unknown Error : " + ex.Message);
            }

        }


        /// <summary>
        /// Lists the current user's BITS jobs and returns the first one whose display name matches
        /// exactly, or null. Matching jobs in the Error state are cancelled and skipped, so the
        /// caller only ever gets a job that can still be resumed or finished. Each product uses its
        /// own display name, so the two products never pick up each other's jobs.
        /// </summary>
        SharpBits.Base.BitsJob GetExistJobFromBitsQueue(string targetDisplayName)
        {
            _bitsmanager.EnumJobs(SharpBits.Base.JobOwner.CurrentUser);

            foreach (SharpBits.Base.BitsJob job in _bitsmanager.Jobs.Values)
            {

                if (job.DisplayName != targetDisplayName)
                {
                    continue;
                }
                else
                {
                    //found job
                    myPrint("Find Job: "+job.OwnerName+","+job.DisplayName +","+job.JobId +"," + job.State +",[" +job.Progress.BytesTransferred.ToString() + "/" + job.Progress.BytesTotal.ToString() + "]");

                    //Cancel error job
                    if (job.State == SharpBits.Base.JobState.Error)
                    {
                        myPrint("Cancel download error job");
                        // Cancelling here clears the failed job out of the queue, so a later
                        // AddDownloadJobToBitsQueue creates a fresh one instead of reusing it.
                        job.Cancel();
                        job.Complete();
                        continue;
                    }
                    
                    return job;
                }
            }

            return null;
        }

        
        /// <summary>
        /// Acts on the job's state. Transferred jobs are completed and unzipped, in-progress states
        /// are resumed, and any other state becomes DownloadError. That last case is thrown on
        /// purpose into this method's own catch, which cancels the job. An unzip or file failure in
        /// the transferred branch ends up in the same catch.
        /// </summary>
        void ResumeOrCompleteJob(SharpBits.Base.BitsJob targetJob)
        {
            try
            {
                //State == Transferred
                if (targetJob.State == SharpBits.Base.JobState.Transferred)
                {
                    myPrint("Find a transferred job!!");
                    // BITS only makes a downloaded file available under its destination name once
                    // the job is completed, so this must run before the unzip below.
                    targetJob.Complete();
                    targetJob.Cancel();
                    myPrint("Completed the job.");

                    myPrint("Get job description: \"" + targetJob.Description + "\"");
                    string[] jobDescription = targetJob.Description.Split(new string[] { ",", "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (jobDescription.Length == 3)
                    {
                        if (jobDescription[0] == TargetBitsDisplayName)
                        {
                            string bitsDownloadPath = jobDescription[2];

                            myPrint("UnZip file to : " + Path.GetDirectoryName(bitsDownloadPath));
                            // Extracts beside the zip, into the version folder. The first
                            // extracted file becomes LastDownloadFilePath, which
                            // CleanDownloadCache and GetLastestVersionXmlNode later rely on.
                            string[] unzipFiles = UnZipper.UnZipTo(bitsDownloadPath, Path.GetDirectoryName(bitsDownloadPath));
                            LastDownloadFileVersion = jobDescription[1];
                            LastDownloadFilePath = unzipFiles[0];

                            myPrint("UnZip completed. Get file : " + LastDownloadFilePath);

                            try
                            {
                                myPrint("Delete zip file '" + bitsDownloadPath + "'");
                                // A failed delete is only logged; the unzipped files and the state
                                // already recorded are kept.
                                File.Delete(bitsDownloadPath);

                            }
                            catch (Exception ex)
                            {
                                myPrint("Can not delete zip file '" + bitsDownloadPath + "',exception = " + ex.Message);
                            }

                        }
                        else
                        { myPrint("jobDescription[0] != TargetBitsDisplayName , can not set LastDownloadFilePath & LastDownloadFileVersion"); }
                    }
                    else
                    { myPrint("jobDescription.Length != 3 , can not set LastDownloadFilePath & LastDownloadFileVersion"); }

                    // Set even when the description could not be parsed, so the throttle timestamp
                    // still advances.
                    State = LiveUpdateState.Success;
                    return;
                }


                // These are the states where the transfer can still continue, so the job is
                // resumed rather than replaced.
                if (targetJob.State == SharpBits.Base.JobState.Transferring || targetJob.State == SharpBits.Base.JobState.Queued || targetJob.State == SharpBits.Base.JobState.Connecting || targetJob.State == SharpBits.Base.JobState.Suspended || targetJob.State == SharpBits.Base.JobState.TransientError)
                {
                //State == Transferring, Queued, Connecting, Suspended or TransientError. Resume
                    myPrint("Find a transfering job!!");
                    targetJob.Resume();
                    State = LiveUpdateState.Downloading;
                    myPrint("Resumed the job. Downloading...");
                    return;
                }

                //State != Downloaded or an in-progress state,would be ERROR.
                State = LiveUpdateState.DownloadError;
                myPrint("Find au unknown state job!! (State = " + targetJob.State + ")");
                // Thrown only to reach the catch below, which cancels the job so the next run can
                // start over.
                throw new Exception("targetJob is in unknown state");



                
            }
            catch (Exception ex)
            {
                // Cancel followed by Complete removes the job from the queue; the catch does not
                // change State.
                myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " has error.Cancel the job... "+ex.Message);
                targetJob.Cancel();
                targetJob.Complete();
                myPrint("targetJob canceled");
            }
        }


        /// <summary>
        /// Returns false when less than one day has passed since the saved LastUpdateTime. A
        /// missing or unreadable file leaves the default DateTime, which is far in the past, so the
        /// check proceeds. For example, a value saved yesterday at 09:00 and checked at 08:00 today
        /// is about 0.96 days old, so the method returns false.
        /// </summary>
        bool CheckEnvirmentCondition()
        {

            DateTime lastUpdateTime = new DateTime();

            if (File.Exists(LocalDeviceInfoXMLFileName))
            {
                try
                {
                    XmlDocument xmlOnClient = new XmlDocument();
                    xmlOnClient.Load(LocalDeviceInfoXMLFileName);
                    lastUpdateTime = DateTime.Parse(xmlOnClient.SelectSingleNode("/EvreLinUpdateInfo/LastUpdateTime").InnerText);
                }
                catch (Exception ex)
                {
                    //read lastUpdateTime Fail..
                    myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " Parse lastUpdateTime has Exception:" + ex.Message);
                }
            }

            if (DateTime.Now.Subtract(lastUpdateTime).TotalDays < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches fixed drives for one whose Name equals the path root, such as "C:\", and
        /// compares its free space with requestSpace. Other drive types are only logged. If no
        /// fixed drive matches the root, the method returns false. For example, a request of
        /// 200000000 bytes against 150000000 bytes free returns false.
        /// </summary>
        bool CheckDiskSpace(string targetPath,Int64 requestSpace)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed)
                {
                    myPrint(String.Format("Disk Name: {0} , Type: {1} , Format: {2} , TotalSize: {3} byte , AvailableFreeSpace: {4} byte", drive.Name, drive.DriveType.ToString(), drive.DriveFormat, drive.TotalSize.ToString(), drive.AvailableFreeSpace.ToString()));
                    
                    if (Path.GetPathRoot(targetPath) == drive.Name)
                    {
                        myPrint("Check " + drive.Name + " has enough space? (Is " + requestSpace.ToString() + " <= " + drive.AvailableFreeSpace.ToString() + " ?)");
                        if (requestSpace <= drive.AvailableFreeSpace)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                }
                else
                { myPrint(String.Format("Disk Name: {0} , Type: {1}", drive.Name, drive.DriveType.ToString())); }

            }

            myPrint("Can not find root of targetPath '" + targetPath + "'");
            return false;
        }



        /// <summary>
        /// Rebuilds the whole state file from the current fields on every call. LastUpdateTime is
        /// now only when State is Success; otherwise it is the default DateTime, which
        /// CheckEnvirmentCondition treats as long ago. Any failure to write is only logged.
        /// </summary>
        void SaveLocalDeviceInfo()
        {
            myPrint("Save Local Device Info");
            try
            {
                XmlDocument xmlOnClient = new XmlDocument();
                xmlOnClient.AppendChild(xmlOnClient.CreateXmlDeclaration("1.0", "UTF-8", null));

                XmlNode root;
                XmlNode EvreLinUpdateInfo_LastUpdateTime;
                XmlNode EvreLinUpdateInfo_LastDownloadFilePath;
                XmlNode EvreLinUpdateInfo_LastDownloadFileVersion;
                XmlNode EvreLinUpdateInfo_LiveUpdateState;
                XmlNode EvreLinUpdateInfo_LastDownloadingNodeText;


                root = xmlOnClient.CreateNode(XmlNodeType.Element, "EvreLinUpdateInfo", "");

                EvreLinUpdateInfo_LastUpdateTime = xmlOnClient.CreateNode(XmlNodeType.Element, "LastUpdateTime", "");
                if (State == LiveUpdateState.Success)
                {
                    EvreLinUpdateInfo_LastUpdateTime.InnerText = DateTime.Now.ToString();
                }
                else
                {
                    EvreLinUpdateInfo_LastUpdateTime.InnerText = new DateTime().ToString();
                }

                EvreLinUpdateInfo_LastDownloadFilePath = xmlOnClient.CreateNode(XmlNodeType.Element, "LastDownloadFilePath", "");
                EvreLinUpdateInfo_LastDownloadFilePath.InnerText = LastDownloadFilePath;

                EvreLinUpdateInfo_LastDownloadFileVersion = xmlOnClient.CreateNode(XmlNodeType.Element, "LastDownloadFileVersion", "");
                EvreLinUpdateInfo_LastDownloadFileVersion.InnerText = LastDownloadFileVersion;

                EvreLinUpdateInfo_LiveUpdateState = xmlOnClient.CreateNode(XmlNodeType.Element, "LiveUpdateState", "");
                EvreLinUpdateInfo_LiveUpdateState.InnerText = State.ToString();

                EvreLinUpdateInfo_LastDownloadingNodeText = xmlOnClient.CreateNode(XmlNodeType.Element, "LastDownloadingNodeText", "");
                EvreLinUpdateInfo_LastDownloadingNodeText.InnerText = LastDownloadingNodeText;


                root.AppendChild(EvreLinUpdateInfo_LastUpdateTime);
                root.AppendChild(EvreLinUpdateInfo_LastDownloadFilePath);
                root.AppendChild(EvreLinUpdateInfo_LastDownloadFileVersion);
                root.AppendChild(EvreLinUpdateInfo_LiveUpdateState);
                root.AppendChild(EvreLinUpdateInfo_LastDownloadingNodeText);
                xmlOnClient.AppendChild(root);

                xmlOnClient.Save(LocalDeviceInfoXMLFileName);
            }
            catch (Exception ex)
            {
                myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " " + ex.Message);
            }
        }
        /// <summary>
        /// Only Success lets RunLiveUpdate go on; the Description attributes hold readable text for
        /// each code.
        /// </summary>
        public enum LiveUpdateDownloadError{

            [Description("Success.")]
            Success = 0,
          
            [Description("Wrong query and no result returns.")]
            NoResultError = 1,

            [Description("Global download server unavailable.")]
            GDUnavailable = 2,
            
            [Description("Unknown error.")]
            UnknownError = 0xFFFF
        };


        /// <summary>
        /// The error message prefix is checked before the response text, so a "502" or "503 "
        /// message decides the result even if text came back. With no such prefix, a non-empty
        /// response is parsed and also cached to UpdateInfo.xml. An empty response with no known
        /// prefix leaves UnknownError. Exceptions are only logged, and the document is returned as
        /// it stands.
        /// </summary>
        XmlDocument GetAlririoLiveUpdateXML(string sModel, string osSKU, string Lang, out LiveUpdateDownloadError szError)
        {
        ///<summary>
        ///1. Get the latest software live update xml of by model Name, OSsku, and Lang.
        ///2. remarked the latest version software live update data
        ///</summary>
            szError = LiveUpdateDownloadError.UnknownError;
            string szErrorMsg = "";
            XmlDocument xDocLiveUpdate = new XmlDocument();

            try
            {
                string resultXML = (string)AlririoHTTP.GetXmlDataByModelSkuLang(sModel, osSKU, Lang, out szErrorMsg);
                if (szErrorMsg.StartsWith("502"))
                {
                    szError = LiveUpdateDownloadError.NoResultError;
                    myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " NoResultError szErrorMsg:" + szErrorMsg);
                }
                else if (szErrorMsg.StartsWith("503 "))
                {
                    szError = LiveUpdateDownloadError.GDUnavailable;
                    myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " GDUnavailable szErrorMsg:" + szErrorMsg);
                }
                else if (!string.IsNullOrEmpty(resultXML))
                {
                    szError = LiveUpdateDownloadError.Success;
                    xDocLiveUpdate.LoadXml(resultXML);
                    xDocLiveUpdate.Save(this.UpdateInfoXMLFileName);

                }
            }
            catch (Exception ex)
            {
                myPrint(System.Reflection.MethodInfo.GetCurrentMethod().Name + " has Exception:" + ex.Message);
            }

            return xDocLiveUpdate;
        }

        /// <summary>
        /// Starts from the installed version, raised to the last downloaded version if that file
        /// still exists and is newer, so an installer already on disk is not downloaded again. It
        /// then keeps the Application/Node entry with the highest Version above that baseline whose
        /// GUID equals TargetGUID in braces. For example, with 1.0 installed and nodes 1.2, 1.1 and
        /// 1.3 it returns 1.3; if 1.3 was already downloaded and unzipped, it returns null.
        /// </summary>
        XmlNode GetLastestVersionXmlNode(System.Version currentVersion, XmlDocument xml_UpdateInfo)
        {
            ///<summary>
            ///1. Get the newest one in LiveUpdate Node of system software live update xml 
            ///<para />
            ///2. return the newest one
            ///</summary>       

            //1
            if (!string.IsNullOrEmpty(LastDownloadFileVersion) &&
                !string.IsNullOrEmpty(LastDownloadFilePath))
            {
                // A saved version string that cannot be parsed throws, and RunLiveUpdate's outer
                // catch ends the run.
                System.Version lastDownloadVersion = new System.Version(LastDownloadFileVersion);

                if (File.Exists(LastDownloadFilePath) && lastDownloadVersion > currentVersion)
                {
                    myPrint("Found the last downloaded version(" + lastDownloadVersion.ToString() + ") is newer than the current installed version("+ currentVersion.ToString() + ").Set the currentVersion=LastDownloadFileVersion.");
                    currentVersion = lastDownloadVersion;
                }
            }


            //2
            XmlNode returnDr = null;
            foreach (XmlNode dr in xml_UpdateInfo.SelectNodes("/AlririoLiveUpdate/Application/Node"))
            {
                string drVersion = dr.Attributes["Version"].Value;
                string drInstallFile = dr.Attributes["InstallFile"].Value;
                string drGUID = dr.Attributes["GUID"].Value;


                myPrint("Update Version = " + drVersion + " , GUID = " + drGUID + " , InstallFile = " + drInstallFile);

                System.Version updateVersion = new System.Version(drVersion);
                // Raising currentVersion on each match makes the loop keep the highest version
                // whatever order the nodes come in.
                if (updateVersion > currentVersion && drGUID == "{"+TargetGUID+"}")
                {
                    returnDr = dr;
                    currentVersion = updateVersion;
                }
            }

            return returnDr;
        }
        /// <summary>
        /// Deletes every subfolder of the cache except those whose full path appears inside
        /// LastDownloadFilePath. Files directly in the cache folder, such as the two XML files, are
        /// left alone. For example, with ...\1.3.0\setup.exe recorded, folder 1.3.0 is kept and
        /// 1.2.0 is deleted. A folder that fails to delete is logged and skipped.
        /// </summary>
        void CleanDownloadCache()
        {
        ///<summary>
        ///clean directory in LocalUpdateCachePath
        ///</summary>
            
            DirectoryInfo downloadCacheFolderInfo = new DirectoryInfo(LocalUpdateCachePath);

            foreach (DirectoryInfo di in downloadCacheFolderInfo.GetDirectories())
            {
                try
                {

                    if (LastDownloadFilePath.Contains(di.FullName))
                    {
                        myPrint("Clean download cache... Reserve directory in local cache : " + di.Name);
                    }
                    else
                    {
                        myPrint("Clean download cache... Deleteing directory in local cache : " + di.Name);
                        Directory.Delete(di.FullName, true);                        
                    }

                    
                }
                catch (Exception ex)
                {
                    myPrint("Can not delete directory '" + di.Name + "',exception = " + ex.Message);
                }

            }

        }
        /// <summary>
        /// The source is the download server base plus the remote path; the destination is
        /// cache\version\file name. If a job with the same display name already exists, it is
        /// resumed with its own file and description unchanged. Otherwise a foreground job is
        /// created, and its description carries the name, version and destination that
        /// ResumeOrCompleteJob parses later.
        /// </summary>
        void AddDownloadJobToBitsQueue(string downloadVersion, string downloadRemotePath)
        {
            string srcFile = AlririoHTTP.GetGDUrl() + @"\" + downloadRemotePath;
            string destFolder = LocalUpdateCachePath + @"\" + downloadVersion;
            string destFile = destFolder + @"\" + System.IO.Path.GetFileName(downloadRemotePath).ToString();

            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            //1. Start download..
            myPrint("Start download '" + srcFile + "' to '" + destFile + "'");

            SharpBits.Base.BitsJob job=null;

            job = GetExistJobFromBitsQueue(TargetBitsDisplayName);

            if (job == null)
            {

                job = _bitsmanager.CreateJob(TargetBitsDisplayName, SharpBits.Base.JobType.Download);
                job.Priority = SharpBits.Base.JobPriority.ForeGround;
                job.Description = TargetBitsDisplayName +","+downloadVersion+","+destFile;
                job.AddFile(srcFile, destFile);

            }


            // BITS creates jobs suspended, so the transfer only starts after Resume.
            job.Resume();

            myPrint("Download Job Added!");

        }

        /// <summary>
        /// Hashes the file with MD5, writes each byte as two uppercase hex digits, and compares the
        /// result with inputHashCode ignoring case. For example, a byte value of 10 becomes "0A".
        /// </summary>
        bool CheckHashMatch(string fileName,string inputHashCode)
        {
            MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();
            byte[] result = MD5Provider.ComputeHash(new FileStream(fileName, FileMode.Open, FileAccess.Read));

            string fileMD5 = "";
            foreach (byte b in result)
            {
                fileMD5 += b.ToString("X2");
            }

            myPrint(fileName + " has MD5 hash code = " + Convert.ToString(fileMD5).ToUpper());
            myPrint("input hash code = " + inputHashCode.ToUpper());



            if (fileMD5.ToUpper() == inputHashCode.ToUpper())
            {
                myPrint("Hash code match.");
                return true;
            }
            else
            {
                myPrint("Hash code not match.");
                return false;
            }
        }

        /// <summary>
        /// Every message goes both to the on-screen list and to the "ObroLor" log at Debug level,
        /// so the log still records runs where the form is never shown.
        /// </summary>
        void myPrint(string msg)
        {
            listBox_info.Items.Add(msg);
            Log.WriteLog("ObroLor", Level.Debug, msg);
        }

        
    }
}
