/*
 * Provides the base for the Entity Framework repositories: a repository gets its IDbContext
 * through Init, and the generic subclass also binds the DbSet for its entity type. Static helpers
 * save a context while logging each validation failure, and run an action against a context inside
 * a TransactionScope that is completed only when the action returns normally. Init must run before
 * any member reads Context or DbSet, since both stay null until then.
 */
#region Using Directives

using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Transactions;

using Obravel.Logger;
using Obravel.UserRetention.DAL.Repository.IRepositories;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context;

#endregion

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Repositories
{
    public abstract class BaseRepository : IRepository
    {
        protected IDbContext Context { get; private set; }
        #region Public Methods

        public virtual void Init(IDbContext context)
        {
            Context = context;
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Saves the context and writes an info entry on success. On a validation failure it logs
        /// one line per invalid entity, giving its type name and state, then one line per failing
        /// property, then the exception message. It then rethrows the same exception so callers
        /// still see the failure.
        /// </summary>
        public static void SaveChanges(NpgsqlEFContext context)
        {
            try
            {
                context.SaveChanges();
                WriteInfoLog("Entity SaveChanges");
            }
            catch (DbEntityValidationException e)
            {
                foreach (var eve in e.EntityValidationErrors)
                {
                    WriteErrorLog(string.Format(
                        "Entity of type \"{0}\" in state \"{1}\" has the following validation errors:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State));

                    foreach (var ve in eve.ValidationErrors)
                    {
                        WriteErrorLog(string.Format("- Property: \"{0}\", Error: \"{1}\"", ve.PropertyName,
                            ve.ErrorMessage));
                    }
                }

                Log.e(e.Message);
                throw;
            }
        }

        private static void WriteInfoLog(string s)
        {
            Log.i(s);
        }

        private static void WriteErrorLog(string s)
        {
            Log.e(s);
        }

        /// <summary>
        /// Runs the action inside a new ambient TransactionScope. Complete is reached only if the
        /// action returns without throwing, so an exception leaves the scope uncompleted before it
        /// is logged and rethrown.
        /// </summary>
        protected static void CustomTransactionScope(Action<NpgsqlEFContext> action, NpgsqlEFContext context)
        {
            using (TransactionScope transactionScope = new TransactionScope())
            {
                try
                {
                    action.Invoke(context);

                    transactionScope.Complete();
                }
                catch (Exception e)
                {
                    Log.e(e);

                    transactionScope.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Gives the action a fresh context, which is disposed after the transaction scope ends
        /// whether or not the action threw.
        /// </summary>
        protected static void NpgsqlEFContextWithTransactionScope(Action<NpgsqlEFContext> action)
        {
            using (NpgsqlEFContext context = new NpgsqlEFContext())
            {
                CustomTransactionScope(action, context);
            }
        }

        #endregion
    }

    public abstract class BaseRepository<T> : BaseRepository where T : class
    {
        #region Members

        protected DbSet<T> DbSet { get; private set; }

        #endregion

        #region Public Methods

        public override void Init(IDbContext context)
        {
            base.Init(context);

            // This runs after base.Init, so Context is already set when the entity set is
            // requested.
            DbSet = Context.Set<T>();
        }

        #endregion
    }
}
