namespace UIControls
{
    /// <summary>
    /// The picture that ErrorDialog shows beside its message. The dialog has four pictures;
    /// Warning and Error show the warning one.
    /// </summary>
    public enum ErrorIcon
    {
        QUESTION,
        WARNING,
        INFO,
        OK,

        Warning = WARNING,
        Error = WARNING,
    }
}
