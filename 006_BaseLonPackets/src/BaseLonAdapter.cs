/*
 * Implements the shared logic of a LON adapter that reaches remote nodes over a port, while raw
 * I/O, device enumeration and opening are left to subclasses. Most node operations first call
 * CheckDomain, which brings the adapter's own domain slot 0 and key into line with the target.
 * They then send a packet command through SendQueryAndGetReply or a one-way write. The shared
 * state is Addres, the three cached key forms Key, KeyLon and KeyS2, and IsCryptoEnable, which
 * GetCryptoMode and SetAdapterMode refresh from config byte 24. KeyLon must be allocated before
 * SetKey or UpdateDomain(int, …) write into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Timers;
using BaseAdapter.Address;
using BaseAdapter.Crypto;
using BaseAdapter.Exceptions;
using BaseLonPackets.Packets;
using Core;
using Core.Adapters;
using Core.Utils;
using log4net;
using Localization;
using Timer = System.Timers.Timer;

namespace BaseLonPackets
{
    public abstract class BaseLonAdapter : IAdapter, IDisposable
    {
        #region лицо
        protected readonly object lockObj = new object();
        protected volatile bool stop;

        /// <summary>
        /// Seeded from the low 32 bits of the current tick count. GetAdapterNid draws its 500–1499
        /// ms retry pauses from it.
        /// </summary>
        protected readonly Random rnd = new Random((int)DateTime.Now.Ticks);
        protected Timer timer;
        protected const int defaultInterval = 100;

        /// <summary>
        /// Cached encryption mode of the adapter, assigned only by GetCryptoMode and
        /// SetAdapterMode. It is passed into most remote command constructors and compared in
        /// CheckDomain.
        /// </summary>
        protected bool IsCryptoEnable;
        /// <summary>
        /// Returned unchanged by GetInterfaceName.
        /// </summary>
        protected string portName;

        #endregion

        public abstract void Dispose();

        public abstract List<string> EnumDevice();

        public abstract IntPtr GetHPort();

        public abstract bool IsOpen();

        public abstract void Open(string name);

        public abstract void OpenWithAddress(string name, IAddres addres, byte[] key);

        public abstract void Close();

        public abstract void ForceClose();

        public abstract int GetRevision(int revision);

        public abstract void SetDelegate(FindDeviceDelegate findDelegate);

        public abstract bool Subscribe();

        public abstract void DeleteDelegate(FindDeviceDelegate findDelegate);

        public abstract bool Unsubscribe();

        public abstract int GetVersion();

        public abstract bool Reset(IAddres addres);

        public abstract bool Write(IAddres addres, byte[] data, int size, int offset, AdapterMemoryOperations operation);

        public abstract BaseMessage Read(IAddres addres, int size, int offset, AdapterMemoryOperations operation);

        public abstract BaseMessage SetCommand(IAddres addres, int command, byte[] data, int size);

        public abstract bool OpeningCaseBEV();

        protected abstract bool GetPortEncryptionMode();

        /// <summary>
        /// The timeout is in milliseconds; callers here pass 500 or 300 and treat false as a failed
        /// write.
        /// </summary>
        protected abstract bool WriteToPort(byte[] array, int timeOut);

        protected abstract bool WriteToPortWithoutRepeat(byte[] array);

        protected abstract byte[] ReadFromPort(byte[] array);

        protected abstract byte[] ReadFromPort();

        /// <summary>
        /// Remote operations route through this. On true the reply array is handed to the command
        /// or to Message for parsing. On false callers return null or false, or throw.
        /// </summary>
        protected abstract bool SendQueryAndGetReply(BaseCommand command, out byte[] reply);

        protected abstract bool IsOnline(IAddres address);

        protected abstract bool CheckAdapterType(byte[] array);

        public abstract Core.AdapterTypesEnum GetAdapterType();

        public abstract AdapterDescription Description { get; }

        public abstract void CancelIo();

        /// <summary>
        /// Full key of up to 8 bytes as stored by SetKey, or null when no key is loaded. IsEqualKey
        /// treats a null Key together with an all-0xFF KeyLon as the unencrypted state.
        /// </summary>
        protected virtual byte[] Key { get; set; }
        /// <summary>
        /// 32-byte key derived by KeyGenerator.CreateS2Key and cached so that SetKey can skip
        /// rewriting an identical key to the adapter.
        /// </summary>
        protected virtual byte[] KeyS2 { get; set; }
        /// <summary>
        /// First 6 bytes of the key. A KeyLon with every byte 0xFF stands for no key (see SetKey
        /// and UpdateDomain(int, …)).
        /// </summary>
        protected virtual byte[] KeyLon { get; set; }

        protected FindDeviceDelegate OnFindDevice { get; set; }

        /// <summary>
        /// The adapter's own address. SetAdapterAddress replaces it with a new ComAddress, and
        /// CheckDomain and SetAddress compare targets against it.
        /// </summary>
        protected virtual IAddres Addres { get; set; }

        public bool IsInstanced => true;
        public Guid SegmentGuid { get; set; }

        #region ШИФРОВАНИЕ

        /// <summary>
        /// Changes a remote node's encryption and returns true, or throws ChangeEncryptionException
        /// naming the failed step. With a key, the adapter's own encryption is turned off first.
        /// The node then gets the S2 key (only when setAutMode), a slot-0 domain entry with the new
        /// key, auth mode on, and optionally a reset. Without a key, CheckDomain first makes the
        /// adapter match the node's current key, then auth mode is cleared and the node is
        /// optionally reset.
        /// </summary>
        public bool SwitchEncript(IAddres address, byte[] newKey, bool setAutMode, bool reset)
        {
            if (newKey != null)
            {
                StopEncrypt();
                if (setAutMode)
                {
                    var writeKey = new WriteKey(address, KeyGenerator.CreateS2Key(newKey));
                    if (!SendQueryAndGetReply(writeKey, out _))
                    {
                        throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID6"), address);
                    }
                }

                // Rewrites slot 0 of the node's domain table with the node's own address but the
                // new key.
                var updateDomain = new UpdateDomain(address, 0x00, address, newKey);
                if (!SendQueryAndGetReply(updateDomain, out _))
                {
                    throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID8"), address);
                }

                // Fixed 330 ms pause after the domain write, before the next command is sent.
                Thread.Sleep(330);

                if (setAutMode)
                {
                    if (!SetAuthMode(address, true))
                    {
                        throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID4"), address);
                    }
                }

                if (reset)
                {
                    var resetCommand = new Reset(address, false);
                    if (!SendQueryAndGetReply(resetCommand, out _))
                    {
                        throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID12"), address);
                    }
                    // The address object takes the new key only after the reset was acknowledged,
                    // and before IsOnline is asked.
                    address.SetCryptoKey(newKey);
                    if (!IsOnline(address))
                    {
                        throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID14"), address);
                    }
                }
            }
            else
            {
                CheckDomain(address);
                if (setAutMode)
                {
                    if (!SetAuthMode(address, false))
                    {
                        throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID9"), address);
                    }
                }

                if (reset)
                {
                    var resetCommand = new Reset(address, true);
                    if (!SendQueryAndGetReply(resetCommand, out _))
                    {
                        throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID12"), address);
                    }
                    // Mirror of the keyed branch: the key is dropped from the address and the
                    // adapter leaves encryption before the online check.
                    address.SetCryptoKey(null);
                    StopEncrypt();
                    if (!IsOnline(address))
                    {
                        throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID14"), address);
                    }
                }
            }
            return true;
        }
        #endregion

        public virtual bool HasLon()
        {
            return true;
        }

        public virtual bool HasNid()
        {
            return true;
        }

        /// <summary>
        /// Reads entry index of the target node's domain table. Returns null when CheckDomain
        /// cannot align the adapter or when no reply arrives.
        /// </summary>
        public IAddres QueryDomain(IAddres address, int index, bool isAdapterAddress)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return null;
            }

            var command = new QueryDomain(address, (byte)index, IsCryptoEnable);

            return SendQueryAndGetReply(command, out var reply) ? command.GetOutParam(reply) : null;
        }

        /// <summary>
        /// Writes newAddress into slot 0 of the target's domain table and, only if that succeeded,
        /// an alias entry into slot 1. Each write is followed by a 330 ms pause, and the result of
        /// the last write attempted is returned.
        /// </summary>
        public bool UpdateDomain(IAddres destinationAddress, IAddres newAddress, bool isAdapterPrimaryTransceiverAddress)
        {
            try
            {
                CheckDomain(destinationAddress);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

            var res = UpdateDomain(destinationAddress, 0, newAddress);

            Thread.Sleep(330);
            if (res)
            {
                // The alias entry uses a domain of six 0xFF bytes, passed with 0xFF and 126 to the
                // three-argument ComAddress constructor.
                var aliasDomain = new byte[6];
                for (var i = 0; i < 6; i++)
                {
                    aliasDomain[i] = 0xFF;
                }

                var aliasAddress = new ComAddress(aliasDomain, 0xFF, 126);
                res = UpdateDomain(destinationAddress, 1, aliasAddress);
                Thread.Sleep(330);
            }
            return res;
        }

        /// <summary>
        /// Sends UpdateAddress for table indices 0 through 3 in order, pausing 150 ms after each.
        /// The first unanswered index stops the loop with false, and the indices before it remain
        /// written.
        /// </summary>
        public virtual bool UpdateAddress(IAddres destinationAddress, bool isKsg, bool isAdapterPrimaryTransceiverAddress)
        {
            try
            {
                CheckDomain(destinationAddress);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

            for (byte i = 0; i < 4; i++)
            {
                BaseCommand updateAddress = new UpdateAddress(destinationAddress, i, isKsg, IsCryptoEnable);
                if (!SendQueryAndGetReply(updateAddress, out _))
                {
                    return false;
                }

                Thread.Sleep(150);
            }

            return true;
        }

        public virtual bool UpdateAddressByIndex(IAddres destinationAddress, int index, int address)
        {
            try
            {
                CheckDomain(destinationAddress);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

            // The index is cast to byte, so values above 255 wrap; for example, 256 becomes 0.
            var updateAddress = new UpdateAddressByIndex(destinationAddress, (byte)index, IsCryptoEnable);
            return SendQueryAndGetReply(updateAddress, out _);
        }

        public virtual bool LeaveDomain(IAddres destinationAddress, bool isAdapterPrimaryTransceiverAddress)
        {
            try
            {
                CheckDomain(destinationAddress);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

            // The reply is not checked. Once CheckDomain succeeds, this returns true after a 300
            // ms pause whether or not the node answered.
            var leaveDomain = new LeaveDomain(destinationAddress, 0, IsCryptoEnable);
            SendQueryAndGetReply(leaveDomain, out _);
            Thread.Sleep(300);
            return true;
        }

        /// <summary>
        /// Three-step exchange: switch the node's respond-to-query on with a 500 ms write, query it
        /// for its address, then switch it off with a single write. The off packet is sent whether
        /// or not the query was answered. The result is null when CheckDomain fails, when the first
        /// write fails or when the query gets no reply.
        /// </summary>
        public virtual IAddres FindDevice(IAddres addres)
        {
            try
            {
                CheckDomain(addres);
            }
            catch (UpdateDomainException)
            {
                return null;
            }

            IAddres address = null;
            BaseCommand command = new RespondToQueryOnOff(addres, true, IsCryptoEnable);
            var data = command.GetData();
            if (WriteToPort(data, 500))
            {
                command = new QueryToSelected(addres, IsCryptoEnable);
                if (SendQueryAndGetReply(command, out var reply))
                {
                    address = ((QueryToSelected)command).GetReplyAddres(reply);
                }

                command = new RespondToQueryOnOff(addres, false, IsCryptoEnable);
                data = command.GetData();
                WriteToPortWithoutRepeat(data);
            }

            return address;
        }

        public BaseMessage QueryStatus(IAddres address)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return null;
            }

			// The reply is wrapped in Message, whose constructor leaves Data null for frames it
			// cannot parse, so a non-null result can still carry no data.
			var query = new QueryStatus(address, IsCryptoEnable);
            return SendQueryAndGetReply(query, out var reply) ? new Message(reply) : null;
        }

        public bool ClearStatus(IAddres address)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

			var clear = new ClearStatus(address, IsCryptoEnable);
            return SendQueryAndGetReply(clear, out _);
        }

        /// <summary>
        /// Asks the adapter itself (ReadNid with no address) up to four times, pausing a random
        /// 500–1499 ms after each miss. The reply is parsed as bare data, not through Message as in
        /// GetNid.
        /// </summary>
        public virtual IAddres GetAdapterNid()
        {
            var command = new ReadNid();
            for (var i = 0; i < 4; i++)
            {
                var reply = ReadFromPort(command.GetData());
                if (command.IsReply(reply))
                {
                    return PacketUtils.GetNidFromReplyData(reply);
                }

                Thread.Sleep(rnd.Next(500, 1500));
            }

            return null;
        }

        public IAddres GetAddress()
        {
            return Addres;
        }

        /// <summary>
        /// Rewrites the adapter's domain slot 0 only when the new address differs by
        /// IAddres.IsEqual. Addres must already be set.
        /// </summary>
        public virtual void SetAddress(IAddres address)
        {
            if (!Addres.IsEqual(address))
            {
                UpdateDomain(0, address);
            }
        }

        public IAddres GetNid(IAddres address)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return null;
            }

			var nidCommand = new ReadNid(address, IsCryptoEnable);
            // A remote reply is a full frame, so GetNidFromLonReplyArray strips it through Message
            // before checking the 21-byte payload.
            return SendQueryAndGetReply(nidCommand, out var reply) ? PacketUtils.GetNidFromLonReplyArray(reply) : null;
        }

        public string GetInterfaceName()
        {
            return portName;
        }

        public IRetrieveStatus GetStatistics()
        {
            var retrieveStatusCommand = new RetrieveStatus();
            byte[] reply = null;
            // Up to three attempts, with pauses of 0, 30 and 60 ms before them.
            for (var i = 0; i < 3; i++)
            {
                Thread.Sleep(i * 30);
                reply = ReadFromPort(retrieveStatusCommand.GetData());
                if (retrieveStatusCommand.IsReply(reply))
                {
                    break;
                }
            }

            if (!retrieveStatusCommand.IsReply(reply))
            {
                return null;
            }

            var retrieveStatus = new RetrieveStatusStruct(reply);
            // Above 60000 layer-2 receptions, a ClearStatus is sent to the adapter. Its reply is
            // ignored, and the returned struct still holds the counts read before the clear.
            if (retrieveStatus.Layer2Received > 60000)
            {
                var clearStatus = new ClearStatus();
                ReadFromPort(clearStatus.GetData());
            }

            return retrieveStatus;
        }

        public virtual void Wink(IAddres address)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return;
            }

			// Sent once without repeat and without waiting for a reply, so nothing reports whether
			// the node received it.
			var winkCommand = new Wink(address, IsCryptoEnable);
            var packet = winkCommand.GetData();
            WriteToPortWithoutRepeat(packet);
        }

        protected virtual BaseMessage Reading(IAddres addres, int size, int offset, MemType memType)
        {
            try
            {
                CheckDomain(addres);
            }
            catch (UpdateDomainException)
            {
                return null;
            }

            // memType selects the memory area read. The result is null when CheckDomain fails or
            // no reply arrives.
            var readCommand = new Read(addres, size, offset, memType, IsCryptoEnable);
            return SendQueryAndGetReply(readCommand, out var reply) ? new Message(reply) : null;
        }

        public virtual bool MemSet(IAddres address, int offset, short size, byte mask)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

            var memSetCmd = new MemSet(address, offset, size, mask, IsCryptoEnable);
            return SendQueryAndGetReply(memSetCmd, out _);
        }

        public BaseMessage QueryConfigData(IAddres address)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return null;
            }

            var queryConfigDataCmd = new QueryConfigData(address, IsCryptoEnable);
            return SendQueryAndGetReply(queryConfigDataCmd, out var reply) ? new Message(reply) : null;
        }

        public bool SetNodeMode(IAddres address, byte mode, byte state)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

            // Only mode 3 waits for a reply. Modes 0, 1, 2, 4 and any other value are written
            // once, and the write result is returned.
            var setNodeModeCmd = new SetNodeMode(address, mode, state, IsCryptoEnable);
            switch (mode)
            {
                case 0:
                case 1:
                case 2:
                case 4:
                {
					return WriteToPortWithoutRepeat(setNodeModeCmd.GetData());
                }

                case 3:
                {
                    return SendQueryAndGetReply(setNodeModeCmd, out _);
                }
                default:
                {
                    return WriteToPortWithoutRepeat(setNodeModeCmd.GetData());
                }
            }
        }

        public bool ChecksumRecalculate(IAddres address)
        {
            try
            {
                CheckDomain(address);
            }
            catch (UpdateDomainException)
            {
                return false;
            }

            // Built without the IsCryptoEnable flag, unlike most commands here, and with a fixed
            // argument of 1.
            var checksumCommand = new ChecksumRecalculate(address, 1);
            return SendQueryAndGetReply(checksumCommand, out _);
        }

        /// <summary>
        /// Reads the adapter's config block, sets or clears bit 3 of byte 24 (mask 0x08), writes
        /// the block back and resets the adapter. Example: byte 24 of 0x21 becomes 0x29 when
        /// enabling, and 0x29 becomes 0x21 when disabling. IsCryptoEnable changes only after both
        /// the config write and a reset succeed.
        /// </summary>
        private bool SetAdapterMode(bool mode)
        {
            var queryConfigDataCmd = new QueryConfigData();
            var data = queryConfigDataCmd.GetData();
            var reply = ReadFromPort(data);
            // Frames that are not the config reply are skipped by reading on. A null read ends the
            // attempt with false.
            while ((reply == null) || !queryConfigDataCmd.IsReply(reply))
            {
                reply = ReadFromPort();
                if (reply == null)
                {
                    return false;
                }
            }

            const int byteAutomode = 24;
            const int bitAutomode = 3;
            const int mskAutomode = 1 << bitAutomode;
            if (mode)
            {
                reply[byteAutomode] |= mskAutomode;
            }
            else
            {
                reply[byteAutomode] &= unchecked((byte)~mskAutomode);
            }

            var cryptoDisable = !mode;
            var configData = new WriteConfigData(reply, cryptoDisable);
            data = configData.GetData();
            if (!WriteToPort(data, 500))
            {
                return false;
            }

            data = new Reset().GetData();
            // Up to four reset writes with a 300 ms timeout each. Reaching i == 4 means all four
            // failed, and IsCryptoEnable is left unchanged.
            for (var i = 0; i <= 4; i++)
            {
                if (i == 4)
                {
                    return false;
                }

                if (WriteToPort(data, 300))
                {
                    break;
                }
            }

            this.IsCryptoEnable = mode;
            return true;
        }

        public event EventHandler<AdapterStateEventArgs> AdapterStateChanged;

        protected void OnAdapterStateChanged(string openName)
        {
            // Raises the event with the port name; the null check makes this a no-op when there
            // are no subscribers.
            AdapterStateChanged?.Invoke(this, new AdapterStateEventArgs() { ConnectionPort = openName });
        }

        protected void SetAdapterAddress(byte[] domain, int len, int subnet, int node)
        {
            Addres = new ComAddress(domain, (byte)len, (byte)subnet, (byte)node);
            log.DebugFormat("Установлен адрес адаптера: {0}", Addres);
        }

        protected void SetAdapterAddress(IAddres address)
        {
            // Builds a fresh ComAddress from the fields of address and carries its crypto key
            // over.
            Addres = new ComAddress(address.DomenID, (byte)address.DomenLenght, address.SegmentAddres, address.NodeAddres);
            Addres.SetCryptoKey(address.GetCryptoKey());
            log.DebugFormat("Установлен адрес адаптера: {0}", Addres);
        }

        /// <summary>
        /// Reads the adapter's own domain entry index and its stored S2 key, then caches KeyLon
        /// (first 6 bytes of the entry's key) and KeyS2 (first 32 bytes of the ReadKey reply). It
        /// returns null and leaves the caches unchanged when the entry has no key or ReadKey gets
        /// no valid reply.
        /// </summary>
        public IAddres QueryDomain(int index)
        {
            var cmd = new QueryDomain((byte)index);
            var data = cmd.GetData();
            var reply = ReadFromPort(data);
            // Frames that do not match are discarded by reading on until the QueryDomain reply
            // arrives or a read returns null.
            while ((reply != null) && !cmd.IsReply(reply))
            {
                reply = ReadFromPort();
                if (reply == null)
                {
                    log.Error("Нет ответа или неверный ответ на QueryDomain");
                    return null;
                }
            }

            var address = cmd.GetOutParam(reply);
            if (address == null)
            {
                log.WarnFormat("Адрес не вычитан");
                return null;
            }

            if (address.Key == null)
            {
                log.WarnFormat("Адрес вычитан, но Key is null");
                return null;
            }

            log.DebugFormat("Вычитан адрес: {0}, Key: {1}", address, address.Key.ArrayToString());

            var readkey = new ReadKey();
            reply = ReadFromPort(readkey.GetData());
            if ((reply == null) || !readkey.IsReply(reply))
            {
                log.Error("Нет ответа или неверный ответ на ReadKey");
                return null;
            }

            KeyS2 = new byte[32];
            KeyLon = new byte[6];
            Array.Copy(reply, this.KeyS2, 32);
            Array.Copy(address.Key, KeyLon, 6);

            log.DebugFormat("QueryDomain, ReadKey вернул KeyLon: {0}, KeyS2: {1}", KeyLon.ArrayToString(), KeyS2.ArrayToString());

            return address;
        }

        private bool UpdateDomain(IAddres destinationAddress, int index, IAddres newAddress)
        {
            // Remote domain write. The cached KeyLon is supplied only while encryption is on;
            // otherwise null is passed.
            var command = new UpdateDomain(destinationAddress, (byte)index, newAddress, IsCryptoEnable ? KeyLon : null);
            log.Debug($"The {destinationAddress} address of the {index} domain table has been changed to {newAddress}");

            return SendQueryAndGetReply(command, out _);
        }

        /// <summary>
        /// Writes the adapter's own domain table entry, then mirrors the new state locally. After a
        /// 500 ms pause, KeyLon becomes all 0xFF for a keyless address or the key's first 6 bytes,
        /// and Addres is replaced. Nothing local changes if the write fails.
        /// </summary>
        public bool UpdateDomain(int index, IAddres newAddress)
        {
            log.Debug($"New UpdateDomain index {index} address {newAddress}");
            var cmd = new UpdateDomain((byte)index, newAddress, newAddress.GetCryptoKey());
            var data = cmd.GetData();
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Update domain write: {0}", data.ToHexString());
            }

            if (!WriteToPort(data, 500))
            {
                return false;
            }

            Thread.Sleep(500);
            if (newAddress.GetCryptoKey() == null)
            {
                for (int i = 0; i < KeyLon.Length; i++)
                {
                    KeyLon[i] = 0xFF;
                }
            }
            else
            {
                Array.Copy(newAddress.GetCryptoKey(), KeyLon, 6);
            }

            SetAdapterAddress(newAddress);
            return true;
        }

        /// <summary>
        /// Makes the adapter's domain slot 0 match the target's one-byte short domain and key,
        /// rewriting the adapter if anything differs. It returns false when a rewrite was needed
        /// and throws UpdateDomainException when there is no adapter address, no target address, the
        /// key cannot be loaded, or the rewrite fails.
        /// </summary>
        protected bool CheckDomain(IAddres address)
        {
            bool equal = true;

            var a1 = this.Addres;
            var a2 = address;
            if (a1 == null || a2 == null)
            {
                throw new UpdateDomainException();
            }

            // The caller's address object is changed in place: its first domain byte becomes the
            // short domain and its length 1, so the comparison and the rewrite below use the
            // one-byte domain.
            a2.DomenID[0] = a2.ShortDomenAddres;
            a2.DomenLenght = 1;

            var domain1 = a1.DomenID;
            var domain2 = a2.DomenID;

            if (a1.DomenLenght != a2.DomenLenght)
            {
                equal = false;
            }
            else
            {
                // All six bytes are compared, so the bytes after the first must also match those
                // in Addres.
                for (int i = 0; i < 6; i++)
                {
                    if (domain1[i] != domain2[i])
                    {
                        equal = false;
                        break;
                    }
                }

                // #14839 все варианты несовпадения ключей считаем несовпадением адресов
                if (!IsEqualKey(address.GetCryptoKey()) ||
                    IsCryptoEnable != this.GetPortEncryptionMode() ||
                    IsCryptoEnable != (address.GetCryptoKey() != null))
                {
                    log.DebugFormat("CheckDomain CryptoKey is not equal");
                    equal = false;
                }
            }

            if (!equal)
            {
                log.DebugFormat("CheckDomain CheckEncryption");
                if (!CheckEncryption(address.GetCryptoKey()))
                {
                    throw new UpdateDomainException();
                }
                // The rewrite keeps the adapter's own subnet and node and takes only the target's
                // domain and key.
                var updateAddress = new ComAddress(domain2, 1, a1.SegmentAddres, a1.NodeAddres);
                updateAddress.SetCryptoKey(address.GetCryptoKey());

                if (!UpdateDomain(0, updateAddress))
                {
                    throw new UpdateDomainException();
                }
            }

            return equal;
        }

        /// <summary>
        /// Compares element by element through IList and object.Equals, so the boxed elements must
        /// match in type as well as value. Two nulls or the same instance count as equal; a single
        /// null does not.
        /// </summary>
        protected static bool ArraysEqual(Array a1, Array a2)
        {
            if (ReferenceEquals(a1, a2))
            {
                return true;
            }

            if (a1 == null || a2 == null)
            {
                return false;
            }

            if (a1.Length != a2.Length)
            {
                return false;
            }

            var arr1 = (IList)a1;
            var arr2 = (IList)a2;
            for (int i = 0; i < a1.Length; i++)
            {
                if (!Equals(arr1[i], arr2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For a null newKey, the adapter matches only when Key is null and every byte of KeyLon is
        /// 0xFF. Otherwise the first 6 bytes must equal KeyLon and the S2 derivation must equal
        /// KeyS2, and a missing cache counts as a mismatch. newKey needs at least 6 bytes, and the
        /// derivation must yield at least 32.
        /// </summary>
        private bool IsEqualKey(byte[] newKey)
        {
            if (newKey == null)
            {
                if (Key != null)
                {
                    return false;
                }
                if (KeyLon == null)
                {
                    return false;
                }

                foreach (var b in KeyLon)
                {
                    if (b != (byte)0xff)
                    {
                        return false;
                    }
                }

                return true;
            }

            if (Key == null || KeyLon == null || KeyS2 == null)
            {
                log.Error("Адаптер был открыт с ошибкой: у адаптера есть LON, свойства трансивера не инициализированы");
                return false;
            }

            var key0 = new byte[6];
            Array.Copy(newKey, key0, 6);
            for (int i = 0; i < key0.Length; i++)
            {
                if (key0[i] != KeyLon[i])
                {
                    return false;
                }
            }

            var key1 = new byte[32];
            Array.Copy(KeyGenerator.CreateS2Key(newKey), key1, 32);
            for (int i = 0; i < key1.Length; i++)
            {
                if (KeyS2 == null || key1[i] != KeyS2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports encryption as on only when bit 3 of config byte 24 is set and
        /// GetPortEncryptionMode also returns true. Example: byte 24 = 0x08 with the port encrypted
        /// gives true; the same byte with the port unencrypted gives false. Each answered call
        /// refreshes IsCryptoEnable. With no reply it returns false and leaves IsCryptoEnable
        /// unchanged.
        /// </summary>
        public bool GetCryptoMode()
        {
            var queryConfigDataCmd = new QueryConfigData();
            var data = queryConfigDataCmd.GetData();
            var reply = ReadFromPort(data);
            while (reply == null || !queryConfigDataCmd.IsReply(reply))
            {
                reply = ReadFromPort();
                if (reply == null)
                {
                    return false;
                }
            }

            if ((reply[24] & 0x08) > 0 && GetPortEncryptionMode())
            {
                this.IsCryptoEnable = true;
                return true;
            }

            this.IsCryptoEnable = false;
            return false;
        }

        /// <summary>
        /// Loads the key if it differs, then switches the adapter's crypto mode only when its
        /// current mode disagrees with whether a key is given. False when the key could not be
        /// loaded.
        /// </summary>
        public bool CheckEncryption(byte[] newKey)
        {
            if (!IsEqualKey(newKey) && !SetKey(newKey))
            {
                return false;
            }

            // GetCryptoMode here also refreshes IsCryptoEnable from the adapter.
            if (GetCryptoMode() != (newKey != null))
            {
                if (newKey != null)
                {
                    StartEncrypt();
                }
                else
                {
                    StopEncrypt();
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing when the adapter already reports encryption. It throws
        /// ChangeEncryptionException when switching fails, whereas StopEncrypt returns true when it
        /// succeeds.
        /// </summary>
        private void StartEncrypt()
        {
            if (GetCryptoMode())
            {
                return;
            }

            if (!SetAdapterMode(true))
            {
                throw new ChangeEncryptionException();
            }

            return;
        }

        protected bool StopEncrypt()
        {
            if (!GetCryptoMode())
            {
                return true;
            }

            if (SetAdapterMode(false))
            {
                return true;
            }

            throw new ChangeEncryptionException(LocString.KeyToString("@+AdapterID13"));
        }

        /// <summary>
        /// Read-modify-write on the node's config at offset 24: bit 3 of the first returned byte is
        /// set for mode true and cleared for false. The same !mode flag is passed to both the query
        /// and the write.
        /// </summary>
        private bool SetAuthMode(IAddres address, bool mode)
        {
            var queryConfigDataCmd = new QueryConfigData(address, 24, !mode);
            if (!SendQueryAndGetReply(queryConfigDataCmd, out var reply))
            {
                return false;
            }

            var data = queryConfigDataCmd.GetReplyData(reply);
            const int byteAutomode = 0;
            const int bitAutomode = 3;
            const int mskAutomode = 1 << bitAutomode;
            if (mode)
            {
                data[byteAutomode] |= mskAutomode;
            }
            else
            {
                data[byteAutomode] &= unchecked((byte)~mskAutomode);
            }

            var cmd = new WriteConfigData(address, 24, data, !mode);
            return SendQueryAndGetReply(cmd, out _);
        }

        /// <summary>
        /// Loads newKey into the adapter and the caches. Null only clears Key and fills KeyLon with
        /// 0xFF, without touching the adapter. A key whose S2 form already equals KeyS2 is not
        /// rewritten. Otherwise it is written and read back, and a mismatch returns false with the
        /// caches untouched. newKey must be 6 to 8 bytes for the copies into KeyLon and the 8-byte
        /// Key.
        /// </summary>
        protected bool SetKey(byte[] newKey)
        {
            if (newKey == null)
            {
                Key = null;
                for (var i = 0; i < KeyLon.Length; i++)
                {
                    KeyLon[i] = 0xFF;
                }

                return true;
            }

            var key1 = KeyGenerator.CreateS2Key(newKey);
            if (!ArraysEqual(key1, KeyS2))
            {
                // записываем ключ в адаптер
                if (!WriteToPort(new WriteKey(key1).GetData(), 500))
                {
                    return false;
                }

                // чтение прочитанный ключ S2
                var writtenKeyS2 = ReadFromPort(new ReadKey().GetData());
                if (!ArraysEqual(key1, writtenKeyS2))
                {
                    return false;
                }
            }

            Key = new byte[8];
            Array.Copy(newKey, Key, newKey.Length);

            Array.Copy(newKey, KeyLon, 6);
            this.KeyS2 = new byte[32];
            Array.Copy(key1, this.KeyS2, 32);

            return true;
        }

        /// <summary>
        /// Compares only the first domain byte, the domain length, the subnet and the node; the key
        /// and the remaining domain bytes are not compared. Both arguments must be non-null.
        /// </summary>
        public static bool IsEqualAddress(IAddres param, IAddres address)
        {
            var domen1 = param.DomenID;
            var domen1Lenght = param.DomenLenght;
            var segment1 = param.SegmentAddres;
            var node1 = param.NodeAddres;

            if ((domen1[0] != address.DomenID[0]) || (domen1Lenght != address.DomenLenght) || (segment1 != address.SegmentAddres) ||
                (node1 != address.NodeAddres))
            {
                log.DebugFormat("Сверка адресов: {0} и {1} не равны", param, address);
                return false;
            }

            log.DebugFormat("Сверка адресов: {0} и {1} равны", param, address);
            return true;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    }
}
