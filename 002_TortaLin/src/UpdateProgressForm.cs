using System.Drawing;
using System.Windows.Forms;
using TortaLin.Controls;

namespace TortaLin
{
    // UI delegates
    internal delegate void ChangeProgressStyleDelegate(ProgressBarStyle _pbsStyle);
    /// <summary>
    /// Marshalling delegates for updating the progress form from non-UI threads.
    /// </summary>
    internal delegate void CloseDelegate();
    internal delegate void UpdateProgressLabelDelegate(string _strText);
    internal delegate void UpdateProgressValueDelegate(int _nProgress);

    /// <summary>
    /// The progress of an automatic firmware update: a text and a bar, in the bottom-right corner
    /// of the screen, or above the update notification panel while that is shown. Every method may
    /// be called from any thread. One form serves every update: closing only hides it.
    /// </summary>
    internal class UpdateProgressForm : Form
    {
        private readonly Label progressLabel;
        private readonly MaterialProgressBar progressBar;

        public UpdateProgressForm()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(360, 90);
            BackColor = Color.White;

            progressLabel = new Label { Location = new Point(12, 8), Size = new Size(336, 48) };
            progressBar = new MaterialProgressBar { Location = new Point(12, 62), Size = new Size(336, 12), ForeColor = Color.SteelBlue, BackColor = Color.Gainsboro };
            Controls.Add(progressLabel);
            Controls.Add(progressBar);
        }

        public void ChangeProgressStyle(ProgressBarStyle _pbsStyle)
        {
            if (InvokeRequired)
            {
                Invoke(new ChangeProgressStyleDelegate(ChangeProgressStyle), _pbsStyle);
                return;
            }

            progressBar.Style = _pbsStyle;
        }

        public void UpdateProgressLabel(string _strText)
        {
            if (InvokeRequired)
            {
                Invoke(new UpdateProgressLabelDelegate(UpdateProgressLabel), _strText);
                return;
            }

            progressLabel.Text = _strText;
        }

        public void UpdateProgressValue(int _nProgress)
        {
            if (InvokeRequired)
            {
                Invoke(new UpdateProgressValueDelegate(UpdateProgressValue), _nProgress);
                return;
            }

            progressBar.Value = _nProgress;
            // Paints at once, so steps shorter than the next paint are seen.
            progressBar.Refresh();
        }

        public void CloseProgress()
        {
            if (InvokeRequired)
            {
                Invoke(new CloseDelegate(CloseProgress));
                return;
            }

            Hide();
        }

        /// <summary>
        /// Takes its place when shown: above the notification panel if that is up
        /// (UpdateFormInteraction), else in the bottom-right corner of the working area.
        /// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            if (Visible)
            {
                Point bottomRight = UpdateFormInteraction.BottomRightLocation;
                if (bottomRight.IsEmpty)
                {
                    Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
                    bottomRight = new Point(workingArea.Right - 12, workingArea.Bottom - 12);
                }
                Location = new Point(bottomRight.X - Width, bottomRight.Y - Height);
            }

            base.OnVisibleChanged(e);
        }
    }
}
