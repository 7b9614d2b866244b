/*
 * Keeps one default value per config node and language in ConfigSpecs. Save checks each value
 * against the feature, writes it, and then reads back the language's stored rows joined to Configs
 * to pick up each config's RefID.
 */
using Renraro.Api;
using Renraro.Data;
using Renraro.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The default values of config nodes, per language
    /// </summary>
    public class ConfigSpecsDb : Db
    {
        public ConfigSpecsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// Stores the default values in the language, each checked against the feature's data type
        /// </summary>
        public List<ConfigSpec> Save(List<ConfigSpec> configSpecs, ICFeature feature, string language)
        {
            foreach (var spec in configSpecs)
            {
                // Checking happens inside the loop, so an invalid value stops the loop only after
                // the earlier specs have already been written.
                if (!feature.IsValidValue(spec.Value))
                {
                    throw new ArgumentException($"'{spec.Value}' is no valid {feature.DataType} value for {feature.Name}.");
                }
                // Deleting before inserting replaces any earlier value for that config in this
                // language, which keeps one row per config and language.
                Execute("delete from ConfigSpecs where ConfigID = @p0 and Language = @p1; insert into ConfigSpecs (ConfigID, Language, Value) values (@p0, @p1, @p2)",
                    spec.ConfigId, language, spec.Value);
            }
            // Reads every spec of the language and keeps only the configs just saved. A config
            // with no Configs row drops out because of the inner join.
            return Query("select ConfigSpecs.ConfigID, Configs.RefID, ConfigSpecs.Value from ConfigSpecs join Configs on Configs.ID = ConfigSpecs.ConfigID where Language = @p0",
                r => new ConfigSpec { ConfigId = Convert.ToInt32(r["ConfigID"]), ConfigRefId = Convert.ToInt32(r["RefID"]), Value = r["Value"] as string }, language)
                .Where(stored => configSpecs.Any(spec => spec.ConfigId == stored.ConfigId)).ToList();
        }

        /// <summary>
        /// Removes the config's values in every language.
        /// </summary>
        public void DeleteByConfigId(int configId) => Execute("delete from ConfigSpecs where ConfigID = @p0", configId);
    }
}
