/*
 * Holds one grid row: a catalogue DeviceData entry plus a quantity, fixed alarm and activate flags
 * and an optional brightness, and multiplies the per-device figures by the quantity to give row
 * totals. Quantity and Brightness raise PropertyChanged so a bound grid refreshes. IsAlarm and
 * IsActivate are set only in the constructors. Rows are written as "Devices" elements and rebuilt
 * by looking their name up in a dictionary of base devices. Merge and RemoveDevices change the
 * quantity only when both rows match on name, brightness and both flags.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MSL240Calc.MSL240Calc
{
    public class DeviceInGrid : DeviceData, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public const string XML_NAME = "Devices";
        /// <summary>
        /// Brightness is never assigned here, so it stays null.
        /// </summary>
        public DeviceInGrid(DeviceData devData, int quantity, bool isAlarm, bool isActivate)
        : base(devData.Name, devData.CurrentMa, devData.CurrentAlarmMa, devData.LoadCapacitance, devData.Resistance, devData.AddressUse, devData.AlarmLimited)
        {
            Quantity = quantity;
            IsAlarm = isAlarm;
            IsActivate = isActivate;
            HasAlarmMode = devData.HasAlarmMode;
            HasActivateMode = devData.HasActivateMode;

        }
        public DeviceInGrid(DeviceData devData, int quantity, bool isAlarm, bool isActivate, string brightness)
        : base(devData.Name, devData.CurrentMa, devData.CurrentAlarmMa, devData.LoadCapacitance, devData.Resistance, devData.AddressUse, devData.AlarmLimited)
        {
            Quantity = quantity;
            IsAlarm = isAlarm;
            Brightness = brightness;
            IsActivate = isActivate;
            HasAlarmMode = devData.HasAlarmMode;
            HasActivateMode = devData.HasActivateMode;
        }

        public string Brightness
        {
            get => _Brightness;
            set { _Brightness = value; OnPropertChanged("Brightness"); }
        }
        public int Quantity
        {
            get => _Quantity;
            set { _Quantity = value; OnPropertChanged("Quantity"); }
        }
        string _Brightness;
        int _Quantity;
        public bool IsAlarm { get; }
        public bool IsActivate { get; }

        /// <summary>
        /// Activate is checked first, so a row with both flags set shows "Red", not "Salmon".
        /// </summary>
        public string StateColor()
        {
            if (IsActivate)
                return "Red";
            if (IsAlarm)
                return "Salmon";
            return "White";
        }
        public string DeviceStateColor
        {
            get { return StateColor(); }
        }

        /// <summary>
        /// Picks the alarm draw when IsAlarm is set; for example CurrentAlarmMa 5 and Quantity 3
        /// give 15, otherwise CurrentMa times Quantity.
        /// </summary>
        public int GetTotalAbsorbedurrent()
        {
            if (IsAlarm)
                return CurrentAlarmMa * Quantity;
            else return CurrentMa * Quantity;
        }
        public int GetTotalLoadCapacitance()
        {
            return LoadCapacitance * Quantity;
        }
        /// <summary>
        /// Resistance times Quantity, returned as a double; for example 0.5 and Quantity 4 give
        /// 2.0.
        /// </summary>
        public double GetTotalIsolatorResistance()
        {
            return Resistance * Quantity;
        }
        public int GetTotalAddressUse()
        {
            return Quantity * AddressUse;
        }
        public void WriteDataToXML(XmlDocument doc)
        {
            XmlElement d = doc.CreateElement(XML_NAME);
            d.SetAttribute("Name", Name);
            d.SetAttribute("Brightness", Brightness);
            d.SetAttribute("Quantity", Quantity.ToString());
            d.SetAttribute("IsAlarm", IsAlarm.ToString());
            d.SetAttribute("IsActivate", IsActivate.ToString());
            d.SetAttribute("CurrentAlarmMa", CurrentAlarmMa.ToString());

            // Appends under the document's first child node, so the caller must create that node
            // before writing rows.
            doc.ChildNodes[0].AppendChild(d);

        }
        /// <summary>
        /// A missing attribute or unknown name throws: Attributes[...] is null and .Value fails;
        /// Parse rejects bad text; the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public static DeviceInGrid LoadDataFromXML(XmlNode node, Dictionary<string, DeviceData> bslDevices)
        {
            string Name = node.Attributes["Name"].Value;
            int Quantity = int.Parse(node.Attributes["Quantity"].Value);
            bool IsAlarm = bool.Parse(node.Attributes["IsAlarm"].Value);
            bool IsActivate = bool.Parse(node.Attributes["IsActivate"].Value);
            int currAlMa = int.Parse(node.Attributes["CurrentAlarmMa"].Value);
            // The saved CurrentAlarmMa is applied only on this branch; without a brightness the
            // value passed in from the catalogue entry stands.
            if (!string.IsNullOrEmpty(node.Attributes["Brightness"].Value))
            {
                string bri = node.Attributes["Brightness"].Value;
                var result = new DeviceInGrid(bslDevices[Name], Quantity, IsAlarm, IsActivate, bri);
                result.CurrentAlarmMa = currAlMa;
                return result;
            }
            return new DeviceInGrid(bslDevices[Name], Quantity, IsAlarm, IsActivate);
        }
        protected void OnPropertChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Leaves this row unchanged and returns false on any mismatch; otherwise adds quantities,
        /// for example 4 and 2 give 6.
        /// </summary>
        public bool Merge(DeviceInGrid dg)
        {
            if (Brightness != dg.Brightness)
                return false;
            if (Name != dg.Name)
                return false;
            if (IsAlarm != dg.IsAlarm)
                return false;
            if (IsActivate != dg.IsActivate)
                return false;
            Quantity += dg.Quantity;
            return true;
        }
        /// <summary>
        /// Subtraction has no lower bound: removing 5 from a row of 2 leaves -3, and the row is not
        /// removed here.
        /// </summary>
        public bool RemoveDevices(DeviceInGrid dg)
        {
            if (Brightness != dg.Brightness)
                return false;
            if (Name != dg.Name)
                return false;
            if (IsAlarm != dg.IsAlarm)
                return false;
            if (IsActivate != dg.IsActivate)
                return false;
            Quantity -= dg.Quantity;
            return true;
        }
    }
}
