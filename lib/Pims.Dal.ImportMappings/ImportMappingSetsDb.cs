/*
 * Stores import mapping sets in the ImportMappingSets table, one row per set, with each set's
 * mappings and settings objects kept as JSON text. The private values method builds the six column
 * parameters in one fixed order for both insert and update. The private read method turns a row
 * back into a set. Insert and update both re-read the row through GetMappingSet, so callers
 * receive what the table now holds.
 */
using Newtonsoft.Json;
using Renraro.Data;
using Renraro.Model.ImporterStandardItems;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal.ImportMappings
{
    /// <summary>
    /// Chooses whether a lookup returns only the user's own sets, or also the sets that other users
    /// have shared.
    /// </summary>
    public enum IncludeSharedKind
    {
        UserOnly,
        SharedAndUser,
    }

    /// <summary>
    /// The import mapping sets, with their mappings and settings as JSON
    /// </summary>
    public class ImportMappingSetsDb : Db
    {
        public ImportMappingSetsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        public IEnumerable<ImportMappingSet> GetMappingSetsForBaseFeatureAndUser(string baseFeature, string userName, IncludeSharedKind includeShared) =>
            Query("select * from ImportMappingSets where BaseFeature = @p0 collate nocase and (UserName = @p1 or (IsShared = 1 and @p2 = 1)) order by Name",
                read, baseFeature, userName, includeShared == IncludeSharedKind.SharedAndUser);

        /// <summary>
        /// The set, or null when there is no such set
        /// </summary>
        public ImportMappingSet GetMappingSet(int id) => Query("select * from ImportMappingSets where Id = @p0", read, id).FirstOrDefault();

        /// <summary>
        /// The int that Insert returns is used as the new set's id for the read-back.
        /// </summary>
        public ImportMappingSet InsertMappingSet(ImportMappingSet mappingSet) =>
            GetMappingSet(Insert("insert into ImportMappingSets (BaseFeature, Name, UserName, IsShared, Mappings, Settings) values (@p0, @p1, @p2, @p3, @p4, @p5)", values(mappingSet)));

        /// <summary>
        /// The updated set, or null when there is no such set
        /// </summary>
        public ImportMappingSet UpdateMappingSet(ImportMappingSet mappingSet) =>
            Execute("update ImportMappingSets set BaseFeature = @p0, Name = @p1, UserName = @p2, IsShared = @p3, Mappings = @p4, Settings = @p5 where Id = @p6",
                values(mappingSet).Concat(new object[] { mappingSet.Id }).ToArray()) == 0 ? null : GetMappingSet(mappingSet.Id.Value);

        /// <summary>
        /// Returns the row count that Execute reports, so 0 means no set had that id.
        /// </summary>
        public int DeleteMappingSet(int id) => Execute("delete from ImportMappingSets where Id = @p0", id);

        private static object[] values(ImportMappingSet set) =>
            new object[] { set.BaseFeature, set.Name, set.UserName, set.IsShared, JsonConvert.SerializeObject(set.Mappings), JsonConvert.SerializeObject(set.Settings) };

        /// <summary>
        /// Name and UserName may come back null. BaseFeature, Mappings and Settings are cast
        /// directly, so their columns must hold text.
        /// </summary>
        private static ImportMappingSet read(IDataRecord r) => new ImportMappingSet
        {
            Id = Convert.ToInt32(r["Id"]),
            BaseFeature = (string)r["BaseFeature"],
            Name = r["Name"] as string,
            UserName = r["UserName"] as string,
            IsShared = Convert.ToBoolean(r["IsShared"]),
            Mappings = JsonConvert.DeserializeObject<Renraro.Model.ImporterStandardItems.ImportMappings>((string)r["Mappings"]),
            Settings = JsonConvert.DeserializeObject<ImportMappingSetSettings>((string)r["Settings"]),
        };
    }
}
