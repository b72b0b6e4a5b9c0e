using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using LISST_ABS.DockableViews;

namespace LISST_ABS
{
    public abstract class AttachedInstrument
    {
        public SerialPort InstrumentPort;

        public AttachedInstrument(SerialPort port)
        {
            InstrumentPort = port;
        }

        ~AttachedInstrument()
        {
            try
            {
                InstrumentPort.Close();
                InstrumentPort.Dispose();
            }
            catch
            {
                //do nothing as we are trying to clean up
            }
        }

        /// <summary>
        /// Discards pending input first, then sends one character at a time with a pause after
        /// each; a 3-character command at 200 ms takes about 600 ms.
        /// </summary>
        public void Write2PortWithDelay(string cmd, int delay_ms)
        {
            InstrumentPort.DiscardInBuffer();
            for (int i = 0; i < cmd.Length; i++)
            {
                InstrumentPort.Write(cmd[i].ToString());
                Thread.Sleep(delay_ms);
            }
        }

        /// <summary>
        /// Drops the whole lines already buffered, which are stale, and returns the start of a line
        /// still arriving, so that a ReadLine after it gives that line and never just its tail.
        /// </summary>
        public string ReadStartOfArrivingLine()
        {
            string pending = InstrumentPort.ReadExisting();
            return pending.Substring(pending.LastIndexOf('\n') + 1);
        }

        public virtual string GetSerialNumber()
        {
            string num, value = "";
            // A bare carriage return is sent and allowed 200 ms so any partial command is
            // terminated before "ds" goes out.
            InstrumentPort.Write("\r");
            Thread.Sleep(200);
            Write2PortWithDelay("ds\r", 200);   //last result is usually in the buffer so this will flush it, with a 200 ms delay between character transmission.
            value = InstrumentPort.ReadLine();  //this should fetch either the 2nd error or an echo of the command itself dependingh on how quick we are.
            num = InstrumentPort.ReadLine();  //this should fetch the first line of the multiline result of the ds command
            // Keeps only the first run of digits; a line with no digits yields an empty string.
            num = Regex.Match(num, @"\d+").Value;

            return num;
        }

        /// <summary>
        /// Trims the list from the front to at most numAverage items; with numAverage of 0 or less
        /// the list ends empty and Average throws.
        /// </summary>
        public double AddToRunningAverage(List<double> list, double Value, int numAverage)
        {
            list.Add(Value);
            while (list.Count() > numAverage)
            {
                list.RemoveAt(0);
            }
            return list.Average();
        }


        public abstract void StartInstrument(MainWindow mainWindow);

        public abstract void GetDataAndUpdateDisplay(MainWindow mainWindow);

        public abstract void CustomizeDisplayForInstrument(MainWindow mainWindow);

        /// <summary>
        /// The chart with this tag, or null once the user has closed its pane.
        /// </summary>
        protected DockableLineChartViewModel FindChart(MainWindow mainWindow, DockableWindowTag tag)
        {
            return mainWindow.DockManager.VisibleDockableWindows.OfType<DockableLineChartViewModel>().FirstOrDefault(chart => chart.Tag == tag);
        }

        public void WriteLineToFile(string LFile, string line)
        {
            // Opens in append mode, creating the file if absent, so each call adds one line.
            using (StreamWriter sw = new StreamWriter(LFile, true))
            {
                sw.WriteLine(line);
                sw.Close();
            }
        }

        public virtual void Disconnect()
        { 
            try
            {
                InstrumentPort.Close(); InstrumentPort.Dispose(); 
            }
            catch { //do nothing
            }
        }
    }
}
