// Stand-in for the SharePoint server object model (Microsoft.SharePoint), which no registry serves and
// which needs a SharePoint farm. It keeps sites and document libraries as folders on disk: the web at
// http://host/some/path is the folder <root>/host/some/path, where <root> is the environment variable
// SHAREPOINT_ROOT (./sharepoint where it is unset); each library of that web is a folder in it named by
// the list's name, and the library's folders and files are folders and files on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        private readonly string url, path, dir;

        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            url = requestUrl;
            path = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
            string root = Environment.GetEnvironmentVariable("SHAREPOINT_ROOT") ?? "sharepoint";
            dir = Path.Combine(root, uri.Host, path.TrimStart('/'));
            if (!Directory.Exists(dir))
                throw new FileNotFoundException("The site " + requestUrl + " could not be found.");
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb(new SPListCollection(url, path, dir));
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike SharePoint, where disposing an SPSite releases
        /// the resources the site object holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPListCollection lists)
        {
            Lists = lists;
        }

        public SPListCollection Lists { get; private set; }

        /// <summary>
        /// Empty here too, unlike SharePoint, where SPWeb.Dispose frees the web's resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPListCollection
    {
        private readonly string webUrl, webPath, webDir;

        internal SPListCollection(string url, string path, string dir)
        {
            webUrl = url;
            webPath = path;
            webDir = dir;
        }

        public bool IncludeRootFolder { get; set; }

        public SPList this[string strListName]
        {
            // The string is matched against a folder name on disk, unlike SharePoint, which looks
            // the list up by its title, and a title need not equal the list's folder name.
            get
            {
                if (!Directory.Exists(Path.Combine(webDir, strListName)))
                    throw new ArgumentException("The list " + strListName + " does not exist in the site " + webUrl + ".");
                return new SPList(new SPFolder(webPath, webDir, strListName));
            }
        }
    }

    public class SPList
    {
        internal SPList(SPFolder rootFolder)
        {
            RootFolder = rootFolder;
        }

        public SPFolder RootFolder { get; private set; }
    }

    public class SPFolder
    {
        private readonly string webPath, webDir;

        internal SPFolder(string path, string dir, string url)
        {
            webPath = path;
            webDir = dir;
            Url = url;
        }

        public string Url { get; private set; }

        public string ServerRelativeUrl { get { return webPath + "/" + Url; } }

        public SPFileCollection Files { get { return new SPFileCollection(this); } }

        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }

        internal string Dir { get { return Path.Combine(webDir, Url); } }

        internal SPFolder SubFolder(string name)
        {
            return new SPFolder(webPath, webDir, Url + "/" + name);
        }
    }

    public class SPFolderCollection : IEnumerable<SPFolder>
    {
        private readonly SPFolder folder;

        internal SPFolderCollection(SPFolder parent)
        {
            folder = parent;
        }

        public SPFolder this[string strUrl] { get { return folder.SubFolder(strUrl); } }

        public void Add(string strUrl)
        {
            Directory.CreateDirectory(Path.Combine(folder.Dir, strUrl));
        }

        public IEnumerator<SPFolder> GetEnumerator()
        {
            foreach (string dir in Directory.GetDirectories(folder.Dir))
                yield return folder.SubFolder(Path.GetFileName(dir));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPFileCollection : IEnumerable<SPFile>
    {
        private readonly SPFolder folder;

        internal SPFileCollection(SPFolder parent)
        {
            folder = parent;
        }

        public void Add(string urlOfFile, byte[] file)
        {
            string path = Path.Combine(folder.Dir, urlOfFile);
            if (File.Exists(path))
                throw new IOException("A file named " + urlOfFile + " already exists in " + folder.ServerRelativeUrl + ".");
            File.WriteAllBytes(path, file);
        }

        public IEnumerator<SPFile> GetEnumerator()
        {
            foreach (string path in Directory.GetFiles(folder.Dir))
                yield return new SPFile(path);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPFile
    {
        private readonly string path;

        internal SPFile(string filePath)
        {
            path = filePath;
        }

        public string Name { get { return Path.GetFileName(path); } }

        public byte[] OpenBinary()
        {
            return File.ReadAllBytes(path);
        }
    }
}
