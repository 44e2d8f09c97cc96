using System.IO.Ports;

namespace LI_Communicator
{
    //handler class that does nothing else but getting the list of serial ports
    class SerialPortList
    {
        private string[] serialPortList;

        /// <summary>
        /// Port names are read once here; ports attached later need a new instance.
        /// </summary>
        public SerialPortList() { serialPortList = System.IO.Ports.SerialPort.GetPortNames(); }

        public string[] GetPortList() { return serialPortList; }
    }
}
