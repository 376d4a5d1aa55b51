using System.Windows.Forms;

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

}
