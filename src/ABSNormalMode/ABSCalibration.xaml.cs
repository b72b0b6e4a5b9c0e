using System.Windows;

namespace LISST_ABS.ABSNormalMode
{
    public partial class ABSCalibration : Window
    {
        /// <summary>
        /// Stays 0 unless Start is clicked with a number entered; the caller starts no calibration
        /// on 0.
        /// </summary>
        private double conc;

        public ABSCalibration()
        {
            InitializeComponent();
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            double.TryParse(Conc_TextBox.Text, out conc);
            Close();
        }

        public double getConc()
        {
            return conc;
        }

        public bool getSaveData()
        {
            return SaveData_CheckBox.IsChecked == true;
        }

        public string getComments()
        {
            return Comments_TextBox.Text;
        }
    }
}
