/*
 * Carries the profile that an event refers to.
 */
namespace Plugin
{
    using System;

    public class ProfileEventArgs : EventArgs
    {
        public Profile profile;

        public ProfileEventArgs(Profile profile)
        {
            this.profile = profile;
        }
    }
}
