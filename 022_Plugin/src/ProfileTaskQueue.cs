/*
 * Keeps the shared list of sync jobs and raises events when a job is added, removed or cancelled
 * while waiting. AddTask refuses a profile whose manager cannot sync or that already has a job
 * that is waiting, syncing or being cancelled. Jobs in other states stay listed until RemoveTask
 * drops them, and they do not block a new job. Apart from CancelWaitingTask, the queue never
 * changes a job's status.
 */
namespace Plugin
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;

    public class ProfileTaskQueue
    {
        /// <summary>
        /// Each backing delegate stays null until a handler subscribes, which is why every raise
        /// checks for null first.
        /// </summary>
        private EventHandler _TaskAdded;
        private EventHandler _TaskRemoved;
        private EventHandler _WaitingTaskCancelled;
        /// <summary>
        /// Instance returned by GetInstance; queues built with the public constructor are separate
        /// from it.
        /// </summary>
        private static ProfileTaskQueue _Instance;
        private ArrayList _SyncTaskList;

        public event System.EventHandler TaskAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._TaskAdded = (EventHandler) Delegate.Combine(this._TaskAdded, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._TaskAdded = (EventHandler) Delegate.Remove(this._TaskAdded, value);
            }
        }

        public event System.EventHandler TaskRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._TaskRemoved = (EventHandler) Delegate.Combine(this._TaskRemoved, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._TaskRemoved = (EventHandler) Delegate.Remove(this._TaskRemoved, value);
            }
        }

        public event System.EventHandler WaitingTaskCancelled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._WaitingTaskCancelled = (EventHandler) Delegate.Combine(this._WaitingTaskCancelled, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._WaitingTaskCancelled = (EventHandler) Delegate.Remove(this._WaitingTaskCancelled, value);
            }
        }

        public ProfileTaskQueue()
        {
            this._SyncTaskList = new ArrayList();
        }

        public bool AddTask(Profile profile, ProfileOptions options, bool isRegular, bool visible)
        {
            bool flag = true;
            ProfileManager profileManager = profile.GetProfileManager();
            if (!profileManager.SupportSync())
            {
                return false;
            }
            foreach (ProfileTask task in this._SyncTaskList)
            {
                // Matching uses the profile's Equals, which is reference equality unless the
                // profile's class overrides it.
                if (task.Profile.Equals(profile))
                {
                    // Example: if the profile's earlier job is COMPLETE, CANCELED or FAILED, the
                    // new job is queued; if it is WAITING, SYNCHRONIZING or TRYCANCEL, false is
                    // returned and no event fires.
                    if (task.Status == ProfileTaskStatus.WAITING || task.Status == ProfileTaskStatus.SYNCHRONIZING || task.Status == ProfileTaskStatus.TRYCANCEL)
                    {
                        flag = false;
                    }
                }
            }
            if (flag)
            {
                ProfileTask task2 = new ProfileTask(profile, options, isRegular, visible);
                this._SyncTaskList.Add(task2);
                // Raised after the add, so a handler that reads Tasks already sees the new job.
                if (this._TaskAdded != null)
                {
                    this._TaskAdded(this, new ProfileTaskEventArgs(task2));
                }
            }
            return flag;
        }

        public bool CancelWaitingTask(ProfileTask task)
        {
            // A job in any other state, such as one already syncing, is left unchanged. A
            // cancelled job stays in the list until RemoveTask drops it.
            if (task.Status != ProfileTaskStatus.WAITING)
            {
                return false;
            }
            task.Status = ProfileTaskStatus.CANCELED;
            if (this._WaitingTaskCancelled != null)
            {
                this._WaitingTaskCancelled(this, new ProfileTaskEventArgs(task));
            }
            return true;
        }

        public static ProfileTaskQueue GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new ProfileTaskQueue();
            }
            return _Instance;
        }

        public bool RemoveTask(ProfileTask task)
        {
            bool flag = false;
            if (this._SyncTaskList.Contains(task))
            {
                // Raised before the removal, so handlers still find the job in Tasks.
                if (this._TaskRemoved != null)
                {
                    this._TaskRemoved(this, new ProfileTaskEventArgs(task));
                }
                this._SyncTaskList.Remove(task);
                flag = true;
            }
            return flag;
        }

        public Array Tasks
        {
            get
            {
                // ToArray copies the list into a new ProfileTask array, so later adds and removes
                // do not show in an array already returned.
                return this._SyncTaskList.ToArray(typeof(ProfileTask));
            }
        }
    }
}
