/*
 * Connection and recovery states. Implicit values continue from the explicit ones, so Connect is 1
 * and Exit is 10.
 */
using System.Windows.Controls;
using System.Windows;

namespace iAnyGo.Pages
{
    public enum ConnectStateText
    {
        Unknown = 0,
        Connect,
        Disconnect = 2,
        EnteringRecovery = 3,
        EnteredSuccessed,
        ClickEnter,
        ClickExit,
        ExitFailed,
        ExitRecovering,
        ExitSucceed1,
        Exit
    }

}
