using System.Linq;
using LISST_ABS.DockableViews;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace LISST_ABS.Tests
{
    public class ChartModelTests
    {
        static DockableLineChartViewModel NewChart() =>
            new DockableLineChartViewModel(" Concentration ", DockableWindowTag.Concentration) { MinimumYRange = 2 };

        static double[][] Points(DockableLineChartViewModel chart) =>
            chart.Plotmodel.Series.Cast<AreaSeries>().Select(s => s.Points.Select(p => p.X).ToArray()).ToArray();

        [Fact]
        public void SamplesGoToTheBaseSeriesAndToTheOverlayOfTheirState()
        {
            var chart = NewChart();

            chart.AddDataPoint(5, true, false);
            chart.AddDataPoint(7, false, true);
            chart.AddDataPoint(9, false);

            Assert.Equal(new[] { new DataPoint(1, 5), new DataPoint(2, 7), new DataPoint(3, 9) }, ((AreaSeries)chart.Plotmodel.Series[0]).Points);
            Assert.Equal(new[] { new DataPoint(1, 5) }, ((AreaSeries)chart.Plotmodel.Series[1]).Points);
            Assert.Equal(new[] { new DataPoint(2, 7) }, ((AreaSeries)chart.Plotmodel.Series[2]).Points);
        }

        [Fact]
        public void SeriesAreTrimmedClearedAndReplaced()
        {
            var chart = NewChart();
            chart.MaxNumDataPoints = 2;

            for (int i = 0; i < 4; i++)
            {
                chart.AddDataPoint(i, true, true);
            }
            Assert.Equal(new[] { new[] { 3.0, 4 }, new[] { 3.0, 4 }, new[] { 3.0, 4 } }, Points(chart));

            chart.ClearDataPoints();
            chart.AddDataPoint(1, true, false);
            Assert.Equal(new[] { new[] { 1.0 }, new[] { 1.0 }, new double[0] }, Points(chart));

            chart.UpdatePlot(new[] { 4.0, 6, 8 });
            Assert.Equal(new[] { new DataPoint(0, 4), new DataPoint(1, 6), new DataPoint(2, 8) }, ((AreaSeries)chart.Plotmodel.Series[0]).Points);
            Assert.Empty(((AreaSeries)chart.Plotmodel.Series[1]).Points);
        }

        [Fact]
        public void TypedLimitsSetTheYAxisAndEmptyOnesRestoreTheAutomaticRange()
        {
            var chart = NewChart();
            chart.AddDataPoint(3, false);

            chart.MaxTextBox = "10";
            chart.MinTextBox = "-1";
            Assert.Equal((10.0, -1.0, double.NaN, 0.0), (chart.YAxis.Maximum, chart.YAxis.Minimum, chart.YAxis.AbsoluteMinimum, chart.YAxis.MinimumRange));

            chart.MinTextBox = "";
            chart.MaxTextBox = "";
            Assert.Equal((double.NaN, 3.0, 0.0, 2.0), (chart.YAxis.Maximum, chart.YAxis.Minimum, chart.YAxis.AbsoluteMinimum, chart.YAxis.MinimumRange));
        }
    }
}
