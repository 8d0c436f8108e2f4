using System;
using System.Configuration;
using System.IO.Ports;

namespace BudsBondingViewer
{
    /// <summary> 조명 컨트롤러 시리얼 포트 (App.config: LightPort, LightBaudRate) </summary>
    public class SerialAdaptor
    {
        private SerialPort _port;

        /// <summary> 포트 열기. 열 수 없으면 false </summary>
        public bool Initialize()
        {
            try
            {
                _port = new SerialPort(ConfigurationManager.AppSettings["LightPort"],
                    int.Parse(ConfigurationManager.AppSettings["LightBaudRate"]));
                _port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SendMessage(byte[] sendBytes)
        {
            _port.Write(sendBytes, 0, sendBytes.Length);
        }

        public void Dispose()
        {
            _port?.Close();
        }
    }
}
