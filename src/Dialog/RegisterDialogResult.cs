//点击Free Trail/OK按钮之后的返回值
namespace iAnyGo.Dialog
{
    /// <summary>
    /// FreeTrial is pinned to 0, so it is also the default value of this enum.
    /// </summary>
    public enum RegisterDialogResult
    {
        //点击"Free Trail"按钮
        RegisterDialogResult_FreeTrial = 0,
        //点击"Register 按钮
        RegisterDialogResult_Register,
        //点击"RegisterSucess"按钮
        RegisterDialogResult_OK,
    }
}
