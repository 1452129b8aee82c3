// Stand-in for the engine platform's plugin loader (Engine.PluginLoader): loads the plugin libraries from the
// Plugins folder beside the program.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.tree;
using log4net;

namespace Engine.PluginLoader
{
    /// <summary>
    /// Загрузчик модулей расширения: библиотеки *.dll папки Plugins добавляют свои виды объектов (классы данных,
    /// производные от CustomInfo, под своими именами), файлы *.png этой папки - значки.
    /// </summary>
    public static class PluginLoader
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public static IDictionary<string, byte[]> LoadPluginsFromFolder(DevFactory devFactory, EventParserFactory eventParserFactory)
        {
            var icons = new Dictionary<string, byte[]>();
            var folder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            if (!Directory.Exists(folder))
            {
                return icons;
            }

            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                var kinds = Assembly.LoadFrom(file).GetExportedTypes()
                    .Where(type => typeof(CustomInfo).IsAssignableFrom(type) && !type.IsAbstract);
                foreach (var kind in kinds)
                {
                    devFactory.Register(kind.Name, kind);
                }

                log.Info("Модуль расширения " + file);
            }

            foreach (var file in Directory.GetFiles(folder, "*.png"))
            {
                icons[Path.GetFileNameWithoutExtension(file)] = File.ReadAllBytes(file);
            }

            return icons;
        }
    }
}
