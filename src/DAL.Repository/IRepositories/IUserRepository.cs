/*
 * Repository contract for users addressed by a 64-bit id. Find, Any and Query read saved rows. The
 * tests show that FindAll also returns a user that is only added, for which Find gives null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Obravel.UserRetention.DAL.Repository.Models;

namespace Obravel.UserRetention.DAL.Repository.IRepositories
{
    public interface IUserRepository : IRepository
    {
        bool Any(long id);

        Task<bool> AnyAsync(long id);

        User Create(long id, int createdAt, int createdAtDay, int lastLoginedAt, int lastLoginedAtDay);

        User CreateDefault(long id);

        /// <summary>
        /// Only the non-null arguments are applied, and unset fields of a new user are 0. For
        /// example, CreateOrUpdate(2, createdAtDay: 1) followed by CreateOrUpdate(2, lastLoginedAt:
        /// 30) gives the values 0, 1, 30, 0.
        /// </summary>
        User CreateOrUpdate(long id, int? createdAt = null, int? createdAtDay = null, int? lastLoginedAt = null,
            int? lastLoginedAtDay = null);

        User Find(long id);

        Task<User> FindAsync(long id);

        User FindAdded(long id);

        User FindAll(long id);

        User FindOrCreate(long id);

        IQueryable<User> Query(long? id = null, int? createdAt = null, int? createdAtDay = null,
            int? lastLoginedAt = null, int? lastLoginedAtDay = null);

        IEnumerable<User> QueryAdded(long? id = null, int? createdAt = null, int? createdAtDay = null,
            int? lastLoginedAt = null, int? lastLoginedAtDay = null);

        /// <summary>
        /// The tests pass null to the entity and collection overloads and expect nothing to happen.
        /// </summary>
        void Remove(long id);

        void Remove(User entry);

        void Remove(IEnumerable<User> entries);
    }
}
