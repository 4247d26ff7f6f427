using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ZipCompressBigFileTests
    {
        [Fact]
        public void ZipsTheFolderContentsWhenPathsHaveSpaces()
        {
            var dir = Mono.TempDir();
            var src = Path.Combine(dir, "my folder");
            Directory.CreateDirectory(Path.Combine(src, "sub dir"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "first file");
            File.WriteAllBytes(Path.Combine(src, "sub dir", "b.bin"), new byte[] { 1, 2, 3, 250 });
            var zip = Path.Combine(dir, "out put.zip");

            Assert.Equal(0, Mono.Run(Mono.Exe("ZipCompressBigFile"), "\"[" + src + "][" + zip + "]\""));

            using (var archive = ZipFile.OpenRead(zip))
            {
                var names = archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "a.txt", "sub dir/b.bin" }, names);
                using (var r = new StreamReader(archive.GetEntry("a.txt").Open()))
                    Assert.Equal("first file", r.ReadToEnd());
                var b = archive.Entries.Single(e => e.Name == "b.bin");
                using (var s = b.Open()) using (var m = new MemoryStream()) { s.CopyTo(m); Assert.Equal(new byte[] { 1, 2, 3, 250 }, m.ToArray()); }
            }
        }
    }
}
