/*
 * Shows a prompt and records which of three buttons closed the window: 1 for OK, 2 for new file, 3
 * for cancel; the caller reads it through getSelection once the window has closed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LISST_ABS
{
    public partial class FileOverwriteDialog : Window
    {
        /// <summary>
        /// Stays 0 if the window closes without any of the three buttons, e.g. from its title bar.
        /// </summary>
        private int button;

        public FileOverwriteDialog(string prompt)
        {
            InitializeComponent();
            prompt_TextBlock.Text = prompt;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            button = 1;
            Close();
        }

        private void NewFile_Click(object sender, RoutedEventArgs e)
        {
            button = 2;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            button = 3;
            Close();
        }
        public int getSelection()
        {
            return button;
        }
    }
}
