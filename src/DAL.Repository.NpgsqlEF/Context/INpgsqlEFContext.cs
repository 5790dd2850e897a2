/*
 * Adds the two entity sets of this model, retentions and users, to the general context contract.
 */
using System.Data.Entity;
using Obravel.UserRetention.DAL.Repository.Models;

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context
{
    public interface INpgsqlEFContext : IDbContext
    {
        DbSet<Retention> Retentions { get; set; }
        DbSet<User> Users { get; set; }        
    }
}
