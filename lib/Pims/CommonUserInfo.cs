namespace Pims
{
    /// <summary>
    /// Who the session's user is
    /// </summary>
    public class CommonUserInfo
    {
        public CommonUserInfo(string userId, UserInfo userInfo)
        {
            UserId = userId;
            UserInfo = userInfo;
        }

        public string UserId { get; }

        public string DataLanguage { get; set; }

        public UserInfo UserInfo { get; }
    }

    /// <summary>
    /// What the session's user may do
    /// </summary>
    public class UserInfo
    {
        public UserInfo(bool isAdmin, Access canManageOrganizationsAndOrganizationUsers = Access.None)
        {
            IsAdmin = isAdmin;
            CanManageOrganizationsAndOrganizationUsers = canManageOrganizationsAndOrganizationUsers;
        }

        public bool IsAdmin { get; }

        public Access CanManageOrganizationsAndOrganizationUsers { get; }
    }
}
