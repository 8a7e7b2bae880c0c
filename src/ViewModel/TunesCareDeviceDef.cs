/*
 * Enums for the view model's firmware flow: verification source and status, flashing steps,
 * firmware list fetching, component install steps, reasons an install is needed, and restore
 * steps.
 */
using System;

// 将‘Step’修改为了'RestoreSteps',
// 将‘Type’修改为了'RestoreStepType'，避免与枚举类型冲突
namespace iAnyGo.ViewModel
{
    public enum VarifyType
    {
        /// <summary>
        /// None is -1, so a zero-initialized value is Import_Firmware.
        /// </summary>
        None = -1,
        Import_Firmware,  //导入本地固件
        Download_Firmware,//下载固件时自动分分段校验
        Download_Exist    //下载固件后点击“Start”按钮自动校验
    }

    public enum VerifyStatus
    {
        None = -1,
        Verifying,                //正在校验
        VerifySuccess,                //校验通过
        VerifyFailed                       //校验失败
    }

    public enum BrushStepEnum
    {
        STEP_DECOMPRESSION = 0,
        STEP_BRUSH = 1
    }

    public enum GetFirmwareListState
    {
        GetFirmwareListState_Start = 0,//开始
        GetFirmwareListState_Failed,   //获取失败
        GetFirmwareListState_Succeed,  //成功获取
        GetFirmwareListState_Existed   //已下载
    }

    //补充组件时的步骤
    public enum InstallComponentStep
    {
        /// <summary>
        /// Values run 0 to 8 in listed order, with DownloadFinished between the download and
        /// install steps.
        /// </summary>
        None = 0,
        //下载时
        Downloading,
        DownloadLowDisk,
        DownloadTimeOut,
        //下载完成，需要安装
        DownloadFinished,
        //安装时
        Installing,
        InstallLowSysDisk,
        InstallSucceed,
        InstallFailed
    }

    public enum IsNeedInstallType
    {
        /// <summary>
        /// Values 1 to 3 are the download cases and 4 to 5 the service cases.
        /// </summary>
        None = 0,       //Will not run here.
        OsIsNotSupported,
        iTunesLowVersion,
        iTunesNoInstall,   //这三种情况需要重新下载Component
        NotStartService,
        DeviceNotInit     //这两种情况需要启动服务
    }

    public enum RestoreSteps
    {
        /// <summary>
        /// NONE is -1, so a zero value is RESTORE_STEP_EXTRACT. The outcomes FAILED and SUCCESSFUL
        /// are 2 and 3.
        /// </summary>
        RESTORE_STEP_NONE = -1,
        RESTORE_STEP_EXTRACT,
        RESTORE_STEP_RESTORING,
        RESTORE_STEP_FAILED,
        RESTORE_STEP_SUCCESSFUL
    }
}
