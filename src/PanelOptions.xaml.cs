/*
 * Settings dialog that edits the main window's shared userSettings object and also offers two
 * small number converters. Picking an entry in the menu list collapses every panel, fills the
 * chosen one from userSettings and shows it. Apply copies that panel's fields back, saves them
 * through userSettings, reloads the stored settings and reads them back into the same object. The
 * converter text boxes act on Enter, turning hex Unix seconds into a date and back, and hex
 * integers into decimal and back. The folder buttons only put a picked path into a text box; the
 * value is saved by Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using FolderPickerLib;

using System.Windows.Markup;
namespace IU_LogDataRS
{
    /// <summary>
    /// Логика взаимодействия для PanelOptions.xaml
    /// </summary>
    public partial class PanelOptions : Window
    {     
        /// <summary>
        /// Values 0 to 2 must follow the order of the entries in lBox_MenuItems, because the
        /// selected index is cast straight to this enum. none is -1, the index a list box reports
        /// when nothing is selected.
        /// </summary>
        private enum TypePanelOptions
        {
            PANEL_LOCATE,
            PANEL_WiFi,
            PANEL_CONVERT,
            none = -1
        }

        private TypePanelOptions CurrentPanel = TypePanelOptions.none;

        // окно главного окна програмы
        private RS_Window mainWnd;
// конструктор - только здесь можно задват начальное значение
        public PanelOptions(RS_Window mainWindow)
        {
            this.InitializeComponent();
            mainWnd = mainWindow;
            // Starting with every panel collapsed means nothing shows until the user picks a menu
            // entry.
            HidePanels();

        }

        private void HidePanels()
        {
            panel_Locate.Visibility = Visibility.Collapsed;
            panel_WiFi.Visibility = Visibility.Collapsed;
            panel_Convert.Visibility = Visibility.Collapsed;

            CurrentPanel = TypePanelOptions.none;
        }

        //------ изменение выбранной страницы
        private void lBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Collapsing all panels first leaves at most one visible, and an index outside 0 to 2
            // leaves them all hidden.
            HidePanels();

            CurrentPanel = (TypePanelOptions)lBox_MenuItems.SelectedIndex;
            if(CurrentPanel == TypePanelOptions.PANEL_LOCATE)
            {
                // Fields are refilled from userSettings on every visit, so edits that were not
                // applied are lost when the user switches pages.
                txtPathLRS.Text = mainWnd.userSettings.path_IU_Data_LRS;
                txtPathTXT.Text = mainWnd.userSettings.path_IU_Data_SAD;

                chBox_AutoSaveLRS.IsChecked = mainWnd.userSettings.check_AutoSaveLRS;
                chBox_AutoSaveSAD.IsChecked = mainWnd.userSettings.check_AutoSaveSAD;
                panel_Locate.Visibility = Visibility.Visible;
            }
            else if(CurrentPanel == TypePanelOptions.PANEL_WiFi)
            {
                txtServerIP.Text = mainWnd.userSettings.WiFi_IP;
                txtServerPort.Text = mainWnd.userSettings.WiFi_Port.ToString();
                panel_WiFi.Visibility = Visibility.Visible;
            }
            else if(CurrentPanel == TypePanelOptions.PANEL_CONVERT)
            {
                // The converter page stores nothing, so there are no values to load.
                panel_Convert.Visibility = Visibility.Visible;
            }
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Only the page now selected is copied back, and fields of the other pages keep their
            // stored values.
            CurrentPanel = (TypePanelOptions)lBox_MenuItems.SelectedIndex;
            if (CurrentPanel == TypePanelOptions.PANEL_LOCATE)
            {
                mainWnd.userSettings.path_IU_Data_LRS = txtPathLRS.Text;
                mainWnd.userSettings.path_IU_Data_SAD = txtPathTXT.Text;
                mainWnd.userSettings.check_AutoSaveLRS = chBox_AutoSaveLRS.IsChecked.Value;
                mainWnd.userSettings.check_AutoSaveSAD = chBox_AutoSaveSAD.IsChecked.Value;
            }
            else if (CurrentPanel == TypePanelOptions.PANEL_WiFi)
            {
                // If the port text does not parse, the box turns red and nothing is saved, not
                // even the IP, which is assigned to the settings object only with the port.
                int portVal = 0;
                try
                {
                    // Convert.ToInt32 throws on text that is not a whole number or lies outside
                    // the Int32 range, and the catch below reports it.
                    portVal = System.Convert.ToInt32(txtServerPort.Text);
                }
                catch(Exception err)
                {
                    System.Windows.MessageBox.Show(err.Message, "Ошибка преобразования номера порта");
                    txtServerPort.Background = Brushes.Red;
                    return;
                }
                // This clears a red mark left by an earlier failed attempt.
                txtServerPort.Background = Brushes.White;
                mainWnd.userSettings.WiFi_IP = txtServerIP.Text;
                mainWnd.userSettings.WiFi_Port = portVal;
            }
            // сохраняем значения
            mainWnd.userSettings.SaveUserSettings();
            // Reload drops the in-memory setting values and reads the stored ones, then
            // LoadUserSettings copies them into userSettings, so the object matches what was
            // saved. On the converter page, or with nothing selected, no field is copied, but the
            // current values are still saved and reloaded.
            Properties.Settings.Default.Reload();
            mainWnd.userSettings.LoadUserSettings();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void Convert_TimeHex_KeyDown(object sender, KeyEventArgs e)
        {
            int valTimeHex = 0;
            if (e.Key == Key.Enter)
            {
                string strVal = txtTimeHex.Text;
                try
                {
                    // Base 16 parsing takes up to eight hex digits and allows an optional 0x
                    // prefix. Values above 7FFFFFFF wrap to negative numbers, which give dates
                    // before 1970.
                    valTimeHex = Convert.ToInt32(strVal, 16);
                }
                catch (Exception err)
                {
                    System.Windows.MessageBox.Show(err.Message, "О Ш И Б К А", MessageBoxButton.OK, MessageBoxImage.Error);
                    txtTimeHex.Text = string.Empty;
                    return;
                }

                DateTime Dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                Int64 unixTicks = Dt1970.Ticks;
                // The seconds are added to the epoch as ticks. For example, 3C is 60 seconds and
                // shows as 01.01.1970 00:01:00. The product is computed in 64 bits because
                // TicksPerSecond is a long.
                DateTime time0 = new DateTime(unixTicks + valTimeHex * System.TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                txtTimeStr.Text = time0.ToString("dd.MM.yyyy HH:mm:ss");
            }
        }

        private void Convert_TimeStr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            string timeVal = txtTimeStr.Text;

            DateTime time0;
            try
            {
                // The text is parsed with the current culture's date rules, and the result has
                // Kind Unspecified.
                time0 = Convert.ToDateTime(timeVal);
            }
            catch(FormatException err)
            {
                System.Windows.MessageBox.Show(err.Message, "О Ш И Б К А", MessageBoxButton.OK, MessageBoxImage.Error);
                txtTimeStr.Text = string.Empty;
                return;
            }

            DateTime Dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


            // Subtract works on tick counts and ignores Kind, so the typed time is treated as UTC.
            // For example, 01.01.1970 00:01:00 gives 60 seconds, shown as hex 3C. The cast to int
            // drops any fractional seconds.
            TimeSpan result = time0.Subtract(Dt1970);
            int nums = (int)result.TotalSeconds;
            txtTimeHex.Text = nums.ToString("X");
        }

        private void Convert_IntHex_KeyDown(object sender, KeyEventArgs e)
        {
            int valHex = 0;
            if (e.Key == Key.Enter)
            {
                string strVal = txtIntHex.Text;
                try
                {
                    // The same base 16 rules apply as in the time converter: FF gives 255 and
                    // FFFFFFFF gives -1.
                    valHex = Convert.ToInt32(strVal, 16);
                }
                catch (Exception err)
                {
                    System.Windows.MessageBox.Show(err.Message, "О Ш И Б К А", MessageBoxButton.OK, MessageBoxImage.Error);
                    txtIntHex.Text = string.Empty;
                    return;
                }

                txtIntDec.Text = valHex.ToString();
            }
        }

        private void Convert_IntDec_KeyDown(object sender, KeyEventArgs e)
        {
            int valDec = 0;
            if (e.Key == Key.Enter)
            {
                string strVal = txtIntDec.Text;
                // TryParse avoids an exception. On failure the box is simply cleared with no
                // message, unlike the hex box.
                bool res = Int32.TryParse(strVal, out valDec);
                if(res == true)
                {
                    // The X format prints the two's complement bits of a negative number, so -1
                    // shows as FFFFFFFF, and 255 shows as FF.
                    txtIntHex.Text = valDec.ToString("X");
                }
                else
                {
                    txtIntDec.Text = string.Empty;
                }
            }

        }

        private void Button_PathLRS_Click(object sender, RoutedEventArgs e)
        {
            FolderPickerDialog folderPicker = new FolderPickerDialog();

            bool? result = folderPicker.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true, a confirmed pick,
            // updates the box. The path reaches the settings only when Apply is clicked.
            if (result == true)
            {
                txtPathLRS.Text = folderPicker.SelectedPath;
            }
        }

        private void Button_PathTXT_Click(object sender, RoutedEventArgs e)
        {
            FolderPickerDialog folderPicker = new FolderPickerDialog();

            bool? result = folderPicker.ShowDialog();
            if (result == true)
            {
                // This works the same as the LRS button, but fills the text folder box, which
                // Apply stores as path_IU_Data_SAD.
                txtPathTXT.Text = folderPicker.SelectedPath;
            }
        }

    }

}
