/*
 * Holds one device's identification strings. The constructor sets five of them in parameter order
 * and starts DeviceMacAddress empty; because it is a public field, it can be assigned later.
 */
namespace Dorrovan.SDK2
{
    public class DeviceInfo
    {
        public string EquipmentType;

        public string FirmwareVersion;

        public string EquipmentSerialNumber;

        public string DecodingVersion;

        public string EngineType;

        public string DeviceMacAddress;

        public DeviceInfo(string eqt, string fv, string esn, string dv, string et)
        {
            EquipmentType = eqt;
            FirmwareVersion = fv;
            EquipmentSerialNumber = esn;
            DecodingVersion = dv;
            EngineType = et;
            DeviceMacAddress = string.Empty;
        }
    }
}
