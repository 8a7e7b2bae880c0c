/*
 * Callback for registration state changes, carrying the info, a registered flag and arguments.
 */
namespace iAnyGo.Helper
{
    public delegate void RegistrationStateChangeEventHandle(RegistrationInfo sender, bool isRegister, RegistrationStateChangeEventArgs args);
}
