/*
 * Carries a config node's default value between the API and ConfigSpec, copying the three fields
 * in either direction without checks.
 */
using Renraro.Model;

namespace Renraro.ClientAPI.Models.Configs
{
    /// <summary>
    /// The default value of a config node
    /// </summary>
    public class ApiConfigDefaultValue
    {
        public ApiConfigDefaultValue()
        {
        }

        public ApiConfigDefaultValue(ConfigSpec configSpec)
        {
            ConfigId = configSpec.ConfigId;
            ConfigRefId = configSpec.ConfigRefId;
            Value = configSpec.Value;
        }

        public int ConfigId { get; set; }

        public int ConfigRefId { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Builds a new ConfigSpec each time; Value may be null, since nothing here checks it.
        /// </summary>
        public ConfigSpec ToModel() => new ConfigSpec { ConfigId = ConfigId, ConfigRefId = ConfigRefId, Value = Value };
    }
}
