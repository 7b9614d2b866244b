using System;

namespace Pims
{
    /// <summary>
    /// Which users or groups by their activity
    /// </summary>
    [Flags]
    public enum UserActivity
    {
        Active = 1,
        Inactive = 2,
    }
}
