namespace MSL240Calc.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан средством StronglyTypedResourceBuilder
    // класс через такие средства, как ResGen или Visual Studio.
    // Для добавления или удаления члена отредактируйте файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой VS-проект.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MSL240Calc.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на О программе.
        /// </summary>
        public static string aboutTabHeader {
            get {
                return ResourceManager.GetString("aboutTabHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        public static System.Drawing.Icon bsl240 {
            get {
                object obj = ResourceManager.GetObject("bsl240", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        public static System.Drawing.Icon BSL240CALCul {
            get {
                object obj = ResourceManager.GetObject("BSL240CALCul", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
        /// &lt;CATALOG&gt;
        ///	&lt;Device Code=&quot;1&quot; Name=&quot;БСЛ-240-А&quot; Current=&quot;10&quot; Capacitance=&quot;0&quot; Resistance=&quot;0&quot; AddressUse=&quot;1&quot; AlarmLimited=&quot;false&quot;&gt;
        ///		&lt;Param Light=&quot;Зеленый&quot; AlarmedCurrent=&quot;105&quot;/&gt;
        ///		&lt;Param Light=&quot;Красный&quot; AlarmedCurrent=&quot;160&quot;/&gt;
        ///		&lt;Param Light=&quot;Белый&quot; AlarmedCurrent=&quot;139&quot;/&gt;
        ///		&lt;Param Light=&quot;Все&quot; AlarmedCurrent=&quot;204&quot;/&gt;
        ///	&lt;/Device&gt;
        ///	&lt;Device Code=&quot;2&quot; Name=&quot;БСЛ-320.1%-240&quot; Curre [остаток строки не уместился]&quot;;.
        /// </summary>
        public static string BslDevices {
            get {
                return ResourceManager.GetString("BslDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
        ///&lt;CATALOG&gt;
        ///	&lt;Device Code=&quot;1&quot; Name=&quot;BSL-240-A&quot; Current=&quot;10&quot; Capacitance=&quot;0&quot; Resistance=&quot;0&quot; AddressUse=&quot;1&quot; AlarmLimited=&quot;false&quot;&gt;
        ///		&lt;Param Light=&quot;Green&quot; AlarmedCurrent=&quot;105&quot;/&gt;
        ///		&lt;Param Light=&quot;Red&quot; AlarmedCurrent=&quot;160&quot;/&gt;
        ///		&lt;Param Light=&quot;White&quot; AlarmedCurrent=&quot;139&quot;/&gt;
        ///		&lt;Param Light=&quot;All&quot; AlarmedCurrent=&quot;204&quot;/&gt;
        ///	&lt;/Device&gt;
        ///	&lt;Device Code=&quot;2&quot; Name=&quot;BSL-320&quot; Current=&quot;10&quot; Capacitance=&quot;0&quot; Resistance=&quot;0&quot; AddressUse=&quot;1&quot; AlarmLimited=&quot;false&quot;&gt;
        ///		&lt;Param Light=&quot;All&quot; AlarmedCurrent= [остаток строки не уместился]&quot;;.
        /// </summary>
        public static string BslDevicesEN {
            get {
                return ResourceManager.GetString("BslDevicesEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
        /// &lt;CATALOG&gt;
        ///	&lt;Cable Name=&quot;МКЭШ 1x2x0.8&quot; ParamName=&quot;МКЭШ&quot;&gt;
        ///		&lt;Param Param=&quot;0.04&quot; Res=&quot;60&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.08&quot; Res=&quot;30&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.16&quot; Res=&quot;15&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.32&quot; Res=&quot;7.5&quot; Cap=&quot;210&quot;/&gt;
        ///	&lt;/Cable&gt;
        ///	&lt;Cable Name=&quot;МКЭШ 1x2x1.2&quot; ParamName=&quot;МКЭШ&quot;&gt;
        ///		&lt;Param Param=&quot;0.04&quot; Res=&quot;40&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.08&quot; Res=&quot;20&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.16&quot; Res=&quot;10&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.32&quot; Res=&quot;5&quot; Cap=&quot;210&quot;/&gt;
        ///	&lt;/Cable&gt;
        ///	&lt;Cable Name=&quot;МКЭШ 1x2x1.6&quot; ParamName=&quot;МКЭ [остаток строки не уместился]&quot;;.
        /// </summary>
        public static string Cables {
            get {
                return ResourceManager.GetString("Cables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
        /// &lt;CATALOG&gt;
        ///	&lt;Cable Name=&quot;MKESH 1x2x0.8&quot; ParamName=&quot;МКЭШ&quot;&gt;
        ///		&lt;Param Param=&quot;0.04&quot; Res=&quot;60&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.08&quot; Res=&quot;30&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.16&quot; Res=&quot;15&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.32&quot; Res=&quot;7.5&quot; Cap=&quot;210&quot;/&gt;
        ///	&lt;/Cable&gt;
        ///	&lt;Cable Name=&quot;MKESH 1x2x1.2&quot; ParamName=&quot;МКЭШ&quot;&gt;
        ///		&lt;Param Param=&quot;0.04&quot; Res=&quot;40&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.08&quot; Res=&quot;20&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.16&quot; Res=&quot;10&quot; Cap=&quot;210&quot;/&gt;
        ///		&lt;Param Param=&quot;0.32&quot; Res=&quot;5&quot; Cap=&quot;210&quot;/&gt;
        ///	&lt;/Cable&gt;
        ///	&lt;Cable Name=&quot;MKESH 1x2x1.6&quot; ParamName=&quot;МКЭШ&quot;&gt;
        ///		&lt;Param Param=&quot;0.04&quot; Re [остаток строки не уместился]&quot;;.
        /// </summary>
        public static string CablesEN {
            get {
                return ResourceManager.GetString("CablesEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расчет Loop Калькулятор.
        /// </summary>
        public static string MainLabel {
            get {
                return ResourceManager.GetString("MainLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Кабель.
        /// </summary>
        public static string TabCable {
            get {
                return ResourceManager.GetString("TabCable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Емкость, нФ/км.
        /// </summary>
        public static string TabCapacity {
            get {
                return ResourceManager.GetString("TabCapacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диаметр жилы.
        /// </summary>
        public static string TabConductorDiameter {
            get {
                return ResourceManager.GetString("TabConductorDiameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сопротивление жилы, Ом/км.
        /// </summary>
        public static string TabConductorResistance {
            get {
                return ResourceManager.GetString("TabConductorResistance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сечение жилы, кв.мм.
        /// </summary>
        public static string TabConductorSection {
            get {
                return ResourceManager.GetString("TabConductorSection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на в тревожном режиме.
        /// </summary>
        public static string TabDeviceInAlarm {
            get {
                return ResourceManager.GetString("TabDeviceInAlarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устройства.
        /// </summary>
        public static string TabDevices {
            get {
                return ResourceManager.GetString("TabDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на в тревожном режиме и в активном состоянии.
        /// </summary>
        public static string TabDevicesInAlarm {
            get {
                return ResourceManager.GetString("TabDevicesInAlarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на в тревожном режиме в сером корпусе.
        /// </summary>
        public static string TabDevicesInAlarmGrey {
            get {
                return ResourceManager.GetString("TabDevicesInAlarmGrey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на в тревожном режиме в индикаторном корпусе.
        /// </summary>
        public static string TabDevicesInAlarmInd {
            get {
                return ResourceManager.GetString("TabDevicesInAlarmInd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на в тревожном режиме с подключенным МС.
        /// </summary>
        public static string TabDevicesInAlarmSHs {
            get {
                return ResourceManager.GetString("TabDevicesInAlarmSHs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Калькулятор.
        /// </summary>
        public static string TabHeaderCalculator {
            get {
                return ResourceManager.GetString("TabHeaderCalculator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Длина, м.
        /// </summary>
        public static string TabLineLength {
            get {
                return ResourceManager.GetString("TabLineLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Минимальная.
        /// </summary>
        public static string TabMinimal {
            get {
                return ResourceManager.GetString("TabMinimal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры.
        /// </summary>
        public static string TabParamSystem {
            get {
                return ResourceManager.GetString("TabParamSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество, шт..
        /// </summary>
        public static string TabQuantity {
            get {
                return ResourceManager.GetString("TabQuantity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет.
        /// </summary>
        public static string TabReport {
            get {
                return ResourceManager.GetString("TabReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Результаты.
        /// </summary>
        public static string TabResults {
            get {
                return ResourceManager.GetString("TabResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Состав системы.
        /// </summary>
        public static string TabSystemComposition {
            get {
                return ResourceManager.GetString("TabSystemComposition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Световой указатель.
        /// </summary>
        public static string TabTabloStatus {
            get {
                return ResourceManager.GetString("TabTabloStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить.
        /// </summary>
        public static string TabToAdd {
            get {
                return ResourceManager.GetString("TabToAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить.
        /// </summary>
        public static string TabToClearSystem {
            get {
                return ResourceManager.GetString("TabToClearSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить.
        /// </summary>
        public static string TabToDelete {
            get {
                return ResourceManager.GetString("TabToDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Загрузить.
        /// </summary>
        public static string TabToLoadSystem {
            get {
                return ResourceManager.GetString("TabToLoadSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить.
        /// </summary>
        public static string TabToSaveSystem {
            get {
                return ResourceManager.GetString("TabToSaveSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Суммарный ток, А.
        /// </summary>
        public static string TabTotalCurrent {
            get {
                return ResourceManager.GetString("TabTotalCurrent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип кабеля.
        /// </summary>
        public static string TabTypeCable {
            get {
                return ResourceManager.GetString("TabTypeCable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Типовая.
        /// </summary>
        public static string TabTypical {
            get {
                return ResourceManager.GetString("TabTypical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Напряжение прибора, В.
        /// </summary>
        public static string TabVoltage {
            get {
                return ResourceManager.GetString("TabVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 2.0.1.0.
        /// </summary>
        public static string VersionHeader {
            get {
                return ResourceManager.GetString("VersionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предельный ток для всех источников: device.
        /// </summary>
        public static string WarningMaxAlarm {
            get {
                return ResourceManager.GetString("WarningMaxAlarm", resourceCulture);
            }
        }
    }
}
