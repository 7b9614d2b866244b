namespace Renraro.ClientAPI.Models
{
    /// <summary>
    /// A feature as the client shows it
    /// </summary>
    public class Feature
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
