/*
 * Reads and writes rows of the Organizations table through the base Db helpers, and maps each row
 * with Read, which COrganizations also uses for its lookups. ValidateBeforeSave checks an
 * organization before it is passed to InsertOrganization or UpdateOrganization. It requires a
 * licence, a name and an abbreviation, an existing row when an Id is given, and an abbreviation
 * that no other organization uses. Deleting an organization also removes its OrganizationUsers
 * rows.
 */
using Renraro.Api;
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The organizations (suppliers and other partners) that work in the PIM
    /// </summary>
    public class OrganizationsDb : Db
    {
        public OrganizationsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// The enum's name is passed as text: 'All' returns every row, 'Active' matches IsActive =
        /// true, and any other name, such as 'Inactive', makes the comparison false and matches the
        /// inactive rows.
        /// </summary>
        public IEnumerable<IOrganization> GetOrganizations(ActivityState activityState) =>
            Query("select * from Organizations where @p0 = 'All' or IsActive = (@p0 = 'Active') order by Name", Read, activityState.ToString());

        /// <summary>
        /// The organization, or null when there is no such organization
        /// </summary>
        public IOrganization GetOrganizationById(int id) => new COrganizations(this).Get(id);

        /// <summary>
        /// Checks an organization before it is saved: a valid licence, a name, and an abbreviation that no other organization has
        /// </summary>
        public void ValidateBeforeSave(Organization organization, IPimsLicense license, COrganizations cachedOrganizations)
        {
            license.ThrowIfNull(nameof(license));
            organization.Name.ThrowIfNullOrWhitespace(nameof(organization.Name));
            organization.Abbreviation.ThrowIfNullOrWhitespace(nameof(organization.Abbreviation));
            // A new organization has a null Id and skips this check; an update must refer to a row
            // found through the given cached organizations.
            if (organization.Id != null && cachedOrganizations.Get(organization.Id.Value) == null)
            {
                throw new NotFoundException($"Organization with id {organization.Id} was not found");
            }
            // Both active and inactive organizations are checked, ignoring case, so "ACM" clashes
            // with "acm"; skipping its own Id lets an update keep its abbreviation.
            if (GetOrganizations(ActivityState.All).Any(o => o.Id != organization.Id && string.Equals(o.Abbreviation, organization.Abbreviation, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"The abbreviation '{organization.Abbreviation}' is used by another organization.");
            }
        }

        public int InsertOrganization(Organization organization) =>
            Insert("insert into Organizations (Name, Abbreviation, IsActive) values (@p0, @p1, @p2)", organization.Name, organization.Abbreviation, organization.IsActive);

        public void UpdateOrganization(Organization organization) =>
            Execute("update Organizations set Name = @p1, Abbreviation = @p2, IsActive = @p3 where ID = @p0", organization.Id, organization.Name, organization.Abbreviation, organization.IsActive);

        public void DeleteOrganizationById(int id) => Execute("delete from OrganizationUsers where OrganizationId = @p0; delete from Organizations where ID = @p0", id);

        /// <summary>
        /// A DBNull Abbreviation becomes null, while a DBNull Name makes the cast throw.
        /// </summary>
        internal static IOrganization Read(IDataRecord r) => new Organization
        {
            Id = Convert.ToInt32(r["ID"]),
            Name = (string)r["Name"],
            Abbreviation = r["Abbreviation"] as string,
            IsActive = Convert.ToBoolean(r["IsActive"]),
        };
    }
}
