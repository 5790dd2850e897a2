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

        public virtual void Init(IDbContext entity)
        {
            Context = entity;
        }

        #endregion

        #region Other Methods

        public static void SaveChanges(NpgsqlEFContext entity)
        {
            try
            {
                entity.SaveChanges();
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

        protected static void CustomTransactionScope(Action<NpgsqlEFContext> action, NpgsqlEFContext entity)
        {
            using (TransactionScope transactionScope = new TransactionScope())
            {
                try
                {
                    action.Invoke(entity);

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

        protected static void NpgsqlEFContextWithTransactionScope(Action<NpgsqlEFContext> action)
        {
            using (NpgsqlEFContext entity = new NpgsqlEFContext())
            {
                CustomTransactionScope(action, entity);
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

        public override void Init(IDbContext entity)
        {
            base.Init(entity);

            DbSet = Context.Set<T>();
        }

        #endregion
    }
}
