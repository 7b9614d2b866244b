namespace Renraro.Model
{
    /// <summary>
    /// An organization (a supplier or another partner) that works in the PIM
    /// </summary>
    public interface IOrganization
    {
        int ID { get; }

        string Name { get; }
    }

    public class Organization : IOrganization
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
