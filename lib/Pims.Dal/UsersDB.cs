using Renraro.Data;
using Renraro.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The PIM users
    /// </summary>
    public class UsersDB : Db
    {
        internal const string UserColumns = "Users.UserId, Users.Name, Users.Language";

        public UsersDB(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        public List<User> GetAllUsers() => Query($"select {UserColumns} from Users order by UserId", ReadUser);

        /// <summary>
        /// The user, or null when there is no such user
        /// </summary>
        public User GetUser(string userId) => Query($"select {UserColumns} from Users where UserId = @p0", ReadUser, userId).FirstOrDefault();

        public List<User> GetUsersWithLanguage(string language) =>
            Query($"select {UserColumns} from Users where Language = @p0 order by UserId", ReadUser, language);

        /// <summary>
        /// Sets the language of the given users; answers the users as stored
        /// </summary>
        public List<User> UpdateLanguageForUsers(List<User> users, string language)
        {
            foreach (var user in users)
            {
                Execute("update Users set Language = @p1 where UserId = @p0", user.UserId, language);
            }
            return GetUsersWithLanguage(language).Where(user => users.Any(u => u.UserId == user.UserId)).ToList();
        }

        internal static User ReadUser(IDataRecord r) =>
            new User { UserId = (string)r["UserId"], Name = r["Name"] as string, Language = r["Language"] as string };
    }
}
