using BudsBondingViewer.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Forms;

namespace BudsBondingViewer
{
    public class AltLight
    {
        SerialAdaptor _adaptor;

        /// <summary>  채널 값들 </summary>
        public ObservableCollection<int> Values { get; set; } = new ObservableCollection<int>();

        /// <summary>  락 오브젝트 </summary>
        private readonly Object locker = new Object();

        /// <summary> 마지막 통신 시간 </summary>
        private DateTime prevCallTime = DateTime.Now;

        public void Dispose()
        {
            Disconnect();
        }

        public void SetChannelType(LightChannelTypes channelType)
        {
            // Replaces the collection with one zero per channel. Handlers attached to the previous
            // collection see no later changes.
            this.Values = new ObservableCollection<int>(new int[(int)channelType]);
        }

        /// <summary> 조명 채널 값 변경 </summary>
        public void On(int channel, int value)
        {
            // Only updates the stored value. Nothing is sent until TurnOn. A channel outside
            // 0..Count-1 throws.
            Values[channel] = value;
        }

        /// <summary> 조명 끄기 (조명 값 0) </summary>
        public void Off(int channel)
        {
            On(channel, 0);
        }

        /// <summary> 조명 설정 값으로 켜짐 </summary>
        public void TurnOn()
        {
            // The lock serializes sends from several threads so frames never interleave on the
            // port and prevCallTime stays consistent.
            lock (locker)
            {
                var diff = DateTime.Now - prevCallTime;
                // Calls within 100 ms of the previous one wait out the rest of the gap so the
                // controller is not flooded.
                if (diff.TotalMilliseconds <= 100)
                {
                    Thread.Sleep(100 - diff.Milliseconds);
                }
                // Stores the time after any wait, when this frame goes out, so the next gap is
                // measured from the send.
                prevCallTime = DateTime.Now;

                // The frame format is chosen only by the channel count. Any count other than 1, 4,
                // 8 or 16 sends nothing.
                if (Values.Count == 1)
                {
                    ChangeLightValue1Ch(Values);
                }
                else if (Values.Count == 4)
                {
                    ChangeLightValue4Ch(Values);
                }
                else if (Values.Count == 8)
                {
                    ChangeLightValue8Ch(Values);
                }
                else if (Values.Count == 16)
                {
                    ChangeLightValue16Ch(Values);
                }
            }
        }

        private void ChangeLightValue1Ch(ObservableCollection<int> values)
        {
            byte[] sendBytes = new byte[7];

            //  LXXX: L005, L025, L055, L105
            //  200ms
            sendBytes[0] = 0x4C; // L
            sendBytes[1] = 0x30; // 0
            // Each byte is one decimal digit plus 48 ('0'), so 105 becomes '1','0','5'. Three
            // digits fit only values 0 to 999.
            sendBytes[2] = (byte)((values[0] / 100) + 48); // 5
            sendBytes[3] = (byte)(((values[0] / 10) % 10) + 48); // 2
            sendBytes[4] = (byte)((values[0] % 10) + 48); // 5
            sendBytes[5] = 0xD; // \r
            sendBytes[6] = 0xA; // \n

            _adaptor.SendMessage(sendBytes);
        }

        private void ChangeLightValue4Ch(ObservableCollection<int> values)
        {
            try
            {
                var sendBytes = BuildFrame(0x15, values);
                _adaptor.SendMessage(sendBytes);
            }
            catch (Exception ex)
            {
                // Shows the error to the operator, then rethrows so the caller still sees the
                // failure.
                MessageBox.Show($"{ex}");
                throw;
            }
        }

        /// <summary>
        /// Frame is 'L', command, one low byte per value, a BCC byte, then CR LF, so its length is
        /// the value count plus 5. The BCC starts from the command byte and XORs in each data byte.
        /// For example, command 0x15 with data 1, 2, 3, 4 gives 0x15^1=0x14, ^2=0x16, ^3=0x15,
        /// ^4=0x11.
        /// </summary>
        public static byte[] BuildFrame(byte command, ObservableCollection<int> dataList)
        {
            // BBC 계산: command첬 dataList ^
            byte bcc = command;
            foreach (int d in dataList)
            {
                // Only the low 8 bits of each value are used. 256 and 0 give the same byte, here
                // and in the frame.
                bcc ^= (byte)(d & 0xFF);
            }

            var frame = new List<byte>();
            frame.Add(0x4C); // L
            frame.Add(command);
            foreach (int d in dataList)
            {
                frame.Add((byte)(d & 0xFF));
            }
            frame.Add(bcc);
            frame.Add(0x0D); // CR
            frame.Add(0x0A); // LF

            return frame.ToArray();
        }

        private void ChangeLightValue8Ch(ObservableCollection<int> values)
        {
            //  EF EF 00 [Ch.1][Ch.2][Ch.3][Ch.4][Ch.5][Ch.6][Ch.7][Ch.8] [BBC] EE EE
            //  [ : Head ]     [ : DATA AREA ]                            [B]  [ : END ]
            //  [BBC]=[0x00]+[Ch.1][Ch.2][Ch.3][Ch.4][Ch.5][Ch.6][Ch.7][Ch.8] 

            byte[] sendBytes = new byte[14];

            sendBytes[0] = 0xEF; // Header(Fixed values)
            sendBytes[1] = 0xEF; // Header(Fixed values)
            sendBytes[2] = 0x00; // DATA AREA1(static value)
            // The (byte) cast keeps only the low 8 bits, so brightness is expected in 0 to 255.
            sendBytes[3] = (byte)values[0]; // DATA AREA1-1
            sendBytes[4] = (byte)values[1]; // DATA AREA1-2
            sendBytes[5] = (byte)values[2]; // DATA AREA1-3
            sendBytes[6] = (byte)values[3]; // DATA AREA1-4
            sendBytes[7] = (byte)values[4]; // DATA AREA2-1
            sendBytes[8] = (byte)values[5]; // DATA AREA2-2
            sendBytes[9] = (byte)values[6]; // DATA AREA2-3
            sendBytes[10] = (byte)values[7]; // DATA AREA2-4
            sendBytes[11] = (byte)((sendBytes[2] ^ sendBytes[3] ^ sendBytes[4] ^ sendBytes[5] ^ sendBytes[6] ^ sendBytes[7]
                ^ sendBytes[8] ^ sendBytes[9] ^ sendBytes[10]) + 1); // BBC
            sendBytes[12] = 0xEE; // END(Fixed values)
            sendBytes[13] = 0xEE; // END(Fixed values)

            _adaptor.SendMessage(sendBytes);
        }

        private void ChangeLightValue16Ch(ObservableCollection<int> values)
        {
            byte[] sendBytes = new byte[24];

            sendBytes[0] = 0xEF; // Header(Fixed values)
            sendBytes[1] = 0xEF; // Header(Fixed values)
            sendBytes[2] = 0x00; // DATA AREA1(static value)
            sendBytes[3] = 0x00; // DATA AREA2(static value)
            sendBytes[4] = 0x00; // DATA AREA3(static value)
            sendBytes[5] = (byte)values[0]; // DATA AREA4-1
            sendBytes[6] = (byte)values[1]; // DATA AREA4-2
            sendBytes[7] = (byte)values[2]; // DATA AREA4-3
            sendBytes[8] = (byte)values[3]; // DATA AREA4-4
            sendBytes[9] = (byte)values[4]; // DATA AREA4-5
            sendBytes[10] = (byte)values[5]; // DATA AREA5-1
            sendBytes[11] = (byte)values[6]; // DATA AREA5-2
            sendBytes[12] = (byte)values[7]; // DATA AREA5-3
            sendBytes[13] = (byte)values[8]; // DATA AREA6-1
            sendBytes[14] = (byte)values[9]; // DATA AREA6-2
            sendBytes[15] = (byte)values[10]; // DATA AREA6-3
            sendBytes[16] = (byte)values[11]; // DATA AREA7-1
            sendBytes[17] = (byte)values[12]; // DATA AREA7-2
            sendBytes[18] = (byte)values[13]; // DATA AREA7-3
            sendBytes[19] = (byte)values[14]; // DATA AREA8-1
            sendBytes[20] = (byte)values[15]; // DATA AREA8-1
            sendBytes[21] = (byte)((sendBytes[2] ^ sendBytes[3] ^ sendBytes[4] ^ sendBytes[5] ^ sendBytes[6] ^ sendBytes[7]
                ^ sendBytes[8] ^ sendBytes[9] ^ sendBytes[10] ^ sendBytes[11] ^ sendBytes[12] ^ sendBytes[13] 
                ^ sendBytes[14] ^ sendBytes[15] ^ sendBytes[16] ^ sendBytes[17] ^ sendBytes[18] ^ sendBytes[19] ^ sendBytes[20]) + 1); // BBC
            sendBytes[22] = 0xEE; // END(Fixed values)
            sendBytes[23] = 0xEE; // END(Fixed values)

            _adaptor.SendMessage(sendBytes);
        }

        public bool Connect()
        {
            if(_adaptor == null)
            {
                // The adaptor is created once and reused. Reconnecting after Disconnect calls
                // Initialize again on the same instance.
                _adaptor = new SerialAdaptor();
            }
            return _adaptor.Initialize();
        }

        public bool Disconnect()
        {
            // Safe to call before Connect, because a null adaptor is skipped.
            _adaptor?.Dispose();
            return true;
        }
    }
}
