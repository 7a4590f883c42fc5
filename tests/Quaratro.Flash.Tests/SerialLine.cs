using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Devices;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// Runs the serial line stand-in (stubs/SerialLine/serial-line) for one port: the program's end
    /// is COM&lt;n&gt; in the current folder, the scale's end the pipe COM&lt;n&gt;.device, where Write puts
    /// bytes.
    /// </summary>
    internal sealed class SerialLine : IDisposable
    {
        private static readonly string folder = TestFolder.Create();
        private readonly Process process;
        private readonly FileStream device;
        private readonly string[] files;

        static SerialLine()
        {
            // The program opens its port name "COM<n>" as a path in the current folder.
            Environment.CurrentDirectory = folder;
        }

        public SerialLine(byte port)
        {
            var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/SerialLine/serial-line"));
            process = Process.Start(new ProcessStartInfo(script, port.ToString()) { WorkingDirectory = folder, UseShellExecute = false });
            files = new[] { Path.Combine(folder, "COM" + port), Path.Combine(folder, "COM" + port + ".device") };
            Wait.Until(() => File.Exists(files[0]) && File.Exists(files[1]));
            device = new FileStream(files[1], FileMode.Open, FileAccess.Write);
        }

        /// <summary>
        /// A frame as a scale sends it: STX, data, CRC, CR LF, ETX.
        /// </summary>
        public static string Frame(string data, string crc)
        {
            return "\u0002" + data + crc + "\r\n\u0003";
        }

        public void Write(string bytes)
        {
            var data = Encoding.ASCII.GetBytes(bytes);
            device.Write(data, 0, data.Length);
            device.Flush();
        }

        public void Dispose()
        {
            device.Dispose();
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            foreach (var link in files)
                File.Delete(link);
        }
    }

    /// <summary>
    /// Collects what DeviceEnvironment.QuantityReceived passes on.
    /// </summary>
    internal sealed class Readings : IDisposable
    {
        private readonly BlockingCollection<IQuantity> received = new BlockingCollection<IQuantity>();

        public Readings()
        {
            DeviceEnvironment.QuantityReceived += onQuantityReceived;
        }

        private void onQuantityReceived(object sender, Wireless.QuantityReceivedEventArgs e)
        {
            received.Add(e.Quantity);
        }

        /// <summary>
        /// The next reading as text (metres, kilograms), "null" for a null quantity.
        /// </summary>
        public string Next()
        {
            IQuantity quantity;
            Assert.True(received.TryTake(out quantity, 5000), "no reading arrived");
            return quantity == null ? "null" : quantity.ToString();
        }

        public void Dispose()
        {
            DeviceEnvironment.QuantityReceived -= onQuantityReceived;
        }
    }

    internal static class Wait
    {
        public static void Until(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    internal static class TestFolder
    {
        public static string Create()
        {
            var folder = Path.Combine(Path.GetTempPath(), "quaratro-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
