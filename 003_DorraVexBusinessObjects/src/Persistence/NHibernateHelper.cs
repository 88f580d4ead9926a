using NHibernate;
using NHibernate.Cfg;

namespace DorraVexBusinessObjects.Persistence
{
    public class NHibernateHelper
    {
        private static ISessionFactory _sessionFactory;


        private static ISessionFactory SessionFactory
        {
            get
            {
                if (_sessionFactory == null)
                {
                    Configuration cfg = new Configuration();
                    cfg.Configure();


                    string originalConnectionString = "Data Source=" + PersistenceManager.DATABASE_FILENAME;

                    if (PersistenceManager.DATABASE_BASE_PATH != null && PersistenceManager.DATABASE_BASE_PATH != "")
                    {
                        originalConnectionString = "Data Source=" + PersistenceManager.DATABASE_BASE_PATH + "\\" + PersistenceManager.DATABASE_DIRECTORYNAME + "\\" + PersistenceManager.DATABASE_FILENAME;
                    }

                    cfg.SetProperty("connection.connection_string", originalConnectionString);


                    cfg.AddAssembly("DorraVexBusinessObjects");

                    _sessionFactory = cfg.BuildSessionFactory();
                }
                return _sessionFactory;
            }
        }

        public static ISession OpenSession()
        {
            return SessionFactory.OpenSession();
        }
    }
}
