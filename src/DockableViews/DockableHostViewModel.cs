/*
 * Base view model for hosting dockable windows. It holds the observable list of visible windows
 * and removes a window once it reports IsClosed. It saves and restores the AvalonDock layout as
 * XML in the application setting named by SavedLayoutSettingName, through two lazily built
 * commands. During a restore, the serializer hands each element to the subclass's
 * OnUpdateDockLayout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace LISST_ABS.DockableViews
{
    public abstract class DockableHostViewModel
    {
        #region Commands
        /// <summary>
        /// Built on first access and cached. The command parameter must be the DockingManager;
        /// anything else is ignored.
        /// </summary>
        public ICommand LoadLayoutCommand
        {
            get
            {
                if (_loadLayoutCommand == null)
                {
                    _loadLayoutCommand = new RelayCommand(p =>
                    {
                        var DM = p as DockingManager;
                        if (DM == null) return;

                        LoadDockingManagerLayout(DM);
                    });
                }
                return _loadLayoutCommand;
            }
        }

        /// <summary>
        /// The parameter is the layout XML to store; a non-string parameter does nothing.
        /// </summary>
        public ICommand SaveLayoutCommand
        {
            get
            {
                if (_saveLayoutCommand == null)
                {
                    _saveLayoutCommand = new RelayCommand(p =>
                    {
                        var path = p as string;
                        if (path == null) return;

                        SaveDockingManagerLayout(path);
                    });
                }
                return _saveLayoutCommand;
            }
        }
        #endregion

        #region XmlSerializer Implementation
        ICommand _loadLayoutCommand;
        ICommand _saveLayoutCommand;

        #endregion // XmlSerializer Implementation

        #region Dockable Properties
        /// <summary>
        /// Names the Settings entry that holds the layout; it must be set before either command
        /// runs.
        /// </summary>
        public string SavedLayoutSettingName;

        public abstract void OnUpdateDockLayout(object sender, LayoutSerializationCallbackEventArgs args);

        public void DockWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DockableBaseViewModel thisChart = sender as DockableBaseViewModel;
            // Only a change to IsClosed that leaves it true removes the window.
            if(e.PropertyName == "IsClosed")
            {
                if (thisChart.IsClosed)
                    VisibleDockableWindows.Remove(thisChart);
            }
        }

        #endregion

        #region Dockmanager Implementation

        private void LoadDockingManagerLayout(DockingManager DM)
        {
            // An empty stored layout leaves the current layout alone. So does a failed restore,
            // because every exception is swallowed.
            if (String.IsNullOrEmpty((string)Properties.Settings.Default[SavedLayoutSettingName])) return;

            try
            {
                StringReader layoutStream = new StringReader((String)Properties.Settings.Default[SavedLayoutSettingName]);
                XmlLayoutSerializer serializer = new XmlLayoutSerializer(DM);
                serializer.LayoutSerializationCallback += new EventHandler<LayoutSerializationCallbackEventArgs>(OnUpdateDockLayout);
                serializer.Deserialize(layoutStream);
            }
            catch
            { }            

        }

        private void SaveDockingManagerLayout(string xmlLayout)
        {
            Properties.Settings.Default[SavedLayoutSettingName] = xmlLayout;
            // Saving persists the settings, so the layout is still there after a restart.
            Properties.Settings.Default.Save();
        }
        #endregion

        #region Properties
        public ObservableCollection<DockableBaseViewModel> VisibleDockableWindows { get; set; } = new ObservableCollection<DockableBaseViewModel>();

        #endregion





    }

}
