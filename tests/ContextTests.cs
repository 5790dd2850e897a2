/*
 * Integration tests of the context and library against a real database. They cover schema creation
 * by migrations, raw SQL with and without parameters, and the transaction-scope helper. They also
 * cover log-level filtering and a context built from a plain connection string. Each test starts
 * from empty tables through the DatabaseTest constructor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

using Obravel.Logger;
using Obravel.UserRetention.DAL.Repository.IRepositories;
using Obravel.UserRetention.DAL.Repository.Models;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Migrations;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Repositories;
using Xunit;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Tests
{
    public class ContextTests : DatabaseTest
    {
        /// <summary>
        /// Derives from BaseRepository only so the tests can call its
        /// NpgsqlEFContextWithTransactionScope helper.
        /// </summary>
        private class ScopedRepository : BaseRepository
        {
            public static void Run(Action<NpgsqlEFContext> action)
            {
                NpgsqlEFContextWithTransactionScope(action);
            }
        }

        /// <summary>
        /// Uses a new context for each query; Single throws unless the query yields exactly one
        /// row.
        /// </summary>
        private static int Count(string sql)
        {
            using (var context = new NpgsqlEFContext())
            {
                return context.SqlQuery<int>(sql).Single();
            }
        }

        [Fact]
        public void MigrationsCreateTheSchemaOnceOnAnEmptyDatabase()
        {
            using (var context = new NpgsqlEFContext())
            {
                // Drops the dbo schema with every table in it, the migration history included, so
                // the next RunMigrations starts from an empty database.
                context.ExecuteSql("DROP SCHEMA dbo CASCADE");
            }
            const string tables = "SELECT count(*)::int FROM information_schema.tables WHERE table_schema = 'dbo'";
            const string history = "SELECT count(*)::int FROM dbo.\"__MigrationHistory\"";

            Migrate.RunMigrations();
            // Three tables: Users, Retentions and __MigrationHistory, which holds one history row.
            // The second run must find nothing pending and change neither count.
            Assert.Equal(3, Count(tables));
            Assert.Equal(1, Count(history));

            Migrate.RunMigrations();
            Assert.Equal(3, Count(tables));
            Assert.Equal(1, Count(history));
        }

        [Fact]
        public void RawSqlReturnsRowsAffectedAndTableNamesServeIt()
        {
            using (var library = new UserRetentionRepositoryLibrary())
            {
                string users = library.GetTableName<User>();
                string retentions = library.GetTableName<Retention>();
                // Names come back quoted and qualified by schema, ready to put into SQL text.
                Assert.Equal("\"dbo\".\"Users\"", users);
                Assert.Equal("\"dbo\".\"Retentions\"", retentions);

                // The VALUES lists depend on the migration's column order: Date, Number, Count.
                Assert.Equal(2, library.ExecuteSql($"INSERT INTO {retentions} VALUES (1, 1, 1), (1, 2, 1)"));
                Assert.Equal(1, library.ExecuteSql($"INSERT INTO {users} VALUES (1, 0, 0, 0, 0)",
                    new Dictionary<string, object>()));
                // Dictionary keys fill the @ placeholders. Only row (1, 2) matches, so the result
                // is 1. The next update hits both rows and sets each count to 4, so the sum is 8.
                Assert.Equal(1, library.ExecuteSql($"UPDATE {retentions} SET \"Count\" = @count WHERE \"Number\" = @number",
                    new Dictionary<string, object> { ["count"] = 9, ["number"] = 2 }));
                Assert.Equal(2, library.Context.ExecuteSql($"UPDATE {retentions} SET \"Count\" = @count",
                    new Dictionary<string, object> { ["count"] = 4 }));
                Assert.Equal(8, library.Context.SqlQuery<int>($"SELECT sum(\"Count\")::int FROM {retentions}").Single());
                // Rows inserted by raw SQL are visible to the repositories.
                Assert.True(library.Get<IUserRepository>().Any(1));
            }
        }

        [Fact]
        public void TransactionScopeKeepsWhatSucceededAndRollsBackWhatThrew()
        {
            // The first scope succeeds, so user 1 must stay saved.
            ScopedRepository.Run(context =>
            {
                context.Users.Add(new User(1));
                context.SaveChanges();
            });
            // The action saves user 2 and then throws. Run must pass the exception to the caller
            // and write it to standard error, and user 2 must not remain in the database.
            // CaptureError wraps Assert.Throws, so the throw is caught inside it and the captured
            // text still comes back.
            string error = CaptureError(() => Assert.Throws<InvalidOperationException>(() => ScopedRepository.Run(context =>
            {
                context.Users.Add(new User(2));
                context.SaveChanges();
                throw new InvalidOperationException("action failed");
            })));

            Assert.Contains("action failed", error);
            using (var library = new UserRetentionRepositoryLibrary())
            {
                Assert.True(library.Get<IUserRepository>().Any(1));
                Assert.False(library.Get<IUserRepository>().Any(2));
            }
        }

        [Fact]
        public void LogFollowsTheMinimumLevel()
        {
            const string sql = "SELECT 1";
            try
            {
                // MinimumLevel is static, so the finally block resets it to Info for the other
                // tests.
                Log.MinimumLevel = LogLevel.Warning;
                Assert.False(Log.ShouldLog(LogLevel.Info));
                Assert.True(Log.ShouldLog(LogLevel.Warning));
                using (var context = new NpgsqlEFContext())
                {
                    // At Warning the SQL is not logged; at Debug ExecuteSql logs it; at Info
                    // SaveChanges still writes an "Entity SaveChanges" line.
                    Assert.DoesNotContain(sql, CaptureError(() => context.ExecuteSql(sql)));
                    Log.MinimumLevel = LogLevel.Debug;
                    Assert.Contains(sql, CaptureError(() => context.ExecuteSql(sql)));
                    Log.MinimumLevel = LogLevel.Info;
                    Assert.Contains("Entity SaveChanges", CaptureError(() => BaseRepository.SaveChanges(context)));
                }
            }
            finally
            {
                Log.MinimumLevel = LogLevel.Info;
            }
        }

        [Fact]
        public void ContextFromPlainConnectionStringReadsAndWrites()
        {
            // The database is reached through a connection string passed in directly, not through
            // the default constructor.
            string connectionString = ConfigurationManager.ConnectionStrings["RetentionEntities"].ConnectionString;
            using (var library = new UserRetentionRepositoryLibrary(new NpgsqlEFContext(connectionString)))
            {
                library.Get<IRetentionRepository>().Create(1, 1, 6);
                library.SaveChanges();
            }
            // A second library with its own context, so the count 6 is read from the database
            // rather than from the first context's tracked entity.
            using (var library = new UserRetentionRepositoryLibrary(new NpgsqlEFContext(connectionString)))
            {
                Assert.Equal(6, library.Get<IRetentionRepository>().Find(1, 1).Count);
            }
        }
    }
}
