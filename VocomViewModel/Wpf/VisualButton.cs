namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A button the view model shows, hides, enables and disables.
    /// </summary>
    public class VisualButton : VisualState
    {
    }
}
