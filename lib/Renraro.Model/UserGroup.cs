using System.Collections.Generic;

namespace Renraro.Model
{
    /// <summary>
    /// A group of users
    /// </summary>
    public class UserGroup
    {
        public string GroupId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }
    }

    /// <summary>
    /// A group with its users
    /// </summary>
    public class UserGroupDetail : UserGroup
    {
        public List<User> Users { get; set; } = new List<User>();
    }
}
