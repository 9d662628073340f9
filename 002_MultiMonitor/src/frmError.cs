using System;
using System.Windows.Forms;

namespace MultiMonitor
{
    /// <summary>
    /// The form that btnError_Click shows; nothing else is known of it.
    /// </summary>
    public class frmError : Form
    {
    }
}
