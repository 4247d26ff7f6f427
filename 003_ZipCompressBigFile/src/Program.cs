using System;

using System.IO.Compression;

namespace ZipCompressBigFile
{
    static class Program
    {
        static void Main(string[] args)
        {
            System.Text.StringBuilder pliz = new System.Text.StringBuilder();
            foreach (string s in args)
            {
                pliz.Append(s + " ");
            }

            // Rejoined args look like "[src][dest]"; trimming outer brackets and turning "][" into
            // "|" yields {src, dest}, keeping spaces inside paths.
            string[] coupdemarde = pliz.ToString().Trim(' ').Trim('[').Trim(']').Replace("][", "|").Split('|');


            // false excludes the source folder itself, so the archive holds only its contents.
            ZipFile.CreateFromDirectory(coupdemarde[0], coupdemarde[1], CompressionLevel.Optimal, false);

        }
    }
}
