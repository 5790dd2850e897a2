/*
 * Shows the repository layer working against the database. It runs the migrations and opens one
 * repository library. Through the library's two repositories it queues users and retention rows,
 * saves them and reads them back. It then raises counts with a raw SQL update that takes a
 * parameter, and removes a row. Both repositories come from the same library, so one SaveChanges
 * call writes what either of them queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obravel.UserRetention.DAL.Repository.IRepositories;
using Obravel.UserRetention.DAL.Repository.Models;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Migrations;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Repositories;

namespace Obravel.UserRetention.Example
{
    public static class Program
    {
        public static void Main()
        {
            Migrate.RunMigrations();

            using (var library = new UserRetentionRepositoryLibrary())
            {
                var users = library.Get<IUserRepository>();
                var retentions = library.Get<IRetentionRepository>();

                users.CreateOrUpdate(1, 1700000000, 19675, 1700000000, 19675);
                users.CreateOrUpdate(2, 1700086400, 19676);
                // Merges into user 2, which is still unsaved, and changes only the last-login
                // fields. User 2 ends with created 1700086400 (day 19676) and last login
                // 1700172800 (day 19677).
                users.CreateOrUpdate(2, lastLoginedAt: 1700172800, lastLoginedAtDay: 19677);
                retentions.CreateOrUpdate(19675, 1, 10);
                // No count is given, so the new row starts at 0; the next call sets it to 4.
                retentions.CreateOrUpdate(19675, 2);
                retentions.CreateOrUpdate(19675, 2, 4);
                // FindAll is used because user 2 exists only as a pending addition; Find reads
                // saved rows and would return null before SaveChanges.
                Console.WriteLine("FindAll(2) before saving: " + Describe(users.FindAll(2)));

                library.SaveChanges();
                Console.WriteLine("Find(1): " + Describe(users.Find(1)));
                Console.WriteLine("Any(2): " + users.Any(2));
                Console.WriteLine("Query(createdAtDay: 19676): " + users.Query(createdAtDay: 19676).Count() + " user(s)");
                Retention retention = retentions.Find(19675, 2);
                Console.WriteLine($"Retention (19675, 2): count {retention.Count}");
                Console.WriteLine("Retentions on 19675: " + retentions.Query(19675).Count());

                string table = library.GetTableName<Retention>();
                // Parameters are bound by dictionary key, so "date" fills @date. Both rows on day
                // 19675 match, so 2 rows are affected and their stored counts become 11 and 5.
                int rows = library.ExecuteSql($"UPDATE {table} SET \"Count\" = \"Count\" + 1 WHERE \"Date\" = @date",
                    new Dictionary<string, object> { ["date"] = 19675 });
                Console.WriteLine($"ExecuteSql on {table}: {rows} row(s) affected");

                // Remove only queues the deletion; the SaveChanges call after it writes it, so Any
                // then reports false.
                retentions.Remove(19675, 2);
                library.SaveChanges();
                Console.WriteLine("Any(19675, 2) after Remove: " + retentions.Any(19675, 2));
            }
        }

        private static string Describe(User user)
        {
            return $"user {user.Id} created {user.CreatedAt} (day {user.CreatedAtDay}), " +
                   $"last login {user.LastLoginedAt} (day {user.LastLoginedAtDay})";
        }
    }
}
