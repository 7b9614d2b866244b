/*
 * Holds, read-only, the name, id, connection id and cluster query flag of one remote data source
 * offered for selection.
 */
namespace Renraro.ClientAPI.Models.Remotes
{
    /// <summary>
    /// A remote data source to select
    /// </summary>
    public class ApiRemoteSelectionInt
    {
        public ApiRemoteSelectionInt(string name, int id, int connectionId, bool isClusterQuery)
        {
            Name = name;
            Id = id;
            ConnectionId = connectionId;
            IsClusterQuery = isClusterQuery;
        }

        public string Name { get; }

        public int Id { get; }

        public int ConnectionId { get; }

        public bool IsClusterQuery { get; }
    }
}
