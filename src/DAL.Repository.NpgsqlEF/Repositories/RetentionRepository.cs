/*
 * Implements data access for Retention rows keyed by a date and a number. Lookups draw on two
 * sources: Query builds a database query whose optional filters become SQL, while QueryAdded
 * filters in memory over the entities the context reports as added. FindAll checks the added
 * entities first, so FindOrCreate and CreateOrUpdate reuse an entity created earlier in the same
 * unit of work instead of adding a second one. Nothing here saves; changes reach the database only
 * when the shared context is saved.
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
    public class RetentionRepository : BaseRepository<Retention>, IRetentionRepository
    {
        #region Other Methods

        public bool Any(int date, int number)
        {
            return Query(date, number).Any();
        }

        public async Task<bool> AnyAsync(int date, int number)
        {
            return await Query(date, number).AnyAsync();
        }

        public Retention Create(int date, int number, int count)
        {
            // DbSet.Add only marks the new entity as added and returns it; the row is written on
            // the next save.
            return DbSet.Add(new Retention(date, number, count));
        }

        public Retention CreateDefault(int date, int number)
        {
            return DbSet.Add(new Retention(date, number));
        }

        public Retention CreateOrUpdate(int date, int number, int? count = null)
        {
            Retention entry = FindOrCreate(date, number);

            entry.Update(count);

            return entry;
        }

        public Retention Find(int date, int number)
        {
            return Query(date, number).FirstOrDefault();
        }

        public async Task<Retention> FindAsync(int date, int number)
        {
            return await Query(date, number).FirstOrDefaultAsync();
        }

        public Retention FindAdded(int date, int number)
        {
            return QueryAdded(date, number).FirstOrDefault();
        }

        /// <summary>
        /// Entity Framework queries against a DbSet do not return unsaved added entities, which is
        /// why the in-memory lookup comes first. For example, two CreateOrUpdate calls for date 3,
        /// number 1 before a save yield one entity, not two.
        /// </summary>
        public Retention FindAll(int date, int number)
        {
            return FindAdded(date, number) ?? Find(date, number);
        }

        public Retention FindOrCreate(int date, int number)
        {
            return FindAll(date, number) ?? CreateDefault(date, number);
        }

        public IQueryable<Retention> Query(
            int? date = null,
            int? number = null,
            int? count = null
        )
        {
            // Each non-null argument narrows the query with an equality filter, and the filters
            // combine with AND. With all arguments null the whole set is returned, and nothing
            // runs until the caller enumerates the result.
            IQueryable<Retention> query = DbSet;

            if (date != null)
            {
                query = query.Where(entry => entry.Date == date);
            }

            if (number != null)
            {
                query = query.Where(entry => entry.Number == number);
            }

            if (count != null)
            {
                query = query.Where(entry => entry.Count == count);
            }

            return query;
        }

        public IEnumerable<Retention> QueryAdded(
            int? date = null,
            int? number = null,
            int? count = null
        )
        {
            // The result is an IEnumerable, so these filters run as LINQ to Objects over the
            // tracked entities.
            IEnumerable<Retention> query = Context.Added<Retention>().Select(entry => entry.Entity);

            if (date != null)
            {
                query = query.Where(entry => entry.Date == date);
            }

            if (number != null)
            {
                query = query.Where(entry => entry.Number == number);
            }

            if (count != null)
            {
                query = query.Where(entry => entry.Count == count);
            }

            return query;
        }

        public void Remove(int date, int number)
        {
            // Only the database is searched, so an entry that was added but not yet saved is not
            // found here. A missing entry makes the call a no-op.
            Retention entry = Find(date, number);

            Remove(entry);
        }

        public void Remove(Retention entry)
        {
            if (entry == null)
            {
                return;
            }

            DbSet.Remove(entry);
        }

        public void Remove(IEnumerable<Retention> entries)
        {
            if (entries == null)
            {
                return;
            }

            DbSet.RemoveRange(entries);
        }

        #endregion
    }
}
