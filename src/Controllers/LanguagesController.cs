using System.Linq;
using System.Web.Http;
using System.Web.Http.Cors;
using Renraro.ClientAPI.Models.Languages;
using Renraro.ClientAPI.Models.Users;
using Renraro.Model;
using Renraro.Web.Handlers;
using Pims.Dal;
using Pims.Web.Authentication;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// Controller for the API requests regarding the languages   
    /// </summary>
    [SkipModelStateValidation]
    public class LanguagesController: BaseController
    {
        /// <summary>
        /// Get all the active languages
        /// </summary>
        /// <param name="includeInactive">Whether to include all languages and not just the currently active ones</param>
        /// <returns>all the active languages or empty list</returns>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication]
        [Route("languages")]
        public System.Collections.Generic.List<ApiLanguage> GetLanguages([FromUri] bool includeInactive = false)
        {
            // This is declared as IEnumerable so that either lookup below can be assigned to it.
            System.Collections.Generic.IEnumerable<RenraroLanguage> languages;

            if (includeInactive)
            {
                // With includeInactive set, inactive languages are returned as well as active
                // ones.
                languages = new RenraroLanguages(GetConnectionString()).GetAllLanguages();
            }
            else
            {
                languages = new RenraroLanguages(GetConnectionString()).GetActiveLanguages();
            }

            // The result is materialized to a list. When no language matches, it is an empty list.
            return languages.Select(x => new ApiLanguage(x)).ToList();
        }

        /// <summary>
        /// Gets extended information about a specific language
        /// </summary>
        /// <param name="language">the language to get information for</param>
        /// <returns>the complete extended language setting</returns>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication]
        [Route("languages/{language}")]
        public ApiLanguageExtended GetLanguage([FromUri] string language)
        {
            // The same value sets the request culture and selects the language whose details are
            // returned.
            InitializeCulture(language);

            return new ApiLanguageExtended(new RenraroLanguages(GetConnectionString()).GetExtended(language));
        }
        /// <summary>
        /// update details about an current language setting
        /// </summary>
        /// <param name="renraroLanguage">the updated langauge setting</param>
        /// <param name="uiLanguage">the language of the UI that the API is calling from</param>
        /// <returns>the full updated Renraro Language Setting</returns>
        [HttpPatch]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication]
        [Route("languages")]
        public ApiLanguage Update([FromBody] ApiLanguage renraroLanguage, [FromUri] string uiLanguage)
        {
            // uiLanguage only drives the request culture. The language being changed comes from
            // the body.
            InitializeCulture(uiLanguage);

            var dal = new RenraroLanguages(GetConnectionString());
            var userDb = new UsersDB(GetConnectionString());
            var orgDb = new OrganizationsDb(GetConnectionString());

            // The update is given the license and the user and organization stores along with the
            // model. The response is built from the returned language, not from the body.
            var newLanguage = dal.Update(renraroLanguage.ToModel(), GetPimsLicense(), userDb, orgDb);

            return new ApiLanguage(newLanguage);
        }

        /// <summary>
        /// update details about an current language setting
        /// </summary>
        /// <param name="renraroLanguage">the updated langauge setting</param>
        /// <param name="uiLanguage">the language of the UI that the API is calling from</param>
        /// <returns>the full updated Renraro Language Setting</returns>
        [HttpPatch]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication]
        [Route("languagesExtended")]
        public ApiLanguageExtended UpdateExtended([FromBody] ApiLanguageExtended renraroLanguage, [FromUri] string uiLanguage)
        {
            InitializeCulture(uiLanguage);

            var dal = new RenraroLanguages(GetConnectionString());
            var userDb = new UsersDB(GetConnectionString());
            var orgDb = new OrganizationsDb(GetConnectionString());

            // The language record is updated before any user is changed, so the users below are
            // moved to a language that has already been stored.
            var newLanguage = dal.Update(renraroLanguage.ToModel(), GetPimsLicense(), userDb, orgDb);

            // Every user listed in the body is assigned the body's language code. A null Users
            // list makes Select throw ArgumentNullException after the language update has already
            // run.
            var updatedUsers = userDb.UpdateLanguageForUsers(renraroLanguage.Users.Select(user => user.ToModel()).ToList(), renraroLanguage.Language);
            // The response combines the fields returned by the language update with the users
            // returned by the user update.
            var newLanguageWithUsers = new RenraroLanguageExtended(newLanguage.Language, newLanguage.Name, newLanguage.CultureInfoName, updatedUsers, newLanguage.IsActive);
            return new ApiLanguageExtended(newLanguageWithUsers);
        }
    }
}
