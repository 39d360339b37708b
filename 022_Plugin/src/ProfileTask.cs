/*
 * Holds one queued sync job: a profile, the options to sync it with, two caller-given flags and a
 * status. Everything but Status is fixed at construction, and status starts at WAITING.
 * ProfileTaskQueue reads the status to decide whether a profile is still busy.
 */
namespace Plugin
{
    public class ProfileTask
    {
        private bool _IsRegular;
        private ProfileOptions _options;
        private Profile _profile;
        private ProfileTaskStatus _status;
        private bool _Visible;

        public ProfileTask(Profile profile, ProfileOptions options, bool isRegular, bool visible)
        {
            this._profile = profile;
            this._options = options;
            this._status = ProfileTaskStatus.WAITING;
            this._IsRegular = isRegular;
            this._Visible = visible;
        }

        public bool IsRegular
        {
            get
            {
                return this._IsRegular;
            }
        }

        public ProfileOptions Options
        {
            get
            {
                return this._options;
            }
        }

        public Profile Profile
        {
            get
            {
                return this._profile;
            }
        }

        public ProfileTaskStatus Status
        {
            get
            {
                return this._status;
            }
            // No transition rules are checked here; any status may follow any other.
            set
            {
                this._status = value;
            }
        }

        public bool Visible
        {
            get
            {
                return this._Visible;
            }
        }
    }
}
