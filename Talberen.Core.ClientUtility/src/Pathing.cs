/*
 * Rewrites a path on a mapped network drive into the UNC form of that drive's remote share, using
 * the Windows WNetGetConnection call; any path it cannot resolve comes back unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using Talberen.Core.ClientUtility;

namespace Talberen.Core.ClientUtility
{
    public static class Pathing
    {
        [DllImport("Mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName,
                                                   [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
                                                   ref int length);
        public static string GetUNCPath(string originalPath)
        {
            StringBuilder sb = new StringBuilder(512);
            // size starts at the buffer capacity of 512 characters and is passed by reference so
            // the API can report the length it needs.
            int size = sb.Capacity;

            // look for the {LETTER}: combination ...
            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                // don't use char.IsLetter here - as that can be misleading
                // the only valid drive letters are a-z && A-Z.
                char c = originalPath[0];
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                {
                    // Only the two-character "X:" prefix is looked up, not the full path.
                    int error = WNetGetConnection(originalPath.Substring(0, 2),
                                                  sb, ref size);
                    // Rewriting only proceeds when the call filled the buffer with a remote name;
                    // local drives and unmapped letters fall through and return the input.
                    if (error >= 0 && sb.Length > 0)
                    {
                        DirectoryInfo dir = new DirectoryInfo(originalPath);
                        // Example: if Z: maps to remote name R, "Z:\docs\a.txt" has root "Z:\" of
                        // length 3, leaving "docs\a.txt", and the result is Path.Combine(R,
                        // "docs\a.txt").
                        string path = Path.GetFullPath(originalPath)
                            .Substring(Path.GetPathRoot(originalPath).Length);
                        return Path.Combine(sb.ToString().TrimEnd(), path);
                    }
                }
            }
            // Also reached for relative paths, UNC paths and a bare "X:", since they fail the
            // length or colon test.
            return originalPath;
        }
    }
}
