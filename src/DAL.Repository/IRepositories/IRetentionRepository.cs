/*
 * Repository contract for retention rows addressed by the pair (date, number). The tests show that
 * Find returns null for a row that is only added, while FindAll also sees it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Obravel.UserRetention.DAL.Repository.Models;

namespace Obravel.UserRetention.DAL.Repository.IRepositories
{
    public interface IRetentionRepository : IRepository
    {
        bool Any(int date, int number);

        Task<bool> AnyAsync(int date, int number);

        Retention Create(int date, int number, int count);

        Retention CreateDefault(int date, int number);

        /// <summary>
        /// A null count keeps the existing count; a new row made this way starts at 0.
        /// </summary>
        Retention CreateOrUpdate(int date, int number, int? count = null);

        Retention Find(int date, int number);

        Task<Retention> FindAsync(int date, int number);

        Retention FindAdded(int date, int number);

        Retention FindAll(int date, int number);

        Retention FindOrCreate(int date, int number);

        IQueryable<Retention> Query(int? date = null, int? number = null, int? count = null);

        IEnumerable<Retention> QueryAdded(int? date = null, int? number = null, int? count = null);

        void Remove(int date, int number);

        /// <summary>
        /// The tests pass null to both Remove overloads for single entries and collections, and
        /// expect no exception.
        /// </summary>
        void Remove(Retention entry);

        void Remove(IEnumerable<Retention> entries);
    }
}
