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
        public UserInfo(bool isAdmin, Access canManageOrganizationsAndOrganizationUsers = Access.None, UserRoles roles = null)
        {
            IsAdmin = isAdmin;
            CanManageOrganizationsAndOrganizationUsers = canManageOrganizationsAndOrganizationUsers;
            Roles = roles ?? new UserRoles(r => false);
        }

        public bool IsAdmin { get; }

        public UserRoles Roles { get; }

        public Access CanManageOrganizationsAndOrganizationUsers { get; }
    }

    /// <summary>
    /// The roles of the PIM that a user has or not
    /// </summary>
    public class UserRoles
    {
        public UserRoles(System.Func<string, bool> hasRole)
        {
            ImportData = new UserRole(hasRole(nameof(ImportData)));
            ManageAiIntegration = new UserRole(hasRole(nameof(ManageAiIntegration)));
        }

        public UserRole ImportData { get; }

        public UserRole ManageAiIntegration { get; }
    }

    public class UserRole
    {
        public UserRole(bool hasRole)
        {
            HasRole = hasRole;
        }

        public bool HasRole { get; }
    }

    /// <summary>
    /// What the application allows the session's user
    /// </summary>
    public class ApplicationPermission
    {
        public Access CanImportDataWithoutValidation { get; set; }
    }
}
