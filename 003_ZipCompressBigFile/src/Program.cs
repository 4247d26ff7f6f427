/*
 * Compresses a directory into a zip archive, taking both paths from bracketed command-line text
 * such as [source dir][target.zip].
 */
using System;

using System.IO.Compression;

namespace ZipCompressBigFile
{
    static class Program
    {
        static void Main(string[] args)
        {
            System.Text.StringBuilder joinedArgs = new System.Text.StringBuilder();
            foreach (string s in args)
            {
                joinedArgs.Append(s + " ");
            }

            // Arguments are rejoined with spaces so paths containing spaces survive, e.g. "[C:\My"
            // "Dir][a.zip]" becomes "C:\My Dir|a.zip", then splits into source and target.
            string[] paths = joinedArgs.ToString().Trim(' ').Trim('[').Trim(']').Replace("][", "|").Split('|');


            // Passing false puts the directory's contents at the archive root instead of inside a
            // folder named after it.
            ZipFile.CreateFromDirectory(paths[0], paths[1], CompressionLevel.Optimal, false);

        }
    }
}
