using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MSL240Calc.MSL240Calc
{
    /// <summary>
    /// Класс описывает параметры кабеля.
    /// </summary>
    internal class WireData
    {
        public const string XML_NAME = "Cable_parameters";
        private readonly Dictionary<string, WireParameters> ParametersSet;

        public WireData(string name, string parameterName, Dictionary<string, WireParameters> parametersSet)
        {
            Name = name;
            ParameterName = parameterName;
            ParametersSet = parametersSet;
            // The parameter name "_" marks a cable group whose resistance and capacitance the user
            // may edit.
            if (parameterName == "_")
                IsCableDataManual = true;
        }

        /// <summary>
        /// Имя группы кабелей
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Тип параметра. Например сечение мм
        /// </summary>
        public string ParameterName { get; }

        /// <summary>
        /// If this parameter are TRUE so, we can change it manually.
        /// </summary>
        public bool IsCableDataManual { get; }

        /// <summary>
        /// Выдать список доступных для описания параметров
        /// </summary>
        /// <returns>Массив строк, содержащий параметры кабеля</returns>
        public string[] GetParametersList() => ParametersSet.Keys.ToArray();

        /// <summary>
        /// Выдать параметры линии по сечению жилы
        /// </summary>
        /// <param name="param">Текстовое значение сечения</param>
        /// <returns>Параметры линии</returns>
        public WireParameters GetWireParameter(string param) => ParametersSet[param];

        /// <summary>
        /// Сохранить данные в формате XML
        /// </summary>
        /// <param name="doc">XML документ, в который будут сохранены данныые</param>
        /// <param name="param">Сечение жилы списка, который необходимо сохранить.</param>
        public void WriteDataToXML(XmlDocument doc, string param)
        {
            XmlElement el = doc.CreateElement(XML_NAME);
            el.SetAttribute("Name", Name);
            el.SetAttribute("Parameter", param);
            // The values are written with the current culture's number format.
            el.SetAttribute("Resistance", ParametersSet[param].Resistance.ToString());
            el.SetAttribute("Capacitance", ParametersSet[param].Capacitance.ToString());
            // The element is appended under the document root, so the root must already exist.
            doc.ChildNodes[0].AppendChild(el);
        }
        /// <summary>
        /// Загрузить данные из узла XML
        /// </summary>
        /// <param name="node">XML-узел "Cable_parameters"</param>
        /// <param name="cableType">Тип кабеля, который требуется в параметрах</param>
        /// <param name="param">Сечение кабеля, которое требуется в параметрах</param>
        public static void LoadDataFromXML(XmlNode node, out string cableType, out string param)
        {
            // Only the names are read back. The saved resistance and capacitance are not restored,
            // and a missing attribute throws.
            cableType = node.Attributes["Name"].Value;
            param = node.Attributes["Parameter"].Value;
        }
    }
}
