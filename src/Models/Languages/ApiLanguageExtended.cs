using Renraro.ClientAPI.Models.Users;
using Renraro.Model;
using System.Collections.Generic;
using System.Linq;

namespace Renraro.ClientAPI.Models.Languages
{
    /// <summary>
    /// A data language with the users that work in it
    /// </summary>
    public class ApiLanguageExtended : ApiLanguage
    {
        public ApiLanguageExtended()
        {
        }

        public ApiLanguageExtended(RenraroLanguageExtended language) : base(language)
        {
            Users = language.Users.Select(user => new ApiUser(user)).ToList();
        }

        public List<ApiUser> Users { get; set; } = new List<ApiUser>();
    }
}
