/*
 * Main configures two devices, adds them to an emulator that listens on a loopback port, and opens
 * the adapter by a URI built from that port. Through the adapter it writes two bytes to a device's
 * memory and reads them back. It then waits until each device's service pin has been reported. The
 * delegate is registered before any pin is pressed, and the process exit code shows whether every
 * device was found in time.
 */
using System;
using System.Threading;
using BaseAdapter.Address;
using BaseLonPackets;
using Core;
using LonAdapterDevice;

namespace LonAdapterExample
{
    /// <summary>
    /// Starts the device stand-in (an adapter with two LON devices) on a free loopback port, opens
    /// the adapter by its URI, writes and reads a device's memory, then finds the devices by their
    /// service pins.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var devices = new[]
            {
                new LonDevice(new byte[] { 0x05, 1, 2, 3, 4, 5 }, new byte[] { 0x91, 0, 0, 0, 0, 0x10, 0, 1 }),
                new LonDevice(new byte[] { 0x05, 1, 2, 3, 4, 6 }, new byte[] { 0x92, 0, 0, 0, 0, 0x20, 0, 1 })
            };
            devices[0].Configure(new byte[] { 0x21 }, 2, 5);
            devices[1].Configure(new byte[] { 0x21 }, 2, 6);

            using (var emulator = new LonAdapterEmulator("secret", new byte[] { 0x05, 0xA0, 0xA1, 0xA2, 0xA3, 0xA4 }, 3))
            using (var adapter = new WebiAdapter())
            {
                emulator.Devices.AddRange(devices);
                // The URI's user part repeats the emulator's first constructor argument, and its
                // port is the one the emulator is listening on.
                var uri = $"lon://secret@127.0.0.1:{emulator.Port}/";

                adapter.Open(uri);
                Console.WriteLine($"Opened {uri}: version {adapter.GetVersion()}, address {adapter.GetAddress()}");

                // The values 0x21, 2 and 5 are the same ones passed to devices[0].Configure.
                var device = new ComAddress(new byte[] { 0x21 }, 1, 2, 5);
                var data = new byte[] { 0xCA, 0xFE };
                Console.WriteLine($"Write {BitConverter.ToString(data)} at 0x0100 of {device}: " +
                                  adapter.Write(device, data, data.Length, 0x0100, AdapterMemoryOperations.MainExtRAM));
                // The read uses the same address, offset and memory kind as the write, so it
                // should print CA-FE.
                var read = adapter.Read(device, 2, 0x0100, AdapterMemoryOperations.MainExtRAM);
                Console.WriteLine($"Read 0x0100 of {device}: {BitConverter.ToString(read.Data)}");

                // The count starts at the number of devices, here 2, and each delegate call takes
                // one off it. Wait(5000) is true only if both devices were reported within 5
                // seconds, which gives exit code 0; otherwise the code is 1.
                var found = new CountdownEvent(devices.Length);
                adapter.SetDelegate((name, nid, pid) =>
                {
                    Console.WriteLine($"Found device {name}, program ID {BitConverter.ToString(pid)}");
                    found.Signal();
                });
                foreach (var each in devices)
                    emulator.PressServicePin(each);
                var all = found.Wait(5000);
                adapter.DeleteDelegate(null);
                adapter.Close();
                return all ? 0 : 1;
            }
        }
    }
}
