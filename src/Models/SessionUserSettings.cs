/*
 * Exposes two settings of the session's user. Both are read from the session on each access rather
 * than copied at construction, so they follow any change in the session.
 */
using Pims;

namespace Renraro.ClientAPI.Models
{
    /// <summary>
    /// The settings of the session's user
    /// </summary>
    public class SessionUserSettings
    {
        private readonly ISesInfo sesInfo;

        public SessionUserSettings(ISesInfo sesInfo)
        {
            this.sesInfo = sesInfo;
        }

        public string UserID => sesInfo.CommonUserInfo.UserId;

        public Access CanManageOrganizationsAndOrganizationUsers => sesInfo.CommonUserInfo.UserInfo.CanManageOrganizationsAndOrganizationUsers;
    }
}
