/*
 * Implements data access for User rows, identified by a long id and holding creation and
 * last-login values. Query composes optional equality filters into a database query, and
 * QueryAdded applies the same filters in memory to the entities the context reports as added.
 * FindOrCreate looks in the added set, then in the database, and only then adds a default User.
 * CreateOrUpdate relies on that order to update the pending or stored entity rather than create a
 * duplicate id. Saving is left to the shared context.
 */
#region Using Directives

using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using Obravel.UserRetention.DAL.Repository.IRepositories;
using Obravel.UserRetention.DAL.Repository.Models;

#endregion

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Repositories
{
    public class UserRepository : BaseRepository<User>, IUserRepository
    {
        #region Other Methods

        public bool Any(long id)
        {
            return Query(id).Any();
        }

        public async Task<bool> AnyAsync(long id)
        {
            return await Query(id).AnyAsync();
        }

        public User Create(long id, int createdAt, int createdAtDay, int lastLoginedAt, int lastLoginedAtDay)
        {
            return DbSet.Add(new User(id, createdAt, createdAtDay, lastLoginedAt, lastLoginedAtDay));
        }

        public User CreateDefault(long id)
        {
            return DbSet.Add(new User(id));
        }

        public User CreateOrUpdate(long id, int? createdAt = null, int? createdAtDay = null, int? lastLoginedAt = null,
            int? lastLoginedAtDay = null)
        {
            // After this call entry is never null: it is either an existing entity or a new
            // default one already added to the set. The four optional values are then passed to
            // User.Update as given.
            User entry = FindOrCreate(id);

            entry.Update(createdAt, createdAtDay, lastLoginedAt, lastLoginedAtDay);

            return entry;
        }

        public User Find(long id)
        {
            return Query(id).FirstOrDefault();
        }

        public async Task<User> FindAsync(long id)
        {
            return await Query(id).FirstOrDefaultAsync();
        }

        public User FindAdded(long id)
        {
            return QueryAdded(id).FirstOrDefault();
        }

        public User FindAll(long id)
        {
            // The added set is checked first because a DbSet query goes to the database and misses
            // users added since the last save.
            return FindAdded(id) ?? Find(id);
        }

        public User FindOrCreate(long id)
        {
            return FindAll(id) ?? CreateDefault(id);
        }

        public IQueryable<User> Query(
            long? id = null,
            int? createdAt = null,
            int? createdAtDay = null,
            int? lastLoginedAt = null,
            int? lastLoginedAtDay = null
        )
        {
            // Filters are appended only for non-null arguments and combine with AND. For example,
            // Query(createdAtDay: 10) returns every user with CreatedAtDay 10, while Query()
            // returns all users. Execution is deferred until the result is enumerated.
            IQueryable<User> query = DbSet;

            if (id != null)
            {
                query = query.Where(entry => entry.Id == id);
            }

            if (createdAt != null)
            {
                query = query.Where(entry => entry.CreatedAt == createdAt);
            }

            if (createdAtDay != null)
            {
                query = query.Where(entry => entry.CreatedAtDay == createdAtDay);
            }

            if (lastLoginedAt != null)
            {
                query = query.Where(entry => entry.LastLoginedAt == lastLoginedAt);
            }

            if (lastLoginedAtDay != null)
            {
                query = query.Where(entry => entry.LastLoginedAtDay == lastLoginedAtDay);
            }

            return query;
        }

        public IEnumerable<User> QueryAdded(
            long? id = null,
            int? createdAt = null,
            int? createdAtDay = null,
            int? lastLoginedAt = null,
            int? lastLoginedAtDay = null
        )
        {
            // Filtering here happens in memory over the added entities, so it never reaches the
            // database.
            IEnumerable<User> query = Context.Added<User>().Select(entry => entry.Entity);

            if (id != null)
            {
                query = query.Where(entry => entry.Id == id);
            }

            if (createdAt != null)
            {
                query = query.Where(entry => entry.CreatedAt == createdAt);
            }

            if (createdAtDay != null)
            {
                query = query.Where(entry => entry.CreatedAtDay == createdAtDay);
            }

            if (lastLoginedAt != null)
            {
                query = query.Where(entry => entry.LastLoginedAt == lastLoginedAt);
            }

            if (lastLoginedAtDay != null)
            {
                query = query.Where(entry => entry.LastLoginedAtDay == lastLoginedAtDay);
            }

            return query;
        }

        public void Remove(long id)
        {
            // Searches the database only. If no stored user has this id, the overload below
            // receives null and returns without changing anything.
            User entry = Find(id);

            Remove(entry);
        }

        public void Remove(User entry)
        {
            if (entry == null)
            {
                return;
            }

            DbSet.Remove(entry);
        }

        public void Remove(IEnumerable<User> entries)
        {
            // A null sequence is ignored; otherwise RemoveRange marks every listed user as
            // deleted.
            if (entries == null)
            {
                return;
            }

            DbSet.RemoveRange(entries);
        }

        #endregion
    }
}
