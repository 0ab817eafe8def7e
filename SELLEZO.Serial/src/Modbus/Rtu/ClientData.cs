/*
 * Holds a port paired with a station address; both are set once in the constructor and are
 * read-only.
 */
namespace SELLEZO.Serial.Modbus.Rtu
{
    public class ClientData
    {

        public ClientData(ClientPort port, uint stationAddress)
        {
            this.Port = port;
            this.StationAddress = stationAddress;
        }
        public ClientPort Port { get; }

        public uint StationAddress { get; }
    }
}
