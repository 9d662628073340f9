using System;
using System.Resources;
using System.Windows.Forms;

namespace MultiMonitor
{
    static class Program
    {
        /// <summary>
        /// The messages and labels of the settings form (Strings.resx).
        /// </summary>
        public static ResourceManager resourceManager = new ResourceManager("MultiMonitor.Strings", typeof(Program).Assembly);

        /// <summary>
        /// The main entry point of the program. args[0], when given, is the project folder.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain(args));
        }
    }
}
