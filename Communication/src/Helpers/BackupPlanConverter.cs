/*
 * Turns a BackupPlan into a JSON string holding its XML element and back again, for the serializer
 * MessageStream uses.
 */
using System;
using System.Xml;
using ConfigurationBackup.CommonBackup;
using Newtonsoft.Json;

namespace Communication.Common.Helpers
{
    /// <summary>
    /// Carries a BackupPlan as its own "backup" XML element, the form config.conf keeps it in.
    /// </summary>
    public class BackupPlanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(BackupPlan);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var document = new XmlDocument();
            // The plan saves itself by appending to a parent node. A temporary projects root is
            // therefore made, and only its first child, the plan's own element, is written.
            var root = document.AppendChild(document.CreateElement("projects"));
            ((BackupPlan)value).SaveToXml(document, root);
            writer.WriteValue(root.FirstChild.OuterXml);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var document = new XmlDocument();
            // The string is parsed as a whole document whose root is the plan's element.
            document.LoadXml((string)reader.Value);
            return new BackupPlan(document.DocumentElement);
        }
    }
}
