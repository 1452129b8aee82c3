using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using Core;
using Core.SApi;
using HidSharp;
using log4net;
using HidUtils;
using BaseAdapter;
using BaseAdapter.Exceptions;

// ReSharper disable InconsistentlySynchronizedField

namespace BaseAdapterTransport.Core.Transport.Impl
{
	/// <summary>
	/// HID report channel opened by device name, with retries, detach tracking, and reads that skip
	/// reports whose second byte has zero in its low seven bits.
	/// </summary>
	internal class HidDeviceTransport : IHidTransport, IHidInformation
	{
		#region Fields
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string channelIdent;

		private HidStream hidStream;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private volatile bool opened;
		private volatile bool disposed;
		private const int defaultWriteTimeout = 300;
		private const int defaultReadTimeout = 500;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
		private static AdapterConfiguration AdapterConfiguration { get; } = new AdapterConfiguration();

		/// <summary>
		/// HRESULTs reported to the user as "device busy" rather than a generic open failure.
		/// </summary>
		private static ISet<int> DeviceInUse { get; } = new HashSet<int>
		{
			// ERROR_SHARING_VIOLATION
			unchecked((int)0x80070020),
			// E_ACCESSDENIED
			unchecked((int)0x80070005),
		};

		/// <summary>
		/// Two attempts, 5 s apart, capped at 60 s overall; Close waits up to 3 s for the stream's
		/// Closed event.
		/// </summary>
		private class Parameters
		{
			public int MaxAttempts { get; } = 2;
			public TimeSpan OpenAttemptsTimeout { get; } = TimeSpan.FromSeconds(60);
			public TimeSpan ConnectTimeout { get; } = TimeSpan.FromSeconds(3);
			public int NextAttemptDelay { get; } = 5000;
		}

		private readonly ManualResetEvent evtOpen = new ManualResetEvent(false);
		private readonly ManualResetEvent evtClose = new ManualResetEvent(false);

		private Parameters OpenParameters { get; } = new Parameters();

		private CancellationTokenSource TokenSource { get; set; } = new CancellationTokenSource();
		#endregion

		public event EventHandler Inserted;
		public event EventHandler Removed;

		public string ProductString { get; private set; }

		public int VendorId { get; private set; }

		public int ProductId { get; private set; }

		public int Version { get; private set; }

		public ICollection<ErrorDescription> OpenErrors { get; } = new List<ErrorDescription>();

		private string DeviceName { get; }

		public HidDeviceTransport(string deviceName)
		{
			DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
		}

		public event EventHandler Opened;

		public string ChannelIdent => channelIdent ?? (channelIdent = "USB: " + DeviceName);

		public bool IsOpen => !disposed && hidStream != null && opened;

		public bool Open(CancellationToken cancel)
		{
			var stopwatch = Stopwatch.StartNew();

			for (var i = 0; i < OpenParameters.MaxAttempts; i++)
			{
				try
				{
					if(Log.IsDebugEnabled)
						Log.DebugFormat($"{ChannelIdent}: Открытие устройства, попытка #{i + 1} из {OpenParameters.MaxAttempts}.");

					if(cancel.IsCancellationRequested)
						return false;

					// PvtOpen signals failure by throwing; only the log sees it here, and
					// OpenErrors keeps the reason from the last attempt.
					if(PvtOpen(cancel))
						return true;
				}
				catch(Exception)
				{
					if(Log.IsDebugEnabled)
						Log.DebugFormat($"{ChannelIdent}: Ошибка при #{i + 1} попытке открытия соединения.");
				}

				if(i < OpenParameters.MaxAttempts - 1)
					Thread.Sleep(OpenParameters.NextAttemptDelay);

				if(stopwatch.Elapsed > OpenParameters.OpenAttemptsTimeout)
					break;
			}

			return false;
		}

		private bool PvtOpen(CancellationToken cancel)
		{
			if(IsOpen)
				return true;

			// Close also removes the detach handler, so subscribing again below never stacks
			// handlers across attempts.
			Close();
			OpenErrors.Clear();

			var device = UsbAdapterUtils.GetHidDeviceByName(DeviceName, out var serialNumber, out var productString);
			// Subscribed before the lookup, so a failed lookup keeps the handler until the next
			// Close.
			UsbAdapterUtils.DeviceDetach += UsbAdapterUtils_OnDeviceDetach;
			if(device == null)
			{
				Log.ErrorFormat("{0}: Не удалось обнаружить устройство.", ChannelIdent);
				OpenErrors.Add(new ErrorDescription { FormatString = "@+OpenAdapter.USB", Parameters = new object[] { DeviceName } });
				throw new OpenAdapterException(DeviceName);
			}

			try
			{
				VendorId = device.VendorID;
				ProductId = device.ProductID;
				Version = device.ReleaseNumberBcd;
				ProductString = productString;
			}
			catch(Exception)
			{
				if(Log.IsDebugEnabled)
				{
					var msg = $"{ChannelIdent}: Исключение при кешировании параметров USB-адаптера.";
					Log.Debug(msg);
				}

				throw new OpenAdapterException(DeviceName);
			}

			opened = false;

			try
			{
				var openConfig = new OpenConfiguration();
				if(AdapterConfiguration.UsbExclusive)
				{
					// Exclusive mode also turns off interruptible opening.
					openConfig.SetOption(OpenOption.Exclusive, true);
					openConfig.SetOption(OpenOption.Interruptible, false);
				}

				cancel.ThrowIfCancellationRequested();

				hidStream = device.Open(openConfig);
				opened = true;
			}
			catch(Exception ex)
			{
				Log.ErrorFormat("{0}: Ошибка открытия устройства {1}: {2} (Код ошибки: {3})", ChannelIdent, DeviceName, ex.Message, ex.HResult);
				OpenErrors.Add(new ErrorDescription { FormatString = DeviceInUse.Contains(ex.HResult) ? "@+OpenAdapter.USB.Busy" : "@+OpenAdapter.USB", Parameters = new object[] { DeviceName } });
				throw new OpenAdapterException(DeviceName, ex);
			}

			hidStream.Closed += HidStreamOnClosed;

			// Reset before Inserted fires, so a wait in Close only sees Closed events from this
			// stream.
			evtClose.Reset();
			evtOpen.Set();
			Inserted?.Invoke(this, EventArgs.Empty);

			if(Log.IsDebugEnabled)
			{
				Log.DebugFormat("{0}: {1}", ChannelIdent, IsOpen ? "Устройство открыто успешно." : "Не удалось открыть устройство");
			}

			return IsOpen;
		}

		private void UsbAdapterUtils_OnDeviceDetach(object sender, DeviceDetachedEventArgs e)
		{
			if(DeviceName == e.DeviceName)
			{
				Log.DebugFormat(ChannelIdent + ": Устройство отсоединено.");
				Close();
			}
		}

		private void HidStreamOnClosed(object sender, EventArgs e)
		{
			opened = false;
			evtClose.Set();
			Removed?.Invoke(this, EventArgs.Empty);
		}

		public void Close()
		{
			if(disposed)
				return;

			OpenErrors.Clear();
			UsbAdapterUtils.DeviceDetach -= UsbAdapterUtils_OnDeviceDetach;

			try
			{
				evtOpen.Reset();

				opened = false;
				// Cleared before closing so IsOpen turns false at once for other threads.
				var local = hidStream;
				hidStream = null;

				if(local != null)
				{
					Log.Debug($"{ChannelIdent}: Закрытие устройства…");
					local.Close();

					// Unhooked only after Close, so this stream's own Closed event still sets
					// evtClose and raises Removed.
					local.Closed -= HidStreamOnClosed;
					local.Dispose();

					evtClose.WaitOne(OpenParameters.ConnectTimeout);
					Log.Debug($"{ChannelIdent}: Адаптер успешно закрыт.");
				}
			}
			catch(Exception ex)
			{
				Log.Error($"{ChannelIdent}: Исключение при закрытии HID-устройства:", ex);
			}
		}

		public bool Write(byte[] buffer, int timeout = 0)
		{
			if(!IsOpen)
				return false;

			try
			{
				if(TokenSource.IsCancellationRequested)
					return false;

				// Zero or negative means the default: 300 ms for writes, 500 ms for reads.
				hidStream.WriteTimeout = timeout <= 0 ? defaultWriteTimeout : timeout;
				hidStream.Write(buffer);
				return true;
			}
			catch(Exception ex)
			{
				Log.ErrorFormat(ChannelIdent + ": Ошибка записи: {0}", ex.Message);
				Close();
				return false;
			}
		}

		public byte[] Read(int timeout = 0)
		{
			if(!IsOpen)
				return null;

			try
			{
				hidStream.ReadTimeout = timeout <= 0 ? defaultReadTimeout : timeout;
				var swatch = new Stopwatch().Do(stopwatch => stopwatch.Start());
				// Taken once: CancelIo swaps in a new source and cancels the one this read started with.
				var cancelToken = TokenSource.Token;

				do
				{
					if(cancelToken.IsCancellationRequested)
						return null;

					var answer = hidStream.Read();
					// Null, short, or flagged reports are returned; others are skipped until
					// ReadTimeout has passed since the start, then null.
					if(answer is null || answer.Length < 2 || (answer[1] & 0x7F) != 0)
						return answer;
				}
				while(swatch.ElapsedMilliseconds < hidStream.ReadTimeout);
				return null;
			}
			catch(TimeoutException)
			{
				return null;
			}
			catch(Exception ex)
			{
				Log.ErrorFormat(ChannelIdent + ": Ошибка чтения: {0}", ex.Message);
				Close();
				return null;
			}
		}

		public void CancelIo()
		{
			// The new source is installed before cancelling, so later reads start uncancelled and
			// only reads holding the old token stop.
			var local = TokenSource;
			TokenSource = new CancellationTokenSource();
			local.Cancel(false);
			local.Dispose();
		}

		public async Task<bool> WriteAsync(byte[] buffer, CancellationToken token)
		{
			if(!IsOpen)
				return false;

			try
			{
				await hidStream.WriteAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
			}
			catch(OperationCanceledException)
			{
				throw;
			}
			catch(Exception ex)
			{
				Log.Debug(ex);
				Close();
				return false;
			}

			return true;
		}

		public async Task<byte[]> ReadAsync(CancellationToken token)
		{
			// Returns an empty array when closed, unlike Read, which returns null.
			if(!IsOpen)
				return Array.Empty<byte>();

			try
			{
				var buffer = new byte[hidStream.Device.GetMaxInputReportLength()];

				int count;
				do
				{
					count = await hidStream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
				}
				while(count >= 2 && (buffer[1] & 0x7F) == 0 && !token.IsCancellationRequested);

				Array.Resize(ref buffer, count);
				return buffer;
			}
			catch(OperationCanceledException)
			{
				throw;
			}
			catch(Exception ex)
			{
				Log.Debug(ex);
				Close();
				return null;
			}
		}

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(disposed)
				return;

			Log.DebugFormat("Dispose {0}", DeviceName);

			// Close must run before disposed is set, because Close does nothing once disposed.
			Close();
			disposed = true;

			if(disposing)
			{
				Inserted = null;
				Removed = null;
				evtOpen.SafeSafeDispose();
				evtClose.SafeSafeDispose();
				TokenSource.Cancel(false);
				TokenSource.Dispose();
				TokenSource = null;
			}
		}

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		~HidDeviceTransport()
		{
			Dispose(false);
		}

		#endregion


	}
}
