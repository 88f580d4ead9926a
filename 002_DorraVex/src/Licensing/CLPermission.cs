/*
 * Decides whether a permission code is granted by comparing the stored product key, and the
 * release number taken from it, with the application's version constants.
 */
using System;
using DorraVex.Licensing;
using System.Windows;
using DorraVexBusinessObjects.Domain;

namespace DorraVex.Licensing
{
    class CLPermission
    {
        public static int PREMIUM_COMFORT_EVALUTION = 1; // PREMIUM_COMFORT + EVALUTION
        public static int PREMIUM_COMFORT = 2; // PREMIUM_COMFORT

        /// <summary>
        /// Any code other than the two constants returns false. The key is read from the Mandator
        /// stored under Id 1.
        /// </summary>
        public static bool Check(int permission)
        {

            bool isPermissionAllowed = false;

            Mandator madator = (Mandator)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(Mandator), 1);
            String productKey = madator.ProductKey;
            String releaseNumberFromKey = CLLicense.GetReleaseNumberFromProductKey(productKey);
            String productNumber = madator.ProductNumber;

            // Evaluation holds only while no product key is stored and the running RELEASE_NUMBER
            // is VERSION_PREMIUM; comfort needs the key's release number to equal
            // VERSION_PREMIUM_COMFORT.
            if (permission == CLPermission.PREMIUM_COMFORT_EVALUTION)
            {
                // Premium Evaluation
                if (productKey == null && ((DorraVexApplication)Application.Current).RELEASE_NUMBER == DorraVexApplication.VERSION_PREMIUM)
                {
                    isPermissionAllowed = true;
                }
            }else if(permission == CLPermission.PREMIUM_COMFORT)
            {
                // Premium Comfort
                if (releaseNumberFromKey == DorraVexApplication.VERSION_PREMIUM_COMFORT)
                {
                    isPermissionAllowed = true;
                }
            }
            return isPermissionAllowed;

        }
    }
}
