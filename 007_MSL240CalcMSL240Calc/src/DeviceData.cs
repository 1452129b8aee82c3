/*
 * Holds one catalog device's values as built by LoadData: name, normal and alarm current,
 * capacitance, resistance, address use and the alarm flags. The constructors that take nullable
 * flags split each one into a value and a matching Has...Mode flag, so a flag absent from the
 * catalog reads as false with its Has flag false. Most values are fixed once built; Name,
 * Brightness, CurrentAlarmMa and the two Has...Mode flags can be changed afterwards.
 */
using System.Windows;

namespace MSL240Calc.MSL240Calc {
    public class DeviceData {
        private string _brightness;
        private string _name;
        private int _current;
        private int _currentAlarm;
        private int _capacitance;
        private float _resistance;
        private int _addressUse;
        private bool _alarmLimited;
        private bool _hasAlarmMode;
        private bool _alarmStatus;
        private bool _hasActivateMode;

        /// <summary>
        /// This form sets AlarmLimited but leaves CurrentAlarmMa at 0 and HasAlarmMode false.
        /// </summary>
        public DeviceData(string name, int currentMa, int loadCapacitance, float resistance, int addressUse, bool alarmLimited) {
            _name = name;
            _current = currentMa;
            _capacitance = loadCapacitance;
            _resistance = resistance;
            _alarmLimited = alarmLimited;
            _addressUse = addressUse;
        }
        public DeviceData(string name, int currMa, int currAlarmMa, int capacitance, float resistance, int addressUse, bool? alarmLimited) {
            _name = name;
            _current = currMa;
            _currentAlarm = currAlarmMa;
            _capacitance = capacitance;
            _resistance = resistance;
            _addressUse = addressUse;
            // Null means no AlarmLimited value was given, so HasAlarmMode is false; an explicit
            // true or false sets HasAlarmMode true.
            if (alarmLimited == null) {
                _hasAlarmMode = false;
                _alarmLimited = false;
            } else {
                _hasAlarmMode = true;
                _alarmLimited = alarmLimited.Value;
            }
        }
        /// <summary>
        /// Chains to the nullable constructor, so HasActivateMode stays false for entries built
        /// with a brightness.
        /// </summary>
        public DeviceData(string name, int currMa, int currAlarmMa, int capacitance, float resistance, int addressUse, bool? alarmLimited, string brightness)
            : this(name, currMa, currAlarmMa, capacitance, resistance, addressUse, alarmLimited) {
            _brightness = brightness;
        }
        /// <summary>
        /// The non-nullable flags convert to bool? in the chained call, so HasAlarmMode becomes
        /// true, while HasActivateMode is left false even though AlarmStatus is set.
        /// </summary>
        public DeviceData(string name, int currMa, int currAlarmMa, int capacitance, float resistance, int addressUse, bool alarmLimited, bool alarmStatus)
            : this(name, currMa, currAlarmMa, capacitance, resistance, addressUse, alarmLimited) {
            _alarmStatus = alarmStatus;
        }
        /// <summary>
        /// LoadData reaches this constructor when both flags are bool?; a null AlarmStatus gives
        /// HasActivateMode false and AlarmStatus false.
        /// </summary>
        public DeviceData(string name, int currMa, int currAlarmMa, int capacitance, float resistance, int addressUse, bool? alarmLimited, bool? alarmStatus)
            : this(name, currMa, currAlarmMa, capacitance, resistance, addressUse, alarmLimited) {
            if (alarmStatus == null) {
                _hasActivateMode = false;
                _alarmStatus = false;
            } else {
                _hasActivateMode = true;
                _alarmStatus = alarmStatus.Value;
            }
        }
        public string Brightness {
            get { return _brightness; }
            set { _brightness = value; }
        }
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        public int CurrentMa {
            get { return _current; }
        }
        public int CurrentAlarmMa { 
            get { return _currentAlarm; }
            set { _currentAlarm = value; }
        }
        public int LoadCapacitance {
            get { return _capacitance; }
        }
        public float Resistance {
            get { return _resistance; }
        }
        public int AddressUse {
            get { return _addressUse; }
        }
        public bool AlarmLimited {
            get { return _alarmLimited; }
        }
        public bool HasAlarmMode {
            get { return _hasAlarmMode; }
            set { _hasAlarmMode = value; }
        }
        /// <summary>
        /// Returns the flag boxed as object, so callers must cast it back to bool.
        /// </summary>
        public object AlarmStatus {
            get { return _alarmStatus; }
        }
        public bool HasActivateMode {
            get { return _hasActivateMode; }
            set { _hasActivateMode = value; }
        }

    }
}
