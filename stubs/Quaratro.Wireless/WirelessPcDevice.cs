// Stand-in for the driver of the PC radio module (a device), written from the calls that the Flash
// program makes. It simulates the module: the three cells, their devices and their readings come
// from a text file whose path the environment variable QUARATRO_WIRELESS_MODULE gives. Lines:
//   channels <cell> <channel> <channel> <channel>   the channels of cell 0, 1 or 2
//   device <cell> <type> <serial number>             a device registered in the cell; serial
//                                                    number "-": it does not answer
//   waiting <type> <serial number>                   a device waiting to register (learn mode)
//   weight <type> <kg>                               a weight reading from a device of that type
//   height <transmitter id> <metres>                 a height reading
//   reset                                            the module resets, as when it is unplugged:
//                                                    it must be initialized again
// Blank lines and lines starting with # are ignored. Lines added to the file while the program
// runs take effect at once; readings reach the program only when a device of that type is
// registered in the active cell.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Quaratro.Wireless.PcDevice
{
    public class WirelessPcDevice
    {
        public const string SimulationFileVariable = "QUARATRO_WIRELESS_MODULE";
        private const int CellCount = 3;

        private readonly char decimalSeparator;
        private readonly object sync = new object();
        private readonly Queue<KeyValuePair<WIRELESS_EVENT, object>> events = new Queue<KeyValuePair<WIRELESS_EVENT, object>>();
        private readonly AutoResetEvent wakeDriver = new AutoResetEvent(false);
        private readonly List<byte>[] channels = new List<byte>[CellCount];
        private readonly List<KeyValuePair<byte, string>>[] devices = new List<KeyValuePair<byte, string>>[CellCount];
        private readonly List<KeyValuePair<byte, string>> waiting = new List<KeyValuePair<byte, string>>();
        private string filePath;
        private long fileOffset;
        private Thread driver;
        private byte activeCell;
        private bool isLearning;
        private object currentData;

        /// <param name="decimalSeparator">The decimal mark of the weight texts it reports.</param>
        public WirelessPcDevice(char decimalSeparator)
        {
            this.decimalSeparator = decimalSeparator;
        }

        /// <summary>
        /// Raised on the driver's thread when events are queued.
        /// </summary>
        public event EventHandler DataReceived;

        /// <summary>
        /// Finds the module and reads its state; throws WirelessModulNotFoundException when none is
        /// attached.
        /// </summary>
        public void InitWireless()
        {
            var path = Environment.GetEnvironmentVariable(SimulationFileVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new WirelessModulNotFoundException("No PC radio module found");
            }
            lock (sync)
            {
                for (int cell = 0; cell < CellCount; cell++)
                {
                    channels[cell] = new List<byte>();
                    devices[cell] = new List<KeyValuePair<byte, string>>();
                }
                waiting.Clear();
                events.Clear();
                activeCell = 0;
                isLearning = false;
                filePath = path;
                fileOffset = 0;
                // Readings already in the file are history; only later ones are reported.
                foreach (var line in readNewLines())
                {
                    applyLine(line, false);
                }
            }
            if (driver == null)
            {
                driver = new Thread(runDriver) { IsBackground = true, Name = "Radio module driver" };
                driver.Start();
            }
        }

        public void SetNetworkId(byte networkId)
        {
            if (networkId >= CellCount)
            {
                throw new ArgumentOutOfRangeException("networkId", networkId, "The radio module has cells 0 to 2");
            }
            lock (sync)
            {
                checkInitialized();
                activeCell = networkId;
            }
        }

        public void RequestNetworkId()
        {
            answer(WIRELESS_EVENT.WE_NETWORK_ID, () => activeCell);
        }

        public void RequestChannel()
        {
            answer(WIRELESS_EVENT.WE_CHANNEL, () => new List<byte>(channels[activeCell]));
        }

        /// <summary>
        /// Here the best channels are the cell's channels.
        /// </summary>
        public void WirelessPcRequestBestChannel()
        {
            RequestChannel();
        }

        public void RequestConnectedDevices()
        {
            answer(WIRELESS_EVENT.WE_CONNECTED_DEVICE, () => devices[activeCell].Select(d => d.Key).ToArray());
        }

        /// <summary>
        /// The device of that type in the active cell answers with its serial number and type, or
        /// the module reports that it gave no answer.
        /// </summary>
        public void RequestSerialNumber(byte deviceType)
        {
            lock (sync)
            {
                checkInitialized();
                var device = devices[activeCell].FirstOrDefault(d => d.Key == deviceType);
                if (device.Value == null || device.Value == "-")
                {
                    enqueue(WIRELESS_EVENT.WE_INTERNAL_EVENT, INTERNAL_WIRELESS_EVENT.WE_SERIAL_NUMBER_ERROR);
                }
                else
                {
                    enqueue(WIRELESS_EVENT.WE_SERIAL_NUMBER, new[] { device.Value, deviceType.ToString(CultureInfo.InvariantCulture) });
                }
            }
        }

        /// <summary>
        /// Sets the active cell's channels. In learn mode the waiting devices then register in the
        /// active cell, replacing a device of the same type.
        /// </summary>
        public void SetChannel(List<byte> channelIds)
        {
            lock (sync)
            {
                checkInitialized();
                channels[activeCell] = new List<byte>(channelIds);
                if (isLearning && waiting.Count > 0)
                {
                    foreach (var device in waiting)
                    {
                        devices[activeCell].RemoveAll(d => d.Key == device.Key);
                        devices[activeCell].Add(device);
                    }
                    waiting.Clear();
                    enqueue(WIRELESS_EVENT.WE_INTERNAL_EVENT, INTERNAL_WIRELESS_EVENT.WE_WIRELESS_DEVICE_CHANGED);
                }
            }
        }

        public void StartMasterLearn()
        {
            lock (sync)
            {
                checkInitialized();
                isLearning = true;
                enqueue(WIRELESS_EVENT.WE_INTERNAL_EVENT, INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_START);
            }
        }

        public void StopMasterLearn()
        {
            lock (sync)
            {
                checkInitialized();
                isLearning = false;
            }
        }

        public bool IsEmpty()
        {
            lock (sync)
            {
                return events.Count == 0;
            }
        }

        /// <summary>
        /// Takes the next event; its data is then read with the matching Get method.
        /// </summary>
        public WIRELESS_EVENT GetEvent()
        {
            lock (sync)
            {
                var next = events.Dequeue();
                currentData = next.Value;
                return next.Key;
            }
        }

        public byte GetNetworkId()
        {
            return current<byte>();
        }

        public List<byte> GetChannel()
        {
            return current<List<byte>>();
        }

        public byte[] GetConnectedDevices()
        {
            return current<byte[]>();
        }

        /// <summary>
        /// The serial number and the device type byte as text.
        /// </summary>
        public string[] GetSerialNumber()
        {
            return current<string[]>();
        }

        /// <summary>
        /// The weight text and the device type byte as text.
        /// </summary>
        public string[] GetWeightString()
        {
            return current<string[]>();
        }

        public HeightReading GetHeightObject()
        {
            return current<HeightReading>();
        }

        public INTERNAL_WIRELESS_EVENT GetInternalEvent()
        {
            return current<INTERNAL_WIRELESS_EVENT>();
        }

        private T current<T>()
        {
            lock (sync)
            {
                if (!(currentData is T))
                {
                    throw new InvalidOperationException("The current event holds no " + typeof(T).Name);
                }
                return (T)currentData;
            }
        }

        private void checkInitialized()
        {
            if (filePath == null)
            {
                throw new WirelessModulNotFoundException("The PC radio module is not initialized");
            }
        }

        private void answer(WIRELESS_EVENT @event, Func<object> data)
        {
            lock (sync)
            {
                checkInitialized();
                enqueue(@event, data());
            }
        }

        private void enqueue(WIRELESS_EVENT @event, object data)
        {
            events.Enqueue(new KeyValuePair<WIRELESS_EVENT, object>(@event, data));
            wakeDriver.Set();
        }

        private void runDriver()
        {
            while (true)
            {
                wakeDriver.WaitOne(50);
                bool hasEvents;
                lock (sync)
                {
                    if (filePath != null)
                    {
                        foreach (var line in readNewLines())
                        {
                            applyLine(line, true);
                        }
                    }
                    hasEvents = events.Count > 0;
                }
                var handler = DataReceived;
                if (hasEvents && handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The complete lines added to the file since the last read.
        /// </summary>
        private IEnumerable<string> readNewLines()
        {
            byte[] added;
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (stream.Length <= fileOffset)
                {
                    return new string[0];
                }
                stream.Seek(fileOffset, SeekOrigin.Begin);
                added = new byte[stream.Length - fileOffset];
                int read = 0;
                while (read < added.Length)
                {
                    read += stream.Read(added, read, added.Length - read);
                }
            }
            int end = Array.LastIndexOf(added, (byte)'\n') + 1;
            fileOffset += end;
            return Encoding.UTF8.GetString(added, 0, end).Split('\n');
        }

        private void applyLine(string line, bool isLive)
        {
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }
            try
            {
                switch (words[0])
                {
                    case "channels":
                        channels[cell(words[1])] = words.Skip(2).Select(w => byte.Parse(w, CultureInfo.InvariantCulture)).ToList();
                        break;
                    case "device":
                        var list = devices[cell(words[1])];
                        var type = byte.Parse(words[2], CultureInfo.InvariantCulture);
                        list.RemoveAll(d => d.Key == type);
                        list.Add(new KeyValuePair<byte, string>(type, words[3]));
                        break;
                    case "waiting":
                        waiting.Add(new KeyValuePair<byte, string>(byte.Parse(words[1], CultureInfo.InvariantCulture), words[2]));
                        break;
                    case "weight":
                        if (isLive && isRegistered(words[1]))
                        {
                            enqueue(WIRELESS_EVENT.WE_WEIGHT, new[] { words[2].Replace('.', decimalSeparator), words[1] });
                        }
                        break;
                    case "height":
                        if (isLive && isRegistered(words[1]))
                        {
                            var metres = double.Parse(words[2], CultureInfo.InvariantCulture);
                            enqueue(WIRELESS_EVENT.WE_HEIGHT, new HeightReading(Math.Round(metres, 3), byte.Parse(words[1], CultureInfo.InvariantCulture)));
                        }
                        break;
                    case "reset":
                        if (isLive)
                        {
                            filePath = null;
                            enqueue(WIRELESS_EVENT.WE_INTERNAL_EVENT, INTERNAL_WIRELESS_EVENT.WE_DEVICE_RESET);
                        }
                        break;
                    default:
                        throw new FormatException("unknown line");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Radio module simulation: line \"{0}\" ignored: {1}", line.Trim(), ex.Message);
            }
        }

        private static int cell(string word)
        {
            var cell = int.Parse(word, CultureInfo.InvariantCulture);
            if (cell < 0 || cell >= CellCount)
            {
                throw new FormatException("cells are 0 to 2");
            }
            return cell;
        }

        private bool isRegistered(string type)
        {
            return devices[activeCell].Any(d => d.Key == byte.Parse(type, CultureInfo.InvariantCulture));
        }
    }
}
