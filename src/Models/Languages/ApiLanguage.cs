/*
 * Copies a RenraroLanguage field for field into a settable shape for the client, and ToModel turns
 * it back into a RenraroLanguage.
 */
using Renraro.Model;

namespace Renraro.ClientAPI.Models.Languages
{
    /// <summary>
    /// A data language
    /// </summary>
    public class ApiLanguage
    {
        public ApiLanguage()
        {
        }

        public ApiLanguage(RenraroLanguage language)
        {
            Language = language.Language;
            Name = language.Name;
            CultureInfoName = language.CultureInfoName;
            IsActive = language.IsActive;
        }

        public string Language { get; set; }

        public string Name { get; set; }

        public string CultureInfoName { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// All four properties go into a new model, so a field the client left unset arrives as
        /// null, or as false for IsActive.
        /// </summary>
        public RenraroLanguage ToModel() => new RenraroLanguage(Language, Name, CultureInfoName, IsActive);
    }
}
