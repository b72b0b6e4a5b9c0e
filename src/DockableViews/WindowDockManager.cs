/*
 * Concrete dock host whose layout callback does nothing, so it leaves each restored element's
 * callback arguments unchanged.
 */
using LISST_ABS.DockableViews;
using LISST_ABS.DisplayTypes;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace LISST_ABS.DockableViews
{
    public class WindowDockManager : DockableHostViewModel
    {
        public override void OnUpdateDockLayout(object sender, LayoutSerializationCallbackEventArgs args)
        {
        }
    }
}
