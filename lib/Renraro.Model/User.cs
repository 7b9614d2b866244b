namespace Renraro.Model
{
    /// <summary>
    /// A PIM user
    /// </summary>
    public class User
    {
        public string UserId { get; set; }

        public string Name { get; set; }

        public string Language { get; set; }
    }
}
