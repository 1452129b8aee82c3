/*
 * Stores the numbers from one line calculation by ParamNames key and formats them for the result
 * view, a text dump and XML export. Calculate fills it through WriteParam; the getters and
 * GetParam read it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace MSL240Calc.MSL240Calc
{
    public class CalculateResult
    {
        private const string XML_NAME = "RESULT";

        private readonly Dictionary<ParamNames, double> CalculatedParams;

        public CalculateResult()
        {
            // The three displayed values start as NaN, so before Calculate writes them their
            // getters return an empty string and GetParam does not throw.
            CalculatedParams = new Dictionary<ParamNames, double> {
                {ParamNames.LengthMaxStandartCase, Double.NaN },
                {ParamNames.LengthMaxWorstCase, Double.NaN },
                {ParamNames.CurrentTotal, Double.NaN },
            };
        }

        public string GetLengthTypical {
            get
            {
                double value = CalculatedParams[ParamNames.LengthMaxStandartCase];
                if (!Double.IsNaN(value)) return Math.Round(value, 2).ToString() + " ";
                else return string.Empty;
            }
        }
        public string GetLengthMinimal
        {
            get
            {
                double value = CalculatedParams[ParamNames.LengthMaxWorstCase];
                if (!Double.IsNaN(value)) return Math.Round(value, 2).ToString() + " ";
                else return string.Empty;
            }
        }
        public string GetCurrentTotal
        {
            get
            {
                double value = CalculatedParams[ParamNames.CurrentTotal];
                // The stored total is divided by 1000 before rounding to two places, e.g. 2500
                // gives "2.5 " in the current culture's number format.
                if (!Double.IsNaN(value)) return Math.Round( value / 1000, 2).ToString() + " ";
                else return string.Empty;
            }
        }

        public void WriteParam(ParamNames name, double value)
        {
            if (CalculatedParams.ContainsKey(name))
            {
                CalculatedParams[name] = value;
            }
            else
            {
                CalculatedParams.Add(name, value);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key that was never written.
        /// </summary>
        public double GetParam(ParamNames name)
        {
            return CalculatedParams[name];
        }


        /// <summary>
        /// Declared with new rather than override, so it runs only through a CalculateResult-typed
        /// reference; a call through object gets object.ToString.
        /// </summary>
        new public string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<ParamNames, double> item in CalculatedParams)
            {
                sb.Append(item.Key);
                sb.Append(" ");
                sb.Append(item.Value);
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends a RESULT element to the document's first child, so the caller must have created
        /// a root node first; each entry becomes an element named after its key, with its value
        /// rounded to two places.
        /// </summary>
        public void WriteDataToXML(ref XmlDocument doc)
        {
            XmlElement el = doc.CreateElement(CalculateResult.XML_NAME);

            foreach (KeyValuePair<ParamNames, double> item in CalculatedParams)
            {
                XmlElement value = doc.CreateElement(item.Key.ToString());
                value.SetAttribute("value", Math.Round(item.Value, 2).ToString());
                el.AppendChild(value);
            }
            doc.ChildNodes[0].AppendChild(el);

        }

    }
}
