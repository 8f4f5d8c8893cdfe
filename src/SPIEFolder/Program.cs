/*
 * Copies a SharePoint document library's folder tree to a local directory, or from one into the
 * library. Main opens the site and web from the first argument, picks the list by name and chooses
 * a direction from the optional fourth argument. Export walks the library's folders from the root,
 * building one local directory per folder from the folder's Url and writing each file's bytes
 * there. Import walks local directories, adding a library subfolder for each one and uploading
 * each file's bytes. Main catches any exception that escapes and prints its message, and it always
 * disposes the web and site at the end.
 */
using System;
using Microsoft.SharePoint;
using System.IO;
using System.Text;

namespace SPIEFolder
{
    class Program
    {
        static void Main(string[] args)
        {
            // take 3 parameters web, list, directory
            if (args.Length < 3)
            {
                #region Syntax help
                // Column 0 is right-aligned in 5 characters and column 1 is left-padded to 20, so
                // the descriptions line up in a third column.
                string argTemplate = "{0,5}{1,-20}{2}\n";
                StringBuilder syntaxSb = new StringBuilder();
                syntaxSb.Append("\nSYNTAX: SPIEFolder.exe <WebURL> <ListName> <Directory> [<import|export>]\r\n");
                syntaxSb.Append("\nwhere:\n\n");
                syntaxSb.AppendFormat(argTemplate, " ", "<WebURL>", "The Web URL where the list exists");
                syntaxSb.AppendFormat(argTemplate, " ", "<ListName>", "Name of the list (Document Library)");
                syntaxSb.AppendFormat(argTemplate, " ", "<Directory>", "File System directory");
                syntaxSb.AppendFormat(argTemplate, " ", "[<import|export>]", "Import or export (defaults to export)");
                Console.WriteLine(syntaxSb.ToString());
                #endregion
            }
            else
            {
                bool doImport = false;
                SPSite site = null;
                SPWeb web = null;
                SPList list = null;
                try
                {
                    site = new SPSite(args[0]);
                    web = site.OpenWeb();
                    web.Lists.IncludeRootFolder = true;
                    list = web.Lists[args[1]];
                    // Trailing backslashes are removed so "C:\exports\" becomes "C:\exports" and
                    // later joins add exactly one separator.
                    string strDir = args[2].TrimEnd('\\');
                    if (args.Length >= 4)
                    {
                        // Only "import" in any letter case selects import; "export", a misspelling
                        // or any other word falls through to export.
                        if (args[3].ToLower().CompareTo("import") == 0)
                            doImport = true;
                    }
                    if (doImport)
                        ImportFromFileSystemFolder(list.RootFolder, strDir);
                    else
                        ExportToFileSystemFolder(list.RootFolder, strDir);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    // The web is disposed before the site it was opened from, and the null checks
                    // cover failures before either was created.
                    if (web != null)
                        web.Dispose();
                    if (site != null)
                        site.Dispose();
                }
            }
        }


        private static void ExportToFileSystemFolder(SPFolder folder, string strExportDir)
        {
            ExtractFolder(folder, strExportDir);
        }


        /// <summary>
        /// Extract a Folder within a Document Library
        /// This method will call itself whenever it finds a subfolder.
        /// </summary>
        /// <param name="folder">The SPFolder object for the folder being processed</param>
        /// <param name="strExportPath">The directory where the export is to be made</param>
        /// <returns>Always zero</returns>
        private static long ExtractFolder(SPFolder folder, string strExportPath)
        {
            Console.WriteLine("Processing Folder " + folder.ServerRelativeUrl);
            string strDir = null;
            long totalBytesExported = 0L;
            if (strExportPath != null)
            {
                strDir = CheckPathAndCreate(strExportPath, folder);
            }

            // for each file in this folder
            foreach (SPFile file in folder.Files)
            {
                // strDir is the full mirrored directory for this folder, not the base export path.
                string strName = strDir + Path.DirectorySeparatorChar + file.Name;
                Console.WriteLine("    Exporting file " + file.Name + " to " + strName);

                // open the file in the file system
                byte[] binFile = file.OpenBinary();
                // FileMode.Create overwrites a local file that already exists with the same name.
                FileStream outFileStream = new FileStream(strName, FileMode.Create, FileAccess.Write);
                outFileStream.Write(binFile, 0, binFile.Length);
                outFileStream.Close();
            }
            // for each folder in this folder
            foreach (SPFolder subFolder in folder.SubFolders)
            {
                // The base export path is passed down unchanged because CheckPathAndCreate
                // rebuilds the whole path from each folder's own Url.
                ExtractFolder(subFolder, strExportPath);
            }
            return totalBytesExported;
        }


        private static string CheckPathAndCreate(string strExportPath, SPFolder folder)
        {
            // e.g. > c:\exports\biteme
            string strDir = strExportPath + Path.DirectorySeparatorChar + folder.Url.Replace('/', Path.DirectorySeparatorChar);
            // CreateDirectory also creates missing parent directories and does nothing if the
            // directory already exists.
            Directory.CreateDirectory(strDir);
            return strDir;
        }


        private static void ImportFromFileSystemFolder(SPFolder folder, string strImportPath)
        {
            // get all the files in this dir and add them to the root folder 
            ImportFilesToFolder(folder, strImportPath);

            // for each directory under the specified path
            DirectoryInfo dirInfo = new DirectoryInfo(strImportPath);
            // An exception from creating or finding a subfolder is not caught here, so it ends the
            // whole import in Main.
            foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
            {
                // add a subfolder at this level
                Console.WriteLine("Creating folder for " + subDirInfo.Name);
                folder.SubFolders.Add(subDirInfo.Name);
                // The folder is looked up again by name to get an SPFolder object to recurse into.
                SPFolder subFolder = folder.SubFolders[subDirInfo.Name];
                // recurse into subfolder
                ImportFromFileSystemFolder(subFolder, subDirInfo.FullName);
            }
        }


        private static void ImportFilesToFolder(SPFolder folder, string strImportPath)
        {
            // The pattern "*.*" matches every file in the directory.
            string strInclusions = "*.*";
            Console.WriteLine("Adding files to " + folder.Url + " from " + strImportPath);
            DirectoryInfo dirInfo = new DirectoryInfo(strImportPath);
            foreach (FileInfo fileInfo in dirInfo.GetFiles(strInclusions))
            {
                try
                {
                    // Each file is read into memory whole, with its length cast to int for the
                    // read.
                    byte[] buffer = new byte[fileInfo.Length];
                    FileStream inFileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read);
                    inFileStream.Read(buffer, 0, (int)fileInfo.Length);
                    inFileStream.Close();
                    Console.WriteLine("Adding document " + fileInfo.Name);
                    folder.Files.Add(fileInfo.Name, buffer);
                }
                catch (Exception ex)
                {
                    // The catch is per file, so a failed read or upload is reported and the
                    // remaining files are still processed.
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
