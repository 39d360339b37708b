/*
 * Starts the Windows Forms application and runs either the install/update form or the main form,
 * depending on the command line.
 */
using System;
using System.Windows.Forms;

namespace ObroLor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] argv)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Exactly five arguments with -install second run InstallUpdate without that flag; any
            // other five arguments open no form.
            if (argv.Length == 5)
            {
                if (argv[1] == "-install")
                {
                    Application.Run(new InstallUpdate(argv[0], argv[2], argv[3], argv[4]));
                }
            }
            else
            {
                Application.Run(new Form1(argv));
            }
        }
    }
}
