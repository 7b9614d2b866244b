/*
 * Organization user shapes for the client. ApiOrganizationUser copies a model user in and out.
 * ApiOrganizationUserPartial carries only the name and email a user edits of itself.
 * ApiNewPassword holds a password and its retyped copy.
 */
using Renraro.Model;
using System;
using System.Collections.Generic;

namespace Renraro.ClientAPI.Models.OrganizationUsers
{
    /// <summary>
    /// A user of an organization
    /// </summary>
    public class ApiOrganizationUser
    {
        public ApiOrganizationUser()
        {
        }

        public ApiOrganizationUser(OrganizationUser organizationUser)
        {
            Id = organizationUser.Id;
            OrganizationId = organizationUser.OrganizationId;
            // Only OrganizationUserExtended has an organization name; for a plain OrganizationUser
            // the cast gives null, so OrganizationName stays null.
            OrganizationName = (organizationUser as OrganizationUserExtended)?.OrganizationName;
            UserId = organizationUser.UserId;
            OrgUserId = organizationUser.OrgUserId;
            Name = organizationUser.Name;
            Email = organizationUser.Email;
            Roles = organizationUser.Roles;
            Status = organizationUser.Status;
            ActivationGuid = organizationUser.ActivationGuid;
            ActivationGuidExpiry = organizationUser.ActivationGuidExpiry;
        }

        public int Id { get; set; }

        public int? OrganizationId { get; set; }

        public string OrganizationName { get; set; }

        public string UserId { get; set; }

        public string OrgUserId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public List<string> Roles { get; set; } = new List<string>();

        public OrganizationUserStatus Status { get; set; }

        public Guid? ActivationGuid { get; set; }

        public DateTime? ActivationGuidExpiry { get; set; }

        /// <summary>
        /// OrganizationName is not written back, and a null OrganizationId becomes 0.
        /// </summary>
        public OrganizationUser ToModel() => new OrganizationUser
        {
            Id = Id,
            OrganizationId = OrganizationId ?? 0,
            UserId = UserId,
            OrgUserId = OrgUserId,
            Name = Name,
            Email = Email,
            Roles = Roles,
            Status = Status,
            ActivationGuid = ActivationGuid,
            ActivationGuidExpiry = ActivationGuidExpiry,
        };
    }

    /// <summary>
    /// What an organization user changes of itself
    /// </summary>
    public class ApiOrganizationUserPartial
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Only Id, Name and Email are set; every other field of the model keeps its default, so
        /// the result is not a full user.
        /// </summary>
        public OrganizationUser ToModel() => new OrganizationUser { Id = Id, Name = Name, Email = Email };
    }

    /// <summary>
    /// A new password, entered twice
    /// </summary>
    public class ApiNewPassword
    {
        public string NewPassword { get; set; }

        public string NewPasswordRetyped { get; set; }
    }
}
