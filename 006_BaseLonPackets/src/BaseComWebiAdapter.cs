/*
 * Drives a LON adapter through a port object. It opens and identifies the adapter, then sends
 * memory reads, writes, resets and network commands as packets, retrying with random delays.
 * Opening and OpeningWithAddress need port and openName set first. They open the port, check that
 * the adapter answers and record its version, and IsOpen treats that version as the sign of a
 * usable connection. Network operations first pass CheckDomain and then go through
 * SendQueryAndGetReply, while adapter RAM is accessed on the port directly. A 100 ms timer polls
 * the port for NID replies and reports found devices. SetDelegate starts it, DeleteDelegate stops
 * it, and lockObj and the stop flag coordinate it with Dispose.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Timers;
using BaseAdapter;
using BaseAdapter.Exceptions;
using BaseLonPackets.Packets;
using Core;
using Core.Adapters;
using Core.Commands.Adapters;
using Core.SApi;
using Core.Utils;
using log4net;
using Localization;

namespace BaseLonPackets {
	public abstract class BaseComWebiAdapter : BaseLonAdapter {
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()
			?.DeclaringType);

		/// <summary>
		/// Stops timer callbacks from overlapping when an Elapsed event fires while the previous
		/// handler is still running.
		/// </summary>
		private readonly InvokingBarrier inTimer = new InvokingBarrier();
		protected IPsAPI port;
		/// <summary>
		/// Taken from the second byte of the first adapter RAM read. Zero means not opened or
		/// closed, and IsOpen uses it as the readiness flag.
		/// </summary>
		private int version;
		protected string openName;

		protected BaseComWebiAdapter() {
			// The timer is created stopped and only SetDelegate starts it, so no polling happens
			// before a search delegate is registered.
			timer = new System.Timers.Timer {
				Interval = 100,
			};
			timer.Elapsed += timer_Elapsed;
		}

		public override void Dispose() {
			// Setting stop under the lock makes a handler waiting on the lock return without
			// touching the disposed timer.
			lock (lockObj) {
				stop = true;
				timer.Dispose();
			}
			port?.Close();
		}

		private string PortName => portName;

		public override nint GetHPort() {
			if (!( port?.IsOpen ?? false )) return IntPtr.Zero;
			return port.HPort;
		}

		protected override bool GetPortEncryptionMode() {
			return port.EncryptionMode;
		}

		/// <summary>
		/// The steps run in a fixed order: open the port, query domain entry 0, read two bytes of
		/// adapter RAM, check the adapter type, then store the version and address. Each failure
		/// after the port opens closes it before throwing.
		/// </summary>
		protected void Opening() {
			//если не удалось открыть порт...
			if( !port.Open() || !port.IsOpen ) {
				Log.ErrorFormat("Не удалось открыть адаптер {0}",
						AdapterUrlConverter.GetHumanReadableAdapterName(openName));
				throw new OpenAdapterException(openName) + port.OpenErrors;
			}

			//Запрашиваем адрес адаптера
			var addr = QueryDomain(0);
			if (addr == null){
				Log.Error("Ошибка вызова QueryDomain");
				port.Close();
				throw new OpenAdapterException(openName) + new ErrorDescription() {
					FormatString = "@+OpenAdapter.ComPort.NoConnection",
	                Parameters = new object[]{openName}
				};
			}

			//Опрашиваем адаптер 
			var buf = port.ReadRAM((int)0, 2, (byte)0);
			//Если не получили ответ - 
			//значит адаптер не подключен или подключен, но не готов к работе
			//Такое бывает после неправильного питания
			if(!CheckAdapterType(buf))
			{
				Log.ErrorFormat("Неизвестный тип адаптера: {0}", AdapterUrlConverter.GetHumanReadableAdapterName(openName));
				port.Close();
				throw new OpenAdapterException(openName)+new ErrorDescription{
					FormatString = "@+OpenAdapter.ComPort.UnknownDevice",
					Parameters = new object[]{openName}
				};
			}
			// version is set only after the type check passes, so an adapter that fails the check
			// never looks open.
			version = buf[1];
			Log.DebugFormat("Получена версия адаптера: {0}", version);
			SetAdapterAddress(addr.DomenID,
			                  addr.DomenLenght,
			                  (int) addr.SegmentAddres,
			                  (int) addr.NodeAddres);
			OnAdapterStateChanged(openName);
		}

		/// <summary>
		/// Unlike Opening, the caller supplies the expected address. The adapter's NID must match
		/// the address's NID when it has one, the adapter's domain is rewritten when it differs,
		/// and the crypto mode is read last.
		/// </summary>
		protected void OpeningWithAddress(IAddres address) {
			//если не удалось открыть порт...
			var isOpen = port.Open();
			if (!isOpen || !port.IsOpen) {
				Log.ErrorFormat("Порт не открыт: {0}", AdapterUrlConverter.GetHumanReadableAdapterName(openName));
				throw new OpenAdapterException(openName) + port.OpenErrors;
			}
			var nid = GetAdapterNid()
				?.GetNID();
			if (nid == null) {
				Log.ErrorFormat("Невозможно получить NID через: {0}", AdapterUrlConverter.GetHumanReadableAdapterName(openName));
				port.Close();
				throw new OpenAdapterException(openName) + new ErrorDescription() {
					FormatString = "@+OpenAdapter.ComPort.NoConnection",
					Parameters = new object[] {openName}
				};
			}
			var addr = address.GetNID();
			// An address without a NID skips the comparison, so any adapter is accepted.
			if (addr != null) {
				if (!BaseLonAdapter.ArraysEqual(nid, addr)) {
					Log.ErrorFormat("NID отличается для: {0}", AdapterUrlConverter.GetHumanReadableAdapterName(openName));
					var strMess = string.Format(LocID.Localize("@+ReasonID3"), Arrays.ToHexString(addr, " "),
					                            Arrays.ToHexString(nid, " "));
					port.Close();
					// The message shows the expected NID first and then the adapter's NID, both in
					// hex.
					throw new ReplaceAdapterException(openName, strMess);
				}
			}
			//Запрашиваем адрес адаптера
			var addr2 = QueryDomain(0);
			if (addr2 == null) {
				Log.Error("Ошибка вызова QueryDomain");
				port.Close();
				throw new QueryDomainException(openName, LocString.KeyToString("@+ReasonID2"));
			}
			// This changes the caller's address: its domain becomes the single short-domain byte,
			// so the comparison and update below use a one-byte domain.
			address.DomenID[0] = address.ShortDomenAddres;
			address.DomenLenght = 1;
			// UpdateDomain runs only when the stored and wanted addresses differ. A failed update
			// clears Addres before the port is closed.
			if (!IsEqualAddress(addr2, address) && !UpdateDomain(0, address)) {
				Log.Error("Ошибка вызова UpdateDomain");
				Addres = null;
				port.Close();
				throw new UpdateDomainException();
			}
			//Опрашиваем адаптер 
			var buf = port.ReadRAM((int) 0, 2, (byte) 0);
			//Если не получили ответ - 
			//значит адаптер не подключен или подключен, но не готов к работе
			//Такое бывает после неправильного питания
			if (!CheckAdapterType(buf)) {
				port.Close();
				throw new OpenAdapterException(openName)+new ErrorDescription{
					FormatString = "@+OpenAdapter.ComPort.NoConnection",
					Parameters = new object[]{openName}
				};
			}
			version = buf[1];
			SetAdapterAddress(address);
			GetCryptoMode();
			OnAdapterStateChanged(openName);
		}

		public override bool IsOpen() {
			// version > 0 keeps this false while opening is still in progress and after Close has
			// reset it.
			return port != null && port.IsOpen && version > 0;
		}

		public override void Close() {
			port?.Close();
			openName = null;
			version = 0;
		}
		public override void ForceClose() {
			Close();
		}

		protected override bool IsOnline(IAddres address) {
			var nRetry = 0;
			// Up to four two-byte reads, 500 ms apart. Example: data arrives on the third try, so
			// the loop breaks with nRetry 2 and returns true; four failures leave nRetry at 4 and
			// return false.
			for (; nRetry < 4; ++nRetry) {
				var mess = Read(address, 2, 0, AdapterMemoryOperations.MainIntRAM);
				if (mess?.Data != null) break;
				Thread.Sleep(500);
			}
			return nRetry < 4;
		}

		public override bool Reset(IAddres addres) {
			try {
				CheckDomain(addres);
			}
			catch (UpdateDomainException) {
				return false;
			}
			var read = new Read(addres, 2, 0, MemType.MainIntRAM, IsCryptoEnable);
			BaseCommand reset = new Reset(addres, IsCryptoEnable);
			for (var i = 0; i < 4; i++) {
				// отправляем запрос чтобы не было эха на сброс
				var reply = port.SendQueryAndGetReply(read.GetData());
				// The reset is sent only after the read got a matching reply. Each failed round
				// waits 500 to 1500 ms, for at most four rounds.
				if (((IRequest)read).IsReply(reply)) {
					reply = port.SendQueryAndGetReply(reset.GetData());
					if (((IRequest)reset).IsReply(reply))
						return true;
				}
				Thread.Sleep(rnd.Next(500, 1500));
			}
			return false;
		}

		protected override bool SendQueryAndGetReply(BaseCommand command, out byte[] reply) {
			// reply keeps the last bytes received even when no attempt matched, so only the return
			// value tells success.
			reply = null;
			var arr = command.GetData();
			// Poll and Reset are sent once without retry. Other commands get up to four attempts
			// with a random 500 to 1500 ms pause, and stop at once if the port is closed.
			if (command.Command == ( byte )CommandsCode.Poll || command.Command == ( byte )CommandsCode.Reset) {
				reply = port.SendQueryAndGetReply(arr);
				if (((IRequest)command).IsReply(reply))
					return true;
			} else {
				for (var i = 0; i < 4; i++) {
					if (port.IsOpen) {
						reply = port.SendQueryAndGetReply(arr);
						if (((IRequest)command).IsReply(reply))
							return true;
						Thread.Sleep(rnd.Next(500, 1500));
					} else return false;
				}
			}
			return false;
		}

		#region Команды и запросы

		public override BaseMessage SetCommand(IAddres addres, int command, byte[] data, int size) {
			switch (command) {
				// 0x100 and 0x200 act on adapter RAM and skip the domain check. Every other code
				// becomes a SetCommand packet for the addressed device.
				case 0x100: {
					var tmp = new Read(data[0], size, MemType.AdapterRAM);
					return new Message(port.ReadFromRS(tmp.GetData()), true);
				}
				case 0x200: {
					var set = new Write(data, data.Length, size, MemType.AdapterRAM);
					// The write goes through WriteToPort with 500 as the timeout, and success
					// returns an empty message.
					if (!WriteToPort(set.GetData(), 500)) return null;
					return new Message(new byte[0]);
				}
				default: {
					try {
						CheckDomain(addres);
					} catch (UpdateDomainException) {
						return null;
					}

					var set = new SetCommand(addres, ( byte )command, data, IsCryptoEnable);
					var arr = set.GetData();

					// ACKN and UNACKD are written once and report success with an empty message.
					// Only REQUEST waits for a matching reply. Other service types and failed
					// sends return null.
					switch (set.TypeService)
					{
						case ServiceType.ACKN:
						case ServiceType.UNACKD:
							if (port.Write(arr)) return new Message(new byte[0]);
							break;
						case ServiceType.REQUEST:
							byte[] reply;
							//Получаем ответ и запихиваем его в буфер
							if (SendQueryAndGetReply(set, out reply))
								return new Message(reply);
							break;
					}
					return null;
				}
			}
		}

		public override bool Write(
				IAddres addres, byte[] data, int size,
				int offset, AdapterMemoryOperations operation) {
			// The eight main and RF memories use a Write packet, MainMCU uses a WriteMemory
			// packet, and AdapterRAM is rejected.
			switch (operation)
			{
				case AdapterMemoryOperations.MainIntRAM:
				case AdapterMemoryOperations.MainIntROM:
				case AdapterMemoryOperations.MainExtRAM:
				case AdapterMemoryOperations.MainExtROM:
				case AdapterMemoryOperations.RfIntRAM:
				case AdapterMemoryOperations.RfIntROM:
				case AdapterMemoryOperations.RfExtRAM:
				case AdapterMemoryOperations.RfExtROM:
				{
					try {
						CheckDomain(addres);
					} catch (UpdateDomainException) {
						return false;
					}
					var memType = operation.ToMemType();
					var set = new Write(addres, data, size, offset, memType, IsCryptoEnable);
					byte[] reply;
					return SendQueryAndGetReply(set, out reply);
				}
				case AdapterMemoryOperations.MainMCU:
				{
					try
					{
						CheckDomain( addres );
					}
					catch( UpdateDomainException )
					{
						return false;
					}
					var set = new WriteMemory(addres, 0, offset, 0, data, size, IsCryptoEnable);
					byte[] reply;
					return SendQueryAndGetReply( set, out reply );
				}
				case AdapterMemoryOperations.AdapterRAM:
				default:
				    throw new ArgumentOutOfRangeException("operation", operation, null);
			}
		}

		protected override bool WriteToPort(byte[] array, int timeOut) {
			// Four attempts, with a random 500 to 1500 ms pause after each failure, including the
			// last one.
			for (var i = 0; i < 4; i++) {
				if (port.Write(array, timeOut))
					return true;
				Thread.Sleep(rnd.Next(500, 1500));
			}
			return false;
		}

		protected override bool WriteToPortWithoutRepeat(byte[] array) {
			return port.Write(array);
		}

		/// <summary>
		/// Works like Write, except that AdapterRAM is read from the port directly and MainMCU is
		/// rejected.
		/// </summary>
		public override BaseMessage Read(IAddres addres, int size, int offset, AdapterMemoryOperations operation) {
			switch (operation)
			{
				case AdapterMemoryOperations.MainIntRAM:
				case AdapterMemoryOperations.MainIntROM:
				case AdapterMemoryOperations.MainExtRAM:
				case AdapterMemoryOperations.MainExtROM:
				case AdapterMemoryOperations.RfIntRAM:
				case AdapterMemoryOperations.RfIntROM:
				case AdapterMemoryOperations.RfExtRAM:
				case AdapterMemoryOperations.RfExtROM:
					return Reading(addres, size, offset, operation.ToMemType());
				case AdapterMemoryOperations.AdapterRAM:
					return ReadAdapterRAM(addres, size, offset);
				case AdapterMemoryOperations.MainMCU:
				default:
				    throw new ArgumentOutOfRangeException("operation", operation, null);
			}
		}

		private BaseMessage ReadAdapterRAM( IAddres addres, int size, int offset )
        {
            try
            {
                // No domain check is made here. A null result or any exception, which is logged,
                // yields null.
                var data = port.ReadRAM( offset, size, 0 );
                if( data == null ) return null;
                return new BaseMessage
                {
                    Address = addres,
                    Data = data,
                    Length = data.Length
                } ;
            }
            catch( Exception e )
            {
                Log.Error( "ReadAdapterRAM", e );
            }
            return null;
        }

		/// <summary>
		/// Посылает сообщение в OutputQueue, дожидается ответа
		/// и в случае получения ответа возвращает его
		/// </summary>
		/// <param name="array">Сообщение</param>
		/// <returns>Ответ</returns>
		protected override byte[] ReadFromPort(byte[] array) {
			return port.ReadFromRS(array);
		}


		/// <summary>
		/// Дожидается прихода сообщения в RS и затем читает его
		/// </summary>
		protected override byte[] ReadFromPort() {
			return port.Read();
		}

		#endregion

		#region OpeningCaseBEV

		public override bool OpeningCaseBEV() {
			return false;
		}

		#endregion
		#region FindDevice

		/// <summary>
		/// Clears the port buffer before subscribing and starting the timer. Without a port, the
		/// delegate is not added.
		/// </summary>
		public override void SetDelegate(FindDeviceDelegate findDelegate) {
			lock (lockObj) {
				if (port == null)
					return;
				port.ClearBuff();
				OnFindDevice += findDelegate;
				stop = false;
				timer.Start();
			}
		}

		public override void DeleteDelegate(FindDeviceDelegate findDelegate) {
			lock (lockObj) {
				if (port == null)
					return;
				stop = true;
				timer.Stop();
				OnFindDevice -= findDelegate;
				// Setting the event to null removes every subscriber, not only the one passed in.
				OnFindDevice = null;
			}
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e) {
			if (!inTimer.TryBeginInvoking()) return;
			try {
				lock (lockObj) {
					if (stop) return;
					// The timer is stopped during the NID read and restarted afterwards, so reads
					// do not pile up when ReadNID takes longer than 100 ms.
					timer.Stop();
					try {
						var data = port.ReadNID();
						// A 19-byte reply holds the six domain bytes at indexes 5 to 10 and the
						// eight neuron ID bytes at 11 to 18. Replies of any other length are
						// ignored.
						if (data != null && data.Length == 19) {
							var iDomain = new byte[6];
							for (var i = 0; i < 6; i++)
								iDomain[i] = data[5 + i];

							var neuronID = new byte[8];
							for (var i = 0; i < 8; i++)
								neuronID[i] = data[11 + i];

							// The name is the domain in colon-separated hex, for example
							// 01:00:00:00:00:00 for a domain starting with 1.
							var strName = $@"{iDomain[0]:X2}:{iDomain[1]:X2}:{iDomain[2]:X2}:{iDomain[3]:X2}:{iDomain[4]:X2}:{iDomain[5]:X2}";
							OnFindDevice(strName, iDomain, neuronID);
						}
					} catch (Exception) {
					}
					// Exceptions from the read or the callback are swallowed so the timer is
					// restarted. When stop is set, the handler returns earlier without restarting
					// it.
					timer.Start();

				}
			}
			finally {
				// Releases the barrier on every path, including the early return when stop is set.
				inTimer.EndInvoking();
			}
		}
		#endregion


		#region Справочные
		public override bool Subscribe() {
			return true;
		}

		public override bool Unsubscribe() {
			return true;
		}

		public override int GetVersion() {
			return version;
		}

		/// <summary>
		/// Returns 1 whatever value is passed.
		/// </summary>
		public override int GetRevision(int revision) {
			return 1;
		}

		#endregion
	}

}
