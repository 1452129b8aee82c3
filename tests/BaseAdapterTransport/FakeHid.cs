/*
 * Lets the USB code run against a HID adapter with no hardware. FakeDeviceList reports whatever
 * devices a test puts in its list, and FakeHidDevice gives each open a new FakeHidStream and keeps
 * it in Stream. The stream serves reports a test queues in Input and records every write in
 * Output. Tests reach the live stream through the device's Stream after the code under test has
 * opened it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using HidSharp;

namespace Tests.BaseAdapterTransport
{
    // A HID adapter kept in the tests (there is no hidraw device here): a HidSharp device list with
    // one device whose stream records written reports and hands out queued input reports.
    internal class FakeDeviceList : DeviceList
    {
        public List<Device> Devices { get; } = new List<Device>();

        /// <summary>
        /// Returns a copy, so a test may change Devices while a caller is still enumerating.
        /// </summary>
        public override IEnumerable<Device> GetAllDevices() => Devices.ToArray();

        public override bool AreDriversBeingInstalled => false;

        /// <summary>
        /// Raises the list's change event so that listeners rescan after a test edits Devices.
        /// </summary>
        public void Changed() => RaiseChanged();
    }

    internal class FakeHidDevice : HidDevice
    {
        private readonly string path;

        public FakeHidDevice(string path)
        {
            this.path = path;
        }

        public FakeHidStream Stream { get; private set; }

        public override string DevicePath => path;

        public override int VendorID => 0x1234;

        public override int ProductID => 0x5678;

        public override int ReleaseNumberBcd => 0x0102;

        public override string GetFileSystemName() => path;

        public override int GetMaxInputReportLength() => 65;

        public override int GetMaxOutputReportLength() => 65;

        public override int GetMaxFeatureReportLength() => 0;

        /// <summary>
        /// Each open replaces Stream, so tests see only the most recent stream.
        /// </summary>
        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) => Stream = new FakeHidStream(this);
    }

    internal class FakeHidStream : HidStream
    {
        public FakeHidStream(HidDevice device) : base(device)
        {
        }

        public BlockingCollection<byte[]> Input { get; } = new BlockingCollection<byte[]>();

        public List<byte[]> Output { get; } = new List<byte[]>();

        /// <summary>
        /// Counts every Read call, including those that time out. It is incremented atomically, so
        /// a count taken from another thread stays exact.
        /// </summary>
        public int Reads;

        public override int ReadTimeout { get; set; }

        public override int WriteTimeout { get; set; }

        public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        // Like HidSharp: waits up to ReadTimeout for a report, else throws TimeoutException.
        public override int Read(byte[] buffer, int offset, int count)
        {
            Interlocked.Increment(ref Reads);
            // With ReadTimeout left at 0, TryTake returns at once, so an empty queue throws
            // straight away. A value of -1 waits without limit.
            if (!Input.TryTake(out var report, ReadTimeout))
                throw new TimeoutException();
            // A report longer than count is cut to count bytes, and the rest is lost.
            Array.Copy(report, 0, buffer, offset, Math.Min(count, report.Length));
            return Math.Min(count, report.Length);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Copies the region, so later reuse of the caller's buffer can't change the recorded
            // report.
            var report = new byte[count];
            Array.Copy(buffer, offset, report, 0, count);
            // The lock keeps concurrent writes from corrupting the List, which is not thread-safe.
            lock (Output)
                Output.Add(report);
        }
    }
}
