namespace UIControls
{
    /// <summary>
    /// Holders of the 120 and 144 DPI image tables ("ObroLor.Images_120DPI", "ObroLor.Images_144DPI")
    /// that Images_96DPI switches to on a high-DPI screen.
    /// </summary>
    public class Images_120DPI
    {
        internal Images_120DPI()
        {
        }
    }

    public class Images_144DPI
    {
        internal Images_144DPI()
        {
        }
    }
}
