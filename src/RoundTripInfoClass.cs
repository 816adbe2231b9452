/*
 * Holds the header fields of one logging run and turns two of its codes into Russian display text.
 * The constructor fills an eight-entry label list once. GetConfigDevice maps the configDevice code
 * onto an index in that list, and GetOptSensorName maps the optional-sensor enum to a fixed label.
 * Initialize clears only the start time, configuration and sensor type, and leaves the other
 * fields as they were.
 */
using System;
using System.Collections.Generic;

namespace IU_LogDataRS
{
    public class RoundTripInfoClass
    {
        // подпись файла
        public UInt32 signature_RS { get; set; } //4
        // номер прибора
        public UInt32 numDevice { get; set; } //4
        // время начала каротажа
        public Int32 ms_time_start { get; set; } //4
        // время конца каротажа
        public Int32 ms_time_stop { get; set; } //4
        // конфигурация прибора
        public UInt32 configDevice { get; set; } //4
        // тип дополнительного датчика
        public TypeOptionalSensors TypeOptSensor { get; set; } //4
        // номер скважины
        public UInt32 numWell { get; set; } //4
        // номер бригады
        public UInt32 numTeam { get; set; } //4
        // макисмально обпускаемая нагрузка
        public Int32 alarmMaxTen { get; set; }
        public Int32 alarmMinDepth { get; set; }
        public Int32 alarmMaxDepth { get; set; }

        public DateTime dt_RTrip { get; set; }
        public string IU_Version { get; set; }


        /// <summary>
        /// Index 0 holds the unknown label, which is used for code 0 and for any code that matches
        /// no case. The order of this list must match the indices used in GetConfigDevice.
        /// </summary>
        List<string> list_IUConfig;

        public RoundTripInfoClass()
        {
            list_IUConfig = new List<string>();
            list_IUConfig.Add("неизвестна");
            list_IUConfig.Add("3-х роликовая");
            list_IUConfig.Add("Проволока"); 
            list_IUConfig.Add("Устьевая");
            list_IUConfig.Add("3-х роликовая c ЭД");
            list_IUConfig.Add("Проволока с ЭД");
            list_IUConfig.Add("3-х роликовая c ГМ");
            list_IUConfig.Add("Проволока с ГМ");
        }

        public void Initialize()
        {
            ms_time_start = 0;
            configDevice = 0;
            TypeOptSensor = TypeOptionalSensors.SENSOR_NONE;
        }

        public string GetOptSensorName()
        {
            switch (TypeOptSensor)
            {
                case TypeOptionalSensors.SENSOR_NONE:
                    return "Отсутствует";
                case TypeOptionalSensors.SENSOR_PRESSURE:
                    return "Датчик давления";
                case TypeOptionalSensors.SENSOR_SEISMIC:
                    return "Сейсмоприемник";
                // This branch is reached for any enum value other than the three listed.
                default:
                    return "Нет информации";
            }
        }

        //Конфигурация прибора
        public string GetConfigDevice()
        {
            int indx = 0;
            // For example, configDevice 24 picks index 3, the fourth label added. A value such as
            // 25 matches no case and falls back to index 0.
            switch(configDevice)
            {
                case 0: indx = 0; break;
                case 17: indx = 1; break;
                case 18: indx = 2; break;
                case 24: indx = 3; break;
                case 33: indx = 4; break;
                case 34: indx = 5; break;
                case 129: indx = 6; break;
                case 130: indx = 7; break;
                default: indx = 0; break;
            }

            return list_IUConfig[indx];
        }

    }
}
