/*
 * Two small stores. SettingsDb keeps one JSON document per settings type in the Settings table,
 * keyed by the type's short name, so Get, GetOrDefault and Save all find the same row through
 * typeof(T).Name. AiValueGenerationTemplatesDb reads and writes AiValueGenerationTemplates rows;
 * its inserts and updates read the row back through Get, so callers receive the stored state.
 */
using Newtonsoft.Json;
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// Settings objects kept as JSON under their type's name
    /// </summary>
    public class SettingsDb : Db
    {
        public SettingsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// The stored settings, or null when none are stored
        /// </summary>
        public T Get<T>() => Scalar("select Value from Settings where Name = @p0", typeof(T).Name) is string json ? JsonConvert.DeserializeObject<T>(json) : default;

        /// <summary>
        /// When no settings are stored, a newly made T is returned instead of default.
        /// </summary>
        public T GetOrDefault<T>() where T : new() => Get<T>() ?? new T();

        public T Save<T>(T settings)
        {
            // "insert or replace" overwrites a row whose Name conflicts, so saving the same type
            // again replaces its JSON. Two types with the same short name in different namespaces
            // share one row. What is returned is the JSON read back and deserialized, not the
            // object that was passed in.
            Execute("insert or replace into Settings (Name, Value) values (@p0, @p1)", typeof(T).Name, JsonConvert.SerializeObject(settings));
            return Get<T>();
        }
    }

    public class AiValueGenerationTemplatesDb : Db
    {
        public AiValueGenerationTemplatesDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        public IEnumerable<AiValueGenerationTemplate> GetAll() => Query("select * from AiValueGenerationTemplates order by Name", read);

        /// <summary>
        /// The filtering happens in memory, after every template has been loaded.
        /// </summary>
        public IEnumerable<AiValueGenerationTemplate> GetAllForBaseFeature(int baseFeatureId) => GetAll().Where(t => t.BaseFeatureId == baseFeatureId);

        public IEnumerable<AiValueGenerationTemplate> GetAllForBaseFeatureAndFeature(int baseFeatureId, int featureId) =>
            GetAllForBaseFeature(baseFeatureId).Where(t => t.FeatureId == featureId);

        public AiValueGenerationTemplate Get(int id) =>
            Query("select * from AiValueGenerationTemplates where Id = @p0", read, id).FirstOrDefault() ?? throw new NotFoundException($"Template with id {id} not found");

        /// <summary>
        /// The inner Insert is the base class's SQL overload; the id it returns is read back
        /// through Get.
        /// </summary>
        public AiValueGenerationTemplate Insert(AiValueGenerationTemplate template) =>
            Get(Insert("insert into AiValueGenerationTemplates (Name, BaseFeatureId, FeatureId, Prompt) values (@p0, @p1, @p2, @p3)", template.Name, template.BaseFeatureId, template.FeatureId, template.Prompt));

        public AiValueGenerationTemplate Update(AiValueGenerationTemplate template)
        {
            // Get throws NotFoundException for an unknown id before the update runs.
            Get(template.Id);
            Execute("update AiValueGenerationTemplates set Name = @p1, BaseFeatureId = @p2, FeatureId = @p3, Prompt = @p4 where Id = @p0",
                template.Id, template.Name, template.BaseFeatureId, template.FeatureId, template.Prompt);
            return Get(template.Id);
        }

        /// <summary>
        /// There is no existence check: an unknown id deletes no row and does not throw.
        /// </summary>
        public void Delete(int id) => Execute("delete from AiValueGenerationTemplates where Id = @p0", id);

        /// <summary>
        /// FeatureId is read as long? and then narrowed, so a null column gives a null FeatureId.
        /// </summary>
        private static AiValueGenerationTemplate read(IDataRecord r) => new AiValueGenerationTemplate
        {
            Id = Convert.ToInt32(r["Id"]),
            Name = r["Name"] as string,
            BaseFeatureId = Convert.ToInt32(r["BaseFeatureId"]),
            FeatureId = (int?)(r["FeatureId"] as long?),
            Prompt = (string)r["Prompt"],
        };
    }
}
