using Pims;
using Renraro.Localization;

namespace Renraro.Lib.Exceptions
{
    /// <summary>
    /// The user lacks the role that the text names (answered with 403)
    /// </summary>
    public class UserRoleMissingRequiredRoleForException : UserRoleException
    {
        public UserRoleMissingRequiredRoleForException(LOC.ID requiredRoleTextId) : base(LOC.TEXT(requiredRoleTextId))
        {
        }
    }
}
