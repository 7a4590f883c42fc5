/*
 * Reads weight and height readings from a serial port and turns each valid frame into a Mass or
 * Length quantity. Open and Close decide whether the port is (re)opened for a Device and which
 * measurements are enabled. ReadQuantity collects characters from STX into an 18-character buffer.
 * At ETX, processFrame checks the layout and CRC and passes the frame to the weight or height
 * parser according to its type characters. The index ixFrame is shared by every step: the parsers
 * reset it after a good frame, and discardBadFrame cuts the buffer back to the next STX.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Devices;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;
using Quaratro.Flash.Helpers;
using Strings = Quaratro.Flash.Properties.Resources;

namespace Quaratro.Flash.Serial
{
    internal class SerialReceiver : SerialPort
    {
        public SerialReceiver(bool isForSingleChannelStadiometerOnly)
            : base()
        {
            BaudRate = 1200;
            Parity = Parity.Even;
            DataBits = 8;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            this.isForSingleChannelStadiometerOnly = isForSingleChannelStadiometerOnly;
        }

        #region Frame properties enum, consts
        private const int IX_KK_1 = 2;
        private const int IX_KK_0 = 1;
        private const int IX_BCD_0 = 3;
        private const char STX = '\u0002';
        private const char ETX = '\u0003';
        #endregion

        #region private fields
        /// <summary>
        /// Sized for the longest frame, an 18-character weight frame; ixFrame counts the stored
        /// characters, and 0 means no frame has started.
        /// </summary>
        private readonly char[] frame = new char[18];

        private readonly bool isForSingleChannelStadiometerOnly;
        #endregion

        private int ixFrame;

        public Device Device { get; private set; }

        public bool IsWeightEnabled { get; private set; }

        public bool IsHeightEnabled { get; private set; }

        public void Open(Device device, bool isMultiChannel)
        {
            // Opens only if no port is open yet, and a stadiometer-only receiver never opens in
            // multi-channel mode. A NetworkId of 3 gives the port name "COM3".
            if (Device == null 
                && device != null 
                && device.IsComDevice 
                && !(isForSingleChannelStadiometerOnly && isMultiChannel))
            {
                PortName = string.Format("COM{0}", device.NetworkId);
                ixFrame = 0;
                base.Open();
                Device = device;
            }
            // Also runs for a device opened by an earlier call: weight is enabled unless this
            // receiver is stadiometer-only, and height is enabled in multi-channel mode or when
            // the receiver is stadiometer-only.
            if (Device != null)
            {
                if (!isForSingleChannelStadiometerOnly)
                {
                    IsWeightEnabled = true;
                }
                if (isMultiChannel || isForSingleChannelStadiometerOnly)
                {
                    IsHeightEnabled = true;
                }
            }
        }

        public void Close(Device newDevice, bool isMultiChannel)
        {
            // Outside the stadiometer-only multi-channel case, the port stays open when the same
            // device is passed, so Close(d, m) followed by Open(d, m) keeps it open; the flags are
            // cleared either way.
            if (Device != null 
                && (Device != newDevice || (isForSingleChannelStadiometerOnly && isMultiChannel)))
            {
                base.Close();
                Device = null;
            }
            IsHeightEnabled = false;
            IsWeightEnabled = false;
        }

        internal IEnumerable<char> Frame
        {
            // Take is deferred, so a later enumeration sees the buffer as it is at that time.
            get { return frame.Take(ixFrame); }
            private set
            {
                var charArray = value.ToArray();
                charArray.CopyTo(frame, 0);
                ixFrame = charArray.Length;
            }
        }

        internal IQuantity ReadQuantity()
        {
            // Returns after the first decoded quantity and leaves later bytes for the next call;
            // null means there is no complete valid frame yet, or the stream has ended.
            while (BytesToRead > 0)
            {
                int receivedByte = ReadByte();
                if (receivedByte == -1)
                {
                    Close(null, false);
                    Log.Error("End of stream from serial port {0}", PortName);
                    return null;
                }
                var receivedChar = (char)receivedByte;

                // Bytes before an STX are dropped; once a frame has started, every byte is stored.
                if ((ixFrame > 0) || (receivedChar == STX))
                {
                    frame[ixFrame++] = receivedChar;
                }
                // A frame that fails the checks at ETX stays in the buffer and reading goes on,
                // which can end in the overflow below.
                if (receivedChar == ETX)
                {
                    IQuantity qty = processFrame();
                    if (qty != null)
                    {
                        return qty;
                    }
                }
                if (ixFrame >= frame.Length)
                {
                    IQuantity qty = discardBadFrame("Frame overflow");
                    if (qty != null)
                    {
                        return qty;
                    }
                }
            }
            return null;
        }

        private IQuantity processFrame()
        {
            // An invalid frame returns null and stays buffered. Index 1 must be 'A', and index 2
            // selects the record; '0' is consumed without a result.
            if (frameOk())
            {
                if (frame[IX_KK_0] == 'A')
                {
                    switch (frame[IX_KK_1])
                    {
                        case '0':
                            ixFrame = 0;
                            break;
                        case '1': // Weight measurement data
                            return processWeightReceived();
                        case '4': // Stadiometry Measurement data   
                            return processHeightReceived();
                        default:
                            return discardBadFrame("Unknown new protocol KK_1");                            
                    }
                }
                else
                {
                    return discardBadFrame("Unknown protocol");                
                }
            }
            return null;
        }

        private IQuantity discardBadFrame(string message)
        {
            // Keeps the tail from the next STX after position 0: for example, STX A X STX A 1 ...
            // keeps STX A 1 ..., and with no later STX nothing is kept. ixFrame is lowered first
            // so the log shows only the dropped part.
            var newFrame = frame.Skip(1).Take(ixFrame - 1).SkipWhile(b => b != STX).ToArray();
            ixFrame -= newFrame.Length;
            Log.Error("{0} on serial port {1}. This data will be discarded: {2}", message, PortName, frame.Take(ixFrame).ToLiteralString());
            newFrame.CopyTo(frame, 0);
            ixFrame = newFrame.Length;
            // A kept tail that already ends in ETX is parsed at once, which may recurse.
            return (ixFrame > 0 && frame[ixFrame - 1] == ETX) ? processFrame() : null;
        }

        private bool frameOk()
        {
            // Six characters is the shortest frame: STX, two CRC characters, CR, LF and ETX. The
            // pre-decrements walk back from the last stored character.
            int ix = ixFrame;
            return
                ixFrame >= 6
                && frame[0] == STX
                && frame[--ix] == ETX
                && frame[--ix] == '\n'
                && frame[--ix] == '\r'
                && frameCrcOk();
        }

        private bool frameCrcOk()
        {
            // The two CRC chars sit just before CR LF ETX; a CRC of 00 turns the check off. A CRC
            // that is not hex fails the check.
            byte crc;
            if (!byte.TryParse(new string(frame, ixFrame - 5, 2), NumberStyles.AllowHexSpecifier, null, out crc))
            {
                return false;
            }

            if (crc == 0)
            {
                return true;
            }
            // Data runs from after STX up to the CRC: an ixFrame of 18 gives 12 characters, or 6
            // bytes. An odd last character is left out of both the hex check and the CRC.
            char[] data = new string(frame, 1, ixFrame - 6).ToCharArray(); // two HEX digits form one byte
            // Without a whole byte of data, or with one that is not hex, the check fails.
            if (data.Length < 2 || !data.Take(data.Length / 2 * 2).All(Uri.IsHexDigit))
            {
                return false;
            }

            byte actualCrc = checksumNibble(data);

            return actualCrc == crc;
        }

        // BML-Project DK_I_xx: UART_TASK.c pker(uart_tx_buf,nCRC_Nible);
        private static byte checksumNibble(char[] nibblesInAscii) 
        {
            // Decodes the hex pairs, then runs a bitwise CRC-8 with generator 0x07, kept as 0x700
            // in the high byte. Each next byte is added below the running value, followed by eight
            // shifts that XOR in the generator whenever bit 16 appears. The last pass adds no
            // byte, which appends one zero byte. Example: byte 0x01 starts as 0x0100, the eighth
            // shift reaches 0x10000, and XOR and mask leave 0x0700, giving 0x07.
            var bytes = new byte[nibblesInAscii.Length / 2];
            int i;
            for (i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(new string(nibblesInAscii, 2 * i, 2), NumberStyles.AllowHexSpecifier);
            }
            uint crcShifted = (uint)bytes[0] << 8;
            for (int k = 1; k <= bytes.Length; k++)
            {
                if (k < bytes.Length)
                {
                    crcShifted += bytes[k];
                }
                for (int n = 0; n < 8; ++n)
                {
                    crcShifted <<= 1;
                    if ((crcShifted & 0x10000) != 0)
                    {
                        crcShifted = (crcShifted ^ 0x700) & 0xFFFF;
                    }
                }
            }
            return (byte)((crcShifted >> 8) & 0xFF);
        }

        private string getBcd(int nDigits, int positionColon, int positionPoint)
        {
            string ret = "";
            bool isHeight = frame[IX_KK_1] == '4';
            // Digits are read backwards from index 7 for weight or index 6 for height and
            // prepended, so positionPoint and positionColon count digits from the right, and -1
            // means none. Example: weight digits 0 7 2 5 0 with point 2 give "072.50". Zeroing
            // ixFrame consumes the frame.
            int ixFirstDigit = IX_BCD_0 + (isHeight ? 3 : 4); 
            for (int k = 0; k < nDigits; k++)
            {
                char ch = frame[ixFirstDigit - k];
                if (k == positionPoint)
                {
                    ret = '.' + ret;
                }
                else if (k == positionColon)
                {
                    ret = ':' + ret;
                }
                ret = ch + ret;
            }
            ixFrame = 0;
            return ret;
        }

        private IQuantity processWeightReceived()
        {
            // A weight frame must be exactly 18 characters; a shorter one returns null and stays
            // buffered.
            if (ixFrame < 18)
            {
                return null;
            }
            if (ixFrame > 18)
            {
                discardBadFrame("Frame overflow processing weight");
                return null;
            }
            int positionPoint = -1;
            int positionColon = -1;
            int nDigits = 5;
            MassUnit unit = default(MassUnit);
            // DISPTYPE at index 8 sets the digit count, separators and unit; a case that sets no
            // unit leaves MassUnit's default.
            var dispType = frame[8];
            switch (dispType)
            {
                case '0':
                    positionPoint = 2;
                    break;
                case '1':
                    nDigits = 4;
                    positionPoint = 1;
                    break;
                case '2':
                    positionPoint = 3;
                    break;
                case '3':
                    nDigits = 4;
                    positionPoint = 1;
                    unit = MassUnit.Stone;
                    break;
                case '4':
                    nDigits = 3;
                    unit = MassUnit.Stone;
                    break;
                case '5':
                    positionColon = 2;
                    unit = MassUnit.Stone;
                    break;
                case '6':
                    positionColon = 3;
                    positionPoint = 1;
                    unit = MassUnit.StoneFraction;
                    break;
                case '7':
                    positionColon = 3;
                    positionPoint = 1;
                    unit = MassUnit.Stone;
                    break;
                case '8':
                    nDigits = 4;
                    positionColon = 2;
                    unit = MassUnit.Stone;
                    break;
                case '9':
                    positionPoint = 2;
                    unit = MassUnit.Stone;                
                    break;
                default:
                    discardBadFrame("Unknown DISPTYPE for weight");
                    return null;
            }
            var qty = new Mass(getBcd(nDigits, positionColon, positionPoint), unit);
            Log.Debug("Serial weight received: {0}", qty);
            return qty;
        }

        private IQuantity processHeightReceived()
        {
            // A height frame must be exactly 16 characters.
            if (ixFrame < 16)
            {
                return null;
            }
            if (ixFrame > 16)
            {
                discardBadFrame("Frame overflow processing height");
                return null;
            }
            string text;
            LengthUnit unit = default(LengthUnit);
            // The two-character DISPTYPE at indexes 7 and 8 picks the format. For "02", digits 5 1
            // 1 5 give 5'11.5", with the colon turned into a foot mark; "01" keeps LengthUnit's
            // default.
            switch (new string(frame, 7, 2))
            {
                case "01":
                    text = getBcd(4, -1, 3);
                    break;
                case "02":
                    text = getBcd(4, 3, 1).Replace(':', '\'') + '\"';
                    unit = LengthUnit.FootInches;
                    break;
                case "03":
                    text = getBcd(4, -1, 2) + '\"';
                    unit = LengthUnit.FootInches;
                    break;
                default:
                    discardBadFrame("Unknown DISPTYPE for height");
                    return null;
            }
            var qty = new Length(text, unit);
            Log.Debug("Serial height received: {0}", qty);
            return qty;
        }

    }
}
