/*
 * Checks RoundTripInfoClass's name lookups and its reset. GetConfigDevice maps configuration codes
 * to names, and both 0 and an unlisted code such as 99 give the unknown name. GetOptSensorName
 * maps each sensor value, and an undefined one, to a name. Initialize clears the start time,
 * configuration and sensor but keeps the well number.
 */
using IU_LogDataRS;
using Xunit;

public class RoundTripInfoClassTests
{
    [Theory]
    [InlineData(0u, "неизвестна")]
    [InlineData(17u, "3-х роликовая")]
    [InlineData(18u, "Проволока")]
    [InlineData(24u, "Устьевая")]
    [InlineData(33u, "3-х роликовая c ЭД")]
    [InlineData(34u, "Проволока с ЭД")]
    [InlineData(129u, "3-х роликовая c ГМ")]
    [InlineData(130u, "Проволока с ГМ")]
    [InlineData(99u, "неизвестна")]
    public void ConfigDeviceNames(uint code, string name)
    {
        RoundTripInfoClass info = new RoundTripInfoClass();
        info.configDevice = code;

        Assert.Equal(name, info.GetConfigDevice());
    }

    [Theory]
    [InlineData(TypeOptionalSensors.SENSOR_NONE, "Отсутствует")]
    [InlineData(TypeOptionalSensors.SENSOR_PRESSURE, "Датчик давления")]
    [InlineData(TypeOptionalSensors.SENSOR_SEISMIC, "Сейсмоприемник")]
    [InlineData((TypeOptionalSensors)7, "Нет информации")]
    public void OptSensorNames(TypeOptionalSensors sensor, string name)
    {
        RoundTripInfoClass info = new RoundTripInfoClass();
        info.TypeOptSensor = sensor;

        Assert.Equal(name, info.GetOptSensorName());
    }

    [Fact]
    public void InitializeKeepsWellNumber()
    {
        RoundTripInfoClass info = new RoundTripInfoClass();
        info.ms_time_start = 1700000000;
        info.configDevice = 33;
        info.TypeOptSensor = TypeOptionalSensors.SENSOR_SEISMIC;
        // Every field is set away from its zero value first, so each assert shows whether
        // Initialize reset that field or kept it.
        info.numWell = 1234;

        info.Initialize();

        Assert.Equal(0, info.ms_time_start);
        Assert.Equal(0u, info.configDevice);
        Assert.Equal(TypeOptionalSensors.SENSOR_NONE, info.TypeOptSensor);
        Assert.Equal(1234u, info.numWell);
    }
}
