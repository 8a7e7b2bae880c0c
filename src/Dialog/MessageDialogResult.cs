using System.Windows;
using Peldabex.Util;

namespace iAnyGo.Dialog
{
    /// <summary>
    /// Members have no explicit values, so None is 0 and the default. Adding a member anywhere but
    /// the end shifts every later numeric value.
    /// </summary>
    public enum MessageDialogResult
    {
        None,

        //下载异常弹框
        Stop,

        //下载出错弹框
        OK,
        /// <summary>
        /// Several dialogs share OK and the buttons above it, so a result alone does not identify
        /// which dialog returned it.
        /// </summary>
        Cancel,

        //校验投过按钮
        Repair, //Repair Firmware

        //升级降级成功之后弹出分享界面
        Share,

        //下载出错弹框
        BackUp,

        //下载异常弹框
        iKnow,

        //下载出错弹框
        ReImport,
        ReDownload,

        //分享之后弹框
        CheckForBackup,
        Restore,

        //相关校验错误弹出框
        TryAgain,
        Yes,
        No,
    }
}
