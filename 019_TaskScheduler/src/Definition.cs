/*
 * Holds the three task names the tool accepts and the file names of the two executables those
 * tasks launch.
 */
namespace TaskScheduler
{
    using ObroLor;

    public class Definition
    {
        public const string TASK_ACTION_PATH = "EvreLinLiveUpdate.exe";
        public const string TASK_FOTA_ACTION_PATH = "FOTA.exe";
        public const string TASK_NAME_ACERPIM = "AlririoPIM";
        public const string TASK_NAME_EVRELIN = "EvreLin";
        public const string TASK_NAME_FOTA = "FOTA";
    }
}
