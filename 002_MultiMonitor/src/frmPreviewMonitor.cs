using System;
using System.Drawing;
using System.Windows.Forms;

namespace MultiMonitor
{
    /// <summary>
    /// The marker window shown on a monitor: its label in large type.
    /// </summary>
    public class frmPreviewMonitor : Form
    {
        public frmPreviewMonitor(string text)
        {
            Label lbl = new Label();
            lbl.Dock = DockStyle.Fill;
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            lbl.Font = new Font("Arial", 36.0F, FontStyle.Bold);
            lbl.Text = text;
            Controls.Add(lbl);
            Text = text;
            Size = new Size(300, 200);
        }
    }
}
