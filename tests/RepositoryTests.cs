/*
 * Tests the repository library and its two repositories against the database. They cover finding
 * and caching repositories by interface and saving through the library. They also cover the full
 * create, update, find, query and remove cycle for users and retentions. Each test opens a second
 * library to check what reached the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;

using Obravel.UserRetention.DAL.Repository.IRepositories;
using Obravel.UserRetention.DAL.Repository.Models;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Repositories;
using Xunit;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Tests
{
    /// <summary>
    /// No repository implements this interface, so Get must fail for it.
    /// </summary>
    public interface IUnimplementedRepository : IRepository
    {
    }

    public class RepositoryTests : DatabaseTest
    {
        /// <summary>
        /// Fails validation for every entity with an error on Id, to check that SaveChanges lets
        /// the validation exception through.
        /// </summary>
        private class RejectingContext : NpgsqlEFContext
        {
            protected override DbEntityValidationResult ValidateEntity(DbEntityEntry entry, IDictionary<object, object> items)
            {
                return new DbEntityValidationResult(entry, new[] { new DbValidationError("Id", "rejected") });
            }
        }

        [Fact]
        public void LibraryFindsAndCachesRepositoriesByInterface()
        {
            using (var library = new UserRetentionRepositoryLibrary())
            {
                // Get returns the concrete repository and the same instance on each call.
                Assert.IsType<UserRepository>(library.Get<IUserRepository>());
                Assert.Same(library.Get<IUserRepository>(), library.Get<IUserRepository>());
                Assert.IsType<RetentionRepository>(library.Get<IRetentionRepository>());
                Assert.Same(library.Get<IRetentionRepository>(), library.Get<IRetentionRepository>());
                // A plain Exception whose message names the missing interface.
                Exception e = Assert.Throws<Exception>(() => library.Get<IUnimplementedRepository>());
                Assert.Equal("There are no repository that implements IUnimplementedRepository.", e.Message);
            }
        }

        [Fact]
        public async Task UsersAreCreatedUpdatedFoundAndRemoved()
        {
            using (var library = new UserRetentionRepositoryLibrary())
            {
                IUserRepository users = library.Get<IUserRepository>();
                users.Create(1, 10, 1, 20, 2);
                // User 2 is built by two merging calls, giving 0, 1, 30, 0; user 3 keeps every
                // field at 0.
                users.CreateOrUpdate(2, createdAtDay: 1);
                users.CreateOrUpdate(2, lastLoginedAt: 30);
                users.CreateDefault(3);
                // User 2 is only pending, so Find gives null while FindAll sees its merged
                // LastLoginedAt of 30.
                Assert.Null(users.Find(2));
                Assert.Equal(30, users.FindAll(2).LastLoginedAt);
                library.SaveChanges();
                // After the save, this update changes only LastLoginedAtDay of user 1, from 2 to
                // 3.
                users.CreateOrUpdate(1, lastLoginedAtDay: 3);
                library.SaveChanges();
            }
            using (var library = new UserRetentionRepositoryLibrary())
            {
                IUserRepository users = library.Get<IUserRepository>();
                User first = users.Find(1);
                Assert.Equal(new[] { 10, 1, 20, 3 },
                    new[] { first.CreatedAt, first.CreatedAtDay, first.LastLoginedAt, first.LastLoginedAtDay });
                User second = await users.FindAsync(2);
                Assert.Equal(new[] { 0, 1, 30, 0 },
                    new[] { second.CreatedAt, second.CreatedAtDay, second.LastLoginedAt, second.LastLoginedAtDay });
                Assert.True(users.Any(3));
                Assert.True(await users.AnyAsync(1));
                Assert.False(users.Any(4));
                // Filters combine: createdAtDay 1 matches users 1 and 2, and adding lastLoginedAt
                // 20 leaves only user 1.
                Assert.Equal(new long[] { 1, 2 }, users.Query(createdAtDay: 1).Select(u => u.Id).OrderBy(id => id));
                Assert.Equal(1L, users.Query(createdAtDay: 1, lastLoginedAt: 20).Single().Id);

                users.Remove(1);
                users.Remove(users.Find(2));
                users.Remove(new[] { users.Find(3) });
                // A null entity and a null collection must be ignored without throwing.
                users.Remove((User)null);
                users.Remove((User[])null);
                library.SaveChanges();
                // Query with no arguments applies no filter, so an empty result means all three
                // users are gone.
                Assert.Empty(users.Query());
            }
        }

        [Fact]
        public async Task RetentionsAreCreatedUpdatedFoundAndRemoved()
        {
            using (var library = new UserRetentionRepositoryLibrary())
            {
                IRetentionRepository retentions = library.Get<IRetentionRepository>();
                retentions.Create(100, 1, 5);
                // No count is given, so the row starts at 0; Find still returns null because the
                // row is only pending.
                retentions.CreateOrUpdate(100, 2);
                retentions.CreateOrUpdate(101, 1, 7);
                Assert.Null(retentions.Find(100, 2));
                Assert.Equal(0, retentions.FindAll(100, 2).Count);
                library.SaveChanges();
                // A null count keeps the saved 5; the next call raises (100, 2) from 0 to 3.
                retentions.CreateOrUpdate(100, 1);
                retentions.CreateOrUpdate(100, 2, 3);
                library.SaveChanges();
            }
            using (var library = new UserRetentionRepositoryLibrary())
            {
                IRetentionRepository retentions = library.Get<IRetentionRepository>();
                Assert.Equal(5, retentions.Find(100, 1).Count);
                Assert.Equal(3, (await retentions.FindAsync(100, 2)).Count);
                Assert.True(retentions.Any(101, 1));
                Assert.True(await retentions.AnyAsync(100, 2));
                Assert.False(retentions.Any(101, 2));
                Assert.Equal(new[] { 1, 2 }, retentions.Query(100).Select(r => r.Number).OrderBy(n => n));
                // Row (100, 1) also has number 1 but a count of 5, so only date 101 matches.
                Assert.Equal(101, retentions.Query(number: 1, count: 7).Single().Date);

                retentions.Remove(100, 1);
                retentions.Remove(retentions.Find(100, 2));
                retentions.Remove(retentions.Query(101).ToList());
                retentions.Remove((Retention)null);
                retentions.Remove((Retention[])null);
                library.SaveChanges();
                Assert.Empty(retentions.Query());
            }
        }

        [Fact]
        public async Task LibrarySavesWhatRepositoriesChanged()
        {
            using (var library = new UserRetentionRepositoryLibrary())
            {
                library.Get<IUserRepository>().Create(1, 1, 1, 1, 1);
                library.Get<IRetentionRepository>().Create(1, 1, 1);
                // One save counts two inserts made by two repositories, which shows they share the
                // library's context.
                Assert.Equal(2, await library.SaveChangesAsync());
                library.Get<IRetentionRepository>().CreateOrUpdate(1, 1, 2);
                library.SaveChanges();
            }
            using (var library = new UserRetentionRepositoryLibrary())
            {
                Assert.True(library.Get<IUserRepository>().Any(1));
                Assert.Equal(2, library.Get<IRetentionRepository>().Find(1, 1).Count);
            }
            using (var context = new RejectingContext())
            {
                context.Users.Add(new User(2));
                // BaseRepository.SaveChanges must pass the DbEntityValidationException to the
                // caller rather than swallow it.
                Assert.Throws<DbEntityValidationException>(() => BaseRepository.SaveChanges(context));
            }
        }
    }
}
