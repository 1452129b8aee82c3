/*
 * Pairs a sensor's descriptive data with its current readings. AnalogValuesObject holds one
 * AnalogValuesInfo and one AnalogValuesState, and both implement IObjectToken through ObjectGuid,
 * so either half can be matched to its configuration object on its own and sent separately. The
 * info half carries placement strings and four analog type strings. The state half carries the
 * four analog values as strings, each with its own fore colour string, plus an optional time
 * point.
 */
using System;

namespace Telvanor.StreletzIntegral.Api.Types
{
    /// <summary>
    /// Аналоговые величины датчика: описание и состояние
    /// </summary>
    public class AnalogValuesObject
    {
        public AnalogValuesInfo AvInfo { get; set; }
        public AnalogValuesState AvState { get; set; }
    }

    public class AnalogValuesInfo : IObjectToken
    {
        public Guid ObjectGuid { get; set; }
        public string Segment { get; set; }
        public string Device { get; set; }
        public string Sensor { get; set; }
        public string Icon { get; set; }
        public string SensorType { get; set; }
        public string Partition { get; set; }
        public string RadioParent { get; set; }
        public string TypeAnalog1 { get; set; }
        public string TypeAnalog2 { get; set; }
        public string TypeAnalog3 { get; set; }
        public string TypeAnalog4 { get; set; }
        /// <summary>
        /// Number, Name, Description, Type and Subtype repeat the fields of Info, so this class
        /// carries the base object data inline rather than through an Info property.
        /// </summary>
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public int Subtype { get; set; }
    }

    public class AnalogValuesState : IObjectToken
    {
        public Guid ObjectGuid { get; set; }
        public string Actuality { get; set; }
        public string ActualityColor { get; set; }
        public string OP { get; set; }
        public string OPcolor { get; set; }
        public string RP { get; set; }
        public string RPcolor { get; set; }
        public string Fault { get; set; }
        public string FaultColor { get; set; }
        public string DV { get; set; }
        public string DVcolor { get; set; }
        public string Temp { get; set; }
        public string Analog1 { get; set; }
        public string Analog1ForeColor { get; set; }
        public string Analog2 { get; set; }
        public string Analog2ForeColor { get; set; }
        public string Analog3 { get; set; }
        public string Analog3ForeColor { get; set; }
        public string Analog4 { get; set; }
        public string Analog4ForeColor { get; set; }
        /// <summary>
        /// Nullable, so a state with no time point can be sent without a default DateTime value.
        /// </summary>
        public DateTime? TimePoint { get; set; }
    }
}
