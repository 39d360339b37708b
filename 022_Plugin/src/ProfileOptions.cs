/*
 * Empty abstract base for per-sync options; each plug-in derives its own.
 */
namespace Plugin
{
    public abstract class ProfileOptions
    {
        protected ProfileOptions()
        {
        }
    }
}
