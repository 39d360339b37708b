/*
 * Declares a source of profile UI objects and the abstract ProfileUI base, whose subclasses report
 * a profile, its configuration panel, name, type, connection and sync state.
 */
namespace Plugin
{
	using System;
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for ProfileUIManager.
	/// </summary>
	public interface ProfileUIManager
	{
		/// <summary>
		/// The ArrayList is untyped, so callers cast its elements.
		/// </summary>
		ArrayList GetProfileUIs();
    }

    public abstract class ProfileUI
    {
        protected ProfileUI()
        {
		
        }

        public abstract Profile GetProfile();

        public abstract ProfileConfigurationPanel GetProfileConfigurationPanel();

        public abstract DateTime GetLastSyncTime();

        public abstract string GetName();

        public abstract bool IsConnected();

        public abstract bool GetSyncing();

        public abstract ProfileType GetProfileType();


    }

}
