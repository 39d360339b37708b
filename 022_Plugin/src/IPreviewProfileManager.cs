/*
 * Lets a profile manager build preview options for a profile, with a bool result.
 */
namespace Plugin
{
    public interface IPreviewProfileManager
    {
        bool GeneratePreview(Profile profile, out ProfileOptions options);
    }
}
