using System;
using Telvanor.StreletzIntegral.Api.Types;
using Newtonsoft.Json;

namespace SignalRWindowsService.AnalogValues
{
    /// <summary>
    /// Аналоговые значения
    /// </summary>
    public class AnalogValuesData:IObjectToken
    {
        /// <summary>
        /// The public parameterless constructor and settable properties let Json.NET create and
        /// fill instances when deserializing. Only ObjectGuid has a fixed JSON name, "objectGuid";
        /// the other properties use their C# names unless the serializer settings change them. The
        /// string fields carry ready-to-display text, such as the output of AnalogConverters, so
        /// clients show them without converting. Each state field (Actuality, OP, RP, Fault, DV)
        /// and each AnalogN value is paired with a colour property, and the two in a pair should be
        /// filled together. TypeAnalogN names what the matching AnalogN holds. TimePoint is
        /// nullable and stays null until a time is known. Number, Type and Subtype are value types,
        /// so they default to 0 when missing from the input. ObjectGuid likewise defaults to
        /// Guid.Empty if it is not supplied.
        /// </summary>
        public AnalogValuesData()
        {
        }

        /// <summary>
        /// Токен отображённого объекта
        /// </summary>
        [JsonProperty("objectGuid")]
        public Guid ObjectGuid { get; set; }
        /// <summary>
        /// Сегмент
        /// </summary>
        public string Segment { get; set; }
        /// <summary>
        /// Устройство
        /// </summary>
        public string Device { get; set; }
        /// <summary>
        /// Датчик
        /// </summary>
        public string Sensor { get; set; }
        /// <summary>
        /// Иконка датчика
        /// </summary>
        public string SensorIcon { get; set; }
        /// <summary>
        /// Имя типа датчика
        /// </summary>
        public string SensorType { get; set; }
        /// <summary>
        /// Раздел
        /// </summary>
        public string Partition { get; set; }
        /// <summary>
        /// Охранная зона
        /// </summary>
        public string Parent { get; set; }
        /// <summary>
        /// Актуальность
        /// </summary>
        public string Actuality { get; set; }
        /// <summary>
        /// Актуальность цвет
        /// </summary>
        public string ActualityColor { get; set; }
        /// <summary>
        /// Пожарная тревога
        /// </summary>
        public string OP { get; set; }
        /// <summary>
        /// Пожарная тревога Цвет
        /// </summary>
        public string OPcolor { get; set; }
        /// <summary>
        /// Тревога
        /// </summary>
        public string RP { get; set; }
        /// <summary>
        /// Тревога Цвет
        /// </summary>
        public string RPcolor { get; set; }
        /// <summary>
        /// Неисправность
        /// </summary>
        public string Fault { get; set; }
        /// <summary>
        /// Неисправность Цвет
        /// </summary>
        public string FaultColor { get; set; }
        /// <summary>
        /// Дистанционный сброс
        /// </summary>
        public string DV { get; set; }
        /// <summary>
        /// Дистанционный сброс цвет
        /// </summary>
        public string DVcolor { get; set; }
        /// <summary>
        /// Аналоговые параметры - температура
        /// </summary>
        public string Temp { get; set; }
        /// <summary>
        /// Тип аналогового значения 1
        /// </summary>
        public string TypeAnalog1 { get; set; }
        /// <summary>
        /// Аналоговое значение 1
        /// </summary>
        public string Analog1 { get; set; }
        /// <summary>
        /// Аналоговое значение 1 - цвет переднего фона
        /// </summary>
        public string Analog1ForeColor { get; set; }
        /// <summary>
        /// Тип аналогового значения 2
        /// </summary>
        public string TypeAnalog2 { get; set; }
        /// <summary>
        /// Аналоговое значение 2
        /// </summary>
        public string Analog2 { get; set; }
        /// <summary>
        /// Аналоговое значение 2 - цвет переднего фона
        /// </summary>
        public string Analog2ForeColor { get; set; }
        /// <summary>
        /// Тип аналогового значения 3
        /// </summary>
        public string TypeAnalog3 { get; set; }
        /// <summary>
        /// Аналоговое значение 3
        /// </summary>
        public string Analog3 { get; set; }
        /// <summary>
        /// Аналоговое значение 3 - цвет переднего фона
        /// </summary>
        public string Analog3ForeColor { get; set; }
        /// <summary>
        /// Тип аналогового значения 4
        /// </summary>
        public string TypeAnalog4 { get; set; }
        /// <summary>
        /// Аналоговое значение 4
        /// </summary>
        public string Analog4 { get; set; }
        /// <summary>
        /// Аналоговое значение 4 - цвет переднего фона
        /// </summary>
        public string Analog4ForeColor { get; set; }
        /// <summary>
        /// Время актуализации
        /// </summary>
        public Nullable<DateTime> TimePoint { get; set; }
        /// <summary>
        /// Номер на розетке
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Код типа
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// Код подтипа
        /// </summary>
        public int Subtype { get; set; }
    }
}
