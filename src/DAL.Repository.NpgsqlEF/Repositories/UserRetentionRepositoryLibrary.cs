/*
 * Gives callers one shared database context and hands out repositories bound to it. Get resolves a
 * repository interface to the first concrete class in this assembly that implements it, creates
 * that class by reflection, initializes it with the context and caches it by interface type, so
 * later calls return the same instance. Because every repository shares Context, one SaveChanges
 * or SaveChangesAsync call commits the changes of all of them. Dispose disposes that context
 * whether the library created it or received it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Npgsql;

using Obravel.UserRetention.DAL.Repository.IRepositories;
using Obravel.UserRetention.DAL.Repository.NpgsqlEF.Context;

#endregion

namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Repositories
{
    public abstract class UserRetentionRepositoryLibrary<T> : IRepositoryLibrary, IDisposable where T : IDbContext, IDisposable, new()
    {
        #region Members

        /// <summary>
        /// Keyed by the requested interface type, not by the concrete class.
        /// </summary>
        private readonly Dictionary<Type, IRepository> _cache = new Dictionary<Type, IRepository>();

        #endregion

        #region Constructors

        /// <summary>
        /// The new() constraint lets the library build its own context.
        /// </summary>
        public UserRetentionRepositoryLibrary() : this(new T())
        {
        }

        public UserRetentionRepositoryLibrary(T context)
        {
            Context = context;
        }

        #endregion

        #region Properties

        public T Context { get; }

        #endregion

        #region Other Methods

        private void Add<TRepository>(IRepository repository)
        {
            _cache.Add(typeof(TRepository), repository);
        }

        public TRepository Get<TRepository>() where TRepository : IRepository
        {
            IRepository cachedRepository;

            if (_cache.TryGetValue(typeof(TRepository), out cachedRepository))
            {
                return (TRepository) cachedRepository;
            }

            BaseRepository repository = GetBaseRepository<TRepository>();

            Add<TRepository>(repository);

            cachedRepository = repository;

            return (TRepository) cachedRepository;
        }

        public void SaveChanges()
        {
            Context.SaveChanges();
        }

        public abstract Task<int> SaveChangesAsync();

        public int ExecuteSql(string sql)
        {
            return Context.ExecuteSql(sql);
        }

        public int ExecuteSql(string sql, Dictionary<string, object> dictionary)
        {
            // A null or empty dictionary falls back to the overload without parameters. Otherwise
            // each pair becomes an NpgsqlParameter; for example, {"id": 5} gives one parameter
            // named id with value 5.
            if (dictionary is not { Count: > 0 })
            {
                return ExecuteSql(sql);
            }

            object[] parameters = dictionary.Select(x => new NpgsqlParameter(x.Key, x.Value)).ToArray();

            return Context.ExecuteSql(sql, parameters);
        }

        public string GetTableName<TEntity>() where TEntity : class
        {
            return Context.GetTableName<TEntity>();
        }

        private BaseRepository GetBaseRepository<TRepository>()
        {
            // The first match in GetTypes order is used. The class found must derive from
            // BaseRepository for the cast below and needs a parameterless constructor for
            // Activator.
            Type type = Assembly.GetAssembly(typeof(UserRetentionRepositoryLibrary<>)).GetTypes()
                .FirstOrDefault(myType => myType.IsClass && !myType.IsAbstract &&
                                          typeof(TRepository).IsAssignableFrom(myType));

            if (type == null)
            {
                throw new Exception($"There are no repository that implements {typeof(TRepository).Name}.");
            }

            BaseRepository repository = (BaseRepository) Activator.CreateInstance(type);

            repository.Init(Context);

            return repository;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Context?.Dispose();
        }

        #endregion
    }

    public class UserRetentionRepositoryLibrary : UserRetentionRepositoryLibrary<NpgsqlEFContext>
    {
        public UserRetentionRepositoryLibrary()
        {
        }

        public UserRetentionRepositoryLibrary(NpgsqlEFContext context) : base(context)
        {
        }

        /// <summary>
        /// Fixes the context type to NpgsqlEFContext and takes the async save from that context.
        /// </summary>
        public override Task<int> SaveChangesAsync()
        {
            return Context.SaveChangesAsync();
        }
    }
}
