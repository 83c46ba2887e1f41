// Stand-in of the host suite's DPI helper.
using System.Windows.Forms;

namespace Altium.Controls.Custom
{
    public static class DpiUtils
    {
        /// <summary>
        /// The control's DPI over the standard 96.
        /// </summary>
        public static double GetMultiplyScaleIndex(Control control)
        {
            using (var graphics = control.CreateGraphics())
            {
                return graphics.DpiX / 96.0;
            }
        }
    }
}
