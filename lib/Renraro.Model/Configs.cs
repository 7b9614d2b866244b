namespace Renraro.Model
{
    /// <summary>
    /// How a feature is configured at a node of a configuration tree
    /// </summary>
    public class ConfigChoice
    {
        public ConfigChoice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override bool Equals(object obj) => obj is ConfigChoice other && other.Name == Name;

        public override int GetHashCode() => Name.GetHashCode();
    }

    public static class ConfigChoices
    {
        public static ConfigChoice IsSelectableInDerivedFeature { get; } = new ConfigChoice(nameof(IsSelectableInDerivedFeature));
    }

    /// <summary>
    /// A new config choice for a node
    /// </summary>
    public class TypeConfigToUpdate
    {
        public int ConfigID { get; set; }

        public int ConfigRefID { get; set; }

        public string ConfigChoice { get; set; }
    }

    /// <summary>
    /// The default value of a config node in a language
    /// </summary>
    public class ConfigSpec
    {
        public int ConfigId { get; set; }

        public int ConfigRefId { get; set; }

        public string Value { get; set; }
    }
}
