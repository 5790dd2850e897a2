/*
 * Entity Framework context for PostgreSQL through Npgsql that implements the repository context
 * contract. It holds the retention and user sets, maps tables into the dbo schema, and runs raw
 * SQL through the Database object. Each SQL text is logged first at debug level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using Npgsql;
using Obravel.Logger;
using Obravel.UserRetention.DAL.Repository.Models;
using System.Data.Entity.Core.Objects;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context
{
    public class NpgsqlEFContext : DbContext, INpgsqlEFContext
    {
        static NpgsqlEFContext()
        {
            // Passing null turns off database initialization, so EF neither creates nor checks the
            // database when the context is first used.
            Database.SetInitializer<NpgsqlEFContext>(null);
        }

        /// <summary>
        /// Uses the connection string or name "RetentionEntities". Lazy loading stays at the EF
        /// default here.
        /// </summary>
        public NpgsqlEFContext()
            : base("RetentionEntities")
        {            
        }

        public NpgsqlEFContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
            Configuration.LazyLoadingEnabled = true;
        }
        
        public DbSet<Retention> Retentions { get; set; }
        public DbSet<User> Users { get; set; }        

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Every mapped table goes into the dbo schema, so table names read through
            // GetTableName carry that schema.
            modelBuilder.HasDefaultSchema("dbo");
        }

        public class Initializer : IDatabaseInitializer<NpgsqlEFContext>
        {
            public void InitializeDatabase(NpgsqlEFContext context)
            {
            }
        }
        
        public int ExecuteSql(string sql)
        {
            // Only the SQL text is logged, never the parameter values.
            if (Log.ShouldLog(LogLevel.Debug))
            {
                Log.w(sql);
            }
            return Database.ExecuteSqlCommand(sql);
        }

        public int ExecuteSql(string sql, params object[] parameters)
        {
            if (Log.ShouldLog(LogLevel.Debug))
            {
                Log.w(sql);
            }
            return Database.ExecuteSqlCommand(sql, parameters);
        }

        public int ExecuteSql(string sql, Dictionary<string, object> dictionary)
        {
            // A null or empty dictionary falls back to the overload without parameters. Otherwise
            // each pair becomes a named parameter, e.g. {"id": 5} becomes parameter "id" with
            // value 5.
            if (dictionary != null && dictionary.Count > 0)
            {
                return ExecuteSql(sql, dictionary.Select(x => new NpgsqlParameter(x.Key, x.Value)).ToArray());
            }
            return ExecuteSql(sql);
        }

        public IEnumerable<DbEntityEntry<T>> Added<T>() where T : class
        {
            // The Where is deferred, so the state is checked when the caller enumerates the
            // result.
            return ChangeTracker.Entries<T>()
                                .Where(e => e.State == EntityState.Added);
        }

        public DbRawSqlQuery<T> SqlQuery<T>(string sql)
        {
            return Database.SqlQuery<T>(sql);
        }

        public static NpgsqlEFContext Create() { return new NpgsqlEFContext(); }
    }
}
