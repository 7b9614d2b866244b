/*
 * Copies a UserGroup's id, name, description and active flag for the client. It has no ToModel;
 * ApiUserGroupExtended converts back through ToDetailModel instead.
 */
using Renraro.Model;

namespace Renraro.ClientAPI.Models.Users
{
    /// <summary>
    /// A user group
    /// </summary>
    public class ApiUserGroup
    {
        public ApiUserGroup()
        {
        }

        public ApiUserGroup(UserGroup group)
        {
            GroupId = group.GroupId;
            Name = group.Name;
            Description = group.Description;
            IsActive = group.IsActive;
        }

        public string GroupId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }
    }
}
