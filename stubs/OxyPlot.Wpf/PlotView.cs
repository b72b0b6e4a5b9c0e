// Stand-in for OxyPlot.Wpf's PlotView: it draws its model to a PNG through OxyPlot.SkiaSharp and
// shows that image. It takes no mouse input, so it has no tracker, zoom or controller.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, ModelChanged));

        private readonly Image image = new Image();

        public PlotView()
        {
            Content = image;
            SizeChanged += (s, e) => InvalidatePlot(true);
        }

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// The old model lets go of this view and the new one attaches it, so that the model's
        /// InvalidatePlot reaches this view.
        /// </summary>
        private static void ModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotView view = (PlotView)d;
            ((IPlotModel)e.OldValue)?.AttachPlotView(null);
            ((IPlotModel)e.NewValue)?.AttachPlotView(view);
            view.InvalidatePlot(true);
        }

        /// <summary>
        /// May be called from any thread: the drawing runs on the UI thread.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            Dispatcher.BeginInvoke(new Action(() => Draw(updateData)));
        }

        private void Draw(bool updateData)
        {
            PlotModel model = Model;
            if (model == null || ActualWidth < 1 || ActualHeight < 1)
            {
                return;
            }

            MemoryStream stream = new MemoryStream();
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(updateData);
                new PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight }.Export(model, stream);
            }
            stream.Position = 0;
            image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void SetClipboardText(string text)
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }
}
