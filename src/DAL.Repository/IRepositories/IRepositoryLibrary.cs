/*
 * Unit-of-work contract: hands out repositories by interface, saves what they queued in one call,
 * and runs raw SQL that returns affected row counts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obravel.UserRetention.DAL.Repository.IRepositories
{
    public interface IRepositoryLibrary
    {
        TRepository Get<TRepository>() where TRepository : IRepository;

        void SaveChanges();

        Task<int> SaveChangesAsync();

        int ExecuteSql(string sql);

        int ExecuteSql(string sql, Dictionary<string, object> dictionary);

        string GetTableName<TEntity>() where TEntity : class;
    }
}
