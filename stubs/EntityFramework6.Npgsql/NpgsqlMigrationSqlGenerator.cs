// Stand-in for the migration SQL generator of NuGet's EntityFramework6.Npgsql, which the registry here does not serve.
// EF6's SQL Server generator writes the statements; this class turns them into PostgreSQL's dialect.
using System.Collections.Generic;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Text.RegularExpressions;

namespace Npgsql
{
    public class NpgsqlMigrationSqlGenerator : SqlServerMigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations,
            string providerManifestToken)
        {
            foreach (MigrationStatement statement in base.Generate(migrationOperations, providerManifestToken))
            {
                string sql = NpgsqlServices.ToPostgreSql(statement.Sql);
                sql = Regex.Replace(sql, @"\bN'", "'");
                statement.Sql = Regex.Replace(sql, @"\b0x([0-9A-Fa-f]*)", @"'\x$1'::bytea");
                yield return statement;
            }
        }

        protected override void Generate(CreateTableOperation createTableOperation)
        {
            Statement("CREATE SCHEMA IF NOT EXISTS " + Quote(createTableOperation.Name.Split('.')[0]));
            base.Generate(createTableOperation);
        }

        protected override string BuildColumnType(ColumnModel columnModel)
        {
            string type = Regex.Replace(base.BuildColumnType(columnModel), @"[\[\]]", "");
            // Renames only these three SQL Server types; others pass through unchanged, whereas
            // the real generator emits PostgreSQL types itself.
            return type.Replace("nvarchar(max)", "text").Replace("varbinary(max)", "bytea").Replace("nvarchar", "varchar");
        }
    }
}
