/*
 * Carries the queued sync job that ProfileTaskQueue's events refer to.
 */
namespace Plugin
{
    using System;

    public class ProfileTaskEventArgs : EventArgs
    {
        public ProfileTask Task;

        public ProfileTaskEventArgs(ProfileTask profileTask)
        {
            this.Task = profileTask;
        }
    }
}
