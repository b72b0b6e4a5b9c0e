// Replacement for the maker's serial-communications library: the port settings dialog.
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace SequoiaComms
{
    public class ComSettings : Window
    {
        private readonly CheckBox autoSearchCheckBox = new CheckBox { Content = "Search all ports automatically", Margin = new Thickness(0, 0, 0, 5) };
        private readonly ComboBox portComboBox = new ComboBox { ItemsSource = SerialPort.GetPortNames(), Margin = new Thickness(0, 0, 0, 10) };

        /// <summary>
        /// The third argument is not used: the dialog offers nothing for it.
        /// </summary>
        public ComSettings(bool autoSearch, string userCom, int x)
        {
            Title = "Communication Settings";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            autoSearchCheckBox.IsChecked = autoSearch;
            portComboBox.SelectedItem = userCom;

            Button ok = new Button { Content = "OK", MinWidth = 75, IsDefault = true };
            ok.Click += (s, e) => DialogResult = true;
            Button cancel = new Button { Content = "Cancel", MinWidth = 75, IsCancel = true, Margin = new Thickness(5, 0, 0, 0) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel panel = new StackPanel { Margin = new Thickness(10), MinWidth = 250 };
            panel.Children.Add(autoSearchCheckBox);
            panel.Children.Add(new TextBlock { Text = "Port:" });
            panel.Children.Add(portComboBox);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// With no port chosen, userCom keeps its value.
        /// </summary>
        public void getComSelection(ref bool autoSearch, ref string userCom)
        {
            autoSearch = autoSearchCheckBox.IsChecked == true;
            userCom = (string)portComboBox.SelectedItem ?? userCom;
        }
    }
}
