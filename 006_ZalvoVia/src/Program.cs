using System;
using System.Windows.Forms;

namespace ZalvoVia
{
    static class Program
    {
        /// <summary>
        /// The form does its work in its constructor, and leaves the program from there.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
