using System;
using System.Diagnostics;

namespace DrareNo.Utils
{
    public class DorraVexVersionManager
    {
        // names of the product numbers "1" and "2" stored in the database
        public static string CENA_PRODUCT_NAME_1 = "Standard";
        public static string CENA_PRODUCT_NAME_2 = "Premium";

        // DorraVex runs as a process named like its program file DorraVex-WPFApplication.exe
        private static string DORRAVEX_PROCESS_NAME = "DorraVex-WPFApplication";

        public static bool CheckIfDorraVexIsRunning()
        {
            return Process.GetProcessesByName(DORRAVEX_PROCESS_NAME).Length > 0;
        }

        /// <summary>
        /// The version of the installed DorraVexBusinessObjects library, e.g. "3.7.0.0". It stands for
        /// the database schema of its mapping.
        /// </summary>
        public static string GetCurrentBusinessObjectsVersion()
        {
            return typeof(DorraVexBusinessObjects.Persistence.PersistenceManager).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Compares two versions number by number, a missing number counts as 0.
        /// </summary>
        /// <returns>less than 0 if version1 is older than version2, 0 if both are equal, greater than 0 if version1 is newer</returns>
        public static int CompareVersions(string version1, string version2)
        {
            string[] numbers1 = version1.Split('.');
            string[] numbers2 = version2.Split('.');

            for (int i = 0; i < Math.Max(numbers1.Length, numbers2.Length); i++)
            {
                int number1 = i < numbers1.Length ? int.Parse(numbers1[i]) : 0;
                int number2 = i < numbers2.Length ? int.Parse(numbers2[i]) : 0;

                if (number1 != number2)
                {
                    return number1.CompareTo(number2);
                }
            }
            return 0;
        }
    }
}
