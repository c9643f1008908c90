namespace Dorrovan.SDK
{
    /// <summary>
    /// 设备类型的名称
    /// </summary>
    public enum DeviceNames
    {
        /// <summary>
        /// Dorrovan FS-39
        /// </summary>
        FS39,

        /// <summary>
        /// Dorrovan FS-56
        /// </summary>
        FS56, 

        /// <summary>
        /// Dorrovan FS-76
        /// </summary>
        FS76,


        /// <summary>
        /// Dorrovan FV-100
        /// </summary>
        FV100,


        /// <summary>
        /// Dorrovan FV-200
        /// </summary>
        FV200,


        /// <summary>
        /// Dorrovan FV-300
        /// </summary>
        FV300,


        /// <summary>
        /// Dorrovan FV-400
        /// </summary>
        FV400,

        /// <summary>
        /// Dorrovan FV-500
        /// </summary>
        FV500,

        /// <summary>
        /// Dorrovan FV05
        /// </summary>
        FV50,

        /// <summary>
        /// Dorrovan FV-30
        /// </summary>
        FV30,

        /// <summary>
        /// Dorrovan FV-CONTROL
        /// </summary>
        Control,

        /// <summary>
        /// Dorrovan Control-S
        /// </summary>
        Control_S,

        /// <summary>
        /// Dorrovan Control-O
        /// </summary>
        Control_O,

        /// <summary>
        /// The member has no display-name comment, unlike the others.
        /// </summary>
        FS36N
    }
}
