using System;
using System.Windows.Forms;

namespace ChartGacUtil
{
    public partial class IPForm : Form
    {
        public IPForm()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string strUrl = "http://" + this.strUrl.Text + "/";
            
            // A malformed address just leaves the dialog open, without any message.
            if(!Uri.IsWellFormedUriString(strUrl, UriKind.RelativeOrAbsolute) )
            {
                return;
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void strUrl_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.btnOK_Click(null, null);
            }
        }
    }
}
