/*
 * Runs the built console program in a child `dotnet` process and checks the .xls workbooks it
 * writes. Each test works in its own temporary folder. It first builds a SQLite database under
 * image/<devId>/data with LayDatabase, and sometimes adds a photo folder or a caption file. It
 * then calls Run with an output folder and a device id, and reads the result back with NPOI. An
 * export is expected to exit with 1, and bad input with 255.
 */
using System.Data.SQLite;
using System.Diagnostics;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace ExcelConsoleApplication.Tests
{
    /// <summary>
    /// Starts the built program as a user does, from a working folder laid out like the tool's own.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh, empty folder.
        /// </summary>
        readonly string work = Directory.CreateTempSubdirectory("excel-export-").FullName;

        /// <summary>
        /// The delete is recursive, so it also removes the output folders the program created
        /// inside the work folder.
        /// </summary>
        public void Dispose() => Directory.Delete(work, true);

        // Writes image/<devId>/data/face_jpglog.db with the given visitors (id, name, photo path).
        void LayDatabase(string devId, IEnumerable<(int id, string name, string jpgpath)> visitors)
        {
            string dataDir = Path.Combine(work, "image", devId, "data");
            Directory.CreateDirectory(dataDir);
            using var cnn = new SQLiteConnection("data source = " + Path.Combine(dataDir, "face_jpglog.db"));
            cnn.Open();
            using (var create = cnn.CreateCommand())
            {
                // The insert below names no columns, so its values must follow this column order.
                create.CommandText = "create table jpglog (m_id integer, m_name text, m_jpgpath text, m_date text, m_time text, m_temp text, m_ismask text);";
                create.ExecuteNonQuery();
            }
            // One transaction writes every row in a single commit, which keeps the 101-row layouts
            // fast.
            using var tx = cnn.BeginTransaction();
            foreach (var v in visitors)
            {
                using var insert = cnn.CreateCommand();
                // Date, time, temperature and mask are the same for every row, so the expected
                // rows in the tests can list them literally.
                insert.CommandText = "insert into jpglog values (@id, @name, @jpg, '2026-12-01', '08:00:00', '36.6', '1');";
                insert.Parameters.AddWithValue("@id", v.id);
                // A null name is stored as SQL NULL, which the first test expects to come out as
                // the text "NULL".
                insert.Parameters.AddWithValue("@name", (object)v.name ?? DBNull.Value);
                insert.Parameters.AddWithValue("@jpg", v.jpgpath);
                insert.ExecuteNonQuery();
            }
            tx.Commit();
        }

        int Run(params string[] args)
        {
            // The program resolves image/ and excel_lang.dll relative to this working directory.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = work, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ExcelConsoleApplication.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Stdout is read to the end before waiting, so a full pipe buffer cannot block the
            // child process.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        HSSFWorkbook Read(string file)
        {
            using var stream = File.OpenRead(Path.Combine(work, file));
            return new HSSFWorkbook(stream);
        }

        /// <summary>
        /// StringCellValue fails on non-text cells, so every cell must be written as text.
        /// </summary>
        static string[] Cells(IRow row) => row.Cells.Select(c => c.StringCellValue).ToArray();

        [Fact]
        public void ExportsVisitorsWithNullTextAndPhoto()
        {
            // Only visitor 2 gets a photo file, named with @ in place of the path's slashes, so
            // the workbook should hold exactly one picture.
            LayDatabase("D1", new[] { (1, "Alice", "2026/12/01/0001.jpg"), (2, (string)null, "2026/12/01/0002.jpg") });
            string temp = Path.Combine(work, "image", "D1", "temp");
            Directory.CreateDirectory(temp);
            using (var photo = new Image<Rgb24>(8, 8))
                photo.SaveAsJpeg(Path.Combine(temp, "2026@12@01@0002.jpg"));

            Assert.Equal(1, Run("out", "D1"));

            using var workbook = Read("out/0.xls");
            ISheet sheet = workbook.GetSheet("visitors records");
            // The header has seven captions, but data rows have six cells, because the image
            // column holds a picture, not a cell.
            Assert.Equal(new[] { "id", "name", "date", "time", "temperature", "wear a mask", "image" }, Cells(sheet.GetRow(0)));
            Assert.Equal(new[] { "1", "Alice", "2026-12-01", "08:00:00", "36.6", "1" }, Cells(sheet.GetRow(1)));
            Assert.Equal(new[] { "2", "NULL", "2026-12-01", "08:00:00", "36.6", "1" }, Cells(sheet.GetRow(2)));
            // LastRowNum is zero-based, so 2 means the header plus two visitor rows.
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Single(workbook.GetAllPictures());
            Assert.False(File.Exists(Path.Combine(work, "out", "1.xls")));
        }

        [Fact]
        public void CaptionFileNamesSheetAndHeader()
        {
            LayDatabase("D1", new[] { (1, "Alice", "a.jpg") });
            // The first line names the sheet, and the other seven become the header.
            string[] captions = { "Besucher", "Nr", "Name", "Datum", "Zeit", "Temperatur", "Maske", "Bild" };
            File.WriteAllLines(Path.Combine(work, "excel_lang.dll"), captions);

            Assert.Equal(1, Run("out", "D1"));

            using var workbook = Read("out/0.xls");
            Assert.Equal("Besucher", workbook.GetSheetName(0));
            Assert.Equal(captions.Skip(1), Cells(workbook.GetSheetAt(0).GetRow(0)));
        }

        [Fact]
        public void StartsNewWorkbookAfter100Visitors()
        {
            // D1 overflows the 100-row limit by one visitor, and D2 fills it exactly.
            LayDatabase("D1", Enumerable.Range(1, 101).Select(i => (i, "v" + i, "none.jpg")));
            LayDatabase("D2", Enumerable.Range(1, 100).Select(i => (i, "v" + i, "none.jpg")));

            Assert.Equal(1, Run("out", "D1"));
            Assert.Equal(1, Run("exact", "D2"));

            using (var first = Read("out/0.xls"))
            {
                ISheet sheet = first.GetSheetAt(0);
                // Row 100 is the hundredth visitor, and visitor 101 opens 1.xls with its own
                // header.
                Assert.Equal(100, sheet.LastRowNum);
                Assert.Equal("100", sheet.GetRow(100).GetCell(0).StringCellValue);
            }
            using (var second = Read("out/1.xls"))
            {
                ISheet sheet = second.GetSheetAt(0);
                Assert.Equal("id", sheet.GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal(1, sheet.LastRowNum);
                Assert.Equal("101", sheet.GetRow(1).GetCell(0).StringCellValue);
            }
            // Exactly 100 visitors must not leave an empty 1.xls behind.
            Assert.Equal(new[] { "0.xls" }, Directory.GetFiles(Path.Combine(work, "exact")).Select(Path.GetFileName));

            // A smaller export into a folder that holds a larger 0.xls replaces the file whole.
            LayDatabase("D3", new[] { (1, "Alice", "none.jpg") });
            Assert.Equal(1, Run("fresh", "D3"));
            Assert.Equal(1, Run("exact", "D3"));
            // Equal sizes show that D3's export into "exact" replaced the larger 100-row file
            // rather than keeping its leftover rows.
            Assert.Equal(new FileInfo(Path.Combine(work, "fresh", "0.xls")).Length, new FileInfo(Path.Combine(work, "exact", "0.xls")).Length);
        }

        [Fact]
        public void OneArgumentDoesNothing()
        {
            // With only one argument, the program must not create even the output folder.
            Assert.Equal(255, Run("out"));
            Assert.Empty(Directory.GetFileSystemEntries(work));
        }

        [Fact]
        public void MissingDatabaseFails()
        {
            Assert.Equal(255, Run("out", "D9"));
            // The output folder exists but holds no workbook, since GetFiles would throw if the
            // folder were missing.
            Assert.Empty(Directory.GetFiles(Path.Combine(work, "out")));
        }
    }
}
