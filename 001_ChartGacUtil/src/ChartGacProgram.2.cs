using System;
using System.Windows.Forms;
using System.EnterpriseServices.Internal;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace ChartGacUtil
{
    static class ChartGACProgram
    {
        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ChartGacUtil());
        }
    }
}
