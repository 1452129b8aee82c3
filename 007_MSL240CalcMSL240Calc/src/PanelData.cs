/*
 * Immutable panel settings that LineCalculate uses and that are round-tripped through XML.
 * WriteDataToXML stores every property as a string attribute of a PanelData element, and
 * LoadDataFromXML reads the same attribute names back into a new instance, so a property added or
 * renamed must be changed in both.
 */
using System.Xml;
namespace MSL240Calc.MSL240Calc
{
    class PanelData
    {
        public const string XML_NAME = "PanelData";

        /// <summary>
        /// The argument order is minAdapt, minFixed, then volt, which differs from both the
        /// property order and the XML order; callers must match it positionally.
        /// </summary>
        public PanelData(string name, 
            int minAdapt, 
            int minFixed, 
            int volt,
            int maxNumOfSensorsInAlarm, 
            int maxCurrent,
            bool isAdaptive,
            int answWinCurrThreshold,
            int answWinMaxVoltDrop,
            int addrNumberMax)
        {
            Name = name;
            Voltage = volt;
            MaxNumOfSensorsInAlarm = maxNumOfSensorsInAlarm;
            MaxCurrentMa = maxCurrent;
            IsAdaptive = isAdaptive;
            MinAdapt = minAdapt;
            MinFixed = minFixed;
            AnswWinCurrThreshold = answWinCurrThreshold;
            AnswWinMaxVoltDrop = answWinMaxVoltDrop;
            AddressNumberMax = addrNumberMax;
        }

        public string Name { get; }
        public int Voltage { get; }
        public int MaxNumOfSensorsInAlarm { get; }
        public int MaxCurrentMa { get; }
        public bool IsAdaptive { get; }
        public int MinFixed { get; }
        public int MinAdapt { get; }
        public int AnswWinCurrThreshold { get; }
        public int AnswWinMaxVoltDrop { get; }
        public int AddressNumberMax { get; }

        /// <summary>
        /// Appends under the document's first child, so a root must already exist; IsAdaptive is
        /// written as True or False, which bool.Parse reads back.
        /// </summary>
        public void WriteDataToXML(ref XmlDocument doc)
        {
            XmlElement el = doc.CreateElement(PanelData.XML_NAME);

            el.SetAttribute("Name", Name);
            el.SetAttribute("Voltage", Voltage.ToString());
            el.SetAttribute("MaxNumOfSensorsInAlarm", MaxNumOfSensorsInAlarm.ToString());
            el.SetAttribute("MaxCurrentMa", MaxCurrentMa.ToString());
            el.SetAttribute("IsAdaptive", IsAdaptive.ToString());
            el.SetAttribute("MinFixed", MinFixed.ToString());
            el.SetAttribute("MinAdapt", MinAdapt.ToString());
            el.SetAttribute("AnswWinCurrThreshold", AnswWinCurrThreshold.ToString());
            el.SetAttribute("AnswWinMaxVoltDrop", AnswWinMaxVoltDrop.ToString());
            el.SetAttribute("AddressNumberMax", AddressNumberMax.ToString());

            doc.ChildNodes[0].AppendChild(el);
        }

        /// <summary>
        /// Every attribute is required: a missing one throws NullReferenceException and a malformed
        /// number throws FormatException, and neither is wrapped here. Numbers parse with the
        /// thread culture.
        /// </summary>
        static public PanelData LoadDataFromXML(XmlNode el)
        {
            string name = el.Attributes["Name"].Value;
            int volt = int.Parse(el.Attributes["Voltage"].Value);
            int maxNumOfSensorsInAlarm = int.Parse(el.Attributes["MaxNumOfSensorsInAlarm"].Value);
            int maxCurrent = int.Parse(el.Attributes["MaxCurrentMa"].Value);
            bool isAdaptive = bool.Parse(el.Attributes["IsAdaptive"].Value);
            int minFixed = int.Parse(el.Attributes["MinFixed"].Value);
            int minAdapt = int.Parse(el.Attributes["MinAdapt"].Value);
            int answWinCurrThreshold = int.Parse(el.Attributes["AnswWinCurrThreshold"].Value);
            int answWinMaxVoltDrop = int.Parse(el.Attributes["AnswWinMaxVoltDrop"].Value);
            int addrNumberMax = int.Parse(el.Attributes["AddressNumberMax"].Value);

            // Values are passed in the constructor's order, so minAdapt comes before minFixed here
            // even though they are read in the opposite order.
            return new PanelData(name, minAdapt, minFixed, volt, maxNumOfSensorsInAlarm, maxCurrent, isAdaptive, answWinCurrThreshold, answWinMaxVoltDrop, addrNumberMax);
        }
    }
}
