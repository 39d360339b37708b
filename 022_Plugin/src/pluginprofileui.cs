/*
 * Event argument types: one carries a ProfileUI, the other pairs a string ID with a configuration
 * panel.
 */
namespace Plugin
{
	using System;

	public class ProfileUIEventArgs : EventArgs
	{
		private ProfileUI _ProfileUI;

		public ProfileUIEventArgs(ProfileUI profileUI)
		{
			_ProfileUI = profileUI;
		}

		public ProfileUI ProfileUI
		{
			get { return _ProfileUI; }
		}

		public Profile profile
		{
			// Fetched through GetProfile on every read, not stored, so a null ProfileUI fails only
			// here.
			get { return _ProfileUI.GetProfile(); }
		}
	}

	public class ProfileConfigPanelEventArgs : EventArgs
	{
		private string _ID;
		private ProfileConfigurationPanel _ConfigPanel;

		public ProfileConfigPanelEventArgs(string ID, ProfileConfigurationPanel configPanel)
		{
			_ID = ID;
			_ConfigPanel = configPanel;
		}

		public string ID
		{
			get { return _ID; }
		}

		public ProfileConfigurationPanel ConfigPanel
		{
			get { return _ConfigPanel; }
		}
	}
}
