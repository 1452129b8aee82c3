// Part of the engine platform stand-in: reads the text that the stand-in is given (attributes of a project
// file, lines from the alarm server) into the properties of the engine's objects, by property name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Core.IndicatedItems;

namespace Engine
{
    /// <summary>
    /// Заполнение свойств объектов из текста "Имя=значение" (значения в инвариантной записи: 12, 1.5, true,
    /// 2024-05-01T10:00:00, имена перечислений через запятую, Guid; коллекции объектов и Guid'ов - Guid'ы через ";").
    /// </summary>
    internal static class Fields
    {
        private static readonly Regex field = new Regex("(?<name>\\w+)=(\"(?<value>[^\"]*)\"|(?<value>\\S*))");

        /// <summary>
        /// Разбирает строку "вид Имя=значение Имя=\"значение с пробелами\" ...": возвращает вид и поля.
        /// </summary>
        internal static string Parse(string line, out Dictionary<string, string> fields)
        {
            line = line.Trim();
            var kindEnd = line.IndexOf(' ');
            var kind = kindEnd < 0 ? line : line.Substring(0, kindEnd);

            fields = new Dictionary<string, string>();
            if (kindEnd >= 0)
            {
                foreach (Match match in field.Matches(line.Substring(kindEnd)))
                {
                    fields[match.Groups["name"].Value] = match.Groups["value"].Value;
                }
            }

            return kind;
        }

        /// <summary>
        /// Задает свойство <paramref name="name"/> объекта; false, если такого свойства нет.
        /// </summary>
        internal static bool TrySet(object target, string name, string value)
        {
            var property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var collection = property?.GetValue(target);
            if (collection is ICollection<IndicatedItem> || collection is ICollection<Guid>)
            {
                foreach (var guid in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse))
                {
                    (collection as ICollection<Guid>)?.Add(guid);
                    (collection as ICollection<IndicatedItem>)?.Add(new IndicatedItem(guid));
                }

                return true;
            }

            if (property == null || !property.CanWrite)
            {
                return false;
            }

            property.SetValue(target, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
            return true;
        }

        /// <summary>
        /// Guid'ы коллекции объектов (IndicatedItem) или Guid'ов через ";"; null, если это не такая коллекция или она пуста.
        /// </summary>
        internal static string JoinGuids(object value)
        {
            var guids = (value as IEnumerable<IndicatedItem>)?.Select(item => item.Guid) ?? value as IEnumerable<Guid>;
            return guids != null && guids.Any() ? string.Join(";", guids) : null;
        }

        /// <summary>
        /// Задает объекту все поля; поле, которого у объекта нет, - ошибка формата.
        /// </summary>
        internal static T Fill<T>(T target, IDictionary<string, string> fields)
        {
            foreach (var pair in fields)
            {
                if (!TrySet(target, pair.Key, pair.Value))
                {
                    throw new FormatException($"У {typeof(T).Name} нет поля {pair.Key}");
                }
            }

            return target;
        }
    }
}
