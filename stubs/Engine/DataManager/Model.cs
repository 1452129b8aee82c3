// Stand-in for the engine platform's data model (DataManager): the model's interfaces, status and state
// vector.
using System;
using System.Globalization;
using Core.Common;
using DataManager.Events;

namespace DataManager
{
    /// <summary>
    /// Модель данных проекта и ее события.
    /// </summary>
    public interface IDataModel
    {
        /// <summary>
        /// Проект загружен и применен.
        /// </summary>
        event Action AfterLoadProject;

        event EventHandler<MultiDataEventArgs> NodesEdit;

        /// <summary>
        /// Пришли новые векторы состояния объектов.
        /// </summary>
        event EventHandler<StatesNodesChangeEventArgs> NodesStatesChanged;

        /// <summary>
        /// Модель получила новые данные (проект).
        /// </summary>
        event EventHandler<DataEvent> DataNew;

        event EventHandler<DataEvent> NodeLinksChanged;

        event EventHandler<DataNodesAddEvent> NodeAdd;

        DataModelStatus GetState();
    }

    /// <summary>
    /// Модель данных рабочего места.
    /// </summary>
    public interface IArmDataModel : IDataModel
    {
        /// <summary>
        /// Может ли программа этого вида работать с этой моделью.
        /// </summary>
        bool CanStart(ApplicationType applicationType);
    }

    /// <summary>
    /// Состояние модели данных.
    /// </summary>
    public enum DataModelStatus
    {
        Loaded = 1
    }

    /// <summary>
    /// Вектор состояния объекта, присланный сервером: байты состояния в шестнадцатеричной записи.
    /// </summary>
    public class BaseStateVector
    {
        public Guid NodeGuid { get; set; }

        public string HEXData { get; set; }

        public DateTime StateDateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Узел, через который пришло состояние (ретранслятор); Guid.Empty - напрямую.
        /// </summary>
        public Guid ParentPP { get; set; }

        /// <summary>
        /// Байты из шестнадцатеричной записи ("0A1B..."; пробелы допускаются).
        /// </summary>
        public static byte[] GetHexData(string hex)
        {
            hex = (hex ?? string.Empty).Replace(" ", string.Empty);
            var data = new byte[hex.Length / 2];
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            }

            return data;
        }
    }
}
