/*
 * Checks remote data sources. A second SQLite file is created in the site's data folder and
 * registered as a connection, and the column names of a remote's query against it are read through
 * that connection.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class RemotesTests : IClassFixture<Site>
    {
        private readonly Site site;

        public RemotesTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void Remotes_are_listed_and_their_columns_read_through_their_own_connection()
        {
            site.Sql("create table Prices (Sku text, Price real, Currency text)", "remote.db");
            // The connection string points at the file just created, so the site opens that same
            // file.
            site.Sql($"insert into RemoteConnections (ID, Name, ConnectionString) values (7, 'ERP', 'Data Source={site.Data}/remote.db');" +
                "insert into Remotes (ID, Name, ConnectionID, Source) values (3, 'ERP prices', 7, 'select Sku, Price from Prices')");
            var admin = site.Token("name=admin&role=Admin");

            // Single holds because this is the only remote inserted.
            var remote = site.Json(HttpMethod.Get, "remotes/listSelection", admin).Single();
            Assert.Equal(new object[] { "ERP prices", 3, 7 }, new object[] { (string)remote["name"], (int)remote["id"], (int)remote["connectionId"] });
            // Only the two columns that the remote's query selects are listed, not Currency, so
            // the fields come from the query rather than from the table.
            Assert.Equal(new[] { "Sku", "Price" }, site.Json(HttpMethod.Get, "remotes/3/dataFields?language=en", admin).Select(c => (string)c));

            // An unknown remote id gives NotFound with that id in the detail, and a token without
            // the Admin role may not list remotes.
            var missing = site.Json(HttpMethod.Get, "remotes/4/dataFields?language=en", admin, expected: HttpStatusCode.NotFound);
            Assert.Equal("The remote with id 4 was not found.", (string)missing["detail"]);
            site.Json(HttpMethod.Get, "remotes/listSelection", site.Token("name=editor"), expected: HttpStatusCode.Forbidden);
        }
    }
}
