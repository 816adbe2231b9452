/*
 * About window that shows the version text taken from the main window and closes when its button
 * is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Markup;
namespace IU_LogDataRS
{
    /// <summary>
    /// Логика взаимодействия для PanelAbout.xaml
    /// </summary>
    public partial class PanelAbout : Window
    {     
        // конструктор
        public PanelAbout(RS_Window mainWindow)
        {
            this.InitializeComponent();
            // The version is read once, when the window is built, and is not refreshed while the
            // window is open.
            txtVersion.Text = mainWindow.GetStringVersionApp();

        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
