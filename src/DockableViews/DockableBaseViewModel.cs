using System.ComponentModel;
using System.Windows.Media;
using LISST_ABS.DisplayTypes;

namespace LISST_ABS.DockableViews
{
    /// <summary>
    /// A document of the docking manager. MainWindow.xaml draws its tab from Title and IconSource
    /// and its body from Content.
    /// </summary>
    public abstract class DockableBaseViewModel : INotifyPropertyChanged
    {
        private string _title;
        private bool _isSelected;
        private bool _isClosed;
        private object _content;

        public event PropertyChangedEventHandler PropertyChanged;

        public DockableBaseViewModel(DockableWindowTag tag)
        {
            Tag = tag;
        }

        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public DockableWindowTag Tag { get; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// There is no icon art, so this stays empty.
        /// </summary>
        public ImageSource IconSource { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
            set
            {
                _isClosed = value;
                NotifyPropertyChanged("IsClosed");
            }
        }

        /// <summary>
        /// The chart view is made on first read, on the UI thread that draws it, so that a view
        /// model can be created on any thread.
        /// </summary>
        public object Content
        {
            get
            {
                if (_content == null)
                {
                    _content = new DockableLineChartView { DataContext = this };
                }
                return _content;
            }
        }
    }
}
