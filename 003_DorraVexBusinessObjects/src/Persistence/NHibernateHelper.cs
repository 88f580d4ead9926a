/*
 * Builds one process-wide NHibernate session factory on first use and hands out sessions from it.
 * It can also bring the database schema up to the current mappings. The connection string is built
 * from PersistenceManager's static path fields at the moment of the first build, so those fields
 * must be set before any session is opened, and later changes to them have no effect.
 * UpdateDatabaseSchema needs the Configuration kept next to the factory during that build.
 */
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using DorraVexBusinessObjects.Utils;

namespace DorraVexBusinessObjects.Persistence
{
    public class NHibernateHelper
    {
        private static ISessionFactory _sessionFactory;
        private static Configuration _configuration;


        private static ISessionFactory SessionFactory
        {
            get
            {
                if (_sessionFactory == null)
                {
                    Configuration cfg = new Configuration();
                    cfg.Configure();


                    string originalConnectionString = "Data Source=" + PersistenceManager.DATABASE_FILENAME;

                    // With no base path, the bare file name resolves against the working
                    // directory. With a base path B, the source becomes
                    // B\DorraVex\DorraVex_DB.sdf.
                    if (PersistenceManager.DATABASE_BASE_PATH != null && PersistenceManager.DATABASE_BASE_PATH != "")
                    {
                        originalConnectionString = "Data Source=" + PersistenceManager.DATABASE_BASE_PATH + "\\" + PersistenceManager.DATABASE_DIRECTORYNAME + "\\" + PersistenceManager.DATABASE_FILENAME;
                    }

                    cfg.SetProperty("connection.connection_string", originalConnectionString);


                    // Loads the mappings from that assembly's resources into the configuration
                    // before the factory is built.
                    cfg.AddAssembly("DorraVexBusinessObjects");

                    _sessionFactory = cfg.BuildSessionFactory();
                    _configuration = cfg;
                }
                return _sessionFactory;
            }
        }

        public static ISession OpenSession()
        {
            return SessionFactory.OpenSession();
        }

        /// <summary>
        /// Brings the installation database to the current mappings: drops the tables of older
        /// versions, then adds what is missing. Throws on any error.
        /// </summary>
        public static void UpdateDatabaseSchema()
        {
            // The base path is set before SessionFactory is first read, so if the factory is built
            // here it points at the common application data folder.
            PersistenceManager.DATABASE_BASE_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

            using (ISession session = SessionFactory.OpenSession())
            {
                NHibernate.Dialect.Dialect dialect = NHibernate.Dialect.Dialect.GetDialect(_configuration.Properties);
                // The listed tables are dropped first, so SchemaUpdate then creates them again
                // from the current mappings along with anything else missing.
                foreach (string table in DbSetupInformation.GetDbTablesToBeDroppedFromOlderVersions())
                {
                    session.CreateSQLQuery(dialect.GetDropTableString(table)).ExecuteUpdate();
                }
            }

            SchemaUpdate schemaUpdate = new SchemaUpdate(_configuration);
            // The arguments mean: do not print the script, but apply the changes. SchemaUpdate
            // collects errors instead of throwing them, so the first one is rethrown.
            schemaUpdate.Execute(false, true);
            if (schemaUpdate.Exceptions.Count > 0)
            {
                throw schemaUpdate.Exceptions[0];
            }
        }
    }
}
