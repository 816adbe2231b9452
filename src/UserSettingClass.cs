/*
 * Mirrors the application's persisted Settings.Default values in plain properties that the rest of
 * the program reads and edits. LoadUserSettings copies every stored value into the properties.
 * SaveUserSettings copies them back and then persists them with Save. Changes to the properties
 * reach storage only through SaveUserSettings.
 */
using IU_LogDataRS.Properties;

namespace IU_LogDataRS
{
    public class UserSettingClass
    {
        public int IndexDayLRS { get; set; }
        public int IndexFileLRS { get; set; }
        public int IndexDaySAD { get; set; }
        public int IndexFileSAD { get; set; }

        public string path_IU_Data_LRS { get; set; }

        public string path_IU_Data_SAD { get; set; }
        public string path_IU_Data_BIN { get; set; }

        public bool check_AutoSaveLRS { get; set; }
        public bool check_AutoSaveSAD { get; set; }

        public string WiFi_IP { get; set; }
        public int WiFi_Port { get; set; }

        public DisplayValueSeismic DisplaySensSeismic { get; set; }
        public DisplayValuePressure DisplaySensPressure { get; set; }


        //загрузка настроек
        public void LoadUserSettings()
        {
            this.WiFi_IP = Settings.Default.wifi_IP;
            this.WiFi_Port = Settings.Default.wifi_Port;
            this.IndexDayLRS = Settings.Default.index_DayLRS;
            this.IndexFileLRS = Settings.Default.index_FileLRS;
            this.IndexDaySAD = Settings.Default.index_DaySAD;
            this.IndexFileSAD = Settings.Default.index_FileSAD;

            this.path_IU_Data_LRS = Settings.Default.path_IU_Data_LRS;
            this.path_IU_Data_SAD = Settings.Default.path_IU_Data_SAD;
            this.path_IU_Data_BIN = Settings.Default.path_IU_Data_BIN;

            this.check_AutoSaveLRS = Settings.Default.check_AutoSaveLRS;
            this.check_AutoSaveSAD = Settings.Default.check_AutoSaveSAD;

            // The enums are stored as int, and the cast does not check the range, so a stored
            // number with no matching member becomes an unnamed enum value.
            DisplaySensPressure = (DisplayValuePressure)Settings.Default.DisplaySensPressure;
            DisplaySensSeismic  = (DisplayValueSeismic)Settings.Default.DisplaySensSeismic;
        }

        //сохранение настроек
        public void SaveUserSettings()
        {
            Settings.Default.wifi_IP = this.WiFi_IP;
            Settings.Default.wifi_Port = this.WiFi_Port;
            Settings.Default.index_DayLRS = this.IndexDayLRS;
            Settings.Default.index_FileLRS = this.IndexFileLRS;
            Settings.Default.index_DaySAD = this.IndexDaySAD;
            Settings.Default.index_FileSAD = this.IndexFileSAD;

            // path_IU_Data_BIN has no field on the options page, but it is still written back, so
            // its loaded value survives a save.
            Settings.Default.path_IU_Data_LRS = path_IU_Data_LRS;
            Settings.Default.path_IU_Data_SAD = path_IU_Data_SAD;
            Settings.Default.path_IU_Data_BIN = path_IU_Data_BIN;
            
            Settings.Default.check_AutoSaveLRS = check_AutoSaveLRS;
            Settings.Default.check_AutoSaveSAD = check_AutoSaveSAD;

            Settings.Default.DisplaySensPressure = (int)DisplaySensPressure;
            Settings.Default.DisplaySensSeismic = (int)DisplaySensSeismic;

            // Without this call the assignments above stay in memory only and are lost on Reload
            // or when the program exits.
            Settings.Default.Save();
        }


    }
}
