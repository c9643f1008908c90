using System.Collections.Generic;

namespace Dorrovan.SDK
{
    /// <summary>
    /// Holds the identity strings read from a device. Every field is public and can be changed
    /// after construction.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// 获取设备类型 如:ID-9635L
        /// </summary>
        public string EquipmentType;
        /// <summary>
        /// 获取固件版本 如:DB1 03155
        /// </summary>
        public string FirmwareVersion;
        /// <summary>
        /// 获取设备序列号 如:02022U80147
        /// </summary>
        public string EquipmentSerialNumber;
        /// <summary>
        /// 获取解码版本 如:DB1 42260
        /// </summary>
        public string DecodingVersion;
        /// <summary>
        /// 获取引擎类型 如:IS4500
        /// </summary>
        public string EngineType;
        /// <summary>
        /// 获取设备的MAC地址，如果设备不支持此功能则此属性值为""
        /// </summary>
        public string DeviceMacAddress;
        /// <summary>
        /// 当RDeviceInfo或者VDeviceInfo的replyType设置为14时，此属性才有意义,否则为空
        /// </summary>
        public Dictionary<string, string> OtherInfos;
        public DeviceInfo(string eqt, string fv, string esn, string dv, string et)
        {
            this.EquipmentType = eqt;
            this.FirmwareVersion = fv;
            this.EquipmentSerialNumber = esn;
            this.DecodingVersion = dv;
            this.EngineType = et;
            // Starts empty so that devices without a MAC address still give "" and not null.
            this.DeviceMacAddress = string.Empty;
            // Always created so callers can read it without a null check, even when it holds
            // nothing.
            OtherInfos = new Dictionary<string, string>();
        }

    }
}
