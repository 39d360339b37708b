/// <summary>
/// Callback through which a sync hands back a profile and an error message.
/// </summary>
public delegate void ErrorReport(Plugin.Profile profile, string error_message);
