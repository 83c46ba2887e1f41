/*
 * A 900 by 600 window titled "Component Template Editor" whose only child is a MainViewControl
 * filling it, reachable through ViewControl.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CMPTEditor.Source_Code.Views
{
    /// <summary>
    /// A window holding one template editor view.
    /// </summary>
    public class MainServerDialog : Form
    {
        public MainViewControl ViewControl { get; } = new MainViewControl { Dock = DockStyle.Fill };

        public MainServerDialog()
        {
            Text = "Component Template Editor";
            ClientSize = new Size(900, 600);
            Controls.Add(ViewControl);
        }
    }
}
