// Stand-in for the engine platform's analog value utilities (Engine.AnalogValues): the radio devices with
// analog channels in the configuration tree, and the columns of their analog value table read from a state
// vector (BaseListenerManager.CreateStateVector gives its layout).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Core.Managment;
using Core.tree;
using Engine.Managment;
using Engine.Utils.TextGenerators;

namespace Engine.AnalogValues
{
    /// <summary>
    /// Столбцы таблицы аналоговых величин.
    /// </summary>
    public enum AnalogValueColumnEnum
    {
        Parent,
        Fault,
        OP,
        RP,
        DV,
        Temp
    }

    /// <summary>
    /// Значение столбца и цвет его фона.
    /// </summary>
    public class AnalogValueCell
    {
        public string Value { get; set; }

        public Color BackColor { get; set; }
    }

    /// <summary>
    /// Значение аналогового канала и строка формата для его показа.
    /// </summary>
    public class AnalogValueData
    {
        public string FormatValue { get; set; }

        public object Value { get; set; }
    }

    public static class Utils
    {
        /// <summary>
        /// Значение канала "нет измерения": показывается прежнее значение.
        /// </summary>
        private const int noMeasurement = 0xFF;

        /// <summary>
        /// Радиорасширители (все или перечисленные) и радиоустройства под каждым.
        /// </summary>
        public static IDictionary<CustomTreeNode, List<CustomTreeNode>> GetAllAnalogDevices(ICollection<Guid> rrGuids)
        {
            var dc = ApplicationManager.Instance.GetDataController();
            return dc.GetAllNodes().OfType<StreletcProRRITreeNode>()
                .Where(rr => rrGuids == null || rrGuids.Contains(rr.Guid))
                .ToDictionary(rr => (CustomTreeNode)rr, rr => rr.Children.OfType<StreletcProChildTreeNode>().Cast<CustomTreeNode>().ToList());
        }

        /// <summary>
        /// Узел, по которому ведется строка датчика (сам датчик), и номер его раздела.
        /// </summary>
        public static CustomTreeNode GetSensorNode(CustomTreeNode sensorNode, out int partitionNumber)
        {
            partitionNumber = (sensorNode.Info as DeviceCustomInfo)?.PartitionNumber ?? 0;
            return sensorNode;
        }

        /// <summary>
        /// Раздел сегмента устройства с этим номером.
        /// </summary>
        public static CustomTreeNode GetPartition(CustomTreeNode device, int partitionNumber)
        {
            return ApplicationManager.Instance.GetDataController().GetPartitionByPartitionNumber(device.SegmentGuid, partitionNumber);
        }

        /// <summary>
        /// Вид аналогового канала <paramref name="number"/> (1-4); <paramref name="notUsed"/>, если канал не используется.
        /// </summary>
        public static string GetAnalogValueType(CustomInfo info, int number, string notUsed)
        {
            var types = ((info as BaseStreletcProInfo)?.AnalogTypes ?? string.Empty).Split(';');
            return number <= types.Length && !string.IsNullOrEmpty(types[number - 1]) ? types[number - 1] : notUsed;
        }

        /// <summary>
        /// Ретранслятор, неисправность, основное и резервное питание, вскрытие и температура по вектору состояния.
        /// </summary>
        public static IDictionary<AnalogValueColumnEnum, AnalogValueCell> GetBasicAnalogValues(CustomTreeNode node, StateVector state, Guid parentPP)
        {
            var parent = ApplicationManager.Instance.GetDataController().GetNode(null, parentPP);
            return new Dictionary<AnalogValueColumnEnum, AnalogValueCell>
            {
                { AnalogValueColumnEnum.Parent, new AnalogValueCell { Value = TextDecorator.Run(parent) } },
                { AnalogValueColumnEnum.Fault, Flag(state, 1, "Неисправен", "Исправен") },
                { AnalogValueColumnEnum.OP, Flag(state, 2, "Разряд", "Норма") },
                { AnalogValueColumnEnum.RP, Flag(state, 4, "Разряд", "Норма") },
                { AnalogValueColumnEnum.DV, Flag(state, 8, "Открыт", "Закрыт") },
                { AnalogValueColumnEnum.Temp, new AnalogValueCell { Value = state.Temperature.ToString("+0;-0;0") } }
            };
        }

        public static AnalogValueData GetAnalogValueData1(CustomInfo info, StateVector state, string rowKey, ConcurrentDictionary<string, byte> oldValues)
        {
            return Measured(state.Analog1, rowKey, oldValues, value => (byte)value, value => value);
        }

        public static AnalogValueData GetAnalogValueData2(CustomInfo info, StateVector state, string rowKey, ConcurrentDictionary<string, byte> oldValues)
        {
            return Measured(state.Analog2, rowKey, oldValues, value => (byte)value, value => value);
        }

        public static AnalogValueData GetAnalogValueData3(CustomInfo info, StateVector state, string rowKey, ConcurrentDictionary<string, object> oldValues)
        {
            return Measured(state.Analog3, rowKey, oldValues, value => value, value => (int)value);
        }

        public static AnalogValueData GetAnalogValueData4(CustomInfo info, StateVector state)
        {
            return new AnalogValueData { FormatValue = "{0}", Value = state.Analog4 };
        }

        private static AnalogValueCell Flag(StateVector state, int bit, string set, string clear)
        {
            var isSet = (state.Flags & bit) != 0;
            return new AnalogValueCell
            {
                Value = isSet ? set : clear,
                BackColor = isSet ? ManagmentUtils.GetBrushByConditions(ManagmentItemCondition.NotReady) : Color.Empty
            };
        }

        /// <summary>
        /// Значение канала; при "нет измерения" - прежнее значение строки, если оно было.
        /// </summary>
        private static AnalogValueData Measured<T>(int value, string rowKey, ConcurrentDictionary<string, T> oldValues, Func<int, T> store, Func<T, int> read)
        {
            if (value == noMeasurement && oldValues.TryGetValue(rowKey, out var old))
            {
                value = read(old);
            }
            else
            {
                oldValues[rowKey] = store(value);
            }

            return new AnalogValueData { FormatValue = "{0}", Value = value };
        }
    }
}
