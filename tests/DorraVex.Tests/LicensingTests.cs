using System;
using DorraVex.Licensing;
using DorraVexBusinessObjects.Persistence;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// The licence jobs with the calls LicenseKeyPopupWindow makes. No valid key exists here: the
    /// program runs in its trial.
    /// </summary>
    public class LicensingTests
    {
        // DorraVexApplication.RELEASE_NUMBER and RELEASE_YEAR, which the popup passes on (the WPF
        // application class itself cannot be loaded here).
        private const string RELEASE_NUMBER = "2";
        private const int RELEASE_YEAR = 14;

        [Fact]
        public void ValidateLicenseKeyRefusesMalformedAndForeignKeys()
        {
            // The popup joins the four typed parts with hyphens.
            // '1' is no Base32 character.
            Assert.False(CLLicense.ValidateLicenseKey("ABCDE-FGHIJ-KLMN1-PQRST", RELEASE_NUMBER, RELEASE_YEAR));
            // Base32 of a Base64 text, but no block encrypted with the licence key.
            Assert.False(CLLicense.ValidateLicenseKey("IFAUC-QKBIF-AUCQK-BIE6Q", RELEASE_NUMBER, RELEASE_YEAR));
        }

        [Fact]
        public void TrialGivesThirtyDaysFromTheInstallationAndEndsWhenTheDatesDiffer()
        {
            PersistenceManager pm = TestDatabase.Open();
            string dbHashBeforeAccess = pm.DbHashBeforeAccess;
            string dateOfInstallation = pm.GetDateOfInstallationClearText();

            // First start: the evaluation file is written with today's date.
            Assert.Equal(30, CLLEvaluationLicense.CheckEvaluationPhase(dbHashBeforeAccess, dateOfInstallation));
            // A later start reads it back.
            Assert.Equal(30, CLLEvaluationLicense.CheckEvaluationPhase(dbHashBeforeAccess, dateOfInstallation));
            // A database installed on another day than the evaluation file says ends the trial.
            string otherDay = string.Format("{0:d}", DateTime.Today.AddDays(-1));
            Assert.Equal(-1, CLLEvaluationLicense.CheckEvaluationPhase(dbHashBeforeAccess, otherDay));
        }
    }
}
