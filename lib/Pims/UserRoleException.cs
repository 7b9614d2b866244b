using System;

namespace Pims
{
    /// <summary>
    /// The user lacks the role for an operation (answered with 403)
    /// </summary>
    public class UserRoleException : Exception
    {
        public UserRoleException(string message) : base(message)
        {
        }
    }
}
