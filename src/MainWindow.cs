/*
 * Provides a test and settings panel for three controllers (app, OBS, web) and shows the
 * application log. The constructor copies each controller's current settings into text boxes and
 * subscribes to their change events. Those handlers may be raised off the UI thread, so each one
 * marshals its update through Dispatcher.Invoke. Most click handlers first disable every button,
 * then run the work on a background thread: they pass in the text box values read on the UI
 * thread, write them into the controller's Config, call the action, and re-enable the buttons.
 * Closing a non-minimized window only minimizes it; closing a minimized window removes every
 * subscription and lets it close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UWPAppTuner
{
    public partial class MainWindow : Window
    {
        // Properies
        public AppController AppControl { get; private set; }
        public OBSController OBSControl { get; private set; }
        public WebController WebControl { get; private set; }

        /// <summary>
        /// The shared Config is kept for Save_Click, and Minimize in it decides whether the window
        /// starts minimized. The order is: build the XAML controls, fill them, subscribe, then fill
        /// the buttons array that the lock and unlock helpers use.
        /// </summary>
        public MainWindow(AppController appControl, OBSController obsControl, WebController webControl, Config config)
        {
            this.InitializeComponent();
            // Appends the entry assembly's version to the XAML title, separated by a space.
            this.Title += " " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

            this.AppControl = appControl;
            this.OBSControl = obsControl;
            this.WebControl = webControl;

            // Local Config
            this.config = config;
            if (config.Minimize)
            {
                this.WindowState = WindowState.Minimized;
            }

            // Test page updates
            TestLaunchAppName.Text = AppControl.Config.App;
            TestSelectAppName.Text = AppControl.Config.Caption;
            // Selects the combo entry that matches the configured window state.
            SetFullScreenResize(AppControl.Config.AppWindowState);
            TestFullscreenHeight.Text = AppControl.Config.FullHeight.ToString();
            TestFullscreenWidth.Text = AppControl.Config.FullWidth.ToString();
            TestChannel.Text = AppControl.Config.Channel;
            // Sets the shortcut button label from whether the startup shortcut exists now.
            SetShortcutStatus();

            SetOBSEnabled(OBSControl.Config.Enabled);
            TestLaunchObsPath.Text = OBSControl.Config.Executable;
            TestObsWebSocket.Text = OBSControl.Config.WebSocket;
            TestObsPassword.Text = OBSControl.Config.WebSocketPassword;

            SetHttpEnabled(this.WebControl.Config.Enabled);
            // Shows whether the web server is listening when the window opens; later changes
            // arrive through WebControl_Started.
            SetHttpStatus(this.WebControl.IsListening);
            TestHttpPort.Text = webControl.Config.HttpPort.ToString();

            // Setup event handlers
            this.AppControl.Config.AppChanged += HDHR_AppChanged;
            // Each subscription here has a matching removal in Window_Closing; add and remove
            // handlers in pairs.
            this.AppControl.Config.CaptionChanged += HDHR_CaptionChanged;
            this.AppControl.Config.FullHeightChanged += HDHR_FullHeightChanged;
            this.AppControl.Config.FullWidthChanged += HDHR_FullWidthChanged;
            this.AppControl.LastChannelChanged += HDHR_LastChannelChanged;
            this.AppControl.Config.AppResizeChanged += HDHR_AppResizeChanged;

            this.OBSControl.RecordingStateChanged += OBSControl_RecordingStateChanged;
            this.OBSControl.Config.EnabledChanged += OBSControl_EnabledChanged;
            this.OBSControl.Config.ExecutableChanged += OBSControl_ExecutableChanged;
            this.OBSControl.Config.WebSocketPortChanged += OBSControl_WebSocketPortChanged;
            this.OBSControl.Config.WebSocketPasswordChanged += OBSControl_WebSocketPasswordChanged;

            this.WebControl.Config.EnabledChanged += WebControl_Enabled;
            this.WebControl.Config.HttpPortChanged += WebControl_HttpPortChanged;
            this.WebControl.Started += WebControl_Started;

            // Logger.LoggedEntry is static, so the window stays referenced by it until this
            // handler is removed in Window_Closing.
            Logger.LoggedEntry += Log_Output;

            // All buttons to allow locking/unlocking
            buttons = new Button[19];
            // The array is sized for exactly 19 entries. Adding a button without growing the array
            // throws IndexOutOfRangeException. Leaving a slot empty makes the lock and unlock
            // loops hit a null element.
            int index = 0;
            buttons[index++] = TestLaunchApp;
            buttons[index++] = TestSelectApp; 
            buttons[index++] = TestFullscreenApp; 
            buttons[index++] = TestChannelApp; 
            buttons[index++] = TestStopApp; 
            buttons[index++] = TestStartupShortcutApp; 
            buttons[index++] = TestHttpEnableButton; 
            buttons[index++] = TestPortEnableButton; 
            buttons[index++] = TestHttpServer; 
            buttons[index++] = TestPortDisableButton; 
            buttons[index++] = TestEnableObs; 
            buttons[index++] = TestLaunchObs; 
            buttons[index++] = TestConnectObs; 
            buttons[index++] = TestObsRecord; 
            buttons[index++] = TestObsStop; 
            buttons[index++] = TestObsClose; 
            buttons[index++] = Save; 
            buttons[index++] = Minimize; 
            buttons[index++] = Exit; 
        }

        /// <summary>
        /// Called only from click handlers on the UI thread, so it sets IsEnabled directly without
        /// dispatching.
        /// </summary>
        private void LockAllButtons()
        {
            foreach (Button button in buttons)
            {
                button.IsEnabled = false;
            }
        }

        private void UnlockAllButtons()
        {
            // Usually called from a worker thread at the end of background work. It re-enters
            // itself on the UI thread, and Dispatcher.Invoke blocks the worker until the buttons
            // are re-enabled.
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(() => UnlockAllButtons());
                return;
            }

            foreach (Button button in buttons)
            {
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// Config change notifications can come from worker threads, so the text box is updated
        /// through the dispatcher.
        /// </summary>
        private void HDHR_AppChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestLaunchAppName.Text = e);
        }

        private void HDHR_CaptionChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestSelectAppName.Text = e);
        }

        private void HDHR_FullHeightChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestFullscreenHeight.Text = e);
        }

        private void HDHR_FullWidthChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestFullscreenWidth.Text = e);
        }

        private void HDHR_LastChannelChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestChannel.Text = e);
        }

        private void HDHR_AppResizeChanged(object sender, AppWindowState e)
        {
            this.Dispatcher.Invoke(() => SetFullScreenResize(e));
        }

        /// <summary>
        /// Shows the OBS output state enum by its name.
        /// </summary>
        private void OBSControl_RecordingStateChanged(OBSWebsocketDotNet.OBSWebsocket sender, OBSWebsocketDotNet.Types.OutputState type)
        {
            this.Dispatcher.Invoke(() => TestObsRecordStatusBlock.Text = type.ToString());
        }

        /// <summary>
        /// The indices must match the order of the items in the resize combo. A value outside these
        /// four cases leaves the selection unchanged.
        /// </summary>
        private void SetFullScreenResize(AppWindowState windowState)
        {
            switch (windowState)
            {
                case AppWindowState.NoResize:
                    TestFullscreenResizeAppCombo.SelectedIndex = 0;
                    break;
                case AppWindowState.FullScreen:
                    TestFullscreenResizeAppCombo.SelectedIndex = 1;
                    break;
                case AppWindowState.Maximize:
                    TestFullscreenResizeAppCombo.SelectedIndex = 2;
                    break;
                case AppWindowState.Resize:
                    TestFullscreenResizeAppCombo.SelectedIndex = 3;
                    break;
            }
        }

        /// <summary>
        /// The text is read here on the UI thread and passed as the work item state, because the
        /// pool thread cannot read WPF controls. The app name is stored in Config before LaunchApp
        /// runs.
        /// </summary>
        private void TestLaunchApp_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                this.AppControl.Config.SetApp((string)o);
                this.AppControl.LaunchApp();
                UnlockAllButtons();
            }, TestLaunchAppName.Text);
        }

        private void TestSelectApp_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                this.AppControl.Config.SetCaption((string)o);
                this.AppControl.SelectApp();
                UnlockAllButtons();
            }, TestSelectAppName.Text);
        }
        private void TestFullScreenApp_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                // Element 0 is height and element 1 is width, matching the order of the array
                // built below.
                this.AppControl.Config.SetFullHeight((string)(((object[])o)[0]));
                this.AppControl.Config.SetFullWidth((string)(((object[])o)[1]));
                this.AppControl.FullScreenApp();
                UnlockAllButtons();
            }, new object[] { TestFullscreenHeight.Text, TestFullscreenWidth.Text});
        }
        /// <summary>
        /// Unlike the other actions, this one runs on a new thread set to a single-threaded
        /// apartment instead of a pool thread. SetApartmentState has to be called before Start, or
        /// it throws.
        /// </summary>
        private void TestChannelApp_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.Thread runThread = new System.Threading.Thread(delegate (object o)
            {
                this.AppControl.SetChannel((string)o);
                UnlockAllButtons();
            });

            runThread.SetApartmentState(System.Threading.ApartmentState.STA);
            runThread.Start(TestChannel.Text);
        }

        private void TestStopApp_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                this.AppControl.Close();
                UnlockAllButtons();
            }, null);
        }
        /// <summary>
        /// A close request on a normal or maximized window is cancelled and the window is
        /// minimized. Only a close while already minimized goes ahead and unsubscribes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.WindowState != WindowState.Minimized)
            {
                // If not minimized close to tray
                e.Cancel = true;
                // Because the window is now minimized, the next close request reaches the else
                // branch.
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                // Closing, remove event handlers
                this.AppControl.Config.AppChanged -= HDHR_AppChanged;
                this.AppControl.Config.CaptionChanged -= HDHR_CaptionChanged;
                this.AppControl.Config.FullHeightChanged -= HDHR_FullHeightChanged;
                this.AppControl.Config.FullWidthChanged -= HDHR_FullWidthChanged;
                this.AppControl.LastChannelChanged -= HDHR_LastChannelChanged;
                this.AppControl.Config.AppResizeChanged -= HDHR_AppResizeChanged;

                this.OBSControl.RecordingStateChanged -= OBSControl_RecordingStateChanged;
                this.OBSControl.Config.EnabledChanged -= OBSControl_EnabledChanged;
                this.OBSControl.Config.ExecutableChanged -= OBSControl_ExecutableChanged;
                this.OBSControl.Config.WebSocketPortChanged -= OBSControl_WebSocketPortChanged;
                this.OBSControl.Config.WebSocketPasswordChanged -= OBSControl_WebSocketPasswordChanged;

                this.WebControl.Config.EnabledChanged -= WebControl_Enabled;
                this.WebControl.Config.HttpPortChanged -= WebControl_HttpPortChanged;
                this.WebControl.Started -= WebControl_Started;

                Logger.LoggedEntry -= Log_Output;
            }
        }

        /// <summary>
        /// Minimizing first makes Window_Closing let this Close go ahead instead of cancelling it.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            this.Close();
        }

        private readonly Config config;

        // Some buttons to allow locking
        private Button[] buttons;

        /// <summary>
        /// Rejects a typed character unless it is a digit.
        /// </summary>
        private void TestFullscreenWidth_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !IsNumberic(e.Text);
        }

        private void TestFullscreenHeight_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !IsNumberic(e.Text);
        }

        /// <summary>
        /// Channel input also accepts a dot, so values such as "5.1" can be typed.
        /// </summary>
        private void TestChannel_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !IsNumbericDecimal(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of non-digits, so the method returns true only when there is
        /// none. For example, "42" gives true and "4a" gives false.
        /// </summary>
        private static bool IsNumberic(string text)
        {
            return !regexNumbers.IsMatch(text);
        }

        /// <summary>
        /// Same as IsNumberic but dots are allowed. "5.1" and "1..2" both pass, while "5,1" fails.
        /// </summary>
        private static bool IsNumbericDecimal(string text)
        {
            return !regexNumbersDecimal.IsMatch(text);
        }

        private static readonly Logger log = Logger.GetLogger(nameof(MainWindow));
        /// <summary>
        /// Line limit that Log_Output keeps the log text box near.
        /// </summary>
        private static readonly int LOG_MAX_LINES = 500;
        private static readonly System.Text.RegularExpressions.Regex regexNumbers = new System.Text.RegularExpressions.Regex("[^0-9]+");
        private static readonly System.Text.RegularExpressions.Regex regexNumbersDecimal = new System.Text.RegularExpressions.Regex("[^0-9.]+");

        /// <summary>
        /// Each item's text is split on 'x', with the first part as width and the second as height;
        /// "1920x1080" gives width 1920 and height 1080. An item without an 'x' yields one part,
        /// and split[1] throws IndexOutOfRangeException.
        /// </summary>
        private void TestFullscreenCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach(var added in e.AddedItems)
            {
                var split = ((System.Windows.Controls.ComboBoxItem)added).Content.ToString().Split('x');
                TestFullscreenWidth.Text = split[0];
                TestFullscreenHeight.Text = split[1];
                this.AppControl.Config.SetFullWidth(split[0]);
                this.AppControl.Config.SetFullHeight(split[1]);
            }
        }

        /// <summary>
        /// Passes the selected item's text unchanged to SetAppWindowState.
        /// </summary>
        private void TestFullscreenResizeAppCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (System.Windows.Controls.ComboBoxItem added in e.AddedItems)
            {
                this.AppControl.Config.SetAppWindowState((string)added.Content);
            }
        }

        /// <summary>
        /// The label names the action the button will take, not the current state.
        /// </summary>
        private void SetOBSEnabled(bool enabled)
        {
            TestEnableObs.Content = enabled ? "Disable" : "Enable";
        }

        private void TestEnableObs_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                // Only toggles the setting; the button label updates when EnabledChanged fires and
                // OBSControl_EnabledChanged handles it.
                this.OBSControl.Config.SetEnabled(!this.OBSControl.Config.Enabled);
                UnlockAllButtons();
            }, null);
        }

        private void TestLaunchObs_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                this.OBSControl.Config.SetExecutable((string)o);
                this.OBSControl.Open();
                UnlockAllButtons();
            }, TestLaunchObsPath.Text);
        }

        /// <summary>
        /// Shared digit-only filter for any text box wired to it.
        /// </summary>
        private void Numberic_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !IsNumberic(e.Text);
        }

        private void TestConnectObs_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                this.OBSControl.Config.SetWebSocket((string)(((object[])o)[0]));
                this.OBSControl.Config.SetWebSocketPassword((string)(((object[])o)[1]));
                // The connection only tests the settings: on success it reports and disconnects.
                // MessageBox.Show runs on the worker thread, and the buttons stay disabled until
                // it is dismissed.
                if (this.OBSControl.Connect(5))
                {
                    MessageBox.Show("Connected!");
                    this.OBSControl.Disconnect();
                }
                UnlockAllButtons();
            }, new object[] { TestObsWebSocket.Text, TestObsPassword.Text });
        }

        private void TestObsRecord_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                this.OBSControl.Record();
                UnlockAllButtons();
            }, null);
        }

        private void TestObsStop_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                this.OBSControl.Stop();
                UnlockAllButtons();
            }, null);
        }

        private void TestObsClose_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                this.OBSControl.Close();
                UnlockAllButtons();
            }, null);
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Keeps the enable button label in sync with Config changes from any thread.
        /// </summary>
        private void OBSControl_EnabledChanged(object sender, bool e)
        {
            this.Dispatcher.Invoke(() => SetOBSEnabled(e));
        }

        private void OBSControl_ExecutableChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestLaunchObsPath.Text = e);
        }

        private void OBSControl_WebSocketPortChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestObsWebSocket.Text = e);
        }

        private void OBSControl_WebSocketPasswordChanged(object sender, string e)
        {
            this.Dispatcher.Invoke(() => TestObsPassword.Text = e);
        }

        private void TestHttpEnableButton_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                // Toggles the server setting; the label and running status update through
                // WebControl_Enabled and WebControl_Started.
                WebControl.Config.SetEnabled(!WebControl.Config.Enabled);
                UnlockAllButtons();
            }, null);
        }

        private void SetHttpEnabled(bool enabled)
        {
            TestHttpEnableButton.Content = enabled ? "Disable" : "Enable";
        }

        private void SetHttpStatus(bool started)
        {
            TestHttpEnableStatus.Text = started ? "Running" : "Stopped";
        }

        /// <summary>
        /// The bool is true when the server is running, which sets the status text to "Running".
        /// </summary>
        private void WebControl_Started(object sender, bool e)
        {
            this.Dispatcher.Invoke(() => SetHttpStatus(e));
        }

        private void WebControl_Enabled(object sender, bool e)
        {
            this.Dispatcher.Invoke(() => SetHttpEnabled(e));
        }

        /// <summary>
        /// The port arrives as an int and is shown as text.
        /// </summary>
        private void WebControl_HttpPortChanged(object sender, int e)
        {
            this.Dispatcher.Invoke(() => TestHttpPort.Text = e.ToString());
        }

        /// <summary>
        /// Passes the port as typed; if it is accepted, the text box is refreshed through
        /// HttpPortChanged.
        /// </summary>
        private void TestHttpServer_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                WebControl.Config.SetHttpPort((string)o);
                UnlockAllButtons();
            }, TestHttpPort.Text);
        }

        /// <summary>
        /// Runs on the UI thread without locking the buttons. Both elevated steps always run and
        /// report failure separately, so a failed ACL step does not stop the firewall step.
        /// </summary>
        private void TestPortEnableButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("The webserver needs to be added to an ACL for non-admin users and the firewall port needs to be opened. Click Yes to both UAC prompt if you want to allow this.");
            if (!WebControl.EnableServerElevated())
            {
                MessageBox.Show("Unable to enable ACL for non-admin users.");
            }
            if (!WebControl.EnableInboundPortElevated())
            {
                MessageBox.Show("Unable to enable inbound port.");
            }
        }

        /// <summary>
        /// Undoes the enable steps in the same order, with each failure reported on its own.
        /// </summary>
        private void TestPortDisableButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("The webserver will be removed from the ACL for non-admin users and the firewall port will be closed. Click Yes to both UAC prompt if you want to allow this.");
            if (!WebControl.DisableServerElevated())
            {
                MessageBox.Show("Unable to disable ACL for non-admin users.");
            }
            if (!WebControl.DisableInboundPortElevated())
            {
                MessageBox.Show("Unable to disable inbound port.");
            }
        }

        /// <summary>
        /// Saves the Config passed to the constructor on a pool thread.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            LockAllButtons();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                config.Save();
                UnlockAllButtons();
            }, null);
        }

        /// <summary>
        /// Appends one log entry and trims old lines. The count of line feeds is taken before the
        /// append, so trimming starts only after more than LOG_MAX_LINES are present. For example,
        /// with 501 line feeds extraLines is 1: the loop finds the first '\n' and Remove drops
        /// everything through it, which is the oldest entry.
        /// </summary>
        private void Log_Output(object sender, string e)
        {
            this.Dispatcher.Invoke(() =>
            {
                int numLines = this.LogOutput.Text.Count(f => f == '\n');

                // The first entry gets no leading separator, so the box never starts with a blank
                // line.
                if (LogOutput.Text == "")
                {
                    LogOutput.Text = e;
                }
                else
                {
                    LogOutput.Text = LogOutput.Text + "\r\n" + e;
                }

                if(numLines > LOG_MAX_LINES)
                {
                    int extraLines = numLines - LOG_MAX_LINES;
                    int charsToRemove = 0;
                    // Each pass moves charsToRemove to the next '\n' after the previous one, so
                    // after extraLines passes it points at the end of the last line to drop.
                    while(extraLines-- > 0)
                    {
                        charsToRemove = LogOutput.Text.IndexOf('\n', charsToRemove + 1);
                    }
                    LogOutput.Text = LogOutput.Text.Remove(0, charsToRemove + 1);
                }

                // Moving focus and the caret to the end keeps the newest entry in view, but it
                // takes keyboard focus from other controls on every entry.
                LogOutput.Focus();
                LogOutput.CaretIndex = LogOutput.Text.Length;
                LogOutput.ScrollToEnd();
            });
        }

        /// <summary>
        /// Returns whether the shortcut exists and labels the button with the opposite action.
        /// </summary>
        private bool SetShortcutStatus()
        {
            bool exists = AppControl.StartupShortcutExists();
            TestStartupShortcutApp.Content = exists ? "Remove" : "Create";
            return exists;
        }

        /// <summary>
        /// Chooses create or remove from the current state, then checks again so the label shows
        /// the result.
        /// </summary>
        private void TestStartupShortcutApp_Click(object sender, RoutedEventArgs e)
        {
            if(!SetShortcutStatus())
            {
                AppControl.CreateStartupShortcut();
            }
            else
            {
                AppControl.RemoveStartupShortcut();
            }
            SetShortcutStatus();
        }
    }
}
