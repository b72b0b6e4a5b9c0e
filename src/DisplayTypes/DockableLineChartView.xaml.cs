using System.Windows.Controls;

namespace LISST_ABS.DisplayTypes
{
    /// <summary>
    /// Shows a DockableLineChartViewModel's Plotmodel, with boxes for typed Y-axis limits.
    /// </summary>
    public partial class DockableLineChartView : UserControl
    {
        public DockableLineChartView()
        {
            InitializeComponent();
        }
    }
}
