namespace iAnyGo.Manager
{
    /// <summary>
    ///  通过判断DeviceType.ProductType属性来区分
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// -1 stays apart from the three ProductType prefix values, which start at 0.
        /// </summary>
        DeviceType_None = -1,
        DeviceType_iPhone = 0,//ProductType属性以"iPhone"开始
        DeviceType_iPad,//ProductType属性以"iPad"开始
        DeviceType_iPod,//ProductType属性以"iPod"开始
    }
}
