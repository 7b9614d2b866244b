/*
 * Reads and writes user groups in Groups and their members in GroupUsers. Members are read from
 * Users through UsersDB's column list and reader. Insert and update first check the group, then
 * replace its member rows through setUsers, then write the Groups row, record an audit entry, and
 * return the group as GetGroup re-reads it. GetGroup also serves as the existence check, since it
 * throws NotFoundException for an unknown id.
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
    /// The user groups and their users
    /// </summary>
    public class GroupUsersDB : Db
    {
        public GroupUsersDB(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// The two parameters come from the flags. Active alone gives only rows with IsActive = 1,
        /// both flags give every group, and neither flag gives none.
        /// </summary>
        public IEnumerable<UserGroup> GetAllGroups(UserActivity activity) =>
            Query("select * from Groups where (IsActive = 1 and @p0 = 1) or (IsActive = 0 and @p1 = 1) order by GroupId",
                r => read(r, new UserGroup()), activity.HasFlag(UserActivity.Active), activity.HasFlag(UserActivity.Inactive));

        public UserGroupDetail GetGroup(string groupId)
        {
            // A missing row becomes NotFoundException rather than a null result.
            var group = Query("select * from Groups where GroupId = @p0", r => read(r, new UserGroupDetail()), groupId).FirstOrDefault()
                ?? throw new NotFoundException($"The user group '{groupId}' does not exist.");
            // Members come from the join with Users, ordered by UserId, and only users that have a
            // Users row appear.
            group.Users = Query($"select {UsersDB.UserColumns} from GroupUsers join Users on Users.UserId = GroupUsers.UserId where GroupId = @p0 order by Users.UserId",
                UsersDB.ReadUser, groupId);
            return group;
        }

        public UserGroupDetail InsertUserGroup(UserGroupDetail group, string performedByUserId, AuditSource source, string location)
        {
            group.ThrowIfNull(nameof(group));
            // A null, empty or whitespace GroupId is rejected before any database access.
            group.GroupId.ThrowIfNullOrWhitespace(nameof(group.GroupId));
            // A duplicate id throws ArgumentException before anything is written.
            if (Scalar("select 1 from Groups where GroupId = @p0", group.GroupId) != null)
            {
                throw new ArgumentException($"The user group '{group.GroupId}' already exists.");
            }
            // setUsers runs before the Groups insert, so a missing user aborts the call before the
            // group row is written.
            setUsers(group);
            Execute("insert into Groups (GroupId, Name, Description, IsActive) values (@p0, @p1, @p2, @p3)", group.GroupId, group.Name, group.Description, group.IsActive);
            Audit(performedByUserId, source, location, $"Inserted user group '{group.GroupId}'");
            return GetGroup(group.GroupId);
        }

        public UserGroupDetail UpdateUserGroup(UserGroupDetail group, string performedByUserId, AuditSource source, string location)
        {
            group.ThrowIfNull(nameof(group));
            // Called only for its NotFoundException when the group does not exist; the result is
            // discarded.
            GetGroup(group.GroupId);
            setUsers(group);
            // GroupId serves only as the key; it cannot be changed through this method.
            Execute("update Groups set Name = @p1, Description = @p2, IsActive = @p3 where GroupId = @p0", group.GroupId, group.Name, group.Description, group.IsActive);
            Audit(performedByUserId, source, location, $"Updated user group '{group.GroupId}'");
            return GetGroup(group.GroupId);
        }

        public void DeleteGroup(string groupId, string performedByUserId, AuditSource source, string location)
        {
            // Throws NotFoundException for an unknown group before anything is deleted.
            GetGroup(groupId);
            // Member rows are removed before the group row itself.
            Execute("delete from GroupUsers where GroupId = @p0; delete from Groups where GroupId = @p0", groupId);
            Audit(performedByUserId, source, location, $"Deleted user group '{groupId}'");
        }

        /// <summary>
        /// Replaces the group's users, after checking that each of them exists
        /// </summary>
        private void setUsers(UserGroupDetail group)
        {
            // A null Users list counts as empty, which clears all the group's members.
            var users = group.Users ?? new List<User>();
            // Runs one Scalar query per user and reports the first user that has no Users row.
            var missing = users.FirstOrDefault(user => Scalar("select 1 from Users where UserId = @p0", user.UserId) == null);
            if (missing != null)
            {
                throw new ArgumentException($"The user '{missing.UserId}' does not exist.");
            }
            // Replacement means deleting every member row of the group and then inserting one row
            // per listed user.
            Execute("delete from GroupUsers where GroupId = @p0", group.GroupId);
            users.ForEach(user => Execute("insert into GroupUsers (GroupId, UserId) values (@p0, @p1)", group.GroupId, user.UserId));
        }

        /// <summary>
        /// Generic, so that GetAllGroups and GetGroup fill either a UserGroup or a UserGroupDetail
        /// from the same columns.
        /// </summary>
        private static T read<T>(IDataRecord r, T group) where T : UserGroup
        {
            group.GroupId = (string)r["GroupId"];
            group.Name = r["Name"] as string;
            group.Description = r["Description"] as string;
            group.IsActive = Convert.ToBoolean(r["IsActive"]);
            return group;
        }
    }
}
