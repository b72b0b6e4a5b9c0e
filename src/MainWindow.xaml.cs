/*
 * Runs the main window of a serial instrument monitor: it shows the latest concentration reading,
 * logs samples and checks a web text file for a newer version. A background task (searchTask)
 * scans serial ports until one answers with a known prompt. GetAttachedInstrument then sends wake
 * and query commands and picks an AttachedInstrument subclass from the replies, and parseInput
 * loops over GetDataAndUpdateDisplay. The UI thread and that task share the Connected, Running and
 * Logging flags: clearing Running ends either loop at its next check. Each restart either chains
 * onto searchTask or replaces it.
 */
using LISST_ABS.DockableViews;
using LISST_ABS.Properties;
using Microsoft.Win32;
using SequoiaComms;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LISST_ABS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private string _logFilePath;
        private string _windowTitle;
        private string _appVersionDisplay;
        private string _displayedConcentration;
        /// <summary>
        /// Black is the colour when not logging. Start_Stop_Button switches it to green while
        /// logging and back to black when logging stops on a connected instrument.
        /// </summary>
        private Brush _displayedConcentrationFontColor = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// SearchForInstrument drops this to 19 for status text such as "No Com Ports Found" and
        /// puts it back to 50 once an instrument is connected.
        /// </summary>
        private int _displayedConcentrationFontSize = 50;
        private double _displayedABSValue;
        private double _displayedOBSValue;
        private bool _disablePlotting;
        private string _samplesLoggedLabel = "";
        /// <summary>
        /// Set by the search thread once a port answers, cleared when a read fails or the COM
        /// settings change. Start_Stop_Button and OpenTerminal_Click branch on it.
        /// </summary>
        public bool Connected;
        /// <summary>
        /// Loop condition for both the port search and the read loop in parseInput. parseInput's
        /// catch block restarts the search only while this is still true.
        /// </summary>
        public bool Running;
        /// <summary>
        /// While true, parseInput counts each pass of the read loop into numSamplesLogged.
        /// </summary>
        public bool Logging;
        /// <summary>
        /// Read straight from settings, so the clamp to at least 1 in the setter only applies to
        /// later changes.
        /// </summary>
        private int _runningAverage = Settings.Default.RunningAverage;
        /// <summary>
        /// Reset to 0 when logging starts, then raised by one per read-loop pass while Logging is
        /// true.
        /// </summary>
        private int numSamplesLogged;
        /// <summary>
        /// Null until the first successful connection, and after a prompt that names no known
        /// instrument. MainWindow_Closing and OpenManual_Click both check for that.
        /// </summary>
        private AttachedInstrument attachedInstrument;
        /// <summary>
        /// The task that searches for the instrument or reads it. A new search waits for it to end.
        /// </summary>
        private Task searchTask;
        /// <summary>
        /// Read from the instrument after identification and used in the window title and the
        /// terminal caption.
        /// </summary>
        public string SerialNumber;
        private double _ABSCalibrationFactor = Settings.Default.ABSCalibrationFactor;
        private string _softwareUpdateText = "";
        /// <summary>
        /// Stays null unless CheckForUpdates finds a newer version line with three or four fields.
        /// A null value fails Uri.TryCreate, so the update button then does nothing.
        /// </summary>
        private string _appUpdatePath;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string must match the bound property name exactly, or WPF bindings to that property
        /// will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public int RunningAverage
        {
            get { return _runningAverage; }
            // Values below 1 are clamped before saving, so 0 or -5 both become 1. Each change is
            // written to settings at once.
            set
            {
                _runningAverage = value < 1 ? 1 : value;
                Settings.Default.RunningAverage = _runningAverage;
                Settings.Default.Save();
                NotifyPropertyChanged("RunningAverage");
            }
        }

        public string LogFilePath
        {
            get { return _logFilePath; }
            set
            {
                _logFilePath = value;
                NotifyPropertyChanged("LogFilePath");
            }
        }

        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                NotifyPropertyChanged("WindowTitle");
            }
        }

        public string AppVersionDisplay
        {
            get { return _appVersionDisplay; }
            set
            {
                _appVersionDisplay = value;
                NotifyPropertyChanged("AppVersionDisplay");
            }
        }

        // This is where all the visible dockable windows are stored.
        public WindowDockManager DockManager { get; set; } = new WindowDockManager();

        /// <summary>
        /// Holds formatted readings from DisplayToScreen and also search status text such as
        /// "Searching   COM3...".
        /// </summary>
        public string DisplayedConcentration
        {
            get { return _displayedConcentration; }
            set
            {
                _displayedConcentration = value;
                NotifyPropertyChanged("DisplayedConcentration");
            }
        }

        public Brush DisplayedConcentrationFontColor
        {
            get { return _displayedConcentrationFontColor; }
            set
            {
                _displayedConcentrationFontColor = value;
                NotifyPropertyChanged("DisplayedConcentrationFontColor");
            }
        }

        public int DisplayedConcentrationFontSize
        {
            get { return _displayedConcentrationFontSize; }
            set
            {
                _displayedConcentrationFontSize = value;
                NotifyPropertyChanged("DisplayedConcentrationFontSize");
            }
        }

        public double DisplayedABSValue
        {
            get { return _displayedABSValue; }
            set
            {
                _displayedABSValue = value;
                NotifyPropertyChanged("DisplayedABSValue");
            }
        }

        public double DisplayedOBSValue
        {
            get { return _displayedOBSValue; }
            set
            {
                _displayedOBSValue = value;
                NotifyPropertyChanged("DisplayedOBSValue");
            }
        }

        public bool DisablePlotting
        {
            get { return _disablePlotting; }
            set { _disablePlotting = value; NotifyPropertyChanged("DisablePlotting"); }
        }

        public string SamplesLoggedLabel
        {
            get { return _samplesLoggedLabel; }
            set { _samplesLoggedLabel = value; NotifyPropertyChanged("SamplesLoggedLabel"); }
        }

        public double ABSCalibrationFactor
        {
            get { return _ABSCalibrationFactor; }
            // Each assignment also stamps the calibration date with the current time, blanks the
            // calibration notes and saves settings. Setting the same value again still resets
            // both.
            set
            {
                _ABSCalibrationFactor = value;
                Settings.Default.ABSCalibrationFactor = _ABSCalibrationFactor;
                Settings.Default.ABSCalibraitonDate = DateTime.Now;
                Settings.Default.ABSCalibrationNotes = "";
                Settings.Default.Save();
                NotifyPropertyChanged("ABSCalibrationFactor");
            }
        }

        public string SoftwareUpdateText
        {
            get { return _softwareUpdateText; }
            set
            {
                _softwareUpdateText = value;
                NotifyPropertyChanged("SoftwareUpdateText");
            }
        }

        public MenuItem TerminalWindowButton { get; set; }

        public ContextMenu SettingsMenu { get; set; } = new ContextMenu();
        /// <summary>
        /// Replies that SQComms accepts as a found instrument. GetAttachedInstrument compares the
        /// trimmed reply against the same two strings to choose the instrument type.
        /// </summary>
        private readonly string[] prompt = new string[] { "LISST-ABS>", "LISST-AOBS>" };
        private readonly string[] sleep = new string[] { "" };

        /// <summary>
        /// InitializeComponent must run before ShowDefaultDisplay, which touches named controls.
        /// DataContext is set to this so bindings read this window's properties. The update check
        /// and the port search then start on thread-pool tasks. The search task is kept so later
        /// restarts can wait for it.
        /// </summary>
        public MainWindow()
        {
            // This preference has to be set before any TextBox is created, which is why it comes
            // before InitializeComponent.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
            InitializeComponent();
            DataContext = this;
            Closing += MainWindow_Closing;

            Version version = Assembly.GetEntryAssembly().GetName().Version;
            AppVersionDisplay = string.Format("LISST-ABS v{0}.{1}", version.Major, version.Minor);

            ShowDefaultDisplay();

            Task.Factory.StartNew(CheckForUpdates);
            searchTask = Task.Factory.StartNew(SearchForInstrument);
        }

        /// <summary>
        /// Keeps only the last non-empty line of the downloaded file. Its first comma field is
        /// parsed as a Version and compared with this assembly's version. When it is newer, a line
        /// with three fields gets a standard message and a line with four fields uses the fourth
        /// field as the message. Both take the third field as the update link. Any other field
        /// count sets nothing. Every exception, including a network failure or an unparsable
        /// version, is swallowed, and SoftwareUpdateText stays empty.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                using WebClient client = new WebClient();
                using StreamReader reader = new StreamReader(client.OpenRead("https://updates.example/downloads/Software/LISST-ABS/LISST-ABS_BroadcastUpdate.txt"));

                // If the file has no non-empty line, this stays empty and the version check below
                // is skipped.
                string latestVersionLine = string.Empty;
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        latestVersionLine = line;
                    }
                }

                string latestVersionString = latestVersionLine.Split(',').First().Trim();
                if (!string.IsNullOrEmpty(latestVersionString))
                {
                    Version myVersion = Assembly.GetEntryAssembly().GetName().Version;
                    Version latestVersion = new Version(latestVersionString);

                    if (latestVersion.CompareTo(myVersion) > 0)
                    {
                        string[] dataStr = latestVersionLine.Split(',');

                        switch (dataStr.Count())
                        {
                            case 3:
                                SoftwareUpdateText = string.Format("New LISST-ABS software update available (v{0}.{1})!", latestVersion.Major, latestVersion.Minor);
                                break;

                            case 4:
                                SoftwareUpdateText = dataStr[3].Trim();
                                break;

                            default:
                                return;
                        }

                        // Only reached for three or four fields, because the default case returns
                        // before this.
                        _appUpdatePath = dataStr[2].Trim();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only absolute http or https URIs are opened. A relative path, another scheme or a null
        /// path is ignored.
        /// </summary>
        private void SoftwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri updateUri;
                if (Uri.TryCreate(_appUpdatePath, UriKind.Absolute, out updateUri)
                    && (updateUri.Scheme == Uri.UriSchemeHttps || updateUri.Scheme == Uri.UriSchemeHttp))
                {
                    System.Diagnostics.Process.Start(updateUri.AbsoluteUri);
                }
            }
            catch { }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (attachedInstrument != null)
            {
                attachedInstrument.Disconnect();
            }
        }

        /// <summary>
        /// Wrapped in Dispatcher.Invoke so the background search can call it. Each call rebuilds
        /// the settings menu from new MenuItems and resets the dock to a single concentration
        /// chart. It also hides the calibration and ABS/OBS panels until an instrument's
        /// CustomizeDisplayForInstrument sets the display up again.
        /// </summary>
        public void ShowDefaultDisplay()
        {
            Dispatcher.Invoke(() =>
            {
                // Setup context menu
                SettingsMenu.Items.Clear();

                // A new instance each call. The search thread enables and disables whichever
                // instance is current.
                TerminalWindowButton = new MenuItem() { Header = "Open Terminal" };
                TerminalWindowButton.Click += OpenTerminal_Click;
                SettingsMenu.Items.Add(TerminalWindowButton);

                MenuItem manual = new MenuItem() { Header = "Open User's Manual" };
                manual.Click += OpenManual_Click;
                SettingsMenu.Items.Add(manual);

                MenuItem comSettings = new MenuItem() { Header = "Communication Settings" };
                comSettings.Click += ComSettings_Click;
                SettingsMenu.Items.Add(comSettings);

                // Setup display
                DockManager.VisibleDockableWindows.Clear();
                DockManager.VisibleDockableWindows.Add(new DockableLineChartViewModel(" Concentration ", DockableWindowTag.Concentration) { XLabel = "Sample Number", YLabel = "Concentration (mg/L)" });

                WindowTitle = "LISST-ABS";
                CalibrationGroupBox.Visibility = Visibility.Collapsed;
                ABS_OBS_ValueDisplay.Visibility = Visibility.Collapsed;
                RunningAverageTextBox.IsEnabled = true;
            });
        }

        /// <summary>
        /// Runs on a background task. It retries the port search every 500 ms until a port answers
        /// or Running is cleared. With AutoSearch the scan starts from LastCom; otherwise it uses
        /// UserSetCom. The COM name passed by ref comes back as the port that answered and is saved
        /// as LastCom. Once identified, the instrument is started and parseInput runs on this same
        /// thread, so searchTask does not complete until reading stops.
        /// </summary>
        private void SearchForInstrument()
        {
            ShowDefaultDisplay();
            // Set here so that a search restarted after ComSettings_Click cleared Running actually
            // loops.
            Running = true;

            // Initialize to no ports found setting in case its not overwritten (or made visible again) during search routine
            DisplayedConcentrationFontColor = Brushes.Black;
            DisplayedConcentrationFontSize = 19;
            DisplayedConcentration = "No Com Ports Found";

            string com;
            if (Settings.Default.AutoSearch) com = Settings.Default.LastCom;
            else com = Settings.Default.UserSetCom;

            // Called for each port the search tries, so the display shows which port is being
            // probed.
            SQComms.CurrentCom = (string s) =>
            {
                DisplayedConcentration = "Searching   " + s + "...";
            };

            // Only a placeholder: the out parameter of SQComms.SearchForInstrument replaces it.
            SerialPort port = new SerialPort();
            // The search uses 9600 only and treats either string in prompt as success.
            while (!Connected && Running)
            {
                ///////////////////////////////Connection to Instrument//////////////////////////////////////
                Connected = SQComms.SearchForInstrument(out port, new int[] { 9600 }, ref com, Settings.Default.AutoSearch, prompt, sleep);
                // Paces retries when no port answered on this pass.
                Thread.Sleep(500);
            }

            // If user ended search routine, terminate thread
            if (!Connected)
                return;

            // The terminal button stays disabled from here until the read loop is about to start,
            // so the terminal is not opened while identification is using the port.
            Dispatcher.Invoke(() =>
            {
                TerminalWindowButton.IsEnabled = false;
            });

            Settings.Default.LastCom = com;
            Settings.Default.Save();

            // Returns null when the reply matches neither prompt. The branch below then closes the
            // port and starts a fresh search.
            attachedInstrument = GetAttachedInstrument(port);
            // An unknown instrument frees its port, and the search starts again as after a failed
            // read.
            if (attachedInstrument == null)
            {
                port.Close();
                Connected = false;
                if (Running)
                    searchTask = Task.Factory.StartNew(SearchForInstrument);
                return;
            }
            SerialNumber = attachedInstrument.GetSerialNumber();
            WindowTitle = "LISST-ABS (Serial Number: " + SerialNumber + " - Connected on " + port.PortName + ")";
            // Lets the instrument type add its own charts, panels and settings to the default
            // display.
            attachedInstrument.CustomizeDisplayForInstrument(this);

            // Logging can still be on from before a reconnect. In that case the green colour stays
            // and recalibration stays locked.
            if (Logging)
            {
                DisplayedConcentration = "";
                DisplayedConcentrationFontColor = Brushes.Green;
                DisplayedConcentrationFontSize = 50;
                Dispatcher.Invoke(() =>
                {
                    RecalibrateButton.IsEnabled = false;
                });
            }
            else
            {
                DisplayedConcentration = "";
                DisplayedConcentrationFontSize = 50;
            }


            Dispatcher.Invoke(() =>
            {
                TerminalWindowButton.IsEnabled = true;
            });
            // Blocks this thread in the read loop until Running is cleared or a read throws.
            parseInput();
        }

        /// <summary>
        /// Starts the instrument, then reads one update per pass and counts it when logging. If an
        /// exception occurs while Running is still true, the failure was not caused by a user stop,
        /// so the instrument is disconnected, the display reset and a new search task started. If
        /// Running is already false (terminal or COM settings opened), the exception just ends the
        /// loop.
        /// </summary>
        private void parseInput()
        {
            try
            {
                attachedInstrument.StartInstrument(this);

                ////////////////////Acquire Data From Instrument////////////////////

                while (Running)
                {
                    attachedInstrument.GetDataAndUpdateDisplay(this);
                    if (Logging)
                    {
                        numSamplesLogged++;
                        SamplesLoggedLabel = string.Format("(Samples Logged: {0})", numSamplesLogged);
                    }
                }
            }
            catch
            {
                if (Running)
                {
                    attachedInstrument.Disconnect();
                    Connected = false;
                    ShowDefaultDisplay();
                    searchTask = Task.Factory.StartNew(SearchForInstrument);
                }
            }
        }

        /// <summary>
        /// Picks the unit and the number of decimals from the size of the reading. For example,
        /// 150000 shows "&gt;100" g/L, 12345 shows "12.3" g/L, 150.4 shows "150" mg/L, 42.567 shows
        /// "42.6" and 3.14159 shows "3.14". Infinity, NaN, -999 and -888 leave the previous text
        /// and label unchanged. Other negative values fall through to the two-decimal mg/L branch.
        /// </summary>
        public void DisplayToScreen(double Concentration_number)
        {
            Dispatcher.Invoke(() =>
            {
                if (!double.IsInfinity(Concentration_number) && !double.IsNaN(Concentration_number) && Concentration_number != -999 && Concentration_number != -888)
                {
                    if (Concentration_number > 99999)
                    {
                        Conc_Label.Text = "Concentration (g/L)";
                        DisplayedConcentration = ">100";
                    }
                    else if (Concentration_number > 9999)
                    {
                        Conc_Label.Text = "Concentration (g/L)";
                        // Values above 9999 mg/L are divided by 1000, so they show in g/L with one
                        // decimal.
                        DisplayedConcentration = string.Format("{0:0.0}", Concentration_number / 1000.0);
                    }
                    else if (Concentration_number > 99.9)
                    {
                        Conc_Label.Text = "Concentration (mg/L)";
                        DisplayedConcentration = string.Format("{0:0}", Concentration_number);
                    }
                    else if (Concentration_number > 9.99)
                    {
                        Conc_Label.Text = "Concentration (mg/L)";
                        DisplayedConcentration = string.Format("{0:0.0}", Concentration_number);
                    }
                    else
                    {
                        Conc_Label.Text = "Concentration (mg/L)";
                        DisplayedConcentration = string.Format("{0:0.00}", Concentration_number);
                    }
                }
            });
        }

        /// <summary>
        /// Sends three carriage returns, waits 500 ms and discards whatever came back, then sends
        /// three more. It skips the first reply line and takes the trimmed second line as the
        /// prompt. An AOBS prompt gives AOBS mode. An ABS prompt leads to a "profile" command, and
        /// a second reply line containing "Profiling mode" chooses profiling mode, while anything
        /// else chooses normal ABS mode. Any other prompt returns null.
        /// </summary>
        private AttachedInstrument GetAttachedInstrument(SerialPort port)
        {
            string instrumentIdentifier;

            port.Write("\r");
            port.Write("\r");
            port.Write("\r");

            Thread.Sleep(500);
            port.DiscardInBuffer();

            port.Write("\r");
            port.Write("\r");
            port.Write("\r");


            port.ReadLine();
            instrumentIdentifier = port.ReadLine().Trim();

            if (instrumentIdentifier == "LISST-AOBS>")
            {
                return new LISST_ABS.AOBSMode.AOBS(port);
            }
            else if (instrumentIdentifier == "LISST-ABS>")
            {
                // Lets the prompt's trailing output arrive before it is discarded, so the two
                // ReadLine calls below see the reply to "profile".
                Thread.Sleep(200);
                port.DiscardInBuffer();
                port.Write("profile\r");
                // Skips one line, so the check below looks at the second line after the command.
                port.ReadLine();

                if (port.ReadLine().Contains("Profiling mode"))
                {
                    return new LISST_ABS.ABSProfilingMode.ABSProfileMode(port);
                }
                else
                {
                    return new LISST_ABS.ABSNormalMode.ABS(port);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the user picks a file and a test file can be created and deleted
        /// there. Cancelling returns false. A failed test shows a warning and returns false, though
        /// LogFilePath keeps the chosen name.
        /// </summary>
        private bool LogFileBrowser()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            dialog.DefaultExt = "txt";
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;

            if (dialog.ShowDialog() == true)
            {
                LogFilePath = dialog.FileName;
                try
                {
                    // The test file is deleted at once, so a successful check leaves nothing on
                    // disk.
                    File.Create(LogFilePath).Close();
                    File.Delete(LogFilePath);
                }
                catch
                {
                    if (String.IsNullOrEmpty(LogFilePath))
                    {
                        MessageBox.Show("You must specify a log file before logging can begin.", "No Log File Selected", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("The current log file directory does not exist.", "Invalid Log File", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Toggles logging. Stopping unlocks the settings controls and clears the sample label.
        /// Starting needs a connection and a writable log path. An existing file goes through the
        /// overwrite dialog, where selection 1 replaces it, 2 browses for another and anything else
        /// cancels. A missing file is test-created, and browsing is the fallback. Plots are cleared
        /// and the counter reset before Logging is set.
        /// </summary>
        private void Start_Stop_Button(object sender, RoutedEventArgs e)
        {
            if (Logging)
            {
                Logging = false;
                StartStop.Content = "Start Logging";
                SamplesLoggedLabel = "";
                LogFileTextBox.IsEnabled = true;
                RunningAverageTextBox.IsEnabled = true;
                ABS_CalFactor.IsEnabled = true;
                ABS_CalFactor_Info.IsEnabled = true;
                RecalibrateButton.IsEnabled = true;
                if (Connected)
                {
                    DisplayedConcentrationFontColor = Brushes.Black;
                }
            }
            else
            {
                if (Connected == true)    //Check to make sure the software is connected to a LISST-ABS
                {
                    // When no path has been chosen yet, File.Exists(null) is false, and
                    // File.Create in the else branch throws, so the user is sent to the file
                    // browser.
                    if (File.Exists(LogFilePath))   //If Log File Already Exists
                    {
                        FileOverwriteDialog dialog = new FileOverwriteDialog(String.Format("'{0}' already exists. Do you want to replace it?", LogFilePath))
                        {
                            Owner = this
                        };
                        dialog.ShowDialog();

                        switch (dialog.getSelection())
                        {
                            default:
                                return;
                            case 1:
                                // Creating and then deleting the file empties the old log and
                                // proves the location is writable before logging begins.
                                File.Create(LogFilePath).Close();
                                File.Delete(LogFilePath);
                                break;
                            case 2:
                                if (!LogFileBrowser())
                                    return;
                                break;
                        }
                    }
                    else  //If Log File Does Not Exist
                    {
                        try
                        {
                            File.Create(LogFilePath).Close();     //Check to see if you can create and delete a file (i.e.No administrative privledges)
                            File.Delete(LogFilePath);
                        }
                        catch
                        {
                            if (!LogFileBrowser())
                                return;
                        }
                    }

                    // Clear all plots
                    foreach (DockableLineChartViewModel dlcvm in DockManager.VisibleDockableWindows)
                        dlcvm.ClearLoggingDisplay();

                    //Enable Logging
                    Logging = true;
                    DisplayedConcentrationFontColor = Brushes.Green;
                    StartStop.Content = "Stop Logging";
                    LogFileTextBox.IsEnabled = false;
                    RunningAverageTextBox.IsEnabled = false;
                    ABS_CalFactor.IsEnabled = false;
                    ABS_CalFactor_Info.IsEnabled = false;
                    RecalibrateButton.IsEnabled = false;
                    // Starts the "(Samples Logged: n)" count over for this logging session.
                    numSamplesLogged = 0;
                }
                else  //Device Not Connected
                {
                    MessageBox.Show("The LISST-ABS is not connected.", "No Connection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// A NaN factor prints nothing after "Cal. Factor:". The notes are wrapped by inserting a
        /// newline after every full run of 38 characters, so an 80-character note shows as lines of
        /// 38, 38 and 4.
        /// </summary>
        private void ABS_CalFactor_Info_Click(object sender, RoutedEventArgs e)
        {
            if (double.IsNaN(ABSCalibrationFactor))
                MessageBox.Show("Cal. Factor: \nDate:                           " + Settings.Default.ABSCalibraitonDate.ToString("yyyy/MM/dd HH:mm:ss") + "\nComments:\n" + Regex.Replace(Settings.Default.ABSCalibrationNotes, "(.{" + 38 + "})", "$1" + Environment.NewLine), "Calibration Information", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show("Cal. Factor: " + ABSCalibrationFactor + "\nDate: " + Settings.Default.ABSCalibraitonDate.ToString("yyyy/MM/dd HH:mm:ss") + "\nComments:\n" + Regex.Replace(Settings.Default.ABSCalibrationNotes, "(.{" + 38 + "})", "$1" + Environment.NewLine), "Calibration Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ClearPlot_Button(object sender, RoutedEventArgs e)
        {
            // Removes the data points from every visible chart, whatever the logging state.
            foreach (DockableLineChartViewModel dlcvm in DockManager.VisibleDockableWindows)
                dlcvm.ClearDataPoints();
        }

        private void Gear_MouseEnter(object sender, MouseEventArgs e)
        {
            Gear.Source = new BitmapImage(new Uri("/Resources/Icons/cogwheel_hover.png", UriKind.Relative));
        }

        private void Gear_MouseLeave(object sender, MouseEventArgs e)
        {
            Gear.Source = new BitmapImage(new Uri("/Resources/Icons/cogwheel.png", UriKind.Relative));
        }

        private void Gear_Click(object sender, MouseButtonEventArgs e)
        {
            // Clicking the gear image opens the menu that ShowDefaultDisplay built.
            SettingsMenu.IsOpen = true;
        }

        /// <summary>
        /// On OK, saves the new COM choice and clears Connected and Running so both loops stop at
        /// their next check. Running is cleared before the port is closed, so if the read loop
        /// throws on the closed port its catch block does not start a second search. The UI thread
        /// then sleeps 2 s before a new search is chained.
        /// </summary>
        private void ComSettings_Click(object sender, RoutedEventArgs e)
        {
            bool autoSearch = Settings.Default.AutoSearch;
            string userCom = Settings.Default.UserSetCom;

            ComSettings s = new ComSettings(autoSearch, userCom, -1);
            if (s.ShowDialog().Value)
            {
                s.getComSelection(ref autoSearch, ref userCom);

                Settings.Default.AutoSearch = autoSearch;
                Settings.Default.UserSetCom = userCom;
                Settings.Default.Save();

                Connected = false;
                Running = false;

                if (attachedInstrument != null && attachedInstrument.InstrumentPort != null)
                {
                    attachedInstrument.InstrumentPort.Close();
                    attachedInstrument.InstrumentPort.Dispose();
                }

                // Wait a couple seconds for instument to return to sleep
                Thread.Sleep(2000);

                // restart search for instrument once the old search or read has ended
                searchTask = searchTask.ContinueWith(task => SearchForInstrument());
            }
        }

        /// <summary>
        /// When connected, clearing Running lets the read loop end. The instrument is woken with
        /// carriage returns and its output discarded, and the modal terminal then uses the same
        /// port. Afterwards Running is set again and parseInput restarts directly, without a new
        /// search. When not connected, a terminal is opened with the value 9600 instead.
        /// </summary>
        private void OpenTerminal_Click(object sender, RoutedEventArgs e)
        {
            if (Connected)
            {
                Running = false;

                attachedInstrument.InstrumentPort.Write("\r");
                attachedInstrument.InstrumentPort.Write("\r");
                attachedInstrument.InstrumentPort.Write("\r");
                Thread.Sleep(500);
                attachedInstrument.InstrumentPort.DiscardInBuffer();

                Terminal terminal = new Terminal(attachedInstrument.InstrumentPort, "he", "LISST-ABS SN" + SerialNumber);
                terminal.ShowDialog();

                Running = true;

                searchTask = Task.Factory.StartNew(parseInput);
            }
            else
            {
                Window terminal = new Terminal(9600);
                terminal.Owner = this;
                terminal.ShowDialog();
            }
        }

        /// <summary>
        /// Picks the manual file pattern from the attached instrument's runtime class name. With no
        /// instrument, "*BS*Manual*.pdf" matches both ABS_Manual.pdf and AOBS_Manual.pdf. An AOBS
        /// matches only the second. A class name not listed leaves the array empty and shows the
        /// warning. Every matching file is opened with its default program.
        /// </summary>
        private void OpenManual_Click(object sender, RoutedEventArgs e)
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;

            // Get all manual PDFs
            string[] manuals = new string[0];
            if (attachedInstrument == null)
                manuals = Directory.GetFiles(exeDir, "*BS*Manual*.pdf");
            else
            {
                // Matches on class names as strings, so renaming any of these instrument classes
                // would stop its manual from being found.
                switch (attachedInstrument.GetType().Name)
                {
                    case "ABS":
                    case "ABSProfileMode":
                        manuals = Directory.GetFiles(exeDir, "*ABS*Manual*.pdf");
                        break;
                    case "AOBS":
                        manuals = Directory.GetFiles(exeDir, "*AOBS*Manual*.pdf");
                        break;
                }
            }

            if (manuals.Length == 0)
            {
                MessageBox.Show("Could not locate user's manual.", "Manual Missing", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Open every relevant PDF
            foreach (string manual in manuals)
            {
                System.Diagnostics.Process.Start(manual);
            }
        }
    }
}
