/*
 * Starts the program: turns on visual styles and runs frmMain until that window closes.
 */
using System;
using System.Windows.Forms;

namespace SignOfflineV2._0
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
