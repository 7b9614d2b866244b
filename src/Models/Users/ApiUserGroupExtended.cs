/*
 * Adds the group's users to ApiUserGroup. Each User becomes an ApiUser on the way in and goes back
 * through ApiUser.ToModel on the way out.
 */
using Renraro.Model;
using System.Collections.Generic;
using System.Linq;

namespace Renraro.ClientAPI.Models.Users
{
    /// <summary>
    /// A user group with its users
    /// </summary>
    public class ApiUserGroupExtended : ApiUserGroup
    {
        public ApiUserGroupExtended()
        {
        }

        public ApiUserGroupExtended(UserGroupDetail group) : base(group)
        {
            Users = group.Users.Select(user => new ApiUser(user)).ToList();
        }

        public List<ApiUser> Users { get; set; } = new List<ApiUser>();

        /// <summary>
        /// Each user becomes a new User with only its id, name and language, so no other field of
        /// the group's users is carried back.
        /// </summary>
        public UserGroupDetail ToDetailModel() => new UserGroupDetail
        {
            GroupId = GroupId,
            Name = Name,
            Description = Description,
            IsActive = IsActive,
            Users = Users.Select(user => user.ToModel()).ToList(),
        };
    }
}
