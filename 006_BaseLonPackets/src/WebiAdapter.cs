using System;
using System.Collections.Generic;
using System.Linq;
using BaseAdapter.Exceptions;
using BaseLonPackets.Packets;
using Core;
using Core.Adapters;
using HidUtils;

namespace BaseLonPackets
{
    /// <summary>
    /// The WEBI adapter (Ethernet, USB or the cloud relay), opened by its name or URI, e.g.
    /// lon://password@127.0.0.1:port/ (see AdapterUrlConverter). Its port is a TransportPort over
    /// the channel 002 builds for that name.
    /// </summary>
    public class WebiAdapter : BaseComWebiAdapter, IRealAdapterForTunnel
    {
        private readonly AdapterDescription description = new AdapterDescription();

        public override AdapterDescription Description => description;

        /// <summary>
        /// The USB HID devices, by the names an old-style open takes.
        /// </summary>
        public override List<string> EnumDevice()
        {
            try
            {
                return UsbAdapterUtils.Devices.GetHidDevices().Select(d => d.DevicePath).ToList();
            }
            catch (Exception e)
            {
                Log.Error("EnumDevice", e);
                return new List<string>();
            }
        }

        public override void Open(string name)
        {
            CreatePort(name);
            Opening();
        }

        public override void OpenWithAddress(string name, IAddres addres, byte[] key)
        {
            CreatePort(name);
            addres.SetCryptoKey(key);
            OpeningWithAddress(addres);
        }

        private void CreatePort(string name)
        {
            port?.Close();
            openName = name;
            portName = name;
            port = new TransportPort(name, description);
        }

        protected override bool CheckAdapterType(byte[] array)
        {
            return array != null && array.Length == 2 && array[0] == (byte)AdapterTypesEnum.Webi;
        }

        public override AdapterTypesEnum GetAdapterType()
        {
            return AdapterTypesEnum.Webi;
        }

        public override void CancelIo()
        {
            (port as TransportPort)?.CancelIo();
        }

        /// <summary>
        /// Sends a tunnelled packet to the device it starts at (address), in that device's domain.
        /// </summary>
        public BaseMessage SetTunnelCommand(IAddres address, TunnelSetCommand packet)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return null;
            }
            return SendQueryAndGetReply(packet, out var reply) ? new Message(reply) : null;
        }
    }
}
