// Stand-in for the EF6 provider of NuGet's EntityFramework6.Npgsql, which the registry here does not serve.
// EF6's own SQL Server provider builds the manifest and the SQL; this class turns that SQL into PostgreSQL's dialect.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Text.RegularExpressions;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        private const string ManifestToken = "2008";

        public static NpgsqlServices Instance { get; } = new NpgsqlServices();

        private NpgsqlServices()
        {
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(
                () => new NpgsqlMigrationSqlGenerator(), "Npgsql"));
        }

        public static string ToPostgreSql(string sql)
        {
            sql = Regex.Replace(sql, @"\[([^\]]*)\]", "\"$1\"");
            sql = Regex.Replace(sql, @"^SELECT TOP \((.+?)\) (.*)$", "SELECT $2 LIMIT $1", RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"cast\(([01]) as bit\)", m => m.Groups[1].Value == "1" ? "true" : "false");
            sql = Regex.Replace(sql, @"^INSERT (?!INTO )", "INSERT INTO ", RegexOptions.Multiline);
            return Regex.Replace(sql, @"^DELETE (?!FROM )", "DELETE FROM ", RegexOptions.Multiline);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest,
            DbCommandTree commandTree)
        {
            DbCommand sqlCommand = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree)
                .CreateCommand();
            var command = new NpgsqlCommand(ToPostgreSql(sqlCommand.CommandText));
            foreach (DbParameter parameter in sqlCommand.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter
                {
                    ParameterName = parameter.ParameterName,
                    Value = parameter.Value,
                    DbType = parameter.DbType
                });
            }
            return new NpgsqlCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // Returns a fixed token whatever server the connection reaches, unlike the real
            // provider, which reports the server's version.
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // Ignores its argument and returns SQL Server's manifest, unlike the real provider,
            // which has its own PostgreSQL manifest.
            return SqlProviderServices.Instance.GetProviderManifest(ManifestToken);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout,
            StoreItemCollection storeItemCollection)
        {
            try
            {
                using (var copy = new NpgsqlConnection(connection.ConnectionString))
                {
                    copy.Open();
                }
                return true;
            }
            catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.InvalidCatalogName)
            {
                return false;
            }
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout,
            StoreItemCollection storeItemCollection)
        {
            var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            string database = builder.Database;
            builder.Database = "postgres";
            using (var server = new NpgsqlConnection(builder.ConnectionString))
            {
                server.Open();
                new NpgsqlCommand($"CREATE DATABASE \"{database}\"", server).ExecuteNonQuery();
            }
        }

        private class NpgsqlCommandDefinition : DbCommandDefinition
        {
            private readonly NpgsqlCommand _prototype;

            public NpgsqlCommandDefinition(NpgsqlCommand prototype)
            {
                _prototype = prototype;
            }

            public override DbCommand CreateCommand()
            {
                return _prototype.Clone();
            }
        }
    }
}
