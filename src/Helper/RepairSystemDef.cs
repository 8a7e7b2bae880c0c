/*
 * Shared types for the repair flow: progress and status callbacks, plus enums for version
 * comparison, repair status, repair step and restore direction.
 */
using System;

namespace iAnyGo.Helper
{
    public delegate void RepairProgressChangedEventHandle(Object sender, RepairProgressEventArgs args);

    public delegate void RepairStatusChangedEventHandle(Object sender, RepairStatusEventArgs args);

    public enum CompareResult
    {
        /// <summary>
        /// None is -1, so a default value of this enum is Height (0), not None.
        /// </summary>
        CompareResult_None = -1,
        CompareResult_Height = 0,
        CompareResult_Low = 1,
        CompareResult_Equal = 2
    }

    public enum RepairSystemStatus : int
    {
        None,
        Preparing,
        Start,
        Repairing,
        Failed,
        Succeed,
        EnterRecoveryMode
    }

    public enum RepairSystemStep : int
    {
        STEP_VERIFY,
        STEP_DECOMPRESSION,
        STEP_REPAIRING,
        STEP_END
    }

    public enum RestoreType
    {
        /// <summary>
        /// As with CompareResult, a zero value here means upgrade rather than none.
        /// </summary>
        RESTORE_TYPE_NONE = -1,
        RESTORE_TYPE_UPGRADE,
        RESTORE_TYPE_DOWNGRADE
    }
        
}
