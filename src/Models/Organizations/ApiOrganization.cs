/*
 * Copies an IOrganization into a settable shape for the client and back into an Organization.
 */
using Renraro.Model;

namespace Renraro.ClientAPI.Models.Organizations
{
    /// <summary>
    /// An organization
    /// </summary>
    public class ApiOrganization
    {
        public ApiOrganization()
        {
        }

        public ApiOrganization(IOrganization organization)
        {
            Id = organization.Id;
            Name = organization.Name;
            Abbreviation = organization.Abbreviation;
            IsActive = organization.IsActive;
        }

        public int? Id { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        /// <summary>
        /// A new instance starts active, so an organization the client sends without IsActive
        /// becomes an active Organization in ToModel.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public Organization ToModel() => new Organization { Id = Id, Name = Name, Abbreviation = Abbreviation, IsActive = IsActive };
    }
}
