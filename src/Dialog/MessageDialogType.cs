/*
 * Names the kinds of message dialog the app can show, from yes/no and error prompts to backup,
 * verification and retry dialogs. None is the zero value, so an unset field of this type reads as
 * None.
 */
namespace iAnyGo.Dialog
{
    public enum MessageDialogType
    {
        None,
        YesOrNoMsgDialog,
        DisconnectMessageDialog,
        NetworkBrokenDialog,
        FirmwareErrorDialog,
        DownloadLowDiskSpacDialog,
        CommonErrorTemplate,
        CommonOKCancelTemplate,
        iTunesNotifyDialog,

        //提示需要进行分享操作都Dialog
        VerifyFirmwareFailedDialog,
        //提示性备份Dialog

        UpgradeNotifyToBackupDialog,
        DowngradeNotifyToBackupDialog,

        //备份成功弹出框
        BackupSuccessFullyDialog,
        IKnowDialog,
        TryAgainCancelDialog,

        //hash 校验失败时弹出 "TryAgain" : 重做校验动作 and "Cancel" : 点击下载按钮。
        VerifyFailedDialog,
    }
}
