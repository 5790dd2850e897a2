/*
 * Context contract that repositories code against: typed entity sets, pending inserts, raw SQL
 * commands and queries, and saving changes.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Obravel.UserRetention.DAL.Repository.Models;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context
{
    public interface IDbContext
    {
        /// <summary>
        /// Change-tracker entries for entities added but not yet saved.
        /// </summary>
        IEnumerable<DbEntityEntry<TEntity>> Added<TEntity>()
            where TEntity : class;

        DbSet<TEntity> Set<TEntity>()
            where TEntity : class;

        int ExecuteSql(string sql);

        int ExecuteSql(string sql, params object[] parameters);

        /// <summary>
        /// Parameter values keyed by parameter name.
        /// </summary>
        int ExecuteSql(string sql, Dictionary<string, object> dictionary);

        DbRawSqlQuery<TEntity> SqlQuery<TEntity>(string sql);

        int SaveChanges();
    }
}
