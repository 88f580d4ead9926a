namespace DrareNo.Utils
{
    public class DorraVexBusinessObjectsManager
    {
        /// <summary>
        /// Brings the installed database to the schema of the installed DorraVexBusinessObjects library.
        /// Throws on any error.
        /// </summary>
        public static void UpdateDatabaseSchema()
        {
            DorraVexBusinessObjects.Persistence.NHibernateHelper.UpdateDatabaseSchema();
        }
    }
}
