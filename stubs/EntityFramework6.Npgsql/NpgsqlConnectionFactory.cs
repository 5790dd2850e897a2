// Stand-in for the connection factory of NuGet's EntityFramework6.Npgsql, which the registry here does not serve.
using System.Data.Common;
using System.Data.Entity.Infrastructure;

namespace Npgsql
{
    public class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new NpgsqlConnection(nameOrConnectionString);
        }
    }
}
