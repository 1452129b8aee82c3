using System.IO;

using Core;
using Core.Commands.Adapters;
using Core.Utils;
using log4net;
using System.Reflection;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Посылка набора байт в выбраный адрес или широковещательный.
    /// </summary>
    public class TunnelSetCommand : SetCommand
    {
        private readonly BaseCommand innerCommand;

        private static int TransitCommandMmpiMinimumLength { get { return 7; } }

        
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Создает новую команду записи
        /// </summary>
        /// <param name="targetAddress">Адрес получателя</param>
        /// <param name="startPointMmpiAddress">
        /// Адрес устройства, непосредственно с которым общается хост.
        /// В случае шлюза МАС/МПИ равен адресу шлюза, и должен использоваться для адресации посылки.
        /// </param>
        /// <param name="endPointMmpiAddress">
        /// Адрес устройства МПИ, которое должно исполнить команду.
        /// В случае шлюза МАС/МПИ все команды несет собой адрес шлюза, поэтому адреса совпадают. 
        /// В случае блока отладки адреса различаются.
        /// </param>
        /// <param name="innerCommand">Команда, которая вкладывается в команду через туннель</param>
        /// <param name="authMode">Признак команды из режима программирования</param>
        public TunnelSetCommand(
            IAddres targetAddress, 
            IAddres startPointMmpiAddress, 
            IAddres endPointMmpiAddress, 
            BaseCommand innerCommand, 
            bool authMode)
            : base(
                startPointMmpiAddress, 
                31, 
                CreateMmpiCommandBody(innerCommand, targetAddress, endPointMmpiAddress), 
                authMode)
        {
            this.innerCommand = innerCommand;
        }

        /// <summary>
        /// Проверка ответного пакета.
        /// </summary>
        /// <returns>Возвращает true, если ответный пакет является "своим". </returns>
        public override bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length == 0 || (reply.Length == 1 && reply[0] == 16))
                return false;

            // The check applies only to code 31 with a command of at least 7 bytes, because
            // command[6] is taken as the inner message code.
            if (reply.Length >= 2 && (reply[0] & SuccessMask) != 0 && 
                cmd == 31 &&
                command?.Length >= TransitCommandMmpiMinimumLength)
                
                if (MessageCodeRange.Includes(command[6], reply[1]))    
                    return true;
                else if (reply[1] == command[6])
                {
                    if (ReturnedAddressMatchesRequested(reply))
                    {
                        return CheckInner(reply);
                    }
                }
            return false;
        }

        /// <summary>
        /// Only subnet/node targets are compared against the reply's segment in byte 3 and node in
        /// byte 4; a reply too short to hold them does not match. Other address kinds always match.
        /// </summary>
        private bool ReturnedAddressMatchesRequested(byte[] reply)
        {
            if (typeAddres == AddresType.SubnetNode && Addres != null)
            {
                if (reply.Length < 5 || reply[3] != Addres.SegmentAddres || reply[4] != Addres.NodeAddres)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The inner packet decides about the reply only when it can judge replies. Otherwise any
        /// reply that passed the outer checks is accepted.
        /// </summary>
        private bool CheckInner(byte[] reply)
        {
            if (innerCommand is IRequest reqInnerCommand)
            {
                bool innerCommandResult = reqInnerCommand.IsReply(reply);
                if (log.IsDebugEnabled)
                    log.DebugFormat("TUN: IsReply {0} для вложенного пакета {1}",
                        innerCommandResult ? "успех" : "неуспех",
                        Arrays.ArrayToString(innerCommand.GetRawData()));
                return innerCommandResult;
            }
            else
                return true;
        }

        /// <summary>
        /// Создает тело сетевой команды
        /// </summary>
        /// <param name="packet">Команда, вложенная в сетевую</param>
        /// <param name="target">Адрес устройства-получателя внутренней команды</param>
        /// <param name="endPointMmpiAddress">
        /// Адрес устройства МПИ, которое должно исполнить команду.
        /// В случае шлюза МАС/МПИ все команды несет собой адрес шлюза, поэтому адреса совпадают. 
        /// В случае блока отладки адреса различаются.
        /// </param>
        /// <returns></returns>
        private static byte[] CreateMmpiCommandBody(BaseCommand packet, IAddres target, IAddres endPointMmpiAddress)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(endPointMmpiAddress.SegmentAddres);
                    byte node;
                    // The status request is always tunnelled to node 1. Other packets go to the
                    // target's node, or to the end point's node when there is no target.
                    if (packet is RetrieveStatus)
                        node = 1;
                    else
                        node = target?.NodeAddres ?? endPointMmpiAddress.NodeAddres;
                    writer.Write(node);
                    writer.Write(packet.GetRawData());

                    writer.Flush();
                    return ms.ToArray();
                }
            }
        }
    }
}
