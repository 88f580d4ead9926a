/*
 * Returns a new fixed array of table names to be dropped; it holds one link-table name.
 */
namespace DorraVexBusinessObjects.Utils
{
    public class DbSetupInformation
    {
        public static string[] GetDbTablesToBeDroppedFromOlderVersions()
        {
            string[] tables = 
            {   
                "CriticalSubstance_X_DishCalculation",
            };
            return tables;
        }
    }
}
