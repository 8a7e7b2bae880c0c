namespace iAnyGo.Manager
{
    /// <summary>
    /// DialogType_Update is pinned to 0 and the rest count up by position, so append new kinds at
    /// the end.
    /// </summary>
    public enum DialogType
    {
        // 升级
        DialogType_Update = 0,

        // 关于
        DialogType_About,

        // 反馈
        DialogType_Feedback,

        // 消息框
        DialogType_MessageDialog,

        //提示性注册信息Dialog
        DialogType_NotifyRegister,

        // 注册
        DialogType_Register,

        // 手机连接信息
        DialogType_Trust,

        // 固件校验失败
        DialogType_VaryfyFiled,

        // 固件下载中
        DialogType_Download,

        //Common Component Dialog
        DialogType_ComponentDialog

    }
}
