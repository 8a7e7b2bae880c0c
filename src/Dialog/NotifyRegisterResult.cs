/*
 * Results of the register prompt. None is -1, so a zero-initialized value reads as Register.
 */
namespace iAnyGo.Dialog
{
    public enum NotifyRegisterResult
    {
        NotifyRegisterResult_None = -1,
        //点击"Register"按钮
        NotifyRegisterResult_Register = 0,
        //点击"Buy Now"
        NotifyRegisterResult_BuyNow   = 1,
        NotifyRegisterResult_Cancel   = 2
    }
}
