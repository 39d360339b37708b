using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace EvreLin
{
    internal partial class EvreLinAboutBox : Form
    {
        /// <summary>
        /// The instance stays referenced after the user dismisses the dialog, because dismissal
        /// only hides it.
        /// </summary>
        private static EvreLinAboutBox _Instance;

        public EvreLinAboutBox()
        {
            InitializeComponent();
            this.Text = Utilities.StringTable.EvreLin_EvreLinAboutBox_About;
            // Initialize all of the text displayed on the About Box.
            this.labelProductName.Text = AssemblyProduct;
            this.labelVersion.Text = String.Format(Utilities.StringTable.EvreLin_EvreLinAboutBox_Version, AssemblyVersion, AssemblyCopyright);
            this.labelCompanyName.Text = Utilities.StringTable.EvreLin_EvreLinAboutBox_AllRightsReserved;
            Utilities.DPIUtilities.ScaleControl(this);
        }

        public static EvreLinAboutBox GetInstance()
        {
            // The form is created on first request; every later call returns that same object,
            // whether it is visible or hidden.
            if (_Instance == null)
            {
                _Instance = new EvreLinAboutBox();
            }
            return _Instance;
        }

        #region Assembly Attribute Accessors

        /// <summary>
        /// The fallback takes the last segment of the CodeBase URI without its extension: a
        /// CodeBase ending in /EvreLin.exe yields EvreLin.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                // This reads AssemblyFileVersionAttribute rather than the assembly version, so the
                // About box shows the file version, or an empty string when the attribute is
                // missing.
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyFileVersionAttribute)attributes[0]).Version;
            }
        }

        /// <summary>
        /// This accessor and the ones below follow one pattern: they return the first attribute of
        /// the given type, or an empty string when the assembly has none.
        /// </summary>
        public string AssemblyDescription
        {
            get
            {
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        private void okButton_Click(object sender, EventArgs e)
        {
            // The form is hidden, not closed, so the instance returned by GetInstance stays usable
            // for the next display.
            this.Hide();
        }

        private void EvreLinAboutBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user closes, such as the title-bar button or Alt+F4, are cancelled and turned
            // into hiding. Closes from application exit, Windows shutdown or an owner closing go
            // ahead so the process can end.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            else
                e.Cancel = false;
        }
    }
}
