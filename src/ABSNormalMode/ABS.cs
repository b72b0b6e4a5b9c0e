/*
 * Reads one number per line from the serial instrument, marks two sentinel values as error states,
 * scales good readings by the calibration factor into concentrations, and shows, plots and logs
 * them. GetDataAndUpdateDisplay drives each sample: it calls GetDataRecord, then either collects
 * raw samples for calibration or displays the running average. Calibration is controlled by the
 * Calibrating flag. The recalibrate button handler starts it, and each good sample adds to
 * CalibrationData. Once NumSamplesInCalibration samples are in, FinishCalibration computes the
 * factor and ends through AbortCalibration; any error sample, a second click or Disconnect aborts
 * it instead. CustomizeDisplayForInstrument sets up the concentration chart and wires the
 * recalibrate button, so it must run before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO.Ports;
using System.IO;
using System.Globalization;
using LISST_ABS.DockableViews;
using System.Windows.Media;

namespace LISST_ABS.ABSNormalMode
{
    /// <summary>
    /// One parsed sample. ACB keeps the number read, including the sentinel when Error marks low
    /// voltage or an obstruction, and it stays 0 after a parse error. Date is the local time the
    /// line finished arriving.
    /// </summary>
    public class ABSDataRecord
    {
        public double ACB;
        public AOBSError Error;
        public System.DateTime Date;
    }

    public class ABS : AttachedInstrument
    {
        /// <summary>
        /// Switches GetDataAndUpdateDisplay from showing concentrations to collecting raw samples.
        /// It is set true only in the button handler and cleared only by AbortCalibration.
        /// </summary>
        public bool Calibrating = false;
        public int NumSamplesInCalibration = 100;
        /// <summary>
        /// Passed to AddToRunningAverage for every parsed record and cleared whenever a sentinel
        /// arrives.
        /// </summary>
        public List<double> ConcentrationRunningAverage = new List<double>();
        /// <summary>
        /// Holds raw ACB values, not scaled concentrations, so the factor computed from their mean
        /// maps raw readings to mg/L.
        /// </summary>
        public List<double> CalibrationData = new List<double>();
        public bool SaveCalData;
        /// <summary>
        /// Reference concentration from the calibration dialog; zero means the click starts
        /// nothing.
        /// </summary>
        public double Cal_Conc;
        public string CalLogFile;
        public string CalComments;
        /// <summary>
        /// Static, so the ABS instance that wires the button next can unsubscribe the handler of an
        /// earlier instance; removing it while still null, on the first wiring, does nothing.
        /// </summary>
        private static RoutedEventHandler recalibrateHandler;

        public ABS(SerialPort port) : base(port) { }

        public override void StartInstrument(MainWindow mainWindow)
        {
            // Sends the two setup commands in this order before any reading is taken.
            Write2PortWithDelay("normal\r", 200);
            Write2PortWithDelay("automode\r", 200);
        }

        private void RecalibrateButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            // A click while calibrating cancels instead of starting, matching the Cancel
            // Calibration label set below.
            if (!Calibrating)
            {
                ABSCalibration calibrationWindow = new ABSCalibration();
                calibrationWindow.Owner = Application.Current.MainWindow;
                calibrationWindow.ShowDialog();
                // The three values are read after the modal dialog closes and overwrite earlier
                // ones, even if calibration then does not start.
                Cal_Conc = calibrationWindow.getConc();
                SaveCalData = calibrationWindow.getSaveData();
                CalComments = calibrationWindow.getComments();


                // A zero concentration starts nothing, which also keeps FinishCalibration from
                // producing a zero factor.
                if (Cal_Conc != 0)
                {
                    if (SaveCalData)
                    {
                        //Prompt the user to select where they would like to save their file to
                        System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                        saveFileDialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                        saveFileDialog.DefaultExt = "txt";
                        saveFileDialog.AddExtension = true;
                        saveFileDialog.OverwritePrompt = true;
                        saveFileDialog.ShowDialog();
                        // An empty file name abandons the start: Calibrating stays false and the
                        // controls stay enabled.
                        if (String.IsNullOrEmpty(saveFileDialog.FileName))
                        {
                            return;
                        }
                        else
                        {
                            CalLogFile = saveFileDialog.FileName;
                        }
                    }

                    // Old red calibration points are cleared first. The factor, log file,
                    // start/stop and running-average controls then stay disabled until
                    // AbortCalibration re-enables them.
                    mainWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (DockableLineChartViewModel line in mainWindow.DockManager.VisibleDockableWindows)
                        {
                            line.ClearCalibratingDisplay();                            
                        }


                        Calibrating = true;
                        mainWindow.ABS_CalFactor.IsEnabled = false;
                        mainWindow.LogFileTextBox.IsEnabled = false;
                        mainWindow.StartStop.IsEnabled = false;
                        mainWindow.RunningAverageTextBox.IsEnabled = false;

                        mainWindow.RecalibrateButton.Content = "Cancel Calibration";
                        mainWindow.DisplayedConcentration = "Calibration In Progress..";
                        mainWindow.DisplayedConcentrationFontSize = 15;
                        mainWindow.DisplayedConcentrationFontColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    }));                    
                }
            }
            else
            {
                AbortCalibration(mainWindow);
            }
        }

        public void AbortCalibration(MainWindow mainWindow)
        {
            // Restores the normal display and controls; the log file box stays disabled while
            // logging is on.
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                mainWindow.RecalibrateButton.Content = "Recalibrate...";
                mainWindow.ABS_CalFactor.IsEnabled = true;
                if (!mainWindow.Logging)
                {
                    mainWindow.LogFileTextBox.IsEnabled = true;
                }
                mainWindow.StartStop.IsEnabled = true;
                mainWindow.RunningAverageTextBox.IsEnabled = true;
                mainWindow.DisplayedConcentration = "";
                mainWindow.DisplayedConcentrationFontSize = 50;
                mainWindow.DisplayedConcentrationFontColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            }));
            // Samples are dropped after the UI is reset, so every abort discards the collected
            // data, including the one that ends FinishCalibration.
            CalibrationData.Clear();
            Calibrating = false;
        }

        public void FinishCalibration(MainWindow mainWindow)
        {
            // The list holds at least one value here, because GetDataAndUpdateDisplay calls this
            // only right after adding a sample.
            double ACB_Cal_mean = CalibrationData.Average();
            
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                // Rounds the ratio to two decimals: 50 mg/L over a mean of 37 gives 1.35135…,
                // times 100 is 135.135, rounded to 135, so the factor is 1.35. Invoke waits for
                // the UI thread, so the lines below read the new factor.
                mainWindow.ABSCalibrationFactor = Math.Round((Cal_Conc / ACB_Cal_mean) * 100) / 100;
            }));

            // The comments are stored as the latest calibration notes whether or not a log file is
            // written.
            Properties.Settings.Default.ABSCalibrationNotes = CalComments;
            Properties.Settings.Default.Save();

            if (SaveCalData)
            {
                // File.Create empties any file already at the path before the header and samples
                // are written.
                File.Create(CalLogFile).Close();
                WriteLineToFile(CalLogFile, "SN = " + mainWindow.SerialNumber);
                WriteLineToFile(CalLogFile, "Calibration Factor = " + mainWindow.ABSCalibrationFactor);
                WriteLineToFile(CalLogFile, "Calibration Concentration (mg/L) = " + Cal_Conc.ToString());
                WriteLineToFile(CalLogFile, "Calibration Date = " + Properties.Settings.Default.ABSCalibraitonDate);
                WriteLineToFile(CalLogFile, "Calibration Comments = " + Properties.Settings.Default.ABSCalibrationNotes);
                WriteLineToFile(CalLogFile, "Measurment Average = " + mainWindow.RunningAverage.ToString());

                // The offset is the one in force now, daylight saving included.
                WriteLineToFile(CalLogFile, "Time = UTC" + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));

                // Raw samples follow the header, one per line with two decimals. They must be
                // written here, before AbortCalibration clears them.
                for (int i = 0; i < CalibrationData.Count; i++)
                {
                    WriteLineToFile(CalLogFile, CalibrationData[i].ToString("0.00"));
                }
            }

            // Ends through the abort path, which resets the UI and empties CalibrationData.
            AbortCalibration(mainWindow);
        }

        /// <summary>
        /// Whole lines already buffered are stale and dropped; a line still arriving keeps its
        /// start, so the reading is that line and never just its tail. ReadLine blocks until a
        /// newline or the port timeout. Parsing is culture-invariant.
        /// </summary>
        public ABSDataRecord GetDataRecord()
        {
            ABSDataRecord dataRecord = new ABSDataRecord();
            dataRecord.Error = AOBSError.NO_ERROR;
            string line = ReadStartOfArrivingLine() + InstrumentPort.ReadLine();
            // Taken after the read returns, so it marks when the line ended, not when it began.
            dataRecord.Date = System.DateTime.Now;

            double value;
            // NumberStyles.Float accepts surrounding spaces, a sign, a decimal point and an
            // exponent, but no thousands separator, so "1,234" fails. Trim first removes a
            // trailing carriage return or other whitespace.
            if (!Double.TryParse(line.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                // GetDataAndUpdateDisplay drops such a record entirely.
                dataRecord.Error = AOBSError.DATA_PARSING_ERROR;
                return dataRecord;
            }

            dataRecord.ACB = value;

            // Exact comparison: "-999" or "-999.0" parse to -999 and match, while "-999.5" does
            // not.
            if (value == -999)
            {
                dataRecord.Error = AOBSError.LOW_VOLTAGE;
            }
            else if (value == -888)
            {
                dataRecord.Error = AOBSError.OBSTRUCTED_SAMPLE;
            }

            return dataRecord;
        }

        override public void GetDataAndUpdateDisplay(MainWindow mainWindow)
        {
            ABSDataRecord dataRecord = GetDataRecord();
            // Unparsed lines are neither plotted nor logged and do not count toward calibration;
            // during calibration they abort it.
            if (dataRecord.Error == AOBSError.DATA_PARSING_ERROR)
            {
                if (Calibrating)
                {
                    MessageBox.Show("Calibration failed. Data format not recognized.", "Calibration Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    AbortCalibration(mainWindow);
                }
                return;
            }

            // Scaled by the current factor: an ACB of 20 with a factor of 1.35 gives 27.
            double concentration = dataRecord.ACB * mainWindow.ABSCalibrationFactor;
            // Computed for every parsed record, sentinels included; the sentinel branches below
            // replace the result and clear the list.
            double average = AddToRunningAverage(ConcentrationRunningAverage, concentration, mainWindow.RunningAverage);

            // Both sentinel branches abort any calibration, shrink the display text, and plot and
            // log the raw sentinel instead of an average. They also clear the averaging list, so
            // later averages start fresh.
            if (dataRecord.Error == AOBSError.LOW_VOLTAGE)
            {
                if (Calibrating)
                {
                    MessageBox.Show("Calibration failed. Low input voltage detected.", "Calibration Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    AbortCalibration(mainWindow);
                }
                mainWindow.DisplayedConcentration = "Low input voltage detected";
                mainWindow.DisplayedConcentrationFontSize = 16;
                average = dataRecord.ACB;
                ConcentrationRunningAverage.Clear();
            }
            else if (dataRecord.Error == AOBSError.OBSTRUCTED_SAMPLE)
            {
                if (Calibrating)
                {
                    MessageBox.Show("Calibration failed. Large object detected in sample volume.", "Calibration Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    AbortCalibration(mainWindow);
                }
                mainWindow.DisplayedConcentration = "Large object detected in sample volume";
                mainWindow.DisplayedConcentrationFontSize = 16;
                average = dataRecord.ACB;
                ConcentrationRunningAverage.Clear();
            }
            else if (Calibrating)
            {
                // Raw ACB is stored, and the display counts down the samples left: after 40 of 100
                // it reads 60. On the hundredth sample FinishCalibration runs within this same
                // call.
                CalibrationData.Add(dataRecord.ACB);
                mainWindow.DisplayedConcentration = "Calibration In Progress.." + "\r" + "Samples Remaining: " + (NumSamplesInCalibration - CalibrationData.Count);
                if (CalibrationData.Count() >= NumSamplesInCalibration)
                {
                    FinishCalibration(mainWindow);
                }
            }
            else
            {
                // Only outside calibration and error states does the average reach
                // DisplayToScreen, at the large font that the error branches had shrunk.
                mainWindow.DisplayedConcentrationFontSize = 50;
                mainWindow.DisplayToScreen(average);
            }
            
            if (!mainWindow.DisablePlotting)
            {
                // Calibrating is read after any abort or finish above, so the sample that ended
                // calibration is not drawn in the calibration series.
                FindChart(mainWindow, DockableWindowTag.Concentration)?.AddDataPoint(average, mainWindow.Logging, Calibrating);
            }

            if (mainWindow.Logging)
            {
                // The header is written only when the log file does not exist yet, so an existing
                // file gets data lines only.
                if (!File.Exists(mainWindow.LogFilePath))
                {                
                    WriteLineToFile(mainWindow.LogFilePath, "SN = " + mainWindow.SerialNumber);
                    WriteLineToFile(mainWindow.LogFilePath, "Calibration Factor = " + mainWindow.ABSCalibrationFactor.ToString());
                    WriteLineToFile(mainWindow.LogFilePath, "Calibration Date = " + Properties.Settings.Default.ABSCalibraitonDate);
                    WriteLineToFile(mainWindow.LogFilePath, "Calibration Comments = " + Properties.Settings.Default.ABSCalibrationNotes);
                    WriteLineToFile(mainWindow.LogFilePath, "Measurment Average = " + mainWindow.RunningAverage.ToString());

                    WriteLineToFile(mainWindow.LogFilePath, "Time = UTC" + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
                }
                // Both parts use the current culture, so the date separator and decimal separator
                // follow the system settings.
                String logLine = dataRecord.Date.ToString("yyyy/MM/dd HH:mm:ss") + " " + average.ToString("0.00");
                WriteLineToFile(mainWindow.LogFilePath, logLine);
            }
        }

        override public void CustomizeDisplayForInstrument(MainWindow mainWindow)
        {            
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                // Leaves exactly one chart visible, so the recalibrate handler's loop clears only
                // this chart's calibration series.
                mainWindow.DockManager.VisibleDockableWindows.Clear();
                mainWindow.DockManager.VisibleDockableWindows.Add(new DockableLineChartViewModel(" Concentration ", DockableWindowTag.Concentration) { XLabel = "Sample Number", YLabel = "Concentration (mg/L)" });
                ((DockableLineChartViewModel)mainWindow.DockManager.VisibleDockableWindows[0]).MinimumYRange = 2;
                mainWindow.ABS_OBS_ValueDisplay.Visibility = Visibility.Collapsed;
                mainWindow.ABS_Calibration_Display.Visibility = Visibility.Visible;
                mainWindow.CalibrationGroupBox.Visibility = Visibility.Visible;
            }));

            // Only the connected instrument answers the button: the handler of the one before is
            // taken off.
            mainWindow.RecalibrateButton.Click -= recalibrateHandler;
            recalibrateHandler = RecalibrateButton_Click;
            mainWindow.RecalibrateButton.Click += recalibrateHandler;
        }

        override public void Disconnect()
        {
            // A running calibration is aborted first, so its disabled controls come back before
            // the base disconnect runs.
            if (Calibrating)
            {
                AbortCalibration((MainWindow)Application.Current.MainWindow);
            }
            base.Disconnect();
        }
    }
}
