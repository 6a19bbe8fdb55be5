// Stand-in for the agent's data store library (Torritix.DordeTor.Client.DataStore): a unit of work over one NHibernate session on a SQLite file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Tool.hbm2ddl;

namespace Torritix.DordeTor.Client.DataStore
{
    /// <summary>
    /// Unit of work on a SQLite file, mapped by the FluentNHibernate maps in the assembly of <typeparamref name="T"/>.
    /// One session serves every caller; one transaction at a time runs across threads.
    /// </summary>
    public class UnitOfWork<T>
    {
        #region Private fields
        private readonly object _transactionLock = new object();
        private readonly ISession _session;
        private ITransaction _transaction;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens the database file, creating it and its schema when it does not exist yet.
        /// </summary>
        /// <param name="dbFilePath">Path of the SQLite file</param>
        /// <param name="showSql">Whether NHibernate prints the SQL it runs</param>
        public UnitOfWork(string dbFilePath, bool showSql)
        {
            bool createSchema = !File.Exists(dbFilePath);
            var database = SQLiteConfiguration.Standard.Driver<MicrosoftDataSqliteDriver>().ConnectionString($"Data Source={dbFilePath}");
            if (showSql)
            {
                database = database.ShowSql();
            }
            var sessionFactory = Fluently.Configure()
                .Database(database)
                .Mappings(m => m.FluentMappings.AddFromAssembly(typeof(T).Assembly))
                .ExposeConfiguration(configuration =>
                {
                    configuration.SetProperty("hbm2ddl.keywords", "none");
                    if (createSchema)
                    {
                        new SchemaExport(configuration).Create(false, true);
                    }
                })
                .BuildSessionFactory();
            _session = sessionFactory.OpenSession();
        }
        #endregion

        #region Transactions
        /// <summary>
        /// Begins a transaction, waiting while another thread holds one.
        /// </summary>
        public void BeginTransaction()
        {
            Monitor.Enter(_transactionLock);
            try
            {
                _transaction = _session.BeginTransaction();
            }
            catch
            {
                Monitor.Exit(_transactionLock);
                throw;
            }
        }

        /// <summary>
        /// Commits this thread's transaction; when the commit fails it is rolled back before the error is passed on.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                _transaction.Commit();
            }
            catch
            {
                Discard();
                throw;
            }
            finally
            {
                End();
            }
        }

        /// <summary>
        /// Rolls back this thread's transaction; does nothing when this thread holds none.
        /// </summary>
        public void RollbackTransaction()
        {
            if (!Monitor.IsEntered(_transactionLock))
            {
                return;
            }
            try
            {
                Discard();
            }
            finally
            {
                End();
            }
        }

        /// <summary>
        /// Returns the repository of one mapped entity type.
        /// </summary>
        public Repository<E> Repository<E>() where E : class => new Repository<E>(_session);

        private void Discard()
        {
            if (_transaction.IsActive)
            {
                _transaction.Rollback();
            }
            // The session keeps no changes that failed to reach the database.
            _session.Clear();
        }

        private void End()
        {
            _transaction.Dispose();
            _transaction = null;
            Monitor.Exit(_transactionLock);
        }
        #endregion
    }

    /// <summary>
    /// Reads and writes one entity type inside the unit of work's transaction.
    /// </summary>
    public class Repository<E> where E : class
    {
        private readonly ISession _session;

        internal Repository(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// Every row, as a materialised list.
        /// </summary>
        public IList<E> Read() => _session.Query<E>().ToList();

        public void Create(E entity) => _session.Save(entity);

        public void Update(E entity) => _session.Update(entity);

        public void Delete(E entity) => _session.Delete(entity);

        /// <summary>
        /// Deletes every row, with what the maps cascade.
        /// </summary>
        public void Delete()
        {
            foreach (var entity in Read())
            {
                _session.Delete(entity);
            }
        }
    }
}
