/*
 * Reads the embedded device and cable catalogs into lookup dictionaries, using the English XML
 * when the thread's UI culture is exactly en-US and the Russian XML otherwise. LoadBslDevices
 * builds one dictionary keyed by device name and another keyed by each Param's Brightness;
 * LoadBslCables maps each cable name to a WireData of per-Param resistance and capacitance. Errors
 * inside the node loops, including duplicate keys, are rethrown as ApplicationException with the
 * inner message, while errors from parsing the XML text itself propagate unwrapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Threading;
using System.Globalization;
using MSL240Calc.Properties;

namespace MSL240Calc.MSL240Calc {
    internal static class LoadData {
        static public void LoadBslDevices(out Dictionary<string, DeviceData> bslDevices, out Dictionary<string, DeviceData> tabloDevices) {
            bslDevices = new Dictionary<string, DeviceData>();
            tabloDevices = new Dictionary<string, DeviceData>();

            XmlDocument infoReader = new XmlDocument();
            StringReader stringReader = new StringReader(Resources.BslDevices);
            // Equals on CultureInfo compares exact cultures, so en-GB or plain en would still get
            // the Russian catalog.
            if (Thread.CurrentThread.CurrentUICulture.Equals(CultureInfo.GetCultureInfo("en-US")))
                stringReader = new StringReader(Resources.BslDevicesEN);


            if (stringReader == null) { throw new ApplicationException("Ошибка во время загрузки устройств"); }

            infoReader.Load(stringReader);
            XmlNodeList cables = infoReader.GetElementsByTagName("Device");
            if (cables.Count == 0) { throw new ApplicationException("Ошибка во время загрузки устройств (Не найдена метка 'Device')"); }

            try {
                foreach (XmlNode node in cables) {
                    if (node.Attributes != null) {

                        //проверяем наличие кода устройства
                        _ = node.Attributes["Code"].Value;
                        string name = node.Attributes["Name"].Value;
                        // int.Parse and float.Parse here use the thread culture, which Main sets
                        // to Russian, so fractional Resistance values must use its decimal comma;
                        // the cable loader instead parses with InvariantCulture.
                        int currMa = int.Parse(node.Attributes["Current"].Value);
                        int capacitance = int.Parse(node.Attributes["Capacitance"].Value);
                        float resistance = float.Parse(node.Attributes["Resistance"].Value);
                        // AddressUse defaults to 1 when the attribute is absent.
                        int AddressUse = node.Attributes["AddressUse"] == null ? 1 : int.Parse(node.Attributes["AddressUse"].Value);
                        // An absent flag becomes null, which DeviceData records as false with its
                        // Has...Mode flag false.
                        bool? alarmLimited =
                            node.Attributes["AlarmLimited"] == null ? (bool?)null : bool.Parse(node.Attributes["AlarmLimited"].Value);
                        bool? alarmStatus =
                            node.Attributes["AlarmStatus"] == null ? (bool?)null : bool.Parse(node.Attributes["AlarmStatus"].Value);

                        int currMaAlarm = 0;

                        // получаем токи потребления при тревоге и ключи
                        foreach (XmlNode param in node.ChildNodes) {
                            if (param.Name != "Param" || param.Attributes == null) continue;

                            currMaAlarm = int.Parse(param.Attributes["AlarmedCurrent"].Value);

                            if (param.Attributes["Brightness"] != null) {
                                string brightness = param.Attributes["Brightness"].Value;
                                // Each Brightness entry gets the alarm current of its own Param; a
                                // brightness already used by any device throws and aborts the
                                // whole load.
                                tabloDevices.Add(brightness, new DeviceData(name, currMa, currMaAlarm, capacitance, resistance, AddressUse, alarmLimited, brightness));
                            }
                        }
                        // A repeated device Name throws ArgumentException from Add, which is
                        // wrapped below.
                        bslDevices.Add(name, new DeviceData(name, currMa, currMaAlarm, capacitance, resistance, AddressUse, alarmLimited, alarmStatus));
                    }
                }
            }
            catch (Exception ex) {
                throw new ApplicationException("Ошибка во время загрузки устройств: " + ex.Message);
            }
        }

        public static void LoadBslCables(out Dictionary<string, WireData> cables) {
            cables = new Dictionary<string, WireData>();

            XmlDocument infoReader = new XmlDocument();

            StringReader stringReader = new StringReader(Resources.Cables);
            if (Thread.CurrentThread.CurrentUICulture.Equals(CultureInfo.GetCultureInfo("en-US")))
                stringReader = new StringReader(Resources.CablesEN);

            if (stringReader == null) { throw new ApplicationException("Ошибка во время загрузки параметров кабелей"); }

            infoReader.Load(stringReader);
            XmlNodeList cablesParam = infoReader.GetElementsByTagName("Cable");
            if (cablesParam.Count == 0) { throw new ApplicationException("Ошибка во время загрузки параметров кабелей (Не найдена метка 'Cable')"); }

            try {
                foreach (XmlNode node in cablesParam) {
                    //если нашли метку то получаем значения параметров
                    if (node.Attributes == null) { continue; }
                    string cableTypeName = node.Attributes["Name"].Value;
                    string paramName = node.Attributes["ParamName"].Value;
                    XmlNodeList xmlWireParameters = node.ChildNodes;

                    //формирование словоря для хранения данных кабелей
                    Dictionary<string, WireParameters> dicParametersByType = new Dictionary<string, WireParameters>();
                    // Children are read without a name check, so every child must have Param, Res
                    // and Cap; a child whose Attributes is null, such as an XML comment, throws
                    // and is wrapped.
                    foreach (XmlNode element in xmlWireParameters) {
                        //загрузка всех дополнительных параметров
                        string param = element.Attributes["Param"].Value;
                        // InvariantCulture makes values like 7.5 parse with a dot despite the
                        // Russian thread culture.
                        double res = double.Parse(element.Attributes["Res"].Value, CultureInfo.InvariantCulture);
                        double cap = double.Parse(element.Attributes["Cap"].Value, CultureInfo.InvariantCulture);
                        //запись в словарь
                        dicParametersByType.Add(param, new WireParameters(res, cap));
                    }
                    //запись в список
                    cables.Add(cableTypeName, new WireData(cableTypeName, paramName, dicParametersByType));
                }
            }
            catch (Exception ex) {
                throw new ApplicationException("Ошибка во время загрузки параметров кабелей: " + ex.Message);
            }
        }


    }
}
