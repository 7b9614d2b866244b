/*
 * Copies a User's id, name and language into a settable shape for the client, and ToModel builds a
 * new User from the same three fields.
 */
using Renraro.Model;

namespace Renraro.ClientAPI.Models.Users
{
    /// <summary>
    /// A PIM user
    /// </summary>
    public class ApiUser
    {
        public ApiUser()
        {
        }

        public ApiUser(User user)
        {
            UserId = user.UserId;
            Name = user.Name;
            Language = user.Language;
        }

        public string UserId { get; set; }

        public string Name { get; set; }

        public string Language { get; set; }

        public User ToModel() => new User { UserId = UserId, Name = Name, Language = Language };
    }
}
