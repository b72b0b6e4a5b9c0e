/*
 * Keeps an OxyPlot model with two linear axes and three area series in fixed order: data at index
 * 0, logging at 1 and calibrating at 2, which other methods reach by position. AddDataPoint uses a
 * running counter as each point's x, trims the series to MaxNumDataPoints and tracks the lowest y
 * seen. Setting that lowest value rescales the y axis. The minimum and maximum text properties
 * also feed ChangeAxisScale, which switches the y axis between user limits and automatic limits
 * floored at zero. ViewResolvingPlotModel reroutes attaching the model to a view through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace LISST_ABS.DockableViews
{
    public class DockableLineChartViewModel : DockableBaseViewModel
    {
        /// <summary>
        /// Methods that cast Series[i] rely on the series order set in LayoutPlot.
        /// </summary>
        public ViewResolvingPlotModel Plotmodel { get; set; } = new ViewResolvingPlotModel();
        public LinearAxis XAxis { get; set; }
        public LinearAxis YAxis { get; set; }
        /// <summary>
        /// Counts points added since the last clear; it supplies each new x value.
        /// </summary>
        private int _totalNumDataPoints;
        /// <summary>
        /// Cap per series; with the default of 900, the chart keeps the latest 900 samples.
        /// </summary>
        public int MaxNumDataPoints { get; set; } = 900;
        /// <summary>
        /// Smallest y span the automatic axis shows; it is ignored while either limit text is set.
        /// </summary>
        public double MinimumYRange;
        private double _minYValue = 0;
        private string xlabel;
        private string ylabel;

        /// <summary>
        /// With no valid minimum text, the axis minimum follows this value, so 3.2 as the lowest y
        /// gives an axis starting at 3.2.
        /// </summary>
        public double minYValue 
        {
            get
            {
                return _minYValue;
            }
            set
            {
                _minYValue = value;
                ChangeAxisScale(Plotmodel, 1, MinTextBox, false, MinimumYRange, minYValue);
            }
        }

        private string _minTextBox;
        /// <summary>
        /// These setters write straight to the axes, so LayoutPlot must have run; object
        /// initializers run after the constructor and meet that.
        /// </summary>
        public string XLabel
        {
            get
            {
                return xlabel;
            }
            set
            {
                xlabel = value;
                XAxis.Title = xlabel;
            }
        }
        public string YLabel
        {
            get
            {
                return ylabel;
            }
            set
            {
                ylabel = value;
                YAxis.Title = ylabel;
            }
        }
        /// <summary>
        /// Changing either limit text rescales the y axis, which is axis index 1, at once.
        /// </summary>
        public string MinTextBox
        {
            get
            {
                return _minTextBox;
            }
            set
            {
                _minTextBox = value;
                ChangeAxisScale(Plotmodel, 1, value, false, MinimumYRange, minYValue);
                NotifyPropertyChanged("MinTextBox");
            }
        }

        private string _maxTextBox;
        public string MaxTextBox
        {
            get
            {
                return _maxTextBox;
            }
            set
            {
                _maxTextBox = value;
                ChangeAxisScale(Plotmodel, 1, value, true, MinimumYRange, minYValue);
                NotifyPropertyChanged("MaxTextBox");
            }
        }

        /// <summary>
        /// Sets the y minimum from data without plotting it; Min throws on an empty array.
        /// </summary>
        public DockableLineChartViewModel(double[] data, string title, DockableWindowTag tag) : base(tag)
        {
            LayoutPlot();
            Title = title;
            minYValue = data.Min();
        }
        public DockableLineChartViewModel(string title, DockableWindowTag tag) : base(tag)
        {
            LayoutPlot();
            Title = title;
        }

        public void AddDataPoint(double y, bool logging, bool calibrating = false)        
        {
            // The first point after a clear resets the minimum instead of comparing with the old
            // one.
            if (_totalNumDataPoints == 0)
            {
                minYValue = y;
            }
            else
            {
                minYValue = Math.Min(minYValue, y);
            }

            // Incremented before use, so x starts at 1 after a clear.
            _totalNumDataPoints++;
            AreaSeries dataSeries = (AreaSeries)Plotmodel.Series[0];
            dataSeries.Points.Add(new DataPoint(_totalNumDataPoints, y));

            // On overflow, the x of the oldest data point is looked up in every series and that
            // point removed; with the default cap, the 901st sample drops x = 1.
            if (dataSeries.Points.Count > MaxNumDataPoints)
            {
                double sampleToRemove = dataSeries.Points[0].X;
                foreach (AreaSeries series in Plotmodel.Series)
                {
                    DataPoint point = series.Points.Find(p => p.X == sampleToRemove);
                    series.Points.Remove(point);
                }
            }
            
            if (logging)
            {
                // The overlays repeat the same point at the same x and are trimmed by their own
                // count.
                AreaSeries loggingSeries = (AreaSeries)Plotmodel.Series[1];
                loggingSeries.Points.Add(new DataPoint(_totalNumDataPoints, y));
                if (loggingSeries.Points.Count > MaxNumDataPoints)
                    loggingSeries.Points.RemoveAt(0);
            }

            if (calibrating)
            {
                AreaSeries calibratingSeries = (AreaSeries)Plotmodel.Series[2];
                calibratingSeries.Points.Add(new DataPoint(_totalNumDataPoints, y));
                if (calibratingSeries.Points.Count > MaxNumDataPoints)
                    calibratingSeries.Points.RemoveAt(0);
            }
            // Passing true makes OxyPlot refresh the series data before redrawing.
            Plotmodel.InvalidatePlot(true);
        }

        public void ClearLoggingDisplay()
        {
            AreaSeries loggingSeries = (AreaSeries)Plotmodel.Series[1];
            loggingSeries.Points.Clear();
        }

        public void ClearCalibratingDisplay()
        {
            AreaSeries calibratingSeries = (AreaSeries)Plotmodel.Series[2];
            calibratingSeries.Points.Clear();
        }


        /// <summary>
        /// Resetting the counter makes the next AddDataPoint start at x = 1 and reset the minimum.
        /// </summary>
        public void ClearDataPoints()
        {
            foreach (AreaSeries series in Plotmodel.Series)
            {
                series.Points.Clear();
            }

            _totalNumDataPoints = 0;
            Plotmodel.InvalidatePlot(true);
        }

        private void LayoutPlot()
        {
            // Pan and zoom are off; the y axis is floored at zero until a limit text lifts that
            // floor.
            XAxis = new LinearAxis() { Position = AxisPosition.Bottom, IsPanEnabled = false, IsZoomEnabled = false, MajorGridlineColor = OxyColors.LightGray, MajorGridlineStyle = LineStyle.Solid, MajorGridlineThickness = 1};
            Plotmodel.Axes.Add(XAxis);

            YAxis = new LinearAxis() { Position = AxisPosition.Left, IsPanEnabled = false, IsZoomEnabled = false, MajorGridlineColor = OxyColors.LightGray, MajorGridlineStyle = LineStyle.Solid, MajorGridlineThickness = 1, AbsoluteMinimum = 0 };
            Plotmodel.Axes.Add(YAxis);


            AreaSeries dataSeries = new AreaSeries
            {
                //Areaseries.Color sets the line color, and AreaSeries.Color2 sets the area color
                Color = OxyColors.DodgerBlue, Color2 = OxyColors.Transparent, StrokeThickness = 1.5, MarkerType = MarkerType.None, MarkerFill = OxyColors.Black, MarkerSize = 2, CanTrackerInterpolatePoints = false
            };
            Plotmodel.Series.Add(dataSeries);

            

            // Logging and calibrating overlays must stay after the data series, in this order,
            // because other methods reach them by index.
            AreaSeries loggingSeries = new AreaSeries
            {
                Color = OxyColors.Lime, Color2 = OxyColors.Transparent, StrokeThickness = 0, MarkerType = MarkerType.None, MarkerFill = OxyColors.Black, MarkerSize = 2, CanTrackerInterpolatePoints = false
            };
            Plotmodel.Series.Add(loggingSeries);

            AreaSeries calibratingSeries = new AreaSeries
            {
                Color = OxyColors.Red, Color2 = OxyColors.Transparent, StrokeThickness = 0, MarkerType = MarkerType.None, MarkerFill = OxyColors.Black, MarkerSize = 2, CanTrackerInterpolatePoints = false
            };
            Plotmodel.Series.Add(calibratingSeries);


        }

        /// <summary>
        /// Writes the array at x = 0, 1, 2… while the counter stays at zero, so a later
        /// AddDataPoint adds x = 1 and resets the minimum.
        /// </summary>
        public void UpdatePlot(double[] pData)
        {
            if (Plotmodel.Series.Count > 0)
            {
                ClearDataPoints();
                for (int i = 0; i < pData.Length; i++)
                {
                    ((AreaSeries)Plotmodel.Series[0]).Points.Add(new DataPoint(i, pData[i]));
                }
                minYValue = pData.Min();
                Plotmodel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// If either text is set, the zero floor and minimum span are lifted so typed limits apply;
        /// with both empty they return. Text is parsed in the current culture. Unparseable text
        /// sets the maximum to NaN, leaving it automatic, or sets the minimum to defaultMinimum.
        /// For example, a minimum text of "-5" gives Minimum −5 with no floor.
        /// </summary>
        private void ChangeAxisScale(PlotModel pModel, int axisNum, String txt, bool Max, double minRange, double defaultMinimum = Double.NaN)
        {
            if (!string.IsNullOrEmpty(MinTextBox) || !string.IsNullOrEmpty(MaxTextBox))
            {
                pModel.Axes[axisNum].AbsoluteMinimum = double.NaN;
                pModel.Axes[axisNum].MinimumRange = 0;
            }
            else
            {
                pModel.Axes[axisNum].MinimumRange = minRange;
                pModel.Axes[axisNum].AbsoluteMinimum = 0;
            }

            double value;

            if (Double.TryParse(txt, out value))
            {
                if (Max)
                {
                    pModel.Axes[axisNum].Maximum = value;                   
                }
                else
                {
                    pModel.Axes[axisNum].Minimum = value;
                }
            }
            else
            {
                if (Max)
                {
                    pModel.Axes[axisNum].Maximum = double.NaN;
                }
                else
                {
                    pModel.Axes[axisNum].Minimum = defaultMinimum;                  
                }
            }

            pModel.InvalidatePlot(true);
        }
    }

    /// <summary>
    /// Seems to be an issue in OXYPlot version 1.0.0 where there is no set method call from PlotView to PlotModel, therefore it never gets set to something other than null.
    /// This makes it very difficult to manipulate views without getting a null error. This class overrides the AttachPlotView function allowing us to un-null the view
    /// and have access to it again.
    /// </summary>
    public class ViewResolvingPlotModel : PlotModel, IPlotModel
    {
        /// <summary>
        /// PlotModel, whose own AttachPlotView is looked up below.
        /// </summary>
        private static readonly Type BaseType = typeof(ViewResolvingPlotModel).BaseType;

        //Use a lot of reflection to get the protected methods/fields so we can try to fix the null reference issue.
        private static readonly MethodInfo BaseAttachMethod = BaseType.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(methodInfo => methodInfo.IsFinal && methodInfo.IsPrivate).FirstOrDefault(methodInfo => methodInfo.Name.EndsWith("AttachPlotView"));

        /// <summary>
        /// Listing IPlotModel again on this class routes interface calls here instead of to the
        /// base implementation.
        /// </summary>
        void IPlotModel.AttachPlotView(IPlotView plotView)
        {
            if (plotView != null && PlotView != null && !object.Equals(plotView, PlotView))
            {               
                // This step is what detaches the model from the current view. This un-binds the models update call to its initial plotview. The model
                // can NO LONGER update itself.
                BaseAttachMethod.Invoke(this, new object[] { null });

                //Now sets the PlotView. This should re-bind the model to the new plotview, allowing for it to update itself (Specifically all those views with null references).            
                BaseAttachMethod.Invoke(this, new object[] { plotView });
            }
            else
            {
                // A null view, the same view, or a first attach goes straight to the base method.
                BaseAttachMethod.Invoke(this, new object[] { plotView });
            }
        }
    }
}
