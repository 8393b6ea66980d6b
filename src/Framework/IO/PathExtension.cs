/*
 * String helpers for file paths that use '/' as the separator. Names are normalized by replacing
 * backslashes, passing through RemoveDuplicateChar and, for comparisons, lowering case;
 * ComparePaths and RemoveRootPath build on this normalization. The class also finds the process
 * directory, checks file-name characters and deletes directory trees.
 */
using System.Diagnostics;
using System.IO;
using Framework.Strings;
using System;
using System.Collections.Generic;

namespace Framework.IO
{
    public static class PathExtension
    {
        /// <summary>
        /// Public and mutable; every helper here reads it, so changing it changes all of them.
        /// </summary>
        public static char DirectorySeparator = '/';

        public static string GetProcessPath()
        {
            Process proc = System.Diagnostics.Process.GetCurrentProcess();
            string path = Path.GetDirectoryName(proc.MainModule.FileName) + PathExtension.DirectorySeparator;
            return path;
        }

        /// <summary>
        /// Example: 'a\b' becomes 'a/b'; RemoveDuplicateChar is then applied with the separator.
        /// </summary>
        public static string NormalizePathBars(this string path)
        {
            string res = path.Replace('\\', DirectorySeparator);
            res = res.RemoveDuplicateChar(DirectorySeparator);
            return res;
        }

        public static string NormalizePathName(this string path)
        {
            return LowerPath(path).NormalizePathBars();
        }

        public static string NormalizePathDirectory(this string path)
        {
            string res = path.NormalizePathBars();
            if (!res.EndsWith(DirectorySeparator.ToString()))
                res += DirectorySeparator;
            return res;
        }

        /// <summary>
        /// Case-insensitive, since both sides are lowered before they are compared.
        /// </summary>
        public static bool ComparePaths(string path1, string path2)
        {
            string res1 = path1.NormalizePathName();
            string res2 = path2.NormalizePathName();
            return res1.CompareTo(res2)==0;
        }

        /// <summary>
        /// Matching uses lowered, normalized copies, but the returned part is cut from the original
        /// fullPath and so keeps its case. Example: fullPath 'Data/Pack/a.txt' and rootPath 'data/'
        /// give a root of 'data', length 4, and return 'Pack/a.txt'. Returns null when fullPath
        /// does not start with the root.
        /// </summary>
        public static string RemoveRootPath(string fullPath, string rootPath)
        {
            string fullPathNorm = fullPath.NormalizePathName();
            string rootPathNorm = rootPath.NormalizePathName().TrimEnd(new char[] { DirectorySeparator });
            if (fullPathNorm.StartsWith(rootPathNorm))
            {
                // + 1 to remove the '/'
                string res = fullPath.Substring(Math.Min(rootPathNorm.Length + 1, fullPath.Length)).NormalizePathBars();
                return res;
            }

            return null;
        }

        /// <summary>
        /// Checks each character against Path.GetInvalidFileNameChars, so a separator also makes a
        /// path invalid; an empty string is valid.
        /// </summary>
        public static bool IsValidFile(string path)
        {
            char[] invalids = Path.GetInvalidFileNameChars();
            List<char> invalidChars = new List<char>(invalids);
            foreach (char currentChar in path)
            {
                string currentStr = currentChar.ToString().ToLower();
                foreach (char invalid in invalidChars)
                {
                    if (currentStr == invalid.ToString().ToLower())
                        return false;
                }
            }

            return true;
        }

        static string LowerPath(string path)
        {
            return path.ToLower();
        }

        // delete a directory and all subdirectories and files
        public static void DeleteDirectory(string dirToDelete)
        {
            // Subdirectories are emptied and deleted first, so the final non-recursive
            // Directory.Delete finds the directory empty. Failures to delete a file or the
            // directory are swallowed, while errors listing the directory propagate.
            string[] subDirs = Directory.GetDirectories(dirToDelete);
            foreach (string dir in subDirs)
            {
                DeleteDirectory(dir);

            }

            int testFile = 0;

            string[] files = Directory.GetFiles(dirToDelete);
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                    testFile++;
                }
                catch (Exception E)
                {
                }
            }

            try
            {
                Directory.Delete(dirToDelete);
            }
            catch (Exception E)
            {
            }
        }
    }
}
