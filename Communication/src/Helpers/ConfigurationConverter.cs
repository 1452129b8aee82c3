/*
 * Writes a Configuration as a JSON object of HostName, DatabasePath and its XML, and rebuilds it
 * from those three values through Configuration.FromXml.
 */
using System;
using ConfigurationBackup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Communication.Common.Helpers
{
    /// <summary>
    /// Carries a Configuration as its host, database path and the XML of its plans.
    /// </summary>
    public class ConfigurationConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Configuration);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var config = (Configuration)value;
            // The plans travel as XML text in the Xml property, not as JSON members.
            new JObject
            {
                ["HostName"] = config.HostName,
                ["DatabasePath"] = config.DatabasePath,
                ["Xml"] = config.ToXml()
            }.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null reads as a null Configuration without loading an object.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var data = JObject.Load(reader);
            return Configuration.FromXml((string)data["HostName"], (string)data["DatabasePath"], (string)data["Xml"]);
        }
    }
}
