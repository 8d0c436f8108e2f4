/*
 * Opens the controller's end of a serial link, drives AltLight through its configured port as a
 * caller would, and compares the bytes that arrive, written as space-separated hex. xUnit builds a
 * new instance for each test, so each test opens its own ends and Dispose closes them afterwards.
 */
using BudsBondingViewer;
using BudsBondingViewer.Data;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Ports;
using Xunit;

namespace AltLightTests
{
    /// <summary> Drives AltLight as a caller does and reads what reaches the controller's end of the stand-in. </summary>
    public class AltLightTests : IDisposable
    {
        /// <summary>
        /// The two-second timeout makes Receive throw rather than hang when fewer bytes arrive than
        /// expected.
        /// </summary>
        private readonly SerialPort _device = new SerialPort("/tmp/ttyLIGHT.dev", 9600) { ReadTimeout = 2000 };
        private readonly AltLight _light = new AltLight();

        public AltLightTests()
        {
            _device.Open();
        }

        public void Dispose()
        {
            _light.Disconnect();
            _device.Close();
        }

        private string Receive(int count)
        {
            var received = new byte[count];
            // Read can return fewer bytes than asked, so this loops until count bytes are in; the
            // dashes from BitConverter become spaces to match the expected strings.
            for (int read = 0; read < count; )
            {
                read += _device.Read(received, read, count - read);
            }
            return BitConverter.ToString(received).Replace("-", " ");
        }

        [Fact]
        public void ConnectDisconnectAndReconnect()
        {
            // Disconnect is expected to succeed even on an instance that never connected.
            Assert.True(new AltLight().Disconnect());
            Assert.True(_light.Connect());
            _light.SetChannelType(LightChannelTypes.Ch1);
            Assert.True(_light.Disconnect());
            Assert.True(_light.Connect());
            // The channel type set before the disconnect still applies after reconnecting, so this
            // sends the same Ch1 frame as the theory row for 105.
            _light.On(0, 105);
            _light.TurnOn();
            Assert.Equal("4C 30 31 30 35 0D 0A", Receive(7));
        }

        [Fact]
        public void ChannelLayoutAndValuesAreStoredWithoutSending()
        {
            // Not connected: a send from On or Off would throw.
            _light.SetChannelType(LightChannelTypes.Ch4);
            _light.On(3, 40);
            _light.SetChannelType(LightChannelTypes.Ch8);
            // Switching to Ch8 resets Values to eight zeros, dropping the 40 set under Ch4.
            Assert.Equal(new int[8], _light.Values);
            _light.On(7, 200);
            Assert.Equal(200, _light.Values[7]);
            _light.Off(7);
            Assert.Equal(0, _light.Values[7]);
            Assert.Throws<ArgumentOutOfRangeException>(() => _light.On(8, 1));
        }

        [Theory]
        [InlineData(LightChannelTypes.Ch1, 105, "4C 30 31 30 35 0D 0A")]
        [InlineData(LightChannelTypes.Ch4, 1, "4C 15 01 02 03 04 11 0D 0A")]
        [InlineData(LightChannelTypes.Ch8, 1, "EF EF 00 01 02 03 04 05 06 07 08 09 EE EE")]
        [InlineData(LightChannelTypes.Ch8, 2, "EF EF 00 02 03 04 05 06 07 08 09 01 EE EE")]
        [InlineData(LightChannelTypes.Ch16, 1, "EF EF 00 00 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10 11 EE EE")]
        [InlineData(LightChannelTypes.Ch16, 2, "EF EF 00 00 00 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10 11 01 EE EE")]
        public void TurnOnSendsTheFrameOfTheChannelCount(LightChannelTypes channelType, int firstValue, string frame)
        {
            Assert.True(_light.Connect());
            _light.SetChannelType(channelType);
            for (int channel = 0; channel < _light.Values.Count; channel++)
            {
                // Channel c gets firstValue + c, so Ch4 with 1 sends 1, 2, 3, 4.
                _light.On(channel, firstValue + channel);
            }
            _light.TurnOn();
            Assert.Equal(frame, Receive(frame.Split(' ').Length));
        }

        [Fact]
        public void BuildFrameXorsTheCommandAndLowBytes()
        {
            // Only the low byte of 0x1FF appears in the frame, and the XOR byte is 0x20 ^ 0x10 ^
            // 0xFF ^ 0x33 = 0xFC.
            var frame = AltLight.BuildFrame(0x20, new ObservableCollection<int> { 0x10, 0x1FF, 0x33 });
            Assert.Equal("4C-20-10-FF-33-FC-0D-0A", BitConverter.ToString(frame));
        }

        [Fact]
        public void TurnOnKeepsFramesAtLeast100MsApart()
        {
            Assert.True(_light.Connect());
            _light.SetChannelType(LightChannelTypes.Ch1);
            // The first frame goes out before timing starts; each of the four after it must wait
            // at least 100 ms after the previous one.
            _light.TurnOn();
            var watch = Stopwatch.StartNew();
            for (int i = 0; i < 4; i++)
            {
                _light.TurnOn();
            }
            Assert.True(watch.ElapsedMilliseconds >= 380, $"{watch.ElapsedMilliseconds} ms");
            // Drains all five 7-byte Ch1 frames.
            Receive(35);
        }
    }
}
