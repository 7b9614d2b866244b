using System;
using System.Configuration;

namespace Renraro.Data
{
    /// <summary>
    /// The connection to the Renraro database
    /// </summary>
    public interface IRenraroConnectionStringSettings
    {
        string ConnectionString { get; }

        string ProviderName { get; }
    }

    /// <summary>
    /// Reads the "Renraro" connection string of the configuration; environment variables in it (%NAME%) are expanded
    /// </summary>
    public class RenraroConnectionStringSettings : IRenraroConnectionStringSettings
    {
        public RenraroConnectionStringSettings()
        {
            var settings = ConfigurationManager.ConnectionStrings["Renraro"];
            ConnectionString = Environment.ExpandEnvironmentVariables(settings.ConnectionString);
            ProviderName = settings.ProviderName;
        }

        public string ConnectionString { get; }

        public string ProviderName { get; }
    }
}
