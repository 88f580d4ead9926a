/*
 * Packs a work directory into a zip archive and unpacks it again, copies directories, writes and
 * reads the META_INF.xml backup description, and deletes or copies the logo images of a work
 * directory. All methods are static and share only the extension list, so they can be called in
 * any order. The logo methods look at the top level of a folder only and compare extensions
 * without regard to case.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Ionic.Zip;

namespace DrareNo.Utils
{
    public class DorraVexFileSystemManager
    {
        // Custom files are the logo images DorraVex keeps in its work directory (the types "Meine Daten"
        // accepts). Restore cleans and copies exactly these files, database and license files stay untouched.
        private static string[] CUSTOM_FILE_EXTENSIONS = { ".jpg", ".png", ".gif", ".jpeg" };

        /// <summary>
        /// Packs the files of sourceDirectory into the folder backupfiles of the zip file, where the
        /// restore expects them.
        /// </summary>
        public static void CreateZipFile(string zipFilePath, string sourceDirectory)
        {
            using (ZipFile zip = new ZipFile())
            {
                // AddDirectory takes in subfolders too, so extracting the archive into a target
                // folder puts the files under target\backupfiles.
                zip.AddDirectory(sourceDirectory, "backupfiles");
                zip.Save(zipFilePath);
            }
        }

        public static void UnzipFile(string zipFilePath, string targetDirectory)
        {
            using (ZipFile zip = ZipFile.Read(zipFilePath))
            {
                // Files of the same name are replaced without error, while files that are not in
                // the archive stay in place.
                zip.ExtractAll(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Files are overwritten because CopyTo gets true, and destination folders are created
            // on the way down as the method recurses.
            foreach (FileInfo file in dir.GetFiles())
            {
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dir.GetDirectories())
                {
                    DirectoryCopy(subdir.FullName, Path.Combine(destDirName, subdir.Name), copySubDirs);
                }
            }
        }

        /// <summary>
        /// Writes META_INF.xml of a backup, the date as "yyyy-MM-dd HH:mm".
        /// </summary>
        public static void WriteBackupMetaFile(string metaFilePath, string comment, string businessObjectsVersion)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(metaFilePath, settings))
            {
                writer.WriteStartElement("DorraVexBackup");
                // InvariantCulture with "HH" keeps the text the same in every locale and uses
                // 24-hour time.
                writer.WriteElementString("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                writer.WriteElementString("Comment", comment);
                writer.WriteElementString("BusinessObjectsVersion", businessObjectsVersion);
                writer.WriteEndElement();
            }
        }

        public static string ReadBackupMetaFile(string metaFilePath, string xpath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(metaFilePath);

            // An xpath such as /DorraVexBackup/Comment matches an element that WriteBackupMetaFile
            // writes; a path with no match yields null here and the InnerText call throws.
            return document.SelectSingleNode(xpath).InnerText;
        }

        public static void CleanWorkDirectoryDeleteCustomFiles(string workDirectory)
        {
            foreach (FileInfo file in new DirectoryInfo(workDirectory).GetFiles())
            {
                if (IsCustomFile(file))
                {
                    file.Delete();
                }
            }
        }

        public static void CopyDirectoryCustomFilesOnly(string sourceDirectory, string destDirectory)
        {
            foreach (FileInfo file in new DirectoryInfo(sourceDirectory).GetFiles())
            {
                if (IsCustomFile(file))
                {
                    // Unlike DirectoryCopy, this does not create destDirectory, so it must already
                    // exist.
                    file.CopyTo(Path.Combine(destDirectory, file.Name), true);
                }
            }
        }

        private static bool IsCustomFile(FileInfo file)
        {
            // Extension includes the dot and is lowercased, so "Logo.PNG" matches ".png", and a
            // file with no extension never matches.
            return CUSTOM_FILE_EXTENSIONS.Contains(file.Extension.ToLowerInvariant());
        }
    }
}
