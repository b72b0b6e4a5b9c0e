/*
 * Drives a LISST-AOBS instrument over a serial port and feeds its readings to the main window.
 * GetSerialNumber reads the instrument's identity and settings into InstrInfo. StartInstrument
 * starts sampling and waits out any wiper run. GetDataAndUpdateDisplay then reads each
 * comma-separated record through GetDataRecord, averages it, shows it, plots it and may log it.
 * CustomizeDisplayForInstrument builds the three charts and an About menu entry that shows
 * InstrInfo. Every exchange writes a command and then reads reply lines in a fixed order, so each
 * reply field is found by its line position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SequoiaComms;
using System.IO;
using LISST_ABS.DisplayTypes;
using LISST_ABS.DockableViews;
using System.IO.Ports;
using Xceed.Wpf.AvalonDock.Controls;
using System.Text.RegularExpressions;

namespace LISST_ABS.AOBSMode
{
    /// <summary>
    /// State kept between calls is InstrInfo and the three running-average buffers. Replies are
    /// read line by line from InstrumentPort, so any reply line left unread is taken as the next
    /// read's input.
    /// </summary>
    public class AOBS : AttachedInstrument
    {
        /// <summary>
        /// One parsed data line: ACB, OBS and Concentration come from fields 0, 1 and 2 in that
        /// order, and Date is the host clock at read time. On DATA_PARSING_ERROR, the fields after
        /// the bad one keep their default 0.
        /// </summary>
        public class AOBSDataRecord
        {
            public double ACB;
            public double OBS;
            public double Concentration;
            public AOBSError Error;
            public DateTime Date;

        }

        /// <summary>
        /// Filled mostly by GetSerialNumber. OBSWipeDurationSec is set by CheckAndWaitForOBSWiper
        /// and stays 0 until a wiper notice has been seen. A field whose reply fails to parse holds
        /// 0, because TryParse writes 0 on failure.
        /// </summary>
        public class AOBSInstrumentInfo
        {
            public double ABSSerialNumber;
            public double OBSSerialNumber;
            public double FirmwareVersion;
            public string SDI12Address;
            public double OBSWipeInterval;
            public double PairingFactor;
            public double OBSVoltageOffset;
            public double OBSWipeDurationSec;

            
        }
        /// <summary>
        /// Per-quantity sample buffers, passed to AddToRunningAverage together with
        /// mainWindow.RunningAverage. A sentinel reading empties the ACB and concentration buffers
        /// but leaves the OBS buffer as it is.
        /// </summary>
        List<double> ACBRunningAverage = new List<double>();
        List<double> OBSRunningAverage = new List<double>();
        List<double> ConcentrationRunningAverage = new List<double>();

        public AOBSInstrumentInfo InstrInfo = new AOBSInstrumentInfo();
        public AOBS(SerialPort port) : base(port)
        {
           
        }

        public override string GetSerialNumber()
        {
            // Puts the instrument in normal mode, then waits and drops whatever came back, so the
            // ds reply is read from a clean buffer.
            Write2PortWithDelay("normal\r", 200);

            Thread.Sleep(200);
            InstrumentPort.DiscardInBuffer();

            Write2PortWithDelay("ds\r", 200);
            // The first line after ds is skipped. The first digit run of the next line is the ABS
            // serial: in a line holding 1234 and then 56, only 1234 is taken.
            InstrumentPort.ReadLine();
            string line = InstrumentPort.ReadLine();
            string serialNumber = Regex.Match(line, @"\d+").Value;

            double.TryParse(serialNumber, out InstrInfo.ABSSerialNumber);

            // On the next line, the text after the first ':' is the SDI-12 address, kept as a
            // trimmed string. If there is no ':', the address stays null.
            string[] split = InstrumentPort.ReadLine().Split(':');
            if (split.Count() > 1)
            {
                InstrInfo.SDI12Address = split[1].Trim();
            }

            // The next line is split on spaces and its second token is the firmware version. It is
            // parsed invariantly, so '.' is always the decimal point.
            string[] FWSplit = InstrumentPort.ReadLine().Split(' ');
            if (FWSplit.Count() > 1)
            {
                double.TryParse(FWSplit[1], NumberStyles.Float, CultureInfo.InvariantCulture, out InstrInfo.FirmwareVersion);
            }

            InstrumentPort.DiscardInBuffer();
            // The first line of the parameter reply is skipped. The next three lines are wipe
            // interval, pairing factor and voltage offset, in that order.
            Write2PortWithDelay("parameter \r", 100);
            InstrumentPort.ReadLine();

            string[] OBSWipeSplit = InstrumentPort.ReadLine().Split('=');
            if (OBSWipeSplit.Count() > 1)
            {
                // Only the first word after '=' is parsed, so a trailing unit is dropped: '= 30
                // min' gives 30.
                OBSWipeSplit = OBSWipeSplit[1].Trim().Split(' ');                
                double.TryParse(OBSWipeSplit[0], NumberStyles.Float, CultureInfo.InvariantCulture, out InstrInfo.OBSWipeInterval);
            }

            string[] PairingSplit = InstrumentPort.ReadLine().Split('=');
            if (PairingSplit.Count() > 1)
            {
                double.TryParse(PairingSplit[1], NumberStyles.Float, CultureInfo.InvariantCulture, out InstrInfo.PairingFactor);
            }

            string[] OffsetSplit = InstrumentPort.ReadLine().Split('=');
            if (OffsetSplit.Count() > 1)
            {
                double.TryParse(OffsetSplit[1], NumberStyles.Float, CultureInfo.InvariantCulture, out InstrInfo.OBSVoltageOffset);
            }

            // The final line read carries the OBS serial as its first digit run.
            line = InstrumentPort.ReadLine();

            double.TryParse(Regex.Match(line, @"\d+").Value, out InstrInfo.OBSSerialNumber);

            // Returns the raw digit string, which is empty if the line held no digits; InstrInfo
            // keeps the parsed number.
            return serialNumber;
        }

        /// <summary>
        /// The terminal button stays disabled while go is sent and any wiper run is waited out.
        /// Dispatcher.Invoke applies the button changes on the UI thread.
        /// </summary>
        public override void StartInstrument(MainWindow mainWindow)
        {
            mainWindow.Dispatcher.Invoke(() => mainWindow.TerminalWindowButton.IsEnabled = false);

            Write2PortWithDelay("normal\r", 200);
            Write2PortWithDelay("go\r", 200);
            InstrumentPort.ReadLine();
            // The first line after go is discarded, and the second is checked for a wiper notice.
            string line = InstrumentPort.ReadLine();
            CheckAndWaitForOBSWiper(line, mainWindow);
            mainWindow.Dispatcher.Invoke(() => mainWindow.TerminalWindowButton.IsEnabled = true);

        }

        /// <summary>
        /// Returns true whenever the line mentions wiping, even if no number can be read. Only when
        /// a number is found does it show the notice, record the duration and block.
        /// </summary>
        bool CheckAndWaitForOBSWiper(string line, MainWindow mainWindow)
        {

            if (line.Contains("Wiping for"))
            {
                int time;
                // The first digit run is the duration in seconds: 'Wiping for 15 s' sleeps 15000
                // ms and stores 15, which GetDataRecord uses when a read times out.
                if (Int32.TryParse(Regex.Match(line, @"\d+").Value, out time))
                {
                    mainWindow.DisplayedConcentration = "OBS Wiper Running ...";
                    mainWindow.DisplayedConcentrationFontSize = 20;

                    InstrInfo.OBSWipeDurationSec = time;
                    Thread.Sleep(time * 1000);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses one line as ACB,OBS,Concentration. A missing or unparseable field returns
        /// DATA_PARSING_ERROR at once.
        /// </summary>
        public AOBSDataRecord GetDataRecord(MainWindow mainWindow)
        {
            AOBSDataRecord dataRecord = new AOBSDataRecord();
            dataRecord.Error = AOBSError.NO_ERROR;

            // A record still arriving keeps its start, so the record read is never just its tail.
            string output = ReadStartOfArrivingLine();

            try
            {
                output += InstrumentPort.ReadLine();
            }
            catch (TimeoutException)
            {
                // A read timeout is treated as a wiper run. The terminal button is disabled for
                // OBSWipeDurationSec seconds, then the line is read again; a second timeout is not
                // caught here.
                mainWindow.Dispatcher.Invoke(() => mainWindow.TerminalWindowButton.IsEnabled = false);
                Thread.Sleep((int)InstrInfo.OBSWipeDurationSec * 1000);
                mainWindow.Dispatcher.Invoke(() => mainWindow.TerminalWindowButton.IsEnabled = true);
                output += InstrumentPort.ReadLine();
            }
            // The timestamp is taken from the host clock once the line has arrived.
            dataRecord.Date = DateTime.Now;
            output = output.Trim();
            string[] split = output.Split(',');

            // Fewer than three comma fields counts as a parse error, and fields after the third
            // are ignored: '1.2,0.5,30,7' uses 1.2, 0.5 and 30.
            if (split.Count() < 3)
            {
                dataRecord.Error = AOBSError.DATA_PARSING_ERROR;
                return dataRecord;
            }

            double value;
            if (!double.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                dataRecord.Error = AOBSError.DATA_PARSING_ERROR;

                return dataRecord;
            }
            dataRecord.ACB = value;


            // An ACB of -999 or -888 marks low voltage or an obstructed sample. Parsing goes on,
            // and a bad later field replaces that error with DATA_PARSING_ERROR.
            if (dataRecord.ACB == -999)
            {
                dataRecord.Error = AOBSError.LOW_VOLTAGE;
            }
            else if (dataRecord.ACB == -888)
            {
                dataRecord.Error = AOBSError.OBSTRUCTED_SAMPLE;
            }

            if (!double.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                dataRecord.Error = AOBSError.DATA_PARSING_ERROR;
                return dataRecord;
            }
            dataRecord.OBS = value;


            if (!double.TryParse(split[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                dataRecord.Error = AOBSError.DATA_PARSING_ERROR; return dataRecord;
            }
            dataRecord.Concentration = value;


            return dataRecord;
            
        }

        public override void GetDataAndUpdateDisplay(MainWindow mainWindow)
        {           

            AOBSDataRecord dataRecord = GetDataRecord(mainWindow);

            // Unparseable records are dropped before any average, chart or log is touched.
            if (dataRecord.Error == AOBSError.DATA_PARSING_ERROR)            
                return;

            //averaging
            double acbAve = AddToRunningAverage(ACBRunningAverage, dataRecord.ACB, mainWindow.RunningAverage);
            // All three values, sentinels included, enter the buffers first. The error branches
            // below then show the raw ACB and concentration instead, and empty those buffers so
            // the sentinel does not stay in later averages.
            double obsAve = AddToRunningAverage(OBSRunningAverage, dataRecord.OBS, mainWindow.RunningAverage);
            double concentrationAve = AddToRunningAverage(ConcentrationRunningAverage, dataRecord.Concentration, mainWindow.RunningAverage);


            if (dataRecord.Error == AOBSError.LOW_VOLTAGE)
            {
                mainWindow.DisplayedConcentration = "Low input voltage detected";
                mainWindow.DisplayedConcentrationFontSize = 16;
                acbAve = dataRecord.ACB;
                concentrationAve = dataRecord.Concentration;
                ConcentrationRunningAverage.Clear();
                ACBRunningAverage.Clear();
            }
            else if (dataRecord.Error == AOBSError.OBSTRUCTED_SAMPLE)
            {
                mainWindow.DisplayedConcentration = "Large object detected in sample volume";
                mainWindow.DisplayedConcentrationFontSize = 16;
                acbAve = dataRecord.ACB;
                concentrationAve = dataRecord.Concentration;
                ConcentrationRunningAverage.Clear();
                ACBRunningAverage.Clear();
            }
            else
            {
                // A normal reading shows the averaged concentration at size 50, while the error
                // branches show a message at 16.
                mainWindow.DisplayToScreen(concentrationAve);
                mainWindow.DisplayedConcentrationFontSize = 50;
            }
            // The ABS readout gets the raw ACB on a sentinel record and the average otherwise; OBS
            // is always the average.
            mainWindow.DisplayedABSValue = acbAve;
            mainWindow.DisplayedOBSValue = obsAve;

            string logLine;
            // Each chart is found by its tag, so a chart the user has closed is skipped.
            if (!mainWindow.DisablePlotting)
            {
                FindChart(mainWindow, DockableWindowTag.Concentration)?.AddDataPoint(concentrationAve, mainWindow.Logging);
                FindChart(mainWindow, DockableWindowTag.ABS)?.AddDataPoint(acbAve, mainWindow.Logging);
                FindChart(mainWindow, DockableWindowTag.OBS)?.AddDataPoint(obsAve, mainWindow.Logging);

             }

            //update data logging table
            if (mainWindow.Logging)
            {
                // The header is written only when the log file does not exist yet, so it heads
                // each new file once, using the InstrInfo values from GetSerialNumber.
                if(!File.Exists(mainWindow.LogFilePath))
                {
                    WriteLineToFile(mainWindow.LogFilePath, "ABS SN = " + InstrInfo.ABSSerialNumber.ToString());       
                    WriteLineToFile(mainWindow.LogFilePath, "OBS SN = " + InstrInfo.OBSSerialNumber.ToString());
                    WriteLineToFile(mainWindow.LogFilePath, "OBS Wiper Interval = " + InstrInfo.OBSWipeInterval.ToString());
                    WriteLineToFile(mainWindow.LogFilePath, "Pairing Factor = " + InstrInfo.PairingFactor.ToString());
                    WriteLineToFile(mainWindow.LogFilePath, "OBS Voltage Offset = " + InstrInfo.OBSVoltageOffset.ToString());
                    WriteLineToFile(mainWindow.LogFilePath, "ABS Firmware Version = " + InstrInfo.FirmwareVersion.ToString());

                    WriteLineToFile(mainWindow.LogFilePath, "Measurment Average = " + mainWindow.RunningAverage.ToString());                                       
                    // Offset is the one in force now, daylight saving included, as record
                    // timestamps are local time.
                    WriteLineToFile(mainWindow.LogFilePath, "Time = UTC" + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));                    
                }

                // Each record is one space-separated line: the timestamp, then ABS, OBS and
                // concentration to two decimals, so 3.456 prints as 3.46.
                logLine = dataRecord.Date.ToString("yyyy/MM/dd HH:mm:ss") + " " + acbAve.ToString("0.00") + " " + obsAve.ToString("0.00") + " " + concentrationAve.ToString("0.00");
                WriteLineToFile(mainWindow.LogFilePath, logLine);

            }

        }

        /// <summary>
        /// Reads kobs and obs0 from the instrument first. Then, on the UI thread, it replaces the
        /// docked windows with three charts and switches the value panels.
        /// </summary>
        public override void CustomizeDisplayForInstrument(MainWindow mainWindow)
        {
            ReadParameter("kobs");
            ReadParameter("obs0");
            mainWindow.Dispatcher.Invoke(() =>
            {

                // Clearing first means the three charts always land at indexes 0, 1 and 2, which
                // the lines below depend on.
                mainWindow.DockManager.VisibleDockableWindows.Clear();            
                mainWindow.DockManager.VisibleDockableWindows.Add(new DockableLineChartViewModel(" Concentration (Combined Output) ", DockableWindowTag.Concentration)
                {
                    XLabel = "Sample Number",
                    YLabel = "Concentration (mg/L)",
                    IsSelected = true
                });
                mainWindow.DockManager.VisibleDockableWindows.Add(new DockableLineChartViewModel(" Acoustic Backscatter (ABS) ", DockableWindowTag.ABS)
                {
                    XLabel = "Sample Number",
                    YLabel = "ABS Standardized Concentration"
                });
                mainWindow.DockManager.VisibleDockableWindows.Add(new DockableLineChartViewModel(" Optical Backscatter (OBS) ", DockableWindowTag.OBS)
                {
                    XLabel = "Sample Number",
                    YLabel = "OBS (Volts)",
                });
                ((DockableLineChartViewModel)mainWindow.DockManager.VisibleDockableWindows[0]).MinimumYRange = 2;
                ((DockableLineChartViewModel)mainWindow.DockManager.VisibleDockableWindows[1]).MinimumYRange = 2;
                ((DockableLineChartViewModel)mainWindow.DockManager.VisibleDockableWindows[2]).MinimumYRange = 0.1;

                // Shows the ABS/OBS readout and hides both calibration displays.
                mainWindow.ABS_OBS_ValueDisplay.Visibility = Visibility.Visible;
                mainWindow.ABS_Calibration_Display.Visibility = Visibility.Collapsed;
                mainWindow.CalibrationGroupBox.Visibility = Visibility.Collapsed;

                // Each call inserts a new About entry at the top of the Settings menu, labelled
                // with the window's serial number.
                MenuItem item = new MenuItem { Header = "About LISST-AOBS SN" + mainWindow.SerialNumber };                
                item.Click += AboutAOBS_Click;
                mainWindow.SettingsMenu.Items.Insert(0, item);
            });            
        }

        /// <summary>
        /// Builds a modal About dialog from InstrInfo as it stands at click time. Rows bind to
        /// AboutDataGridItem.Name and Value, and headers are hidden so only those pairs show.
        /// </summary>
        void AboutAOBS_Click(object sender, RoutedEventArgs e)
        {

            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Vertical;

            DataGrid dataGrid = new DataGrid();
            dataGrid.FontSize = 16;
            dataGrid.Margin = new Thickness(10);
            dataGrid.RowBackground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFF0F0F0");
            dataGrid.IsReadOnly = true;
            dataGrid.BorderThickness = new Thickness(0);
            dataGrid.VerticalGridLinesBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFF0F0F0");
            dataGrid.HeadersVisibility = DataGridHeadersVisibility.None;

            DataGridTextColumn col1 = new DataGridTextColumn();
            col1.Header = "Parameter";
            col1.Binding = new System.Windows.Data.Binding("Name");
            dataGrid.Columns.Add(col1);

            DataGridTextColumn col2 = new DataGridTextColumn();
            col2.Header = "Value";
            col2.Binding = new System.Windows.Data.Binding("Value");
            dataGrid.Columns.Add(col2);

            dataGrid.Items.Add(new AboutDataGridItem { Name = "ABS Serial Number:", Value = InstrInfo.ABSSerialNumber.ToString() });
            dataGrid.Items.Add(new AboutDataGridItem { Name = "OBS Serial Number:", Value = InstrInfo.OBSSerialNumber.ToString() });
            dataGrid.Items.Add(new AboutDataGridItem { Name = "SDI-12 Address:", Value = InstrInfo.SDI12Address });
            dataGrid.Items.Add(new AboutDataGridItem { Name = "OBS Wiper Interval (min.):", Value = InstrInfo.OBSWipeInterval.ToString() });
            dataGrid.Items.Add(new AboutDataGridItem { Name = "Pairing Factor:", Value = InstrInfo.PairingFactor.ToString() });
            dataGrid.Items.Add(new AboutDataGridItem { Name = "OBS Offset (counts):", Value = InstrInfo.OBSVoltageOffset.ToString() });
            dataGrid.Items.Add(new AboutDataGridItem { Name = "ABS Firmware Version:", Value = InstrInfo.FirmwareVersion.ToString() });
            stackPanel.Children.Add(dataGrid);

            Button okay = new Button();
            okay.Content = "Close";
            okay.Height = 30;
            okay.Width = 50;
            okay.Margin = new Thickness(10);

            stackPanel.Children.Add(okay);


            Window aboutWindow = new Window();
            aboutWindow.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFF0F0F0");
            aboutWindow.Title = "About";
            // The dialog is owned by the application main window and centred on it. ShowDialog
            // blocks until Close is clicked or the window is shut.
            aboutWindow.Owner = App.Current.MainWindow;
            aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aboutWindow.MinHeight = 290;
            aboutWindow.MinWidth = 285;
            aboutWindow.Height = 290;
            aboutWindow.Width = 300;
            aboutWindow.Content = stackPanel;

            okay.Click += (s, ev) =>
            {
                aboutWindow.Close();
            };

            aboutWindow.ShowDialog();

        }

        /// <summary>
        /// Sends 'parameter &lt;name&gt;', skips the first reply line and parses the text after '='
        /// on the second. It returns -999 only when that line has no '='; text there that fails to
        /// parse gives 0.
        /// </summary>
        public double ReadParameter(string param)
        {
            double result = -999;

            // Stale input is dropped first, so both lines read belong to this command.
            InstrumentPort.DiscardInBuffer();
            Write2PortWithDelay("parameter " + param + "\r", 100);
            InstrumentPort.ReadLine();

            string[] output = InstrumentPort.ReadLine().Split('=');
            if (output.Count() > 1)
            {
                double.TryParse(output[1], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }

            return result;
        }

        /// <summary>
        /// Row type for the About grid; its property names must match the column bindings 'Name'
        /// and 'Value'.
        /// </summary>
        public class AboutDataGridItem
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}
