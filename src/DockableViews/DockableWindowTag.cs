/*
 * Tags identifying dockable chart windows, so charts can be found by role.
 */
using System.Windows.Controls;

namespace LISST_ABS.DockableViews
{
    public enum DockableWindowTag
    {
        Concentration,
        ABS,
        OBS,
        Profile,
        UNDEFINED = 99
    }
}
