using Peldabex.Util;

namespace WebLogWrapper
{
    /// <summary>
    /// Values are explicit codes, not positions. START (12014) sits apart from its neighbours and
    /// REGISTER is 0x2710, which is 10000. From GO_UPGRADE = 12015 onward each member counts up by
    /// one, so GO_DOWNGRADE is 12016 and DOWNLOAD_FIRMWARE is 12017. Inserting or reordering a
    /// member there renumbers every code after it.
    /// </summary>
    public enum UserOperations
    {
        //无操作
        NONE = -1,

        //启动程序
        START = 12014,

        //Settings菜单:购买
        SETTING_PURCHASE = 12000,

        //Settings菜单:注册
        SETTING_REGISTER = 12001,

        //Settings菜单:help
        SETTING_HELP = 12002,

        //Settings菜单:反馈
        SETTING_FEEDBACK = 12003,

        //Settings菜单:关于
        SETTING_ABOUT = 12004,

        //Settings菜单:升级
        SETTING_UPDATE = 12005,

        //升级成功
        UPDATE_SUCCESSFULLY = 12006,

        //升级失败
        UPDATE_UNSUCCESSFULLY = 12007,

        //反馈成功
        FEEDBACK_SUCCESSFULLY = 12008,

        //反馈成功失败
        FEEDBACK_UNSUCCESSFULLY = 12009,

        //注册
        REGISTER = 0x2710,

        //注册成功
        REGISTER_SUCCESSFULLY = 12010,

        //注册失败
        REGISTER_UNSUCCESSFULLY = 12011,

        //（自动识别）主界面点击“跳转（升级）”
        GO_UPGRADE = 12015,

        //（自动识别）主界面点击“跳转（降级）”
        GO_DOWNGRADE,

        //跳转（升降级）界面点击“DOWNLOAD FIRMWARE”按钮,并且下载完成。
        DOWNLOAD_FIRMWARE,

        //主界面点击下载控件
        DOWNLOAD_FIRMWARE_SUC,
        //跳转（手动降级）界面点击“DOWNGRADE NOW ＞＞＞”按钮
        DOWNGRADE_NOW,

        //跳转（手动升级）界面点击“UPGRADE NOW ＞＞＞”按钮
        UPGRADE_NOW,

        //跳转（手动降级）界面 uncheck “Keep user's file ＞＞＞”,并且点击“DOWNGRADE NOW ＞＞＞”按钮
        KEEP_USER_FILE_CLICK_DOWNGRADE,

        //跳转（手动升级）界面 uncheck “Keep user's file ＞＞＞”,并且点击“UPGRADE NOW ＞＞＞”按钮
        KEEP_USER_FILE_CLICK_UPGRADE,

        //点击“Open”（打开包含新固件下载目录）按钮
        OPEN_FIRMWARE_PATH,

        //备份
        BACKUP,

        //备份成功
        BACKUP_SUC,

        //固件校验不通过
        VARIFY_UNSUC,

        //解压固件zip包失败
        EXTRAC_FILE_UNSUC,

        //（自动升级）升级成功
        STA_UPGRADE_SUC,

        //（自动升级）升级失败
        STA_UPGRADE_UNSUC,

        //（自动降级）降级成功
        STA_DOWNGRADE_SUC,

        //（自动降级）降级失败
        STA_DOWNGRADE_UNSUC,

        //高级升级成功
        ADVANCE_UPGRADE_SUC,

        //高级升级失败
        ADVANCE_UPGRADE_UNSUC,

        //高级降级成功
        ADVANCE_DOWNGRADE_SUC,

        //高级降级失败
        ADVANCE_DOWNGRADE_UNSUC,

        //升级或降级成功后出现“Share a Tip ＞＞＞”界面并点击该按钮
        SHARE_AFTER_SUC,

        //高级降级失败后点击“Advance Downgrade ＞＞＞”按钮
        ADVANCE_DOWNGRADE_AFTER_FAILED,

        //高级降级失败后点击“Feedback ＞＞＞”按钮
        FEEDBACK_AFTER_FAILED,

        //高级降级失败后点击“Advance Downgrade ＞＞＞”且之后变成降级成功
        ADVACE_DOWNGRADE_SUC_AFTER_FAILED,

        //高级降级失败后点击“Advance Downgrade ＞＞＞”且之后变成降级失败
        ADVACE_DOWNGRADE_UNSUC_AFTER_FAILED,

        //导入本地固件包成功
        IMPORT_FIRMWARE_SUC,

        //导入本地固件包失败
        IMPORT_FIRMWARE_UNSUC,

        //iTunes识别为“正常”模式下连接iTunes
        CONNCET_NORMAL_IPHONE,

        //iTunes未识别为“正常”模式下连接iTunes
        CONNECT_NOT_NORMAL_IPHONE,

        //重装点击产品使用链接
        CLICK_REIBOOT_PRODUCT_LINK,

        //重装点击下载刷机包按钮
        CLICK_REIBOOT_DOWNLOAD_BUTTON,
    }
}
