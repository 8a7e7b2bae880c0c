namespace WebLogWrapper
{
    /// <summary>
    /// The outcome of a registration check; None means no registration is stored.
    /// </summary>
    public enum RegistrationState
    {
        None,
        Success,
        Failed,
        NotFind,
        MaxLimit,
        TimeOut,
        InBlacklist,
    }
}
