/*
 * Migration settings for NpgsqlEFContext; automatic migrations are off, so the schema changes only
 * through explicit migration classes.
 */
using System.Data.Entity.Migrations;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Migrations
{
    public sealed class Configuration : DbMigrationsConfiguration<NpgsqlEFContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }
    }
}
