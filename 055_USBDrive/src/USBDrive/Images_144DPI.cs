namespace USBDrive
{
    /// <summary>
    /// Holder of the 144 DPI image table ("USBDrive.Images_144DPI") that Images_96DPI switches to
    /// on a high-DPI screen.
    /// </summary>
    internal class Images_144DPI
    {
        internal Images_144DPI()
        {
        }
    }
}
