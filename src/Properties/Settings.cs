/*
 * Keeps the program's options through ApplicationSettingsBase. Each property reads, and where it
 * has a setter writes, the base class's indexer under its own name. When nothing is stored, the
 * DefaultSettingValue string is converted to the property's type, so "5000" gives the int 5000 and
 * "False" gives false. User-scoped values can be changed and are persisted per user when the
 * settings are saved. The three application-scoped ones have only getters, so they keep the
 * configured or default value. Default hands the whole program one shared instance.
 */
using System.Configuration;

namespace IU_LogDataRS.Properties
{
    /// <summary>
    /// The program's settings: the user-scoped ones are saved per user, the LOG folder and the two
    /// root folders are fixed.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this same instance so that the base class locks around property
        /// access, and returns it, which is why the cast back to Settings holds; the instance is
        /// built once per process.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string wifi_IP
        {
            // The indexer key must equal the property name, since the base class finds the setting
            // through the attributed property of that name; a key with no such property makes the
            // base class throw.
            get { return (string)this["wifi_IP"]; }
            set { this["wifi_IP"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5000")]
        public int wifi_Port
        {
            // The settings provider stores the value and hands it back already converted to int,
            // so the unboxing cast here matches the property's declared type.
            get { return (int)this["wifi_Port"]; }
            set { this["wifi_Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int index_DayLRS
        {
            // The four day and file indexes for LRS and SAD start at 0 on a first run and are kept
            // per user after that.
            get { return (int)this["index_DayLRS"]; }
            set { this["index_DayLRS"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int index_FileLRS
        {
            get { return (int)this["index_FileLRS"]; }
            set { this["index_FileLRS"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int index_DaySAD
        {
            get { return (int)this["index_DaySAD"]; }
            set { this["index_DaySAD"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int index_FileSAD
        {
            get { return (int)this["index_FileSAD"]; }
            set { this["index_FileSAD"] = value; }
        }

        /// <summary>
        /// The LRS, SAD and BIN defaults sit under the same data folder as def_path_IU_Data, but
        /// each is a user setting and can be moved on its own.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue(@"C:\Impulse-U\Data")]
        public string path_IU_Data_LRS
        {
            get { return (string)this["path_IU_Data_LRS"]; }
            set { this["path_IU_Data_LRS"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue(@"C:\Impulse-U\Data\SAD")]
        public string path_IU_Data_SAD
        {
            get { return (string)this["path_IU_Data_SAD"]; }
            set { this["path_IU_Data_SAD"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue(@"C:\Impulse-U\Data\BIN")]
        public string path_IU_Data_BIN
        {
            get { return (string)this["path_IU_Data_BIN"]; }
            set { this["path_IU_Data_BIN"] = value; }
        }

        /// <summary>
        /// An application-scoped setting with no setter is not changed through this class and is
        /// not written to the per-user store.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(@"C:\Impulse-U\Data\LOG")]
        public string path_IU_Data_LOG
        {
            get { return (string)this["path_IU_Data_LOG"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue(@"C:\Impulse-U")]
        public string def_path_IU
        {
            get { return (string)this["def_path_IU"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue(@"C:\Impulse-U\Data")]
        public string def_path_IU_Data
        {
            get { return (string)this["def_path_IU_Data"]; }
        }

        /// <summary>
        /// The default string "False" is parsed to false, so auto-save for LRS and SAD is off until
        /// the user turns it on and the value is saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool check_AutoSaveLRS
        {
            get { return (bool)this["check_AutoSaveLRS"]; }
            set { this["check_AutoSaveLRS"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool check_AutoSaveSAD
        {
            get { return (bool)this["check_AutoSaveSAD"]; }
            set { this["check_AutoSaveSAD"] = value; }
        }

        /// <summary>
        /// The display choices are stored as plain ints; a 0 default selects whichever value 0 maps
        /// to where the int is read.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DisplaySensPressure
        {
            get { return (int)this["DisplaySensPressure"]; }
            set { this["DisplaySensPressure"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DisplaySensSeismic
        {
            get { return (int)this["DisplaySensSeismic"]; }
            set { this["DisplaySensSeismic"] = value; }
        }
    }
}
