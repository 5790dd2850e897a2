/*
 * Extension methods that find an entity's table name by having Entity Framework render the SQL for
 * a query over the whole set, then taking the text between FROM and AS.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Text.RegularExpressions;
using Obravel.UserRetention.DAL.Repository.Models;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context
{
    public static class ContextExtensions
    {
        public static string GetTableName<T>(this IDbContext context) where T : class
        {
            // The cast throws unless the context object also implements IObjectContextAdapter,
            // which a DbContext does.
            var sql = ((IObjectContextAdapter)context).ObjectContext.CreateObjectSet<T>().ToTraceString();
            // Greedy .* captures up to the last " AS" in the SQL, and the name keeps any quoting
            // or schema prefix the provider writes.
            var regex = new Regex(@"FROM (?<table>.*) AS");
            var match = regex.Match(sql);
            return match.Groups["table"].Value;
        }

        public static string GetTableName<T>(this ObjectContext context) where T : class
        {
            var sql = context.CreateObjectSet<T>().ToTraceString();
            var regex = new Regex(@"FROM (?<table>.*) AS");
            var match = regex.Match(sql);
            return match.Groups["table"].Value;
        }
    }
}
