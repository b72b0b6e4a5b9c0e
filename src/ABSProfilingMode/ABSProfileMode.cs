/*
 * Runs an acoustic backscatter instrument in profiling mode. StartInstrument sends the automode
 * command, CustomizeDisplayForInstrument adds a profile chart, and each GetDataAndUpdateDisplay
 * call reads one whitespace-separated record through GetProfileDataRecord. The record's last field
 * is the backscatter value: it is scaled by the calibration factor into a concentration and
 * averaged, while the whole record is averaged field by field. Sentinel values abort calibration
 * and replace the display with a warning; otherwise the value feeds calibration or the screen.
 * Averages are plotted and, while logging, appended to the log file, whose header is written only
 * when the file does not exist yet.
 */
using LISST_ABS.ABSNormalMode;
using LISST_ABS.DockableViews;
using LISST_ABS.Properties;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace LISST_ABS.ABSProfilingMode
{
    public class ABSProfileMode : ABS
    {
        public ABSProfileMode(SerialPort port) : base(port)
        {
        }

        /// <summary>
        /// Only this many leading averaged fields are plotted, while the log line still gets every
        /// field.
        /// </summary>
        private const int NumProfileBins = 63;
        /// <summary>
        /// Holds recent full records, oldest first, and AddToRunningAverage trims it to the window
        /// size.
        /// </summary>
        public List<double[]> FullDataRecordRunningAverage = new List<double[]>();

        public override void StartInstrument(MainWindow mainWindow)
        {
            Write2PortWithDelay("automode\r", 200);
        }

        public override void CustomizeDisplayForInstrument(MainWindow mainWindow)
        {
            base.CustomizeDisplayForInstrument(mainWindow);

            mainWindow.Dispatcher.Invoke(() =>
            {
                mainWindow.DockManager.VisibleDockableWindows.Add(new DockableLineChartViewModel(" Profile ", DockableWindowTag.Profile) { XLabel = "Bin Number", YLabel = "Acoustic Backscatter" });
                ((LineSeries)((DockableLineChartViewModel)mainWindow.DockManager.VisibleDockableWindows[1]).Plotmodel.Series[0]).MarkerType = MarkerType.Circle;
                ((DockableLineChartViewModel)mainWindow.DockManager.VisibleDockableWindows[1]).MinimumYRange = 10;
            });
        }

        public ABSProfileDataRecord GetProfileDataRecord()
        {
            var returnDataRecord = new ABSProfileDataRecord();

            returnDataRecord.Error = AOBSError.NO_ERROR;

            // Whole lines already buffered are a stale backlog and dropped; a line still arriving
            // keeps its start, so the record read is never just the tail of a line.
            var line = ReadStartOfArrivingLine() + InstrumentPort.ReadLine();
            returnDataRecord.Date = DateTime.Now;

            line = line.Trim();
            try
            {
                // Splits on runs of whitespace, and the Trim above keeps leading or trailing
                // spaces from making empty fields that double.Parse would reject.
                var fields = Regex.Split(line, @"\s{1,}");
                returnDataRecord.FullDataRecord = Array.ConvertAll(fields, double.Parse);
            }
            catch
            {
                // Any parse failure, an empty line included, returns here with FullDataRecord and
                // ACB left unset.
                returnDataRecord.Error = AOBSError.DATA_PARSING_ERROR;
                return returnDataRecord;
            }
            
            // For the line "12.5 3 -999", FullDataRecord is [12.5, 3, -999] and ACB is -999, which
            // gives LOW_VOLTAGE below.
            returnDataRecord.ACB = returnDataRecord.FullDataRecord.Last();

            if (returnDataRecord.ACB == -999)
                returnDataRecord.Error = AOBSError.LOW_VOLTAGE;

            else if (returnDataRecord.ACB == -888)
                returnDataRecord.Error = AOBSError.OBSTRUCTED_SAMPLE;

            return returnDataRecord;
        }

        public override void GetDataAndUpdateDisplay(MainWindow mainWindow)
        {
            var dataRecord = GetProfileDataRecord();

            // Returning here keeps an unparsed record out of both running averages.
            if (dataRecord.Error == AOBSError.DATA_PARSING_ERROR)
            {
                if (Calibrating)
                {
                    MessageBox.Show("Calibration failed. Data format not recognized.", "Calibration Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    AbortCalibration(mainWindow);
                }
                return;
            }

            var concentration = dataRecord.ACB * mainWindow.ABSCalibrationFactor;
            var runningAverage = AddToRunningAverage(ConcentrationRunningAverage, concentration, mainWindow.RunningAverage);
            // The profile average is not cleared in the sentinel branches, so a sentinel record
            // stays in it until it ages out of the window.
            var profileRunningAverage = AddToRunningAverage(FullDataRecordRunningAverage, dataRecord.FullDataRecord, mainWindow.RunningAverage);

            if (dataRecord.Error == AOBSError.LOW_VOLTAGE)
            {
                if (Calibrating)
                {
                    MessageBox.Show("Calibration failed. Low input voltage detected.", "Calibration Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    AbortCalibration(mainWindow);
                }

                mainWindow.DisplayedConcentration = "Low input voltage detected";
                mainWindow.DisplayedConcentrationFontSize = 16;
                // The chart is given the raw sentinel instead of the scaled average, and the clear
                // restarts concentration averaging at the next good record.
                runningAverage = dataRecord.ACB;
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
                runningAverage = dataRecord.ACB;
                ConcentrationRunningAverage.Clear();
            }

            else if (Calibrating)
            {
                // Calibration collects the raw ACB, not the scaled concentration.
                CalibrationData.Add(dataRecord.ACB);
                mainWindow.DisplayedConcentration = "Calibration In Progress..\rSamples Remaining: " +
                    (NumSamplesInCalibration - CalibrationData.Count).ToString();

                if (CalibrationData.Count() >= NumSamplesInCalibration)
                    FinishCalibration(mainWindow);
            }

            else
            {
                mainWindow.DisplayedConcentrationFontSize = 50;
                mainWindow.DisplayToScreen(runningAverage);
            }

            // Looked up outside the plotting check because its line color is set below even when
            // plotting is disabled.
            DockableLineChartViewModel profileChart = FindChart(mainWindow, DockableWindowTag.Profile);
            if (!mainWindow.DisablePlotting)
            {
                FindChart(mainWindow, DockableWindowTag.Concentration)?.AddDataPoint(runningAverage, mainWindow.Logging, Calibrating);
                profileChart?.UpdatePlot(profileRunningAverage.Take(NumProfileBins).ToArray());
            }

            if (mainWindow.Logging)
            {
                // Lime while logging and DodgerBlue otherwise, so the profile color shows whether
                // records are being logged.
                if (profileChart != null)
                    ((LineSeries)profileChart.Plotmodel.Series[0]).Color = OxyColors.Lime;
                // The header is written only for the first record of a new log file.
                if (!File.Exists(mainWindow.LogFilePath))
                {
                    WriteLineToFile(mainWindow.LogFilePath, "SN = " + mainWindow.SerialNumber);
                    WriteLineToFile(mainWindow.LogFilePath, "Calibration Factor = " + mainWindow.ABSCalibrationFactor.ToString());
                    WriteLineToFile(mainWindow.LogFilePath, "Calibration Date = " + Settings.Default.ABSCalibraitonDate);
                    WriteLineToFile(mainWindow.LogFilePath, "Calibration Comments = " + Settings.Default.ABSCalibrationNotes);
                    WriteLineToFile(mainWindow.LogFilePath, "Measurment Average = " + mainWindow.RunningAverage.ToString());
                    WriteLineToFile(mainWindow.LogFilePath, "Time = UTC" + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
                }

                // Each line holds the timestamp, the averaged concentration, then every averaged
                // field of the profile.
                string logLine = dataRecord.Date.ToString("yyyy/MM/dd HH:mm:ss")
                            + " " + runningAverage.ToString("0.00") + " "
                            + string.Join(" ", profileRunningAverage);
                WriteLineToFile(mainWindow.LogFilePath, logLine);
            }

            else if (profileChart != null)
                ((LineSeries)profileChart.Plotmodel.Series[0]).Color = OxyColors.DodgerBlue;
        }

        /// <summary>
        /// Appends the record, drops the oldest until at most numAverage remain, then averages
        /// field by field. With a window of 2 and stored records [1, 2] and [3, 4], it returns [2,
        /// 3]. numAverage must be at least 1 because list[0] is read after trimming, and no record
        /// may be shorter than the oldest one, whose length sets the result's length.
        /// </summary>
        private double[] AddToRunningAverage(List<double[]> list, double[] array, int numAverage)
        {
            list.Add(array);

            while (list.Count() > numAverage)
            {
                list.RemoveAt(0);
            }

            double[] average = new double[list[0].Count()];
            for (int j = 0; j < list[0].Count(); j++)
            {
                for (int i = 0; i < list.Count(); i++)
                {
                    average[j] += list[i][j];
                }
                // Divides by the records actually held, so the average is correct before the
                // window fills.
                average[j] /= list.Count();
            }

            return average;
        }
    }
}
