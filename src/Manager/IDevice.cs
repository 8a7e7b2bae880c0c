using System;

namespace iAnyGo.Manager
{
    //设备模式改变参数
    public class DeviceModeEventArg : EventArgs
    {
        //设备类型
        public DeviceType DeviceType { get; set; }

        //连接状态
        public int ConnectStatus { get; set; }

        //Device state
        public DeviceService.DeviceState State { get; set; }
    }
    //设备模式改变委托
    public delegate void ModeChangeEventHandler(Object sender, DeviceModeEventArg e);
}
