/*
 * Brings the database up to the latest migration. It builds a migrator from the migrations
 * configuration type and applies pending migrations, and does nothing when none are pending.
 */
using System.Linq;
using System.Data.Entity.Migrations;
using Npgsql;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Migrations
{
    public class Migrate
    {
        public static void RunMigrations()
        {
            RunMigrations<Configuration>();
        }

        protected static void RunMigrations<T>()
            where T : DbMigrationsConfiguration, new()
        {
            var migrator = new DbMigrator(new T());
            if (migrator.GetPendingMigrations().Any())
            {
                migrator.Update();
            }
        }
    }
}
