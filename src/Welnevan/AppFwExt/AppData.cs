/*
 * Resolves per-user folders under local application data: a CompanyName\ProductName root, and a
 * subfolder of it named by product version, each served by a lazily created shared instance. An
 * instance holds one root path and hands out paths from it. Temporary paths sit under a TempFiles
 * subfolder and are named by fresh GUIDs; persistent paths sit in the root or in named subfolders
 * and are made unique with a numeric suffix. Folders are created on demand by the constructor,
 * TempRoot and the subfolder accessors, but files are only named, never created. Deletion helpers
 * remove single entries, subfolders or the whole tree.
 */
namespace Welnevan.AppFwExt
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class AppData
    {
        /// <summary>
        /// Shared instance rooted at LocalApplicationData\CompanyName\ProductName. It is built on
        /// first access and reused, and its constructor creates that folder.
        /// </summary>
        public static AppData Local
        {
            get
            {
                if (mLocal == null)
                {
                    mLocal = new AppData(GetBasePath());
                }
                return mLocal;
            }
        }

        /// <summary>
        /// Like Local, but one level deeper, in a folder named by Application.ProductVersion, so
        /// each version gets its own tree.
        /// </summary>
        public static AppData VDLocal
        {
            get
            {
                if (mVDLocal == null)
                {
                    String basePath = GetBasePath();
                    mVDLocal = new AppData(Path.Combine(basePath, Application.ProductVersion));
                }
                return mVDLocal;
            }
        }

        static AppData()
        {
            GetBasePath();
        }

        private static string GetBasePath()
        {
            String basePath;

            basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            basePath = Path.Combine(basePath, Application.CompanyName);
            basePath = Path.Combine(basePath, Application.ProductName);
            return basePath;
        }

        /// <summary>
        /// Creates the root when it is missing. CreateDirectory also creates any missing parents,
        /// so a deep path works from scratch.
        /// </summary>
        public AppData(string pBasePath)
        {
            AppDataPath = pBasePath;
            if (!Directory.Exists(AppDataPath))
            {
                Directory.CreateDirectory(AppDataPath);
            }
        }

        /// <summary>
        /// Rechecked on every access, so the folder comes back even after DeleteAllTemporal or
        /// DeleteAll removed it.
        /// </summary>
        public string TempRoot
        {
            get
            {
                string ret = Path.Combine(AppDataPath, "TempFiles");
                if (!Directory.Exists(ret))
                {
                    Directory.CreateDirectory(ret);
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns a path like TempRoot\dir\guid.ext. The subfolder is created but the file is not,
        /// and an empty extension still leaves a trailing dot.
        /// </summary>
        public string NewTemporal(String pDirName, String pExtension)
        {
            string fileName = String.Format("{0}.{1}", Guid.NewGuid(), pExtension);
            return Path.Combine(GetTempDirectory(pDirName), fileName);
        }

        public string NewTemporal(String pExtension)
        {
            string fileName = String.Format("{0}.{1}", Guid.NewGuid(), pExtension);
            return Path.Combine(this.TempRoot, fileName);
        }

        public string NewTemporal()
        {
            string name = Guid.NewGuid().ToString();
            return Path.Combine(this.TempRoot, name);
        }

        /// <summary>
        /// GetTempDirectory creates the folder when it is absent, so the recursive delete also runs
        /// on a folder that did not exist before the call.
        /// </summary>
        public Boolean ClearTemporalDir(String pDirName)
        {
            string dirName = GetTempDirectory(pDirName);
            if (Directory.Exists(dirName))
            {
                Directory.Delete(dirName, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes only files lying directly in TempRoot; subfolders made by GetTempDirectory stay.
        /// GetFiles returns full paths, and Path.Combine with an absolute second part returns that
        /// part unchanged.
        /// </summary>
        public void ClearTemporalRootDir()
        {
            string[] Files = Directory.GetFiles(this.TempRoot);
            foreach (string file in Files)
            {
                File.Delete(Path.Combine(this.TempRoot, file));
            }
        }

        /// <summary>
        /// Removes TempRoot and everything below it; the next TempRoot access recreates it empty.
        /// </summary>
        public void DeleteAllTemporal()
        {
            Directory.Delete(this.TempRoot, true);
        }

        public string GetPersistent(String pDirName, String pFileName)
        {
            return Path.Combine(GetPersistentDirectory(pDirName), pFileName);
        }

        public string GetPersistent(String pFileName)
        {
            return Path.Combine(this.AppDataPath, pFileName);
        }

        /// <summary>
        /// Unlike GetPersistent, this checks for an existing file and picks a free name through
        /// GenerateFileName.
        /// </summary>
        public string NewPersistent(String pDirName, String pDesiredFileName)
        {
            string ret = Path.Combine(GetPersistentDirectory(pDirName), pDesiredFileName);
            return this.GenerateFileName(ret);
        }

        public string NewPersistent(String pDesiredFileName)
        {
            string ret = Path.Combine(this.AppDataPath, pDesiredFileName);
            return this.GenerateFileName(ret);
        }

        public void ClearPersistentDir(String pDirName)
        {
            // GetPersistentDirectory creates the folder first, so the recursive delete cannot fail
            // on a missing one; the next line recreates it empty.
            Directory.Delete(GetPersistentDirectory(pDirName), true);
            GetPersistentDirectory(pDirName);
        }

        /// <summary>
        /// A path that does not exist is returned as is. Otherwise it tries name-0.ext, name-1.ext
        /// and so on in the same folder until one is free; for example, with report.txt and
        /// report-0.txt present, it returns report-1.txt.
        /// </summary>
        private string GenerateFileName(String full)
        {

            if (File.Exists(full))
            {
                String directory = Path.GetDirectoryName(full);
                String filename = Path.GetFileNameWithoutExtension(full);
                String ext = Path.GetExtension(full);

                Int32 counter = 0;
                while (File.Exists(full))
                {
                    full = String.Format("{3}\\{0}-{1}{2}", filename, counter, ext, directory);
                    counter++;
                }
            }

            return full;
        }


        public string GetTempDirectory(String pDirName)
        {
            string tempDirectory = Path.Combine(TempRoot, pDirName);
            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }
            return tempDirectory;
        }

        public string GetPersistentDirectory(String pDirName)
        {
            string dirName = Path.Combine(AppDataPath, pDirName);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            return dirName;
        }

        /// <summary>
        /// Handles either a file or a folder, deleting folders recursively, and returns false when
        /// nothing exists at the path.
        /// </summary>
        public static Boolean Delete(String pPath)
        {
            if (File.Exists(pPath))
            {
                File.Delete(pPath);
                return true;
            }
            else if (Directory.Exists(pPath))
            {
                Directory.Delete(pPath, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the whole root, persistent data and temporary files alike. The instance keeps
        /// its path, and the directory accessors recreate folders on demand.
        /// </summary>
        public void DeleteAll()
        {
            Directory.Delete(this.AppDataPath, true);
        }

        public static string GetRelativePath(string pFullPath)
        {
            return GetRelativePath(pFullPath, Application.StartupPath);
        }

        /// <summary>
        /// Both paths are lowercased and lose a trailing backslash, so matching ignores case and
        /// the result is lowercase. Only backslash counts as a separator.
        /// </summary>
        public static string GetRelativePath(string pFullPath, string pBasePath)
        {
            pFullPath = pFullPath.ToLower();
            pBasePath = pBasePath.ToLower();

            if (pBasePath.EndsWith("\\")) pBasePath = pBasePath.Substring(0, pBasePath.Length - 1);
            if (pFullPath.EndsWith("\\")) pFullPath = pFullPath.Substring(0, pFullPath.Length - 1);

            if (pFullPath == pBasePath || pFullPath.StartsWith(pBasePath + "\\", StringComparison.Ordinal)) return "." + pFullPath.Substring(pBasePath.Length);

            //Tomamos la ruta del basePath
            String relativePath = "";
            String comparerPath = pBasePath;

            // Walks up the base one folder at a time, adding ..\ per step, until the full path is
            // at or below that ancestor. For example, base c:\app\bin and full c:\app\data meet at
            // c:\app and give ..\data, while full c:\app gives .. without the trailing backslash.
            int lastSeparator = comparerPath.LastIndexOf("\\");
            while (lastSeparator > 0)
            {
                comparerPath = comparerPath.Substring(0, lastSeparator);
                relativePath += "..\\";

                if (pFullPath == comparerPath || pFullPath.StartsWith(comparerPath + "\\", StringComparison.Ordinal))
                {
                    if (pFullPath == comparerPath)
                    {
                        return relativePath.Substring(0, relativePath.Length - 1);
                    }
                    else
                    {
                        return relativePath + pFullPath.Substring(comparerPath.Length + 1);
                    }
                }
                lastSeparator = comparerPath.LastIndexOf("\\", comparerPath.Length - 1);
            }
            // No shared ancestor was found, for example on another drive, so the lowercased full
            // path comes back.
            return pFullPath;
        }

        private static AppData mLocal;

        private static AppData mVDLocal;

        /// <summary>
        /// Root of this instance; every path the instance methods build starts here.
        /// </summary>
        private string AppDataPath;
    }
}
