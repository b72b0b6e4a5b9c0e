// Stand-in for AvalonDock's DockingManager: a tab control that shows each document of
// DocumentsSource as a tab, with no docking, floating or closing.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Themes")]

namespace Xceed.Wpf.AvalonDock
{
    public class DockingManager : TabControl
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register("DocumentsSource", typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).ItemsSource = (IEnumerable)e.NewValue));

        /// <summary>
        /// The tabs follow this collection, since it is the control's ItemsSource.
        /// </summary>
        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        public DataTemplate DocumentHeaderTemplate { get; set; }

        public DataTemplate LayoutItemTemplate { get; set; }

        public bool AllowMixedOrientation { get; set; }

        public Themes.AeroTheme Theme { get; set; }

        /// <summary>
        /// Header and body are drawn with their templates from a LayoutItem, whose Model is the
        /// document.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TabItem tab = (TabItem)element;
            LayoutItem layoutItem = new LayoutItem { Model = item };
            tab.Header = layoutItem;
            tab.HeaderTemplate = DocumentHeaderTemplate;
            tab.Content = layoutItem;
            tab.ContentTemplate = LayoutItemTemplate;
        }
    }

    public class LayoutItem
    {
        public object Model { get; set; }
    }
}

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class AeroTheme
    {
    }
}

namespace Xceed.Wpf.AvalonDock.Controls
{
    public class LayoutFloatingWindowControl : Window
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(Themes.AeroTheme), typeof(LayoutFloatingWindowControl));

        public Themes.AeroTheme Theme
        {
            get { return (Themes.AeroTheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
    }
}
