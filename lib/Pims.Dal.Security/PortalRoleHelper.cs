using System.Collections.Generic;

namespace Pims.Dal.Security
{
    public static class PortalRoleHelper
    {
        /// <summary>
        /// The roles that a new organization user gets in the portals
        /// </summary>
        public static List<string> GetDefaultUserRoles() => new List<string> { "SupplierPortalUser" };
    }
}
