/*
 * Event data that carries a single RegistrationState value, set by whoever raises the event.
 */
using System;
using WebLogWrapper;

//用于处理注册请求后，有异常事件的响应
namespace iAnyGo.Helper
{
    public class RegistrationStateChangeEventArgs : EventArgs
    {
        public RegistrationState State { get; set; }
    }
}
