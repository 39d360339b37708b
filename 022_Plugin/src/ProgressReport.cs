/// <summary>
/// Callback for sync progress: the profile, a progress number, the step, the content kind and a
/// text description.
/// </summary>
public delegate void ProgressReport(Plugin.Profile profile, int progress, Plugin.SyncProgressReportAction action, Plugin.SyncProgressReportContent content, string description);
