/*
 * Holds route templates as constants. {id:int} and {activationId:guid} are route constraints, so a
 * segment that is not an integer or a GUID does not match the route.
 */
namespace Renraro.Model
{
    /// <summary>
    /// The routes of the API that more than one client knows
    /// </summary>
    public static class ApiRestPaths
    {
        public const string GET_ALL_ORGANIZATIONS = "organizations/all";
        public const string GET_ORGANIZATIONS = "organizations";
        public const string GET_ORGANIZATION_BY_ID = "organizations/{id:int}";
        /// <summary>
        /// INSERT_ORGANIZATION and UPDATE_ORGANIZATION hold the same string as GET_ORGANIZATIONS,
        /// and DELETE_ORGANIZATION the same as GET_ORGANIZATION_BY_ID, so the path alone does not
        /// tell them apart, and changing one constant leaves the others as they are.
        /// </summary>
        public const string INSERT_ORGANIZATION = "organizations";
        public const string UPDATE_ORGANIZATION = "organizations";
        public const string DELETE_ORGANIZATION = "organizations/{id:int}";
        public const string GET_USER_BY_ACTIVATION_GUID = "organizations/users/activation/{activationId:guid}";
        public const string ACTIVATE_USER = "organizations/users/activation/{activationId:guid}/activate";
        public const string LICENSES = "licenses";
        public const string LICENSES_SUPPLIER_PORTAL = "licenses/supplierportal";
        public const string LICENSES_STATUS = "licenses/status";
        public const string LICENSES_UPDATE = "licenses/update";
        public const string RESET_PASSWORD = "organizations/users/activation/{activationId:guid}/resetpassword";
    }
}
