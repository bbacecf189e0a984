/*
 * Starts the Windows Forms application with visual styles and runs the main test window until it
 * is closed.
 */
using System;
using System.Windows.Forms;

namespace Pruefsystem
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frm_pruefsystem());
        }
    }
}
