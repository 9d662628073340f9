using System;
using System.Windows.Forms;

namespace RemoveWebClient
{
    static class RemoveWebClientProgram
    {
        /// <summary>
        /// The main entry point of the program.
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
