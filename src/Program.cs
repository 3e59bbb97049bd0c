/*
 * Command-line entry point that reads every row of the jpglog table from a device's SQLite
 * database and exports it to Excel. Main checks for two arguments and returns the result of
 * ExportVisitorRecordEx. That method feeds each database row to an ExcelExportClass and finally
 * flushes the last workbook. ExportVisitorRecord performs the same export within one method,
 * building a single workbook with no row limit and saving it to one file path.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.IO ;
using System.Data.SQLite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
namespace ExcelConsoleApplication
{
    class Program
    {
        /// <summary>
        /// args[0] is the output directory and args[1] the device id; extra arguments are ignored.
        /// The return value becomes the process exit code: 1 on success, -1 on failure, including
        /// too few arguments.
        /// </summary>
        static int Main(string[] args)
        {
            if(args.Length < 2)
            {
                return -1;
            }
            return ExportVisitorRecordEx(args[0],args[1]);
        }

        /// <summary>
        /// Returns 1 once every row has been read, or -1 if opening, querying or reading the
        /// database throws. WriteOneLine's result is ignored, so a row it fails on is skipped and
        /// the loop goes on.
        /// </summary>
        static int ExportVisitorRecordEx(string strVisitorFilePath,string strDevId)
        {
            // Creates any missing parent directories too. This runs before the try block, so an
            // invalid path throws out of the method instead of returning -1.
            Directory.CreateDirectory(strVisitorFilePath);
            ExcelExportClass exporter = new ExcelExportClass();
            exporter.Init(strVisitorFilePath,strDevId);
            try
            {
                
                // The database location is fixed relative to the current directory:
                // image/<devid>/data/face_jpglog.db.
                string pathDb = Environment.CurrentDirectory + "/" + "image/" + strDevId + @"/data/face_jpglog.db";
                string cs = @"data source = " + pathDb;
                SQLiteConnection cnn = new SQLiteConnection(cs);
                cnn.Open();

                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = "select m_id, m_name, m_jpgpath, m_date, m_time, m_temp, m_ismask from jpglog;";
                
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Columns are read by name, so the select list order need not match the
                    // WriteOneLine parameters. SQL NULL becomes the text "NULL", so WriteOneLine
                    // always receives non-null strings.
                    string m_id = reader["m_id"] == DBNull.Value ? "NULL" : reader["m_id"].ToString();
                    string m_name = reader["m_name"] == DBNull.Value ? "NULL" : reader["m_name"].ToString();
                    string m_date = reader["m_date"] == DBNull.Value ? "NULL" : reader["m_date"].ToString();
                    string m_time = reader["m_time"] == DBNull.Value ? "NULL" : reader["m_time"].ToString();
                    string m_temp = reader["m_temp"] == DBNull.Value ? "NULL" : reader["m_temp"].ToString();
                    string m_ismask = reader["m_ismask"] == DBNull.Value ? "NULL" : reader["m_ismask"].ToString();
                    string m_jpgpath = reader["m_jpgpath"] == DBNull.Value ? "NULL" : reader["m_jpgpath"].ToString();
                    // Each time 100 data rows accumulate, this call also saves a file, so output
                    // files appear while the loop is still running.
                    exporter.WriteOneLine(m_id, m_name, m_date, m_time, m_temp, m_ismask, m_jpgpath);
                }
                reader.Close();
                cnn.Close();
                // Writes the last, partly filled file; if the row count was an exact multiple of
                // 100 (or zero) no row is left and nothing is written.
                exporter.CloseExcelFile();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
            return 1;
        }
        /// <summary>
        /// Repeats the label loading and header setup of ExcelExportClass inline, then writes every
        /// record to one sheet. It saves the result to strVisitorFilePath, which here is the file
        /// path itself rather than a directory, and returns 1 or -1 like ExportVisitorRecordEx.
        /// </summary>
        static int ExportVisitorRecord(string strVisitorFilePath, string strDevId)
        {
            ObservableCollection<string> obj_str_list = new ObservableCollection<string>();
            obj_str_list.Add("visitors records");
            obj_str_list.Add("id");
            obj_str_list.Add("name");
            obj_str_list.Add("date");
            obj_str_list.Add("time");
            obj_str_list.Add("temperature");
            obj_str_list.Add("wear a mask");
            obj_str_list.Add("image");

            // Here the label file and database paths are joined with backslashes, while the
            // picture path below uses forward slashes.
            string dllpath = Environment.CurrentDirectory + "\\" + "excel_lang.dll";
            if(File.Exists(dllpath))
            {
                obj_str_list.Clear();
                string[] lines = File.ReadAllLines(dllpath, Encoding.UTF8);
                foreach (string line in lines)
                {
                    obj_str_list.Add(line);
                }
            }
            try
            {
                // With no 100-row split this counter grows for every record. An .xls sheet holds
                // at most 65536 rows, so beyond that CreateRow throws and the method returns -1
                // with nothing saved.
                int nIndex = 0;
                var workbook = new HSSFWorkbook();
                var sheet1 = workbook.CreateSheet(obj_str_list[0]);
                sheet1.SetColumnWidth(0, 18 * 256);
                sheet1.SetColumnWidth(1, 18 * 256);
                sheet1.SetColumnWidth(2, 18 * 256);
                sheet1.SetColumnWidth(3, 18 * 256);
                sheet1.SetColumnWidth(4, 18 * 256);
                sheet1.SetColumnWidth(5, 18 * 256);
                sheet1.SetColumnWidth(6, 18 * 256);
                IRow headerRow = sheet1.CreateRow(nIndex);

                headerRow.CreateCell(0, CellType.String).SetCellValue(obj_str_list[1]);
                headerRow.CreateCell(1, CellType.String).SetCellValue(obj_str_list[2]);
                headerRow.CreateCell(2, CellType.String).SetCellValue(obj_str_list[3]);
                headerRow.CreateCell(3, CellType.String).SetCellValue(obj_str_list[4]);
                headerRow.CreateCell(4, CellType.String).SetCellValue(obj_str_list[5]);
                headerRow.CreateCell(5, CellType.String).SetCellValue(obj_str_list[6]);
                headerRow.CreateCell(6, CellType.String).SetCellValue(obj_str_list[7]);
                nIndex++;
                
                string pathDb = Environment.CurrentDirectory + "\\" + "image\\" + strDevId + @"\data\face_jpglog.db";
                string cs = @"data source = " + pathDb;
                SQLiteConnection cnn = new SQLiteConnection(cs);
                cnn.Open();

                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = "select m_id, m_name, m_jpgpath, m_date, m_time, m_temp, m_ismask from jpglog;";
                SQLiteDataReader reader = cmd.ExecuteReader();
                while(reader.Read())
                {
                    string m_id = reader["m_id"] == DBNull.Value ? "NULL" : reader["m_id"].ToString();
                    string m_name = reader["m_name"] == DBNull.Value ? "NULL" : reader["m_name"].ToString();
                    string m_date = reader["m_date"] == DBNull.Value ? "NULL" : reader["m_date"].ToString();
                    string m_time = reader["m_time"] == DBNull.Value ? "NULL" : reader["m_time"].ToString();
                    string m_temp = reader["m_temp"] == DBNull.Value ? "NULL" : reader["m_temp"].ToString();
                    string m_ismask = reader["m_ismask"] == DBNull.Value ? "NULL" : reader["m_ismask"].ToString();
                    string m_jpgpath = reader["m_jpgpath"] == DBNull.Value ? "NULL" : reader["m_jpgpath"].ToString();

                    // The headerRow variable is reused for each data row; row 0 keeps the headers
                    // already written.
                    headerRow = sheet1.CreateRow(nIndex);
                    headerRow.Height = 1600;
                    headerRow.CreateCell(0, CellType.String).SetCellValue(m_id);
                    headerRow.CreateCell(1, CellType.String).SetCellValue(m_name);
                    headerRow.CreateCell(2, CellType.String).SetCellValue(m_date);
                    headerRow.CreateCell(3, CellType.String).SetCellValue(m_time);
                    headerRow.CreateCell(4, CellType.String).SetCellValue(m_temp);
                    headerRow.CreateCell(5, CellType.String).SetCellValue(m_ismask);

                    m_jpgpath = m_jpgpath.Replace(@"/", @"@");
                    string pictureOnePath = "image/" + strDevId + "/temp/" + m_jpgpath;
                    if (File.Exists(pictureOnePath))
                    {
                        byte[] bytes = File.ReadAllBytes(pictureOnePath);
                        int pictureIdx = workbook.AddPicture(bytes, PictureType.JPEG);
                        IDrawing patriarch = sheet1.CreateDrawingPatriarch();
                        HSSFClientAnchor anchor = new HSSFClientAnchor(70, 10, 0, 0, 6, nIndex, 7, nIndex + 1);  //anchor-->锚定:position which is used to place the corners of the image within the cells. 
                        patriarch.CreatePicture(anchor, pictureIdx);
                    }

                    nIndex++;
                    Console.WriteLine(m_id + m_name + m_jpgpath + m_date + m_time + m_temp + m_ismask);

                }
                reader.Close();
                cnn.Close();

                Console.WriteLine(strVisitorFilePath);
                // File.Create overwrites any existing file at this path. The workbook is written
                // only after all rows are read, so an earlier exception leaves no file behind.
                using (FileStream fs = File.Create(strVisitorFilePath))
                {
                    workbook.Write(fs);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
            return 1;
        }
    }
}
