using System.Collections.Generic;

namespace Renraro.Model
{
    /// <summary>
    /// A data language of the PIM
    /// </summary>
    public class RenraroLanguage
    {
        public RenraroLanguage(string language, string name, string cultureInfoName, bool isActive)
        {
            Language = language;
            Name = name;
            CultureInfoName = cultureInfoName;
            IsActive = isActive;
        }

        public string Language { get; }

        public string Name { get; }

        public string CultureInfoName { get; }

        public bool IsActive { get; }
    }

    /// <summary>
    /// A language with the users that work in it
    /// </summary>
    public class RenraroLanguageExtended : RenraroLanguage
    {
        public RenraroLanguageExtended(string language, string name, string cultureInfoName, List<User> users, bool isActive)
            : base(language, name, cultureInfoName, isActive)
        {
            Users = users;
        }

        public List<User> Users { get; }
    }
}
