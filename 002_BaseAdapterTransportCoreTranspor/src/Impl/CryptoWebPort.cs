/*
 * Wraps another transport channel, adding a two-step password handshake and optional AES-CBC
 * encryption of every message. Open opens the inner channel and then runs Step1. Step1 exchanges
 * 4-byte client and server randoms and, if encryption is enabled, derives a key and IV from MD5
 * over those randoms and the 16-byte password hash. Step2 then sends a hash proving knowledge of
 * that password hash. Once startCrypt is set, Write, Read and their async forms pass each payload
 * through Encrypt/Decrypt, which share one aes instance and replace its IV after every message. A
 * failed write or a null read from the inner channel closes this channel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using BaseAdapter;
using BaseAdapter.Exceptions;
using Core;
using Core.SApi;
using log4net;

namespace BaseAdapterTransport.Core.Transport.Impl
{
	public class CryptoWebPort : ITransportChannel, IDisposable
	{
		private readonly ITransportChannel transport;
		/// <summary>
		/// Password hash; may be null only when encryptOn is false. Step2 checks it is 16 bytes,
		/// and it feeds key, IV and proof derivation.
		/// </summary>
		private readonly byte[] md5;
		/// <summary>
		/// Set only once Step1 has built aes. While false, Encrypt and Decrypt return data
		/// unchanged, so the first handshake exchange travels in clear.
		/// </summary>
		private volatile bool startCrypt;
		private Aes aes;
		private byte[] key;
		private byte[] iv;
		private byte[] serverRnd;
		private readonly bool encryptOn;
		/// <summary>
		/// Replaced with fresh random bytes at the start of each Step1, so key, IV and the Step2
		/// proof differ per session.
		/// </summary>
		protected byte[] clientRnd = new byte[4];
		/// <summary>
		/// Handshake errors from this layer; Close clears them, and OpenErrors appends them after
		/// the inner channel's errors.
		/// </summary>
		private readonly ICollection<ErrorDescription> localErrors = new List<ErrorDescription>();

		public CryptoWebPort(ITransportChannel transport, byte[] md5, bool encryptOn)
		{
			// A null hash is rejected only when encryption is requested.
			if(md5 == null & encryptOn)
				throw new ArgumentNullException("md5");

			this.transport = transport ?? throw new ArgumentNullException("transport");
			this.md5 = md5;
			this.encryptOn = encryptOn;
		}

		public event EventHandler Opened
		{
			add { transport.Opened += value; }
			remove { transport.Opened -= value; }
		}

		public string ChannelIdent => transport.ChannelIdent;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool isOpened;
		/// <summary>
		/// True only after a successful handshake and while the inner channel is still open.
		/// </summary>
		public bool IsOpen => isOpened && transport.IsOpen;

		public ICollection<ErrorDescription> OpenErrors
		{
			get
			{
				// Builds a new snapshot on each call, so a returned collection does not follow
				// later changes.
				var errors = new List<ErrorDescription>();
				errors.AddRange(transport.OpenErrors);
				errors.AddRange(localErrors);
				return new ReadOnlyCollection<ErrorDescription>(errors);
			}
		}

		public bool Open(CancellationToken cancel)
		{
			if(IsOpen)
				return true;

			// Resets isOpened and clears errors left from an earlier attempt before reopening the
			// inner channel.
			Close();
			
			if(!transport.Open(cancel))
			{
				Log.Debug($"Транспорт {ChannelIdent}: Не удалось открыть транспорт");
				return false;
			}
			
			Log.Debug($"Транспорт {ChannelIdent}: Транспорт успешно открыт");
			
			// Any Step1 failure (write, read, bad reply or key setup) is reported as an invalid
			// password.
			if(!Step1())
			{
				localErrors.Add(new ErrorDescription { FormatString = "@+OpenAdapter.InvalidPassword" });
				return false;
			}

			Thread.Sleep(10);
			// Step2 must follow Step1: it needs serverRnd and, with encryption on, uses the aes
			// session Step1 created.
			isOpened = Step2();
			
			Log.Debug(($"Транспорт {ChannelIdent}: Авторизация {(isOpened ? "выполнена" : "не пройдена")}"));
			if(!isOpened)
				localErrors.Add(new ErrorDescription { FormatString = "@+OpenAdapter.InvalidPassword" });

			return isOpened;
		}

		public void Close()
		{
			isOpened = false;
			localErrors.Clear();
			transport.Close();
		}

		public bool Write(byte[] buffer, int timeout = 0)
		{
			try
			{
				// Encrypt adds padding and ciphers only once startCrypt is set; otherwise the
				// buffer is sent unchanged.
				var result = transport.Write(Encrypt(buffer), timeout);
				if(!result)
				{
					Log.Error($"{ChannelIdent}: Криптосессия разрушена (отправка). Тайм-аут отправки ({(timeout == 0 ? "default" : timeout.ToString("D"))} мс) по зашифрованному каналу. Соединение будет закрыто.");
					// Close clears isOpened, so IsOpen turns false after a send failure;
					// exceptions are only logged and rethrown.
					Close();
				}

				return result;
			}
			catch(Exception ex)
			{
				Log.Error("Исключение в CryptoWebPort.Write", ex);
				throw;
			}
		}

		public byte[] Read(int timeout = 0)
		{
			var raw = transport.Read(timeout);
			// Decrypt returns null for an empty message or an oversized padding count; that, like
			// a null raw read, closes the channel.
			var data = raw == null ? null : Decrypt(raw, raw.Length);
			if(data == null)
			{
				Log.Error($"{ChannelIdent}: Криптосессия разрушена (получение). Тайм-аут ожидания ответа ({(timeout == 0 ? "default" : timeout.ToString("D"))} мс) по зашифрованному каналу. Соединение будет закрыто.");
				Close();
			}
			return data;
		}
		
		public void CancelIo()
		{
			transport.CancelIo();
		}

		public async Task<bool> WriteAsync(byte[] buffer, CancellationToken token)
		{
			var result = await transport.WriteAsync(await EncryptAsync(buffer, token), token);
			if(!result)
				Close();

			return result;
		}

		public async Task<byte[]> ReadAsync(CancellationToken token)
		{
			var raw = await transport.ReadAsync(token);
			// A null from DecryptAsync is returned without closing the channel.
			if(raw != null)
				return await DecryptAsync(raw, raw.Length, token);

			Close();
			return null;
		}

		#region Аутентификация канала

		protected virtual byte[] GetPack1()
		{
			// Three fixed header bytes, the encryption flag, four client random bytes, then the
			// XOR of the first eight bytes in the last slot.
			var b = new byte[] { 0xD9, 0x05, 0x06, encryptOn ? (byte)1 : (byte)0, clientRnd[0], clientRnd[1], clientRnd[2], clientRnd[3], 0x00 };
			b[b.Length - 1] = GetXOR(b, b.Length - 1);
			return b;
		}

		protected virtual bool CheckResponseForStep1(byte[] response, out byte[] serverRandom)
		{
			serverRandom = null;

			// Needs eight bytes so that the server random at indexes 4..7 exists; a short or null
			// reply logs the text for code 3.
			if(response is null || response.Length < 8)
			{
				Log.Debug($"Транспорт {ChannelIdent}: {ErrorToString(3)}");
				return false;
			}

			// High bit of byte 2 marks success; otherwise byte 2 is the error code, so 0x08 logs
			// the busy-socket text.
			if((response[2] & 0x80) == 0)
			{
				Log.Debug($"Транспорт {ChannelIdent}: {ErrorToString(response[2])}");
				return false;
			}

			serverRandom = new[] { response[4], response[5], response[6], response[7] };
			return true;
		}

		protected virtual byte[] GetPack2(byte[] md5PassHashed)
		{
			// Twenty bytes: three header bytes, the 16-byte proof at indexes 3..18, and the XOR of
			// bytes 0..18 at index 19.
			var b = new byte[20];
			b[0] = 0xD9;
			b[1] = 0x10;
			b[2] = 0x07;
			for(var i = 0; i < 16; i++)
				b[3 + i] = md5PassHashed[i];

			b[19] = GetXOR(b, 19);
			return b;
		}

		#endregion

		private bool Step1()
		{
			Log.Debug($"Транспорт {ChannelIdent}: Авторизация, Шаг 1…");
			startCrypt = false;
			clientRnd = new byte[4];
			using(var rngCsp = new RNGCryptoServiceProvider())
				rngCsp.GetBytes(clientRnd);

			var b = GetPack1();
			// startCrypt was reset above, so this packet and its reply pass through Write and Read
			// unencrypted.
			if(!Write(b))
			{
				Log.Debug($"Транспорт {ChannelIdent}: ошибка авторизации код 1");
				return false;
			}

			var rsp = Read();
			if(rsp == null)
			{
				Log.Debug($"Транспорт {ChannelIdent}: ошибка авторизации код 2");
				return false;
			}

			if(!CheckResponseForStep1(rsp, out serverRnd))
				return false;

			// Keys are built if this side asked for encryption or the reply sets byte 3 to 1. In
			// the second case a null md5 throws inside the try and is logged as code 3.
			if(encryptOn || rsp[3] == 1)
			{
				try
				{
					using(MD5 md5Hash = MD5.Create())
					{
						// Key input is "key" plus serverRnd, clientRnd and the hash (27 bytes);
						// the IV input below uses "iv" with the same 24 bytes. MD5 of each gives
						// the 16-byte key and IV.
						var load = new byte[3 + 24];
						load[0] = 0x6B;//k
						load[1] = 0x65;//e
						load[2] = 0x79;//y
						var data = new byte[24];
						for(var i = 0; i < 4; i++)
							data[i] = serverRnd[i];

						for(var i = 4; i < 8; i++)
							data[i] = clientRnd[i - 4];

						for(var i = 8; i < 24; i++)
							data[i] = md5[i - 8];

						Array.Copy(data, 0, load, 3, data.Length);
						var load_v = new byte[10 + 16];
						load_v[0] = 0x69;//i
						load_v[1] = 0x76;//v
						for(var i = 2; i < 6; i++)
							load_v[i] = serverRnd[i - 2];

						for(var i = 6; i < 10; i++)
							load_v[i] = clientRnd[i - 6];

						for(var i = 10; i < 26; i++)
							load_v[i] = md5[i - 10];

						key = md5Hash.ComputeHash(load);
						iv = md5Hash.ComputeHash(load_v);
						aes?.Dispose();
						aes = Aes.Create();
						aes.Key = key;
						aes.IV = iv;
						aes.Mode = CipherMode.CBC;
						// No built-in padding: Encrypt and Decrypt add and strip their own
						// trailing count bytes.
						aes.Padding = PaddingMode.None;
						// From here on every Write and Read, including the Step2 exchange, is
						// encrypted.
						startCrypt = true;
					}
				}
				catch(Exception)
				{
					Log.Debug($"Транспорт {ChannelIdent}: ошибка авторизации код 3");
					return false;
				}
			}

			return true;
		}

		private bool Step2()
		{
			Log.Debug($"Транспорт {ChannelIdent}: Авторизация, Шаг 2…");


			Check.EnsureNotNull(serverRnd);
			Check.EnsureNotNull(clientRnd);
			Check.EnsureNotNull(md5);

			Check.Ensure(serverRnd.Length == 4);
			Check.Ensure(clientRnd.Length == 4);
			Check.Ensure(md5.Length == 16);

			var l1 = serverRnd.Length;
			var l2 = clientRnd.Length;
			var l3 = md5.Length;

			byte[] b;
			using(var md5Hash = MD5.Create())
			{
				// Proof is MD5 of serverRnd, clientRnd and md5 concatenated (24 bytes), so it
				// changes with each handshake's randoms.
				var data = new byte[l1 + l2 + l3];

				for(var i = 0; i < l1; i++)
					data[i] = serverRnd[i];

				for(var i = 0; i < l2; i++)
					data[l1 + i] = clientRnd[i];

				for(var i = 0; i < l3; i++)
					data[l1 + l2 + i] = md5[i];

				var data1 = md5Hash.ComputeHash(data);
				b = GetPack2(data1);
			}

			if(!Write(b))
			{
				Log.Debug($"Транспорт {ChannelIdent}: ошибка авторизации код 4");
				return false;
			}

			var rsp = Read();
			if(rsp == null)
			{
				Log.Debug($"Транспорт {ChannelIdent}: ошибка авторизации код 5");
				return false;
			}

			if(rsp.Length < 3)
			{
				Log.Debug($"Транспорт {ChannelIdent}: ошибка авторизации код 6. Длина ответа менее требуемой.");
				return false;
			}

			// Code 9 without the high bit throws AuthAdapterException instead of returning false;
			// any other reply without the high bit returns false.
			if((rsp[2] & 0x80) == 0 && rsp[2] == 0x09)
			{
				Log.DebugFormat("Транспорт {0}: {1}", ChannelIdent, ErrorToString(rsp[2]));
				throw new AuthAdapterException();
			}

			return (rsp[2] & 0x80) != 0;
		}

		#region CBC Encrypt/Decrypt

		private byte[] Encrypt(byte[] mes)
		{
			if(startCrypt)
			{
				var l = mes.Length;
				// Rounds up to the next multiple of 16 and always adds at least one byte. For
				// example, 5 bytes become 16 with eleven 0x0B fill bytes, and 16 bytes become 32
				// with sixteen 0x10 bytes.
				var l2 = (l >> 4) + 1 << 4;
				var bb = new byte[l2];
				var l1 = bb.Length;
				var l3 = l1 - l;
				Buffer.BlockCopy(mes, 0, bb, 0, l);
				for(var k = 0; k < l3; k++)
					bb[l + k] = (byte)l3;

				using(var msEncrypt = new MemoryStream())
				{
					using(var csEncrypt = new CryptoStream(msEncrypt, aes.CreateEncryptor(),
						CryptoStreamMode.Write))
					{
						csEncrypt.Write(bb, 0, l1);
						csEncrypt.Close();
						mes = msEncrypt.ToArray();
						// Next IV is the last ciphertext block XORed with the session iv; iv
						// itself never changes. Decrypt replaces the same aes.IV, so sends and
						// receives share one chain.
						var newIV = new byte[16];
						var start = l1 - 16;
						for(var i = 0; i < 16; i++)
							newIV[i] = (byte)(mes[start + i] ^ iv[i]);

						aes.IV = newIV;
					}
				}
			}

			return mes;
		}

		private byte[] Decrypt(byte[] mes, int len)
		{
			// Empty input yields null, which Read treats as a broken session.
			if(len == 0)
				return null;

			if(startCrypt)
			{
				// Copies the ciphertext so that its last 16 bytes can derive the next IV the same
				// way Encrypt does.
				var decodedData = new byte[len];
				Buffer.BlockCopy(mes, 0, decodedData, 0, len);
				using(var msDecrypt = new MemoryStream(mes))
				{
					byte[] msDecryptArray;
					using(var csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Read))
					{
						msDecryptArray = new byte[len];
						csDecrypt.Read(msDecryptArray, 0, len);
						csDecrypt.Close();
						var newIV = new byte[16];
						for(var i = 0; i < 16; i++)
							newIV[i] = (byte)(decodedData[len - 16 + i] ^ iv[i]);

						aes.IV = newIV;
					}

					// The last plaintext byte gives the padding count, so len 16 ending in 0x0B
					// leaves 5 bytes. A count equal to or above len returns null.
					var l3 = msDecryptArray[len - 1];
					if((len - l3) <= 0)
						return null;

					mes = new byte[len - l3];
					for(var i = 0; i < mes.Length; i++)
						mes[i] = msDecryptArray[i];
				}
			}

			return mes;
		}

		/// <summary>
		/// Same padding and IV chaining as Encrypt, with the stream write awaited and cancellable
		/// through token.
		/// </summary>
		private async Task<byte[]> EncryptAsync(byte[] mes, CancellationToken token)
		{
			if(startCrypt)
			{
				var l = mes.Length;
				var l2 = (l >> 4) + 1 << 4;
				var data_to_enc = new byte[l2];
				var data_to_enc_length = data_to_enc.Length;
				var l3 = data_to_enc_length - l;
				Buffer.BlockCopy(mes, 0, data_to_enc, 0, l);
				for(var k = 0; k < l3; k++)
					data_to_enc[l + k] = (byte)l3;

				using(var msEncrypt = new MemoryStream())
				{
					using(var csEncrypt = new CryptoStream(msEncrypt, aes.CreateEncryptor(),
						CryptoStreamMode.Write))
					{
						await csEncrypt.WriteAsync(data_to_enc, 0, data_to_enc_length, token);
						csEncrypt.Close();

						mes = msEncrypt.ToArray();
						var newIV = new byte[16];

						var start = data_to_enc_length - 16;

						for(var i = 0; i < 16; i++)
							newIV[i] = (byte)(mes[start + i] ^ iv[i]);

						aes.IV = newIV;
					}
				}
			}

			return mes;
		}

		/// <summary>
		/// Same steps as Decrypt, with the stream read awaited and cancellable through token.
		/// </summary>
		private async Task<byte[]> DecryptAsync(byte[] mes, int len, CancellationToken token)
		{
			if(len == 0)
				return null;

			if(startCrypt)
			{
				var decodedData = new byte[len];
				Buffer.BlockCopy(mes, 0, decodedData, 0, len);
				using(var msDecrypt = new MemoryStream(mes))
				{
					byte[] msDecryptArray;
					using(var csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Read))
					{
						msDecryptArray = new byte[len];
						await csDecrypt.ReadAsync(msDecryptArray, 0, len, token);
						csDecrypt.Close();
						var newIV = new byte[16];

						for(var i = 0; i < 16; i++)
							newIV[i] = (byte)(decodedData[len - 16 + i] ^ iv[i]);

						aes.IV = newIV;
					}

					var l3 = msDecryptArray[len - 1];
					if((len - l3) <= 0)
						return null;

					mes = new byte[len - l3];
					for(var i = 0; i < mes.Length; i++)
						mes[i] = msDecryptArray[i];
				}
			}

			return mes;
		}

		#endregion

		/// <summary>
		/// XOR of the first size bytes, used as the trailing checksum of both handshake packets;
		/// bytes 0x01, 0x02, 0x03 give 0x00.
		/// </summary>
		protected static byte GetXOR(IList<byte> data, int size)
		{
			byte xor = 0;
			for(var i = 0; i < size; i++)
				xor ^= data[i];

			return xor;
		}

		private static string ErrorToString(int error)
		{
			// Turns the byte-2 reply codes, and code 3 for a short reply, into log text; unlisted
			// codes get a generic message.
			switch(error)
			{
				case 0:
					return "неверная контрольная сумма";
				case 1:
					return "нет места в буфере на отправку к LON MCU";
				case 2:
					return "нет больше принятых пакетов из LON MCU";
				case 3:
					return "неверный формат параметров команды";
				case 4:
					return "ошибка авторизации";
				case 5:
					return "команда недоступна: пароль доступа к сетевому интерфейсу не установлен";
				case 6:
					return "нарушение порядка авторизации";
				case 7:
					return "предупреждение о блокировке ip-адреса";
				case 8:
					return "сокет занят другим клиентом";
				case 9:
					return "неверный формат пакета";
				default:
					return "не известная ошибка";
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoWebPort));
		private bool disposed;

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs the same cleanup from Dispose and from the finalizer; errors are logged rather than
		/// thrown, and the disposed flag makes repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(disposed)
				return;

			try
			{
				if(transport != null)
					transport.Dispose();
				aes?.Dispose();
			}
			catch(Exception ex)
			{
				Log.Debug($"Транспорт {ChannelIdent}: Ошибка при финализации.", ex);
			}

			disposed = true;
		}

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		~CryptoWebPort()
		{
			Dispose(false);
		}

		#endregion
	}
}
