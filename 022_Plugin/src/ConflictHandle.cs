/// <summary>
/// Callback that resolves a sync conflict from two info strings and returns an int choice.
/// </summary>
public delegate int ConflictHandle(Plugin.Profile profile, string source_info, string target_info);
