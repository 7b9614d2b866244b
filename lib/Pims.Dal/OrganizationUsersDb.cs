/*
 * Reads and writes the OrganizationUsers rows, each joined to its organization so that the
 * organization's name comes along, and turns every row into an OrganizationUserExtended through
 * read. Every lookup of a single user goes through get, which throws NotFoundException when
 * nothing matches. Insert, update, delete and mail preparation change the row first and then write
 * an audit entry with the acting user, source and location. Inserting writes only the key columns
 * and then fills in the rest through save, the same update statement that UpdateOrganizationUser
 * uses. ValidateBeforeSave is a separate check that none of the writing methods here call.
 */
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Model.AuditLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The users of the organizations; each change is audited
    /// </summary>
    public class OrganizationUsersDb : Db
    {
        /// <summary>
        /// The inner join means a user whose OrganizationId has no Organizations row is returned by
        /// none of the queries here, so get throws NotFoundException for such a user.
        /// </summary>
        private const string select = "select OrganizationUsers.*, Organizations.Name as OrganizationName from OrganizationUsers join Organizations on Organizations.ID = OrganizationUsers.OrganizationId";

        /// <summary>How long an activation or reset link stays valid</summary>
        public static readonly TimeSpan ActivationLinkValidity = TimeSpan.FromDays(2);

        public OrganizationUsersDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// When activityState's text is "All", the first test lets every row through; otherwise the
        /// row's "is Active" is compared with the requested "is Active". So "Active" returns only
        /// Active users, and any other state returns every user whose Status is not Active,
        /// including PendingActivation.
        /// </summary>
        public IEnumerable<OrganizationUser> GetAllOrganizationUsers(ActivityState activityState) =>
            Query($"{select} where @p0 = 'All' or (Status = 'Active') = (@p0 = 'Active') order by UserId", read, activityState.ToString());

        public IEnumerable<OrganizationUser> GetOrganizationUsersForOrganization(int organizationId) =>
            Query($"{select} where OrganizationId = @p0 order by UserId", read, organizationId);

        /// <summary>
        /// get builds an OrganizationUserExtended, so this and the two lookups below all carry
        /// OrganizationName.
        /// </summary>
        public OrganizationUserExtended GetOrganizationExtendedUserById(int id) => get("OrganizationUsers.Id", id);

        public OrganizationUser GetOrganizationUserById(int id) => get("OrganizationUsers.Id", id);

        /// <summary>
        /// The guid is compared in its ToString form, the same form that
        /// PrepareOrganizationUserForEmail and save write; ActivationGuidExpiry is not checked
        /// here.
        /// </summary>
        public OrganizationUser GetOrganizationUserByActivationGuid(Guid activationGuid) => get("ActivationGuid", activationGuid.ToString());

        /// <summary>
        /// Checks a new user: an OrgUserId, an existing organization and a user id that no other user has
        /// </summary>
        public void ValidateBeforeSave(OrganizationUser organizationUser)
        {
            organizationUser.OrgUserId.ThrowIfNullOrWhitespace(nameof(organizationUser.OrgUserId));
            if (Scalar("select 1 from Organizations where ID = @p0", organizationUser.OrganizationId) == null)
            {
                throw new NotFoundException($"Organization with id {organizationUser.OrganizationId} was not found");
            }
            // Leaving out the user's own Id lets a user that is already stored pass with its
            // unchanged UserId; only another row holding the same UserId fails.
            if (Scalar("select 1 from OrganizationUsers where UserId = @p0 and Id <> @p1", organizationUser.UserId, organizationUser.Id) != null)
            {
                throw new ArgumentException($"The user id '{organizationUser.UserId}' is in use.");
            }
        }

        public int InsertOrganizationUser(OrganizationUser organizationUser, string performedByUserId, AuditSource source, string location)
        {
            // Only the three identifying columns are written here; the value Insert returns
            // becomes the user's id.
            var id = Insert("insert into OrganizationUsers (OrganizationId, UserId, OrgUserId) values (@p0, @p1, @p2)",
                organizationUser.OrganizationId, organizationUser.UserId, organizationUser.OrgUserId);
            // SetId has to come before save, because save's update finds the row by Id; otherwise
            // Name, Email, Roles, Status, the activation data and PasswordHash would not reach the
            // new row.
            organizationUser.SetId(id);
            save(organizationUser);
            Audit(performedByUserId, source, location, $"Inserted organization user '{organizationUser.UserId}'");
            return id;
        }

        /// <summary>
        /// Changes the name and e-mail address that are given
        /// </summary>
        public OrganizationUser PatchOrganizationUser(OrganizationUser organizationUser, string performedByUserId, AuditSource source, string location)
        {
            // Loading first throws NotFoundException for an unknown id before anything is written.
            var stored = GetOrganizationUserById(organizationUser.Id);
            // A null field in the patch keeps the stored value. For example, Name "Ann" with Email
            // null changes only the name. Every other field comes from the stored row.
            stored.Name = organizationUser.Name ?? stored.Name;
            stored.Email = organizationUser.Email ?? stored.Email;
            return UpdateOrganizationUser(stored, UpdateKind.All, performedByUserId, source, location);
        }

        /// <summary>
        /// Saves the user: all of it, or only what activating it changes
        /// </summary>
        public OrganizationUser UpdateOrganizationUser(OrganizationUser organizationUser, UpdateKind updateKind, string performedByUserId, AuditSource source, string location)
        {
            // The stored row serves both as the source of values that are kept and as the target
            // when activating; an unknown id throws here, before any write.
            var stored = GetOrganizationUserById(organizationUser.Id);
            if (updateKind == UpdateKind.ActivateUser)
            {
                // For an activation only what ActivateUser changes on the stored copy is saved,
                // because that copy replaces the caller's object and the caller's other fields are
                // dropped.
                stored.ActivateUser(organizationUser.PasswordHash);
                organizationUser = stored;
            }
            // An update without a hash keeps the stored one, so a full update never clears a
            // password by leaving PasswordHash null.
            organizationUser.PasswordHash = organizationUser.PasswordHash ?? stored.PasswordHash;
            save(organizationUser);
            // stored.UserId is used because save never writes UserId, so the stored value is the
            // one in the database.
            Audit(performedByUserId, source, location, $"Updated organization user '{stored.UserId}' ({updateKind})");
            // Re-reading returns the user as stored, OrganizationName included.
            return GetOrganizationUserById(organizationUser.Id);
        }

        public void DeleteOrganizationUserById(int id, string performedByUserId, AuditSource source, string location)
        {
            // Reading first gives the audit text its UserId and makes an unknown id throw
            // NotFoundException before the delete runs.
            var stored = GetOrganizationUserById(id);
            Execute("delete from OrganizationUsers where Id = @p0", id);
            Audit(performedByUserId, source, location, $"Deleted organization user '{stored.UserId}'");
        }

        /// <summary>
        /// Gives the user a new activation link that expires, and for a welcome mail the status pending activation
        /// </summary>
        public void PrepareOrganizationUserForEmail(OrganizationUser organizationUser, MailTemplateKind mailTemplateKind, string performedByUserId, AuditSource source, string location)
        {
            // Each call makes a new guid, so any earlier link stops matching
            // GetOrganizationUserByActivationGuid.
            organizationUser.ActivationGuid = Guid.NewGuid();
            // The expiry is UTC now plus ActivationLinkValidity, two days.
            organizationUser.ActivationGuidExpiry = DateTime.UtcNow + ActivationLinkValidity;
            // Only a welcome mail changes the status; for other kinds the status already on the
            // passed object is written back unchanged.
            if (mailTemplateKind == MailTemplateKind.Welcome)
            {
                organizationUser.Status = OrganizationUserStatus.PendingActivation;
            }
            // Only these three columns are updated, not through save, so other fields on the
            // passed object are not stored.
            Execute("update OrganizationUsers set ActivationGuid = @p1, ActivationGuidExpiry = @p2, Status = @p3 where Id = @p0",
                organizationUser.Id, organizationUser.ActivationGuid.ToString(), organizationUser.ActivationGuidExpiry, organizationUser.Status.ToString());
            Audit(performedByUserId, source, location, $"Prepared the {mailTemplateKind} mail of organization user '{organizationUser.UserId}'");
        }

        /// <summary>
        /// The roles are stored as one comma-joined string, and a null list becomes an empty
        /// string; read splits them on commas and drops empty entries, so a null list comes back as
        /// an empty one. OrganizationId, UserId and OrgUserId are not written here.
        /// </summary>
        private void save(OrganizationUser user) =>
            Execute("update OrganizationUsers set Name = @p1, Email = @p2, Roles = @p3, Status = @p4, ActivationGuid = @p5, ActivationGuidExpiry = @p6, PasswordHash = @p7 where Id = @p0",
                user.Id, user.Name, user.Email, string.Join(",", user.Roles ?? new List<string>()), user.Status.ToString(), user.ActivationGuid?.ToString(), user.ActivationGuidExpiry, user.PasswordHash);

        /// <summary>
        /// The column name is placed into the SQL text, while the value goes in as a parameter;
        /// only the first matching row is used.
        /// </summary>
        private OrganizationUserExtended get(string column, object value) =>
            Query($"{select} where {column} = @p0", read, value).FirstOrDefault() ?? throw new NotFoundException($"The organization user {value} does not exist.");

        /// <summary>
        /// Status is parsed by its member name, and Enum.Parse throws when the stored text names no
        /// member. ActivationGuid is parsed only when the column holds a string; otherwise it is
        /// null.
        /// </summary>
        private static OrganizationUserExtended read(IDataRecord r) => new OrganizationUserExtended
        {
            Id = Convert.ToInt32(r["Id"]),
            OrganizationId = Convert.ToInt32(r["OrganizationId"]),
            OrganizationName = (string)r["OrganizationName"],
            UserId = (string)r["UserId"],
            OrgUserId = (string)r["OrgUserId"],
            Name = r["Name"] as string,
            Email = r["Email"] as string,
            Roles = ((r["Roles"] as string) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
            Status = (OrganizationUserStatus)Enum.Parse(typeof(OrganizationUserStatus), (string)r["Status"]),
            ActivationGuid = r["ActivationGuid"] is string guid ? Guid.Parse(guid) : (Guid?)null,
            ActivationGuidExpiry = r["ActivationGuidExpiry"] as DateTime?,
            PasswordHash = r["PasswordHash"] as string,
        };
    }
}
