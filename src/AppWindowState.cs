namespace UWPAppTuner
{
    /// <summary>
    /// How the viewing app's window is sized before tuning. The order matches the items of the
    /// resize combo box in MainWindow.xaml.
    /// </summary>
    public enum AppWindowState
    {
        NoResize,
        FullScreen,
        Maximize,
        Resize
    }
}
