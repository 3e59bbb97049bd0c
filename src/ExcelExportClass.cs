/*
 * Turns visitor records into numbered .xls workbooks of up to 100 data rows each, with an optional
 * JPEG picture in the last column of each row. Init must run first to set the output directory,
 * the device id and the labels. WriteOneLine then opens a workbook through InitExcelInfo whenever
 * the row counter nIndex is 0, and calls CloseExcelFile once 100 data rows follow the header. The
 * caller must call CloseExcelFile at the end to save the last partial workbook.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using System.IO;
using System.Data.SQLite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;

namespace ExcelConsoleApplication
{
    class ExcelExportClass
    {
        /// <summary>
        /// Label file lines replace the defaults in order, so the file needs at least eight lines.
        /// With fewer, the label lookup in InitExcelInfo throws and is caught there, nIndex stays
        /// 0, and every WriteOneLine call returns -1.
        /// </summary>
        public void Init(string strVisitorFilePath,string strDevId)
        {
            this.m_strVisitorFilePath = strVisitorFilePath;
            this.m_strDevId = strDevId;
            obj_str_list.Add("visitors records");
            obj_str_list.Add("id");
            obj_str_list.Add("name");
            obj_str_list.Add("date");
            obj_str_list.Add("time");
            obj_str_list.Add("temperature");
            obj_str_list.Add("wear a mask");
            obj_str_list.Add("image");

            string dllpath = Environment.CurrentDirectory + "/" + "excel_lang.dll";
            if(File.Exists(dllpath))
            {
                obj_str_list.Clear();
                string[] lines = File.ReadAllLines(dllpath, Encoding.UTF8);
                foreach(string line in lines)
                {
                    obj_str_list.Add(line);
                }
            }

        }

        /// <summary>
        /// Starts a fresh workbook with a header row; returns 1 on success and -1 on failure, on
        /// which WriteOneLine writes no row.
        /// </summary>
        int InitExcelInfo()
        {
            try
            {
                nIndex = 0;
                workbook = new HSSFWorkbook();
                sheet1 = workbook.CreateSheet(obj_str_list[0]);
                
                // Width is counted in 1/256 of a character, so 18 * 256 gives each of the seven
                // columns room for about 18 characters.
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
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
            return 1;
        }
        ObservableCollection<string> obj_str_list = new ObservableCollection<string>();
        public void CloseExcelFile()
        {
            // nIndex 0: no row was written since the last file, so there is nothing to write.
            if(nIndex == 0)
            {
                return;
            }
            try
            {
                // The counter starts at 0, so the directory given to Init fills with 0.xls, 1.xls,
                // and so on; 250 records give files of 100, 100 and 50 rows.
                string strFilePath = m_strVisitorFilePath + @"/" + nFileIndex + @".xls";
                Console.WriteLine(strFilePath);
                using (FileStream fs = File.Create(strFilePath))
                {
                    workbook.Write(fs);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Both counters advance even if the write failed, so that file's rows are dropped and
            // its number is not reused.
            nIndex = 0;
            nFileIndex++;
        }
        
        /// <summary>
        /// Returns 1 per row, or -1 if the workbook could not be started or any step threw. A row
        /// whose picture file is absent still gets its six text cells.
        /// </summary>
        public int WriteOneLine(string id, string name, string date, string time, string temp, string ismask, string jpgpath)
        {
            try
            {
                if(nIndex == 0)
                {
                    if(InitExcelInfo() < 0)
                    {
                        return -1;
                    }
                }
                IRow row = sheet1.CreateRow(nIndex);
                // Height is in twentieths of a point, so 1600 makes each data row 80 points tall
                // to fit the picture.
                row.Height = 1600;
                row.CreateCell(0, CellType.String).SetCellValue(id);
                row.CreateCell(1, CellType.String).SetCellValue(name);
                row.CreateCell(2, CellType.String).SetCellValue(date);
                row.CreateCell(3, CellType.String).SetCellValue(time);
                row.CreateCell(4, CellType.String).SetCellValue(temp);
                row.CreateCell(5, CellType.String).SetCellValue(ismask);

                jpgpath = jpgpath.Replace(@"/", @"@");
                string pictureOnePath = "image/" + this.m_strDevId + "/temp/" + jpgpath;
                if(File.Exists(pictureOnePath))
                {
                    byte[] bytes = File.ReadAllBytes(pictureOnePath);
                    int pictureIdx = workbook.AddPicture(bytes, PictureType.JPEG);
                    IDrawing patriarch = sheet1.CreateDrawingPatriarch();
                    // The picture's top-left corner sits at offset 70,10 inside column 6 of this
                    // row, and its bottom-right at the start of column 7 on the next row, so it
                    // fills one image cell.
                    HSSFClientAnchor anchor = new HSSFClientAnchor(70, 10, 0, 0, 6, nIndex, 7, nIndex + 1);  //anchor-->锚定:position which is used to place the corners of the image within the cells. 
                    patriarch.CreatePicture(anchor, pictureIdx);
                }

                nIndex++;
                Console.WriteLine(id + name + jpgpath + date + time + temp + ismask);
                // Header is row 0, so nIndex reaches 101 right after the 100th data row; that
                // closes the file, and the next call starts a new workbook.
                if(nIndex > 100)
                {
                    CloseExcelFile();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
            return 1;

        }
        private string m_strVisitorFilePath;
        private string m_strDevId;
        int nFileIndex;
        /// <summary>
        /// Next row to write; 0 means no workbook is open, and workbook and sheet1 only hold the
        /// current file while it is above 0.
        /// </summary>
        int nIndex;
        HSSFWorkbook workbook ;
        ISheet sheet1 ;
    }
}
