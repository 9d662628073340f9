/*
 * Sizes and paints an owner-drawn tool tip that shows the control's Tag image, when the Tag holds
 * an Image, under the tip text. OnPopup reserves the space and OnDraw fills it, so both must keep
 * the same layout: the text at MARGIN, the image MARGIN below the text, and MARGIN on every side.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MultiMonitor
{
    /// <summary>
    /// A tool tip that shows the image held in the control's Tag below its text.
    /// </summary>
    public class MyToolTip : ToolTip
    {
        private const int MARGIN = 4;

        public MyToolTip()
        {
            OwnerDraw = true;
            Popup += new PopupEventHandler(OnPopup);
            Draw += new DrawToolTipEventHandler(OnDraw);
        }

        private void OnPopup(object sender, PopupEventArgs e)
        {
            Size text = TextRenderer.MeasureText(GetToolTip(e.AssociatedControl), SystemFonts.DefaultFont);
            Image image = e.AssociatedControl.Tag as Image;
            int width = text.Width;
            int height = text.Height;
            if (image != null)
            {
                width = Math.Max(width, image.Width);
                height += MARGIN + image.Height;
            }
            // For example, text measuring 40×13 and a 120×80 image give (120 + 8) by (13 + 4 + 80
            // + 8), that is 128×105.
            e.ToolTipSize = new Size(width + MARGIN * 2, height + MARGIN * 2);
        }

        private void OnDraw(object sender, DrawToolTipEventArgs e)
        {
            e.DrawBackground();
            e.DrawBorder();
            TextRenderer.DrawText(e.Graphics, e.ToolTipText, SystemFonts.DefaultFont, new Point(MARGIN, MARGIN), SystemColors.InfoText);
            Image image = e.AssociatedControl.Tag as Image;
            if (image != null)
            {
                // MARGIN above the text plus the text height plus MARGIN matches the height
                // OnPopup reserved above the image.
                int top = MARGIN * 2 + TextRenderer.MeasureText(e.ToolTipText, SystemFonts.DefaultFont).Height;
                e.Graphics.DrawImage(image, MARGIN, top, image.Width, image.Height);
            }
        }
    }
}
