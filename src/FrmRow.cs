/*
 * Reads a data file whose path is stored in wjm.dat beside the assembly and draws each marked
 * block of that file as an AutoCAD table, laid out left to right in rows from a point the user
 * picks. The button handler validates how many tables go in one row, checks the layer setup
 * through BaseClass.TUC, and then calls GetOutPutCAD. GetOutPutCAD reads the two paths, locks the
 * active document, asks for the insertion point, and parses every block inside one transaction
 * that is committed only at the end. Pipe results blocks that have a material column also get a
 * legend table, either single-material or lettered. All branches share the layout state dwgPoint,
 * originPoint, rowNumber, hang, totalHang and lineNumber, and GetIsYw chooses between the Chinese
 * and English labels from the isYW field.
 */
namespace ReportCAD
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

    public class FrmRow : Form
    {
        /// <summary>
        /// Starts at 0 and is set to 1 in this class only when a block titled PIPING RESULTS DATA
        /// is read. Nothing here sets it back, so from then on every GetIsYw lookup on this form
        /// returns English labels, including for later blocks with Chinese titles.
        /// </summary>
        private int isYW;
        private IContainer components;
        private TextBox textBox1;
        private Button button1;

        /// <summary>
        /// Win32 SetFocus, used before the point prompt to give keyboard focus to the active
        /// drawing's window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetFocus")]
        public static extern IntPtr SetFocus(IntPtr hwnd);
        DocumentCollection docs = Application.DocumentManager;

        public FrmRow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs the whole command from the button: it checks the per-row count, checks the layer
        /// setup, draws the tables and then calls the Windows Forms Application.Exit.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Text made only of spaces counts as empty and stops here with a message box.
                if (string.IsNullOrEmpty(this.textBox1.Text.Trim()))
                {
                    MessageBox.Show("不能为空。");
                    return;
                }

                int textCount = 0;
                try
                {
                    // int.Parse accepts only a whole number in int range, so "2.5", "abc" or an
                    // overly long number shows the input-error box and returns before anything is
                    // drawn.
                    textCount = int.Parse(this.textBox1.Text.Trim());
                }
                catch
                {
                    MessageBox.Show("输入有误。");
                    return;
                }

                // If BaseClass.TUC() returns false, an error box about the fire-protection layer
                // settings is shown and no file is read.
                if (!BaseClass.TUC())
                {
                    MessageBox.Show("请先进行消防图层设置", "出错", MessageBoxButtons.OK);
                    return;
                }
                // textCount is passed through unchanged and is compared with rowNumber after each
                // table is placed to decide when to wrap.
                GetOutPutCAD(textCount);
                System.Windows.Forms.Application.Exit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// When isY is 1, maps each of six fixed Chinese labels to its English form by exact,
        /// case-sensitive match. Any other string, or any isY other than 1, comes back unchanged.
        /// Header matching and the legend captions both go through this, so both follow the same
        /// language.
        /// </summary>
        public string GetIsYw(int isY, string str)
        {
            if (isY == 1)
            {
                if (str.Equals("管材"))
                {
                    str = "Pipe SCH";
                }
                else if (str.Equals("管 材 数 据 表"))
                {
                    str = "Pipe Data";
                }
                else if (str.Equals("管材名称"))
                {
                    str = "Pipe Type";
                }
                else if (str.Equals("作用范围"))
                {
                    str = "Scope";
                }
                else if (str.Equals("全部管材"))
                {
                    str = "All Pipes";
                }
                else if (str.Equals("管材代码"))
                {
                    str = "Pipe Code";
                }
            }
            // Returns the input itself when no label matched, so callers can pass any text through
            // safely.
            return str;
        }

        /// <summary>
        /// Reads the two paths from wjm.dat, then walks the data file block by block and appends
        /// one table per block, plus at most one legend, to BaseClass.megData inside a single
        /// transaction. Each block starts at a line reading kkkk, followed by a row count, a column
        /// count, a title, and then rowCount × columnCount cell lines in row-major order.
        /// </summary>
        public void GetOutPutCAD(int textCount)
        {
            // legendCount is 0 until the first legend is drawn, so at most one legend appears per
            // run, ahead of the first results table that has a material column.
            string txtNow = null;
            string wordNow = null;
            int legendCount = 0;
            try
            {
                // wjm.dat is looked up in the folder returned by GetPathNow. Its first line is the
                // data file path and its second line is checked only for being non-empty.
                if (File.Exists(this.GetPathNow() + @"\wjm.dat"))
                {
                    using (StreamReader sr = new StreamReader(this.GetPathNow() + @"\wjm.dat", Encoding.Default, false))
                    {
                        // ReadLine returns null when the file has fewer than two lines, and Trim
                        // then throws into the catch below.
                        txtNow = sr.ReadLine().Trim();
                        wordNow = sr.ReadLine().Trim();
                    }
                    if (!string.IsNullOrEmpty(wordNow))
                    {
                        // Replaces the last three characters with "doc", so "report.txt" becomes
                        // "report.doc". A line shorter than three characters makes Substring throw
                        // into the catch.
                        wordNow = wordNow.Substring(0, wordNow.Length - 3) + "doc";
                    }
                }
                else
                {
                    // With no wjm.dat, the command ends with no message.
                    return;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                // After the error box, every process named WINWORD is killed before returning, so
                // no table is drawn.
                foreach (Process process in Process.GetProcessesByName("WINWORD"))
                {
                    process.Kill();
                }
                return;
            }

            // A blank first or second line in wjm.dat ends the command without any message.
            if (string.IsNullOrEmpty(txtNow) || string.IsNullOrEmpty(wordNow))
            {
                return;
            }
            else
            {
                StreamReader sr = null;
                try
                {
                    // Encoding.Default is the system ANSI code page, the same encoding used for
                    // wjm.dat, so Chinese titles and labels in the file must use that code page to
                    // match the literals here.
                    sr = new StreamReader(txtNow, Encoding.Default);

                    string nowReadLineText = "";
                    // hang is the largest rowCount in the current row of tables, and totalHang is the
                    // sum of hang over finished rows. lineNumber counts finished rows, and
                    // rowNumber counts tables placed in the current row.
                    int hang = 0;
                    int totalHang = 0;
                    int lineNumber = 0;
                    int rowNumber = 0;
                    Point3d originPoint = new Point3d();
                    Point3d dwgPoint = new Point3d();

                    // The document lock covers both the point prompt and the whole transaction, so
                    // the drawing cannot change between picking the point and appending the
                    // tables.
                    using (DocumentLock acLckDoc = Application.DocumentManager.MdiActiveDocument.LockDocument())
                    {
                        // Focus moves to the drawing window so the user can answer the point
                        // prompt there instead of in this form.
                        SetFocus(Application.DocumentManager.MdiActiveDocument.Window.Handle);

                        PromptPointResult pPtRes = BaseClass.ed.GetPoint("\n请选择表格插入位置");
                        if (pPtRes.Status != PromptStatus.OK)
                        {
                            // Cancelling the point prompt ends the command with nothing drawn.
                            return;
                        }
                        dwgPoint = pPtRes.Value;
                        // originPoint stays fixed as the anchor for every row wrap, while dwgPoint
                        // moves along as tables are placed.
                        originPoint = pPtRes.Value;

                        // Every table created below is appended inside this one transaction.
                        using (Transaction acTrans = BaseClass.db.TransactionManager.StartTransaction())
                        {
                            // Peek returns -1 at end of file, which ends the loop. If a kkkk
                            // marker that ended a block was the last line of the file, the loop
                            // stops before that marker is handled, so no block is drawn for it.
                            while (sr.Peek() > 0)
                            {
                                // When cell reading stopped early at a marker, nowReadLineText
                                // already holds kkkk, so no line is consumed and the new block is
                                // handled at once. Any line outside a block that isn't kkkk is
                                // read and ignored.
                                if (nowReadLineText != "kkkk")
                                {
                                    nowReadLineText = sr.ReadLine();
                                }

                                if (nowReadLineText == "kkkk")
                                {
                                    nowReadLineText = "";
                                    // Row and column counts may be written as decimals and are
                                    // floored, so "12.0" gives 12. A non-numeric count throws into
                                    // the outer catch, which shows the error, and nothing is committed.
                                    int rowCount = (int)Math.Floor(double.Parse(sr.ReadLine()));
                                    int columnCount = (int)Math.Floor(double.Parse(sr.ReadLine()));
                                    // The title becomes the merged top row of the table and also
                                    // selects the parsing branch below.
                                    string valueTarget = sr.ReadLine();
                                    // Only these three exact titles get number normalising, header
                                    // capture and material handling. Every other title goes to the
                                    // plain copy branch at the end.
                                    if (valueTarget.Equals("管段数据表") || valueTarget.Equals("管 段 数 据 表") || valueTarget.Equals("PIPING RESULTS DATA"))
                                    {
                                        if (valueTarget.Equals("PIPING RESULTS DATA"))
                                        {
                                            this.isYW = 1;
                                        }

                                        // piplist collects the header cells in column order, and
                                        // dataTable holds the data rows as strings.
                                        List<string> piplist = new List<string>();
                                        DataTable dataTable = new DataTable();

                                        // Columns are named "0", "1" and so on, but they are
                                        // always used by position. So column t8 of dataTable is
                                        // cell t8 of each file row.
                                        for (int t4 = 0; t4 < columnCount; t4++)
                                        {
                                            dataTable.Columns.Add(t4.ToString());
                                        }
                                        #region 读取数据
                                        // The first row of the block is the header and goes to
                                        // piplist. Only rows 2..rowCount reach dataTable, so it holds rowCount
                                        // - 1 rows. Title plus header plus data makes the rowCount + 1
                                        // rows sized below.
                                        for (int t5 = 1; t5 <= rowCount; t5++)
                                        {
                                            var targetRow = dataTable.NewRow();

                                            for (int t6 = 1; t6 <= columnCount; t6++)
                                            {
                                                // If the file ends inside a block, the remaining
                                                // cells are never read and stay DBNull, which later
                                                // prints as an empty cell.
                                                if (sr.Peek() > 0)
                                                {
                                                    string dVal = sr.ReadLine();
                                                    try
                                                    {
                                                        // A value that parses as a double is rewritten in
                                                        // its shortest form, so "3.50" becomes "3.5" and
                                                        // "007" becomes "7". Text that doesn't parse,
                                                        // including the kkkk marker, is kept unchanged.
                                                        double ds = double.Parse(dVal);
                                                        dVal = ds.ToString();
                                                    }
                                                    catch { }
                                                    // A marker found inside a block means the block was
                                                    // shorter than its stated size. Both loop counters
                                                    // are pushed past their limits so reading stops, and
                                                    // the marker is kept in nowReadLineText for the next
                                                    // pass of the outer loop.
                                                    if (dVal == "kkkk")
                                                    {
                                                        nowReadLineText = dVal;
                                                        t6 = columnCount + 1;
                                                        t5 = rowCount + 1;
                                                        break;
                                                    }

                                                    // The header cells are appended in read order, so a
                                                    // header's index in piplist equals its column index
                                                    // in dataTable as long as every header cell was
                                                    // read.
                                                    if (t5 == 1)
                                                    {
                                                        piplist.Add(dVal);
                                                    }
                                                    else
                                                    {
                                                        targetRow[t6 - 1] = dVal;
                                                    }
                                                }
                                            }
                                            // After an early marker, t5 has been pushed past 1, so
                                            // the partly filled row is still added and its unread
                                            // cells stay empty.
                                            if (t5 != 1)
                                            {
                                                dataTable.Rows.Add(targetRow);
                                            }
                                        }
                                        #endregion

                                        // Only the trimmed header is compared. The target is the
                                        // Chinese material label, or "Pipe SCH" once isYW is 1,
                                        // and only this exact header triggers the legend handling.
                                        if (piplist.Exists(t => t.Trim().Equals(GetIsYw(isYW, "管材"))))
                                        {
                                            // plidex is the first column whose header matches. It
                                            // picks the column that holds the material values and,
                                            // later, the column that is dropped or replaced by
                                            // letters.
                                            int plidex = piplist.FindIndex(t => t.Trim().Equals(GetIsYw(isYW, "管材")));

                                            List<string> pipCodeList = new List<string>();
                                            // Every data row adds its material value, so the list
                                            // holds duplicates before Distinct.
                                            foreach (DataRow item in dataTable.Rows)
                                            {
                                                // An empty cell holds DBNull rather than null, and
                                                // its ToString is "", so empty cells are skipped by
                                                // the check below.
                                                string target = item[plidex] == null ? "" : item[plidex].ToString();
                                                if (!string.IsNullOrEmpty(target))
                                                {
                                                    pipCodeList.Add(target);
                                                }
                                            }
                                            // Distinct keeps the order of first appearance, and
                                            // that order later fixes which letter each material
                                            // gets.
                                            pipCodeList = pipCodeList.Distinct().ToList();
                                            // Exactly one distinct material leads to a short
                                            // legend and drops the column. Zero materials, or two
                                            // or more, take the lettered branch instead, where
                                            // zero gives a legend with only its title and header
                                            // rows.
                                            if (pipCodeList.Count == 1)
                                            {
                                                #region 数据合并表格处理
                                                int tableRowNumber = 0;
                                                // The legend takes the current slot at dwgPoint and
                                                // moves dwgPoint on, so the results table built
                                                // after it lands in the next slot or on the next
                                                // row.
                                                if (legendCount == 0)
                                                {
                                                    legendCount = 1;

                                                    rowNumber++;

                                                    // The legend counts as at least a two-row table when
                                                    // the row height is worked out for the wrap.
                                                    if (hang < 2)
                                                    {
                                                        hang = 2;
                                                    }

                                                    Table table = new Table();
                                                    tableRowNumber = 0;
                                                    table.LayerId = BaseClass.layerId;
                                                    table.Position = dwgPoint;
                                                    // Three rows: the merged title, the material name
                                                    // row, and the scope row.
                                                    table.SetSize(3, 2);
                                                    table.SetRowHeight(500);
                                                    table.SetColumnWidth(4000);

                                                    for (int t7 = 0; t7 < 3; t7++)
                                                    {
                                                        for (int t8 = 0; t8 < 2; t8++)
                                                        {
                                                            table.Cells[t7, t8].TextHeight = 300;
                                                            table.Cells[t7, t8].Alignment = CellAlignment.MiddleCenter;
                                                        }
                                                    }
                                                    // The title spans both columns after the merge. Its
                                                    // text comes from GetIsYw, so it switches to English
                                                    // with isYW.
                                                    table.Cells[tableRowNumber, 0].TextString = GetIsYw(isYW, "管 材 数 据 表");
                                                    CellRange tempRange1 = CellRange.Create(table, tableRowNumber, 0, tableRowNumber, 1);
                                                    table.MergeCells(tempRange1);
                                                    tableRowNumber++;

                                                    // Row 1 pairs the name caption with the single
                                                    // material, and row 2 pairs the scope caption with
                                                    // the all-pipes caption.
                                                    for (int t7 = 0; t7 < 2; t7++)
                                                    {
                                                        for (int t8 = 0; t8 < 2; t8++)
                                                        {
                                                            string str = "";
                                                            if (t7 == 0 && t8 == 0)
                                                            {
                                                                str = GetIsYw(isYW, "管材名称");
                                                            }
                                                            if (t7 == 0 && t8 == 1)
                                                            {
                                                                str = pipCodeList[0];
                                                            }
                                                            if (t7 == 1 && t8 == 0)
                                                            {
                                                                str = GetIsYw(isYW, "作用范围");
                                                            }
                                                            if (t7 == 1 && t8 == 1)
                                                            {
                                                                str = GetIsYw(isYW, "全部管材");
                                                            }
                                                            table.Cells[tableRowNumber, t8].TextString = str;
                                                        }
                                                        tableRowNumber++;
                                                    }
                                                    BaseClass.megData.AppendEntity(table);

                                                    // This wraps to a new row of tables once textCount
                                                    // tables are placed. For example, with textCount 2
                                                    // and tables of rowCount = 10 and rowCount = 6 in the first row,
                                                    // hang is 10. The second row then starts 10*500 +
                                                    // 2000*1 + 20*500 = 17000 units below the picked
                                                    // point. Only totalHang and the 2000 term grow from
                                                    // row to row. The 20*500 offset stays fixed. With
                                                    // textCount zero or negative, rowNumber never equals
                                                    // it, so every table stays on one row.
                                                    if (rowNumber == textCount)
                                                    {
                                                        lineNumber++;
                                                        totalHang = hang + totalHang;
                                                        dwgPoint = new Point3d(originPoint.X, originPoint.Y - totalHang * 500 -
                                                            2000 * lineNumber - 20 * 500, originPoint.Z);
                                                        rowNumber = 0;
                                                        hang = 0;
                                                    }
                                                    else
                                                    {
                                                        // The legend is two columns of 4000 wide, so the
                                                        // next slot starts 2*4000 + 1000 = 9000 units to the
                                                        // right.
                                                        dwgPoint = new Point3d(dwgPoint.X + 2 * 4000 + 2 * 500, dwgPoint.Y, dwgPoint.Z);
                                                    }
                                                }

                                                // Counts the results table itself in the current
                                                // row, after the legend slot if one was placed.
                                                rowNumber++;
                                                // hang keeps the tallest block of the row, measured
                                                // as rowCount from the file, not the drawn row count
                                                // of rowCount + 1.
                                                if (hang < rowCount)
                                                {
                                                    hang = rowCount;
                                                }
                                                Table table1 = new Table();
                                                tableRowNumber = 0;
                                                table1.LayerId = BaseClass.layerId;
                                                table1.Position = dwgPoint;
                                                // The material column is left out, so the table has
                                                // columnCount - 1 columns, and the title merge below ends at
                                                // column columnCount - 2.
                                                table1.SetSize(rowCount + 1, columnCount - 1);
                                                table1.SetRowHeight(500);
                                                table1.SetColumnWidth(4000);

                                                for (int t7 = 0; t7 < rowCount + 1; t7++)
                                                {
                                                    for (int t8 = 0; t8 < columnCount - 1; t8++)
                                                    {
                                                        table1.Cells[t7, t8].TextHeight = 300;
                                                        table1.Cells[t7, t8].Alignment = CellAlignment.MiddleCenter;
                                                    }
                                                }
                                                // The block title from the file goes in the merged
                                                // top row.
                                                table1.Cells[tableRowNumber, 0].TextString = valueTarget;
                                                CellRange tempRange2 = CellRange.Create(table1, tableRowNumber, 0, tableRowNumber, columnCount - 1 - 1);
                                                table1.MergeCells(tempRange2);
                                                tableRowNumber++;

                                                int plicount = 0;
                                                // The material header is skipped and the later
                                                // headers move left by one. This keeps them over the
                                                // same data that the loop below writes when it also
                                                // skips plidex.
                                                for (int t7 = 0; t7 < piplist.Count; t7++)
                                                {
                                                    if (!piplist[t7].Trim().Equals(GetIsYw(isYW, "管材")))
                                                    {
                                                        table1.Cells[tableRowNumber, plicount].TextString = piplist[t7];
                                                        plicount++;
                                                    }
                                                }
                                                tableRowNumber++;

                                                // dataTable holds rowCount - 1 rows, so the data
                                                // fills table rows 2 through rowCount.
                                                for (int t7 = 0; t7 < dataTable.Rows.Count; t7++)
                                                {
                                                    plicount = 0;
                                                    for (int t8 = 0; t8 < dataTable.Columns.Count; t8++)
                                                    {
                                                        // The material column is dropped from every data
                                                        // row. plicount therefore trails t8 by one after
                                                        // plidex.
                                                        if (t8 != plidex)
                                                        {
                                                            string str = dataTable.Rows[t7][t8] == null ? "" : dataTable.Rows[t7][t8].ToString();
                                                            table1.Cells[tableRowNumber, plicount].TextString = str;
                                                            plicount++;
                                                        }
                                                    }
                                                    tableRowNumber++;
                                                }
                                                BaseClass.megData.AppendEntity(table1);

                                                if (rowNumber == textCount)
                                                {
                                                    lineNumber++;
                                                    totalHang = hang + totalHang;
                                                    dwgPoint = new Point3d(originPoint.X, originPoint.Y - totalHang * 500 -
                                                        2000 * lineNumber - 20 * 500, originPoint.Z);
                                                    rowNumber = 0;
                                                    hang = 0;
                                                }
                                                else
                                                {
                                                    // The material column was dropped, so the table is
                                                    // (columnCount - 1) columns wide. For columnCount = 6 the next table
                                                    // starts 5*4000 + 1000 = 21000 units to the right.
                                                    dwgPoint = new Point3d(dwgPoint.X + (columnCount - 1) * 4000 + 2 * 500, dwgPoint.Y, dwgPoint.Z);
                                                }
                                                #endregion
                                            }
                                            else
                                            {
                                                // Only 26 codes exist. More than 26 distinct
                                                // materials makes numberList[t7] throw. The outer
                                                // catch then shows the error and ends the run
                                                // without committing the transaction.
                                                string[] numberList ={"A","B","C","D","E","F","G","H","I","J","K","L","M",
                                                "N","O","P","Q","R","S","T","U","V","W","X","Y","Z"};
                                                // Maps each distinct material to its letter. Keys
                                                // come from a distinct list, so Add never meets a
                                                // duplicate key.
                                                Dictionary<string, string> zzdic = new Dictionary<string, string>();

                                                // For example, materials read in the order PVC,
                                                // Steel, PVC give pipCodeList PVC, Steel, so PVC
                                                // maps to A and Steel to B.
                                                for (int t7 = 0; t7 < pipCodeList.Count; t7++)
                                                {
                                                    zzdic.Add(pipCodeList[t7], numberList[t7]);
                                                }

                                                int tableRowNumber = 0;
                                                if (legendCount == 0)
                                                {
                                                    legendCount = 1;

                                                    rowNumber++;

                                                    if (hang < 2)
                                                    {
                                                        hang = 2;
                                                    }

                                                    Table table = new Table();
                                                    tableRowNumber = 0;
                                                    table.LayerId = BaseClass.layerId;
                                                    table.Position = dwgPoint;
                                                    // The legend has one row for the title, one for the
                                                    // header and one per material. Three materials give
                                                    // 5 rows.
                                                    table.SetSize(zzdic.Count + 2, 2);
                                                    table.SetRowHeight(500);
                                                    table.SetColumnWidth(4000);

                                                    for (int t7 = 0; t7 < zzdic.Count + 2; t7++)
                                                    {
                                                        for (int t8 = 0; t8 < 2; t8++)
                                                        {
                                                            table.Cells[t7, t8].TextHeight = 300;
                                                            table.Cells[t7, t8].Alignment = CellAlignment.MiddleCenter;
                                                        }
                                                    }
                                                    // As in the single-material legend, the title is
                                                    // merged across both columns.
                                                    table.Cells[tableRowNumber, 0].TextString = GetIsYw(isYW, "管 材 数 据 表");
                                                    CellRange tempRange1 = CellRange.Create(table, tableRowNumber, 0, tableRowNumber, 1);
                                                    table.MergeCells(tempRange1);
                                                    tableRowNumber++;
                                                    for (int t7 = 0; t7 < 2; t7++)
                                                    {
                                                        string t = "";
                                                        if (t7 == 0)
                                                        {
                                                            t = GetIsYw(isYW, "管材名称");
                                                        }
                                                        else
                                                        {
                                                            t = GetIsYw(isYW, "管材代码");
                                                        }
                                                        table.Cells[tableRowNumber, t7].TextString = t;
                                                    }
                                                    tableRowNumber++;
                                                    // The Dictionary is enumerated here in insertion
                                                    // order, which lists A, B, C… in the same order as
                                                    // the materials first appeared.
                                                    foreach (KeyValuePair<string, string> item in zzdic)
                                                    {
                                                        table.Cells[tableRowNumber, 0].TextString = item.Key;
                                                        table.Cells[tableRowNumber, 1].TextString = item.Value;
                                                        tableRowNumber++;
                                                    }
                                                    BaseClass.megData.AppendEntity(table);

                                                    if (rowNumber == textCount)
                                                    {
                                                        lineNumber++;
                                                        totalHang = hang + totalHang;
                                                        dwgPoint = new Point3d(originPoint.X, originPoint.Y - totalHang * 500 -
                                                            2000 * lineNumber - 20 * 500, originPoint.Z);
                                                        rowNumber = 0;
                                                        hang = 0;
                                                    }
                                                    else
                                                    {
                                                        dwgPoint = new Point3d(dwgPoint.X + 2 * 4000 + 2 * 500, dwgPoint.Y, dwgPoint.Z);
                                                    }
                                                }

                                                // From here the results table keeps every column,
                                                // with the material values replaced by letters.
                                                rowNumber++;
                                                if (hang < rowCount)
                                                {
                                                    hang = rowCount;
                                                }
                                                Table table1 = new Table();
                                                tableRowNumber = 0;
                                                table1.LayerId = BaseClass.layerId;
                                                table1.Position = dwgPoint;
                                                // All columnCount columns are kept, so the title
                                                // merge below spans columns 0 to columnCount - 1.
                                                table1.SetSize(rowCount + 1, columnCount);
                                                table1.SetRowHeight(500);
                                                table1.SetColumnWidth(4000);

                                                for (int t7 = 0; t7 < rowCount + 1; t7++)
                                                {
                                                    for (int t8 = 0; t8 < columnCount; t8++)
                                                    {
                                                        table1.Cells[t7, t8].TextHeight = 300;
                                                        table1.Cells[t7, t8].Alignment = CellAlignment.MiddleCenter;
                                                    }
                                                }
                                                table1.Cells[tableRowNumber, 0].TextString = valueTarget;
                                                CellRange tempRange2 = CellRange.Create(table1, tableRowNumber, 0, tableRowNumber, columnCount - 1);
                                                table1.MergeCells(tempRange2);
                                                tableRowNumber++;

                                                // Unlike the single-material case, every header is
                                                // copied in place, so column indices match dataTable
                                                // exactly.
                                                for (int t7 = 0; t7 < piplist.Count; t7++)
                                                {
                                                    string str = piplist[t7];
                                                    // The header of the material column is replaced by
                                                    // the code caption, so the column reads as letters
                                                    // that point into the legend.
                                                    if (piplist[t7].Trim().Equals(GetIsYw(isYW, "管材")))
                                                    {
                                                        str = GetIsYw(isYW, "管材代码");
                                                    }
                                                    table1.Cells[tableRowNumber, t7].TextString = str;
                                                }
                                                tableRowNumber++;

                                                for (int t7 = 0; t7 < dataTable.Rows.Count; t7++)
                                                {
                                                    table1.Rows[t7 + 1].Height = 13;
                                                    for (int t8 = 0; t8 < dataTable.Columns.Count; t8++)
                                                    {
                                                        string str = dataTable.Rows[t7][t8] == null ? "" : dataTable.Rows[t7][t8].ToString();

                                                        // Only the material column is translated, and an
                                                        // empty cell stays empty.
                                                        if (t8 == plidex && !string.IsNullOrEmpty(str))
                                                        {
                                                            // Every non-empty value here came from the same
                                                            // column that built pipCodeList, so the lookup finds
                                                            // a key. "PVC" becomes "A" in the example above.
                                                            str = zzdic[str];
                                                        }
                                                        table1.Cells[tableRowNumber, t8].TextString = str;
                                                    }
                                                    tableRowNumber++;
                                                }
                                                BaseClass.megData.AppendEntity(table1);

                                                if (rowNumber == textCount)
                                                {
                                                    lineNumber++;
                                                    totalHang = hang + totalHang;
                                                    dwgPoint = new Point3d(originPoint.X, originPoint.Y - totalHang * 500 -
                                                        2000 * lineNumber - 20 * 500, originPoint.Z);
                                                    rowNumber = 0;
                                                    hang = 0;
                                                }
                                                else
                                                {
                                                    // A full-width table moves the next slot
                                                    // columnCount*4000 + 1000 to the right. With
                                                    // columnCount 4 that is 17000 units.
                                                    dwgPoint = new Point3d(dwgPoint.X + columnCount * 4000 + 2 * 500, dwgPoint.Y, dwgPoint.Z);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A results title with no material header is drawn as
                                            // parsed, keeping all columns and the normalised
                                            // numbers.
                                            rowNumber++;
                                            if (hang < rowCount)
                                            {
                                                hang = rowCount;
                                            }

                                            Table table1 = new Table();
                                            int tableRowNumber = 0;
                                            table1.LayerId = BaseClass.layerId;
                                            table1.Position = dwgPoint;
                                            // The drawn rows are the title, the header and
                                            // rowCount - 1 data rows, which gives rowCount + 1.
                                            table1.SetSize(rowCount + 1, columnCount);
                                            table1.SetRowHeight(500);
                                            table1.SetColumnWidth(4000);

                                            for (int t7 = 0; t7 < rowCount + 1; t7++)
                                            {
                                                for (int t8 = 0; t8 < columnCount; t8++)
                                                {
                                                    table1.Cells[t7, t8].TextHeight = 300;
                                                    table1.Cells[t7, t8].Alignment = CellAlignment.MiddleCenter;
                                                }
                                            }
                                            table1.Cells[tableRowNumber, 0].TextString = valueTarget;
                                            CellRange tempRange2 = CellRange.Create(table1, tableRowNumber, 0, tableRowNumber, columnCount - 1);
                                            table1.MergeCells(tempRange2);
                                            tableRowNumber++;

                                            // Header cells go straight across the second row. A
                                            // short header row leaves the cells to its right
                                            // empty.
                                            for (int t7 = 0; t7 < piplist.Count; t7++)
                                            {
                                                table1.Cells[tableRowNumber, t7].TextString = piplist[t7];
                                            }
                                            tableRowNumber++;

                                            // Each dataTable row is written at the same column
                                            // index, and missing cells print as "".
                                            for (int t7 = 0; t7 < dataTable.Rows.Count; t7++)
                                            {
                                                for (int t8 = 0; t8 < dataTable.Columns.Count; t8++)
                                                {
                                                    string str = dataTable.Rows[t7][t8] == null ? "" : dataTable.Rows[t7][t8].ToString();
                                                    table1.Cells[tableRowNumber, t8].TextString = str;
                                                }
                                                tableRowNumber++;
                                            }
                                            BaseClass.megData.AppendEntity(table1);

                                            if (rowNumber == textCount)
                                            {
                                                lineNumber++;
                                                totalHang = hang + totalHang;
                                                dwgPoint = new Point3d(originPoint.X, originPoint.Y - totalHang * 500 -
                                                    2000 * lineNumber - 20 * 500, originPoint.Z);
                                                rowNumber = 0;
                                                hang = 0;
                                            }
                                            else
                                            {
                                                // Same advance as for other full-width tables:
                                                // columnCount*4000 + 1000.
                                                dwgPoint = new Point3d(dwgPoint.X + columnCount * 4000 + 2 * 500, dwgPoint.Y, dwgPoint.Z);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For any other title the cells are read straight from the
                                        // file into the table. They are not parsed as numbers and
                                        // not held in dataTable, so rowCount rows of cells follow the
                                        // title row.
                                        rowNumber++;
                                        if (hang < rowCount)
                                        {
                                            hang = rowCount;
                                        }

                                        Table table1 = new Table();
                                        int tableRowNumber = 0;
                                        table1.LayerId = BaseClass.layerId;
                                        table1.Position = dwgPoint;
                                        table1.SetSize(rowCount + 1, columnCount);
                                        table1.SetRowHeight(500);
                                        table1.SetColumnWidth(4000);

                                        for (int t7 = 0; t7 < rowCount + 1; t7++)
                                        {
                                            for (int t8 = 0; t8 < columnCount; t8++)
                                            {
                                                table1.Cells[t7, t8].TextHeight = 300;
                                                table1.Cells[t7, t8].Alignment = CellAlignment.MiddleCenter;
                                            }
                                        }
                                        table1.Cells[tableRowNumber, 0].TextString = valueTarget;
                                        CellRange tempRange2 = CellRange.Create(table1, tableRowNumber, 0, tableRowNumber, columnCount - 1);
                                        table1.MergeCells(tempRange2);
                                        tableRowNumber++;

                                        // t7 only counts the rows. The cell row actually written
                                        // is tableRowNumber, which starts at 1 below the title.
                                        for (int t7 = 1; t7 < rowCount + 1; t7++)
                                        {
                                            for (int t8 = 0; t8 < columnCount; t8++)
                                            {
                                                // A file that ends inside the block leaves the
                                                // remaining cells blank.
                                                if (sr.Peek() > 0)
                                                {
                                                    string str = sr.ReadLine();
                                                    if (str == "kkkk")
                                                    {
                                                        nowReadLineText = str;
                                                        t8 = columnCount + 1;
                                                        t7 = rowCount + 1;
                                                        break;
                                                    }
                                                    // Any cell containing ".dat" is cut to the part
                                                    // after its last backslash, so "dir\sub\case.dat" is
                                                    // shown as "case.dat".
                                                    if (str.Contains(".dat"))
                                                    {
                                                        str = str.Split('\\')[str.Split('\\').Length - 1];
                                                    }
                                                    table1.Cells[tableRowNumber, t8].TextString = str;
                                                }
                                            }
                                            // After an early marker, the inner break still lets
                                            // this increment run before the outer loop ends, so
                                            // the cells that follow are left blank.
                                            tableRowNumber++;
                                        }
                                        BaseClass.megData.AppendEntity(table1);

                                        if (rowNumber == textCount)
                                        {
                                            lineNumber++;
                                            totalHang = hang + totalHang;
                                            dwgPoint = new Point3d(originPoint.X, originPoint.Y - totalHang * 500 -
                                            2000 * lineNumber - 20 * 500, originPoint.Z);
                                            rowNumber = 0;
                                            hang = 0;
                                        }
                                        else
                                        {
                                            // The next slot in the row starts columnCount*4000 +
                                            // 1000 units to the right of this table.
                                            dwgPoint = new Point3d(dwgPoint.X + columnCount * 4000 + 2 * 500, dwgPoint.Y, dwgPoint.Z);
                                        }
                                    }
                                }
                            }

                            // Reached only when the whole file was read without an exception. Any
                            // exception skips Commit, and disposing the uncommitted transaction
                            // aborts it, so either all tables of the run are kept or none.
                            acTrans.Commit();
                        }
                    }

                    sr.Close();
                    // Queues ZOOM All for the active document so every new table is in view. Each
                    // trailing space acts as Enter on the command line.
                    Application.DocumentManager.MdiActiveDocument.SendStringToExecute("zoom a ", true, false, false);
                }
                catch (Exception exception)
                {
                    // Errors from the point prompt, a bad count line or table building are shown
                    // here, and the finally block below still closes the data file.
                    MessageBox.Show(exception.Message);
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the folder of the running assembly's file, which is where wjm.dat is expected.
        /// </summary>
        public string GetPathNow()
        {
            // The first module's fully qualified name is the full path of the assembly file.
            string str = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            // The path is cut at its last backslash, so "dir\plugin.dll" gives "dir". A path
            // without a backslash would make Substring throw.
            return str.Substring(0, str.LastIndexOf(@"\"));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a small form with one text box prefilled with 5, so five tables go in each row by
        /// default, and one button that runs button1_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox1 = new TextBox();
            this.button1 = new Button();
            base.SuspendLayout();
            this.textBox1.Location = new Point(1, 10);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(101, 21);
            this.textBox1.TabIndex = 1;
            this.textBox1.Text = "5";
            this.textBox1.TextAlign = HorizontalAlignment.Center;
            this.button1.Location = new Point(108, 8);
            this.button1.Name = "button1";
            this.button1.Size = new Size(54, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            base.AutoScaleDimensions = new SizeF(7f, 15f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(164, 35);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.textBox1);
            base.Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            base.Margin = new Padding(3, 4, 3, 4);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FrmRow";
            this.Text = "一行多表";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
