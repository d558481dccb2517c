/*
 * Exports chosen products to a .sszg package with SszgWriteController and checks the result by
 * unzipping it. The pictures go in a folder named after the file, and the products database beside
 * that folder lists the shops of the chosen products. No tmp folder is left beside the output
 * unless one was there before the export.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using NetShop.Client.Controller;
using Xunit;

namespace NetShop.Tests
{
    public class PackageTests : CsvTestBase
    {
        [Fact]
        public void PackageExport_ZipsTheProductsDatabaseAndPictures_AndItsShopsAreListed_AFileThatIsNoDatabaseHasNone()
        {
            int shopA = NewShop(1, "甲店"), shopB = NewShop(2, "乙店");
            int first = NewProduct(shopA, "T恤", "A1"), second = NewProduct(shopB, "衬衫", "B1");
            NewProduct(shopB, "没选的", "C1");
            AddPicture(first, "f1.jpg", "jpeg bytes");
            string file = Path.Combine(Dir, "out", "货.sszg");
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            Export(new SszgWriteController(new[] { first.ToString(), second.ToString() }, file));

            Assert.Equal("导出成功", LastMessage);
            string unpacked = Path.Combine(Dir, "unpacked");
            ZipFile.ExtractToDirectory(file, unpacked);
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(unpacked, "货", "f1.jpg")));
            // Each shop is listed once, in the order A, B.
            Assert.Equal(new[] { shopA, shopB }, new ImportExportController().OnFindShopsInSDFFile(Path.Combine(unpacked, "货.sdf")).ToArray());
            Assert.False(Directory.Exists(Path.Combine(Dir, "out", "tmp")));
            // A file that is not a database gives null, not an empty list or an exception.
            Assert.Null(new ImportExportController().OnFindShopsInSDFFile(WriteFile("x.sdf", "not a database")));
        }

        [Fact]
        public void PackageExport_LeavesAFolderNamedTmpBesideTheFileAlone()
        {
            int id = NewProduct(NewShop(1, "甲店"), "T恤", "A1");
            string note = Path.Combine(Dir, "out", "tmp", "note.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(note));
            File.WriteAllText(note, "mine");

            Export(new SszgWriteController(new[] { id.ToString() }, Path.Combine(Dir, "out", "货.sszg")));

            Assert.Equal("导出成功", LastMessage);
            Assert.Equal("mine", File.ReadAllText(note));
            // The only folder left in out is the user's own tmp, so the export left no folder of
            // its own there.
            Assert.Single(Directory.GetDirectories(Path.Combine(Dir, "out")));
        }
    }
}
