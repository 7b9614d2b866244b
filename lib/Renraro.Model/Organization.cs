using System;
using System.Collections.Generic;

namespace Renraro.Model
{
    public enum ActivityState
    {
        Active,
        Deactivated,
        All,
    }

    /// <summary>
    /// An organization (a supplier or another partner) that works in the PIM
    /// </summary>
    public interface IOrganization
    {
        int? Id { get; }

        string Name { get; }

        /// <summary>The short name that prefixes the user ids of the organization's users</summary>
        string Abbreviation { get; }

        bool IsActive { get; }
    }

    public class Organization : IOrganization
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public bool IsActive { get; set; }
    }

    public enum OrganizationUserStatus
    {
        PendingActivation,
        Active,
        Deactivated,
    }

    public enum MailTemplateKind
    {
        Welcome,
        ResetPassword,
    }

    public enum UpdateKind
    {
        All,
        ActivateUser,
    }

    /// <summary>
    /// A user of an organization, who signs in to the portals after activating the account
    /// </summary>
    public class OrganizationUser
    {
        public int Id { get; set; }

        public int OrganizationId { get; set; }

        /// <summary>The user id in the PIM: the organization's abbreviation and the OrgUserId</summary>
        public string UserId { get; set; }

        public string OrgUserId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public List<string> Roles { get; set; } = new List<string>();

        public OrganizationUserStatus Status { get; set; }

        public Guid? ActivationGuid { get; set; }

        public DateTime? ActivationGuidExpiry { get; set; }

        public string PasswordHash { get; set; }

        public void SetId(int id) => Id = id;

        public void ActivateUser(string hashedPassword)
        {
            PasswordHash = hashedPassword;
            Status = OrganizationUserStatus.Active;
            ActivationGuid = null;
            ActivationGuidExpiry = null;
        }
    }

    /// <summary>
    /// An organization user with the name of the organization
    /// </summary>
    public class OrganizationUserExtended : OrganizationUser
    {
        public string OrganizationName { get; set; }
    }

    public static class Util
    {
        public static string ConstructOrganizationUserId(string organizationAbbreviation, string orgUserId) => $"{organizationAbbreviation}_{orgUserId}";
    }

    /// <summary>
    /// The general settings of the supplier portal
    /// </summary>
    public interface ISupplierPortalGeneralSettings
    {
        /// <summary>The portal's address, or null when none is set</summary>
        string TryGetPortalUrl();
    }
}
