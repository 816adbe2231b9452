namespace IU_LogDataRS
{
    /// <summary>
    /// Optional sensor of the device, with the codes that the packets carry.
    /// </summary>
    public enum TypeOptionalSensors
    {
        SENSOR_NONE = 0,
        SENSOR_PRESSURE = 1,
        SENSOR_SEISMIC = 2
    }

    /// <summary>
    /// Unit of the pressure shown on the dashboard; kPa, the device's own unit, is the fallback.
    /// </summary>
    public enum DisplayValuePressure
    {
        DISPLAY_kPA,
        DISPLAY_MPA,
        DISPLAY_AT,
        DISPLAY_ATM
    }

    /// <summary>
    /// Rounding of the seismic level shown on the dashboard: to hundreds, or to tens.
    /// </summary>
    public enum DisplayValueSeismic
    {
        DISPLAY_ONLY_100,
        DISPLAY_100_10
    }
}
