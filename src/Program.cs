/*
 * A second WinForms entry point that starts frmMain directly through Application.Run, without
 * reading settings or connecting to a database.
 */
using System;
using System.Windows.Forms;

namespace XML_Import
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
