/*
 * Reads and updates rows of the Languages table, where lookups by language code ignore case
 * through collate nocase. The private get throws NotFoundException instead of returning null, so
 * GetExtended and Update fail before any work when the language does not exist. Update refuses to
 * deactivate a language that users still have, and then returns the row as stored.
 */
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The data languages of the PIM
    /// </summary>
    public class RenraroLanguages : Db
    {
        public RenraroLanguages(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        public IEnumerable<RenraroLanguage> GetAllLanguages() => Query("select * from Languages order by Language", read);

        public IEnumerable<RenraroLanguage> GetActiveLanguages() => Query("select * from Languages where IsActive = 1 order by Language", read);

        public RenraroLanguageExtended GetExtended(string language)
        {
            var found = get(language);
            // The user lookup uses the code as stored, not as the caller spelled it.
            return new RenraroLanguageExtended(found.Language, found.Name, found.CultureInfoName,
                new UsersDB(Settings).GetUsersWithLanguage(found.Language), found.IsActive);
        }

        /// <summary>
        /// Updates a language under a valid licence; a language that users work in cannot be deactivated
        /// </summary>
        public RenraroLanguage Update(RenraroLanguage language, IPimsLicense license, UsersDB usersDb, OrganizationsDb organizationsDb)
        {
            license.ThrowIfNull(nameof(license));
            // Only a change from active to inactive triggers the user check. For example, a stored
            // active language with two users that is sent as inactive throws here, and nothing is
            // written.
            if (get(language.Language).IsActive && !language.IsActive && usersDb.GetUsersWithLanguage(language.Language).Count > 0)
            {
                throw new ArgumentException($"The language '{language.Language}' is used by users and cannot be deactivated.");
            }
            // The language code is the key and is never changed; only its name, culture and state
            // are updated.
            Execute("update Languages set Name = @p1, CultureInfoName = @p2, IsActive = @p3 where Language = @p0 collate nocase",
                language.Language, language.Name, language.CultureInfoName, language.IsActive);
            // Reading the row back returns the stored values to the caller, not the object that
            // was passed in.
            return get(language.Language);
        }

        private RenraroLanguage get(string language) =>
            Query("select * from Languages where Language = @p0 collate nocase", read, language).FirstOrDefault()
            ?? throw new NotFoundException($"The language '{language}' does not exist.");

        /// <summary>
        /// Name and CultureInfoName may be null, but a DBNull Language makes the cast throw.
        /// </summary>
        private static RenraroLanguage read(IDataRecord r) =>
            new RenraroLanguage((string)r["Language"], r["Name"] as string, r["CultureInfoName"] as string, Convert.ToBoolean(r["IsActive"]));
    }
}
