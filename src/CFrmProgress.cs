using System.Windows.Forms;

namespace Evneno.CountryKit.Water
{
    /// <summary>
    /// The progress window: a bar that moves one step a stage and the state text.
    /// </summary>
    public class CFrmProgress : Form
    {
        public ProgressBar pBar = new ProgressBar();
        public Label lbState = new Label();

        public CFrmProgress()
        {
            Text = "Evneno CountryKit - Water";
            ClientSize = new System.Drawing.Size(400, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            pBar.SetBounds(10, 10, 380, 20);
            pBar.Step = 1;
            lbState.SetBounds(10, 40, 380, 20);
            Controls.Add(pBar);
            Controls.Add(lbState);
        }
    }
}
