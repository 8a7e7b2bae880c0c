/*
 * Event argument types for repair notifications: one carries a RepairSystemStatus value in Statue,
 * the other a Code string with a numeric Progress.
 */
using System;

namespace iAnyGo.Helper
{
    public class RepairStatusEventArgs : EventArgs 
    {
        public RepairSystemStatus Statue
        {
            get;
            set;
        }
    }

    public class RepairProgressEventArgs : EventArgs
    {
        public string Code
        {
            get;
            set;
        }

        public double Progress
        {
            get;
            set;
        }
    }
}
