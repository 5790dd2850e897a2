/*
 * Base class for the database tests. Its constructor runs before each test: it applies the
 * migrations and truncates both tables, so every test starts empty. The Database collection stops
 * xUnit from running these classes in parallel, because they share one database and Console.Error.
 */
using System;
using System.IO;

using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Migrations;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Repositories;
using Xunit;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Tests
{
    [Collection("Database")]
    public abstract class DatabaseTest
    {
        protected DatabaseTest()
        {
            Migrate.RunMigrations();
            using (var library = new UserRetentionRepositoryLibrary())
            {
                library.ExecuteSql("TRUNCATE dbo.\"Users\", dbo.\"Retentions\"");
            }
        }

        /// <summary>
        /// Redirects standard error while action runs and restores it even if action throws. If
        /// action throws, the exception propagates and the captured text is lost, so callers that
        /// expect a throw must catch it inside action.
        /// </summary>
        protected static string CaptureError(Action action)
        {
            TextWriter error = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return captured.ToString();
        }
    }
}
