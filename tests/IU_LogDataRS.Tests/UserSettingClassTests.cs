/*
 * Round-trips user options through UserSettingClass and the Settings store. Values assigned after
 * LoadUserSettings are written by SaveUserSettings, and Settings.Default.Reload then rereads the
 * stored values. A fresh UserSettingClass loading from them must see the same options.
 */
using System.Configuration;
using System.IO;
using IU_LogDataRS;
using IU_LogDataRS.Properties;
using Xunit;

public class UserSettingClassTests
{
    [Fact]
    public void AppliedOptionsComeBackAfterReload()
    {
        // Values kept from an earlier run must not pass for the ones saved here.
        File.Delete(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
        UserSettingClass applied = new UserSettingClass();
        applied.LoadUserSettings();
        applied.WiFi_IP = "127.0.0.1";
        applied.WiFi_Port = 6123;
        applied.path_IU_Data_LRS = "lrs-folder";
        applied.path_IU_Data_SAD = "sad-folder";
        applied.path_IU_Data_BIN = "bin-folder";
        applied.check_AutoSaveLRS = true;
        applied.check_AutoSaveSAD = true;
        applied.DisplaySensPressure = DisplayValuePressure.DISPLAY_ATM;

        applied.SaveUserSettings();
        // Settings.Default is shared, so without Reload the asserts could pass on values still
        // held in memory rather than on what was persisted.
        Settings.Default.Reload();
        UserSettingClass loaded = new UserSettingClass();
        loaded.LoadUserSettings();

        Assert.Equal("127.0.0.1", loaded.WiFi_IP);
        Assert.Equal(6123, loaded.WiFi_Port);
        Assert.Equal("lrs-folder", loaded.path_IU_Data_LRS);
        Assert.Equal("sad-folder", loaded.path_IU_Data_SAD);
        Assert.Equal("bin-folder", loaded.path_IU_Data_BIN);
        Assert.True(loaded.check_AutoSaveLRS);
        Assert.True(loaded.check_AutoSaveSAD);
        // The enum round-trips through the int setting, so DISPLAY_ATM must come back as the same
        // member.
        Assert.Equal(DisplayValuePressure.DISPLAY_ATM, loaded.DisplaySensPressure);
    }
}
