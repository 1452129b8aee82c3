// Stand-in for the engine platform's connection manager (Engine.BaseListenerManager): the program's link to
// the alarm server, the states of the server connection and of the segments it reports, and the hardware key.
using System;
using System.Collections.Generic;
using Core;
using Engine.Nature;

namespace Engine
{
    /// <summary>
    /// Связь с сервером системы.
    /// </summary>
    public abstract class BaseListenerManager
    {
        /// <summary>
        /// Изменилось состояние сегмента.
        /// </summary>
        public event Action<Guid, SegmentState> ChangeSegmentState;

        /// <summary>
        /// Изменилось соединение с сервером.
        /// </summary>
        public event Action ChangeSystemState;

        /// <summary>
        /// Состояние электронного ключа.
        /// </summary>
        public abstract PandaStates GetBeastState();

        /// <summary>
        /// Сегменты, о которых сообщил сервер (только запущенные, если <paramref name="onlyStarted"/>).
        /// </summary>
        public abstract ICollection<Guid> GetSystemConnectionState(bool onlyStarted);

        /// <summary>
        /// Есть ли соединение с сервером.
        /// </summary>
        public abstract bool GetSystemServerConnection();

        /// <summary>
        /// Последнее состояние сегмента; null, если сервер о нем не сообщал.
        /// </summary>
        public abstract SegmentState GetSegmentState(Guid segmentGuid);

        /// <summary>
        /// Разбирает байты состояния объекта: [0] флаги (бит 0 - неисправность, 1 - разряд основного питания,
        /// 2 - разряд резервного, 3 - вскрытие), [1] температура (°C со знаком), [2..5] аналоговые каналы 1-4.
        /// null, если байтов меньше шести.
        /// </summary>
        public static StateVector CreateStateVector(Guid nodeGuid, BaseMessage message)
        {
            var data = message.Data;
            if (data == null || data.Length < 6)
            {
                return null;
            }

            return new StateVector
            {
                NodeGuid = nodeGuid,
                Flags = data[0],
                Temperature = (sbyte)data[1],
                Analog1 = data[2],
                Analog2 = data[3],
                Analog3 = data[4],
                Analog4 = data[5]
            };
        }

        protected void OnChangeSegmentState(Guid segmentGuid, SegmentState state)
        {
            ChangeSegmentState?.Invoke(segmentGuid, state);
        }

        protected void OnChangeSystemState()
        {
            ChangeSystemState?.Invoke();
        }

        /// <summary>
        /// Отправляет строку серверу; false, если соединения нет.
        /// </summary>
        internal abstract bool Send(string line);
    }

    /// <summary>
    /// Состояние сегмента, присланное сервером.
    /// </summary>
    public class SegmentState
    {
        public bool IsStarted { get; set; }

        public bool ConnectionError { get; set; }

        public bool ConnectionWarning { get; set; }

        public bool HardwareServerError { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Разобранный вектор состояния объекта.
    /// </summary>
    public class StateVector
    {
        internal Guid NodeGuid { get; set; }

        public DateTime StateDateTime { get; set; }

        internal byte Flags { get; set; }

        internal int Temperature { get; set; }

        public int Analog1 { get; set; }

        public int Analog2 { get; set; }

        public int Analog3 { get; set; }

        public int Analog4 { get; set; }
    }
}
