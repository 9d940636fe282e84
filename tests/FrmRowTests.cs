/*
 * Checks how ReportCAD lays out result tables, by handing Host.Draw a point answer and result
 * lines and inspecting the tables drawn. Each result block is "kkkk", a row count that includes
 * the header, a column count, a title, the headers, then the cells row by row. A results table
 * with a material column splits into a material table and a table without that column. Values lose
 * trailing zeros and file paths keep only the file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AutoCADStub;
using Xunit;

namespace ReportCAD.Tests
{
    public class FrmRowTests
    {
        [Fact]
        public void ReportCcx_draws_the_results_two_tables_a_row()
        {
            string printed;
            // Blocks read as 3 rows by 3 columns (header plus two pipes) and 2 rows by 2 columns
            // (header plus one parameter); the first split gives tables 0 and 1, and the
            // parameters give table 2.
            Table[] tables = Host.Draw("2", "0,0", out printed,
                "kkkk", "3", "3", "PIPING RESULTS DATA", "Pipe", "Pipe SCH", "Flow", "A-B", "SCH40", "3.200", "B-C", "SCH40", "2.1",
                "kkkk", "2", "2", "计算参数", "项目", "数值", "计算文件", @"folder\calc.dat");

            Assert.Equal(3, tables.Length);
            Assert.Equal(new[] { "Pipe Data", "" }, Program.Row(tables[0], 0));
            Assert.Equal(new[] { "Pipe Type", "SCH40" }, Program.Row(tables[0], 1));
            Assert.Equal(new[] { "Scope", "All Pipes" }, Program.Row(tables[0], 2));
            // The second table on a row starts at x = 9000.
            Assert.Equal(new Point3d(9000, 0, 0), tables[1].Position);
            Assert.Equal(new[] { "Pipe", "Flow" }, Program.Row(tables[1], 1));
            Assert.Equal(new[] { "A-B", "3.2" }, Program.Row(tables[1], 2));
            // The row wraps after two tables: 3 rows of 500, 2000 for one finished row, and the fixed 20 * 500.
            Assert.Equal(new Point3d(0, -13500, 0), tables[2].Position);
            Assert.Equal(new[] { "计算文件", "calc.dat" }, Program.Row(tables[2], 2));
            Assert.Equal("消防文字", ((LayerTableRecord)tables[2].LayerId.GetObject(OpenMode.ForRead)).Name);
            Assert.Contains("3 table(s)", printed);
        }

        [Fact]
        public void An_error_in_the_results_draws_nothing()
        {
            string printed;
            // The second block's row count "x" is not a number, which throws away even the valid
            // first block.
            Assert.Empty(Host.Draw("2", "0,0", out printed, "kkkk", "2", "2", "计算参数", "项目", "数值", "a", "b", "kkkk", "x"));
        }

        [Fact]
        public void Cancelling_the_point_or_a_bad_wjm_dat_ends_only_the_command()
        {
            string printed;
            string[] results = { "kkkk", "2", "2", "计算参数", "项目", "数值", "计算文件", "calc.dat" };
            // An empty point answer cancels the prompt and nothing is drawn.
            Assert.Empty(Host.Draw("2", "", out printed, results));
            string wjm = Path.Combine(Host.Folder, "wjm.dat");
            string[] lines = File.ReadAllLines(wjm);
            try
            {
                // Without wjm.dat, or with only its first line, the command ends without drawing;
                // finally puts the file back for the checks after it.
                File.Delete(wjm);
                Assert.Empty(Host.Draw("2", "0,0", out printed, results));
                File.WriteAllLines(wjm, lines.Take(1));
                Assert.Empty(Host.Draw("2", "0,0", out printed, results));
            }
            finally
            {
                File.WriteAllLines(wjm, lines);
            }
            // With wjm.dat restored, the same results draw their one table.
            Assert.Single(Host.Draw("2", "0,0", out printed, results));
        }

        [Fact]
        public void The_24th_material_gets_the_letter_X()
        {
            // 25 rows are the header plus 24 pipes, P1 to P24, each with its own material, M1 to
            // M24.
            List<string> results = new List<string> { "kkkk", "25", "2", "管段数据表", "管段", "管材" };
            for (int i = 1; i <= 24; i++)
            {
                results.Add("P" + i);
                results.Add("M" + i);
            }
            string printed;
            Table[] tables = Host.Draw("2", "0,0", out printed, results.ToArray());
            // Row 25 is the 24th data row, since rows 0 and 1 are title and header; the material
            // table lists M24 under the 24th letter, and the pipe table shows P24 with that
            // letter.
            Assert.Equal(new[] { "M24", "X" }, Program.Row(tables[0], 25));
            Assert.Equal(new[] { "P24", "X" }, Program.Row(tables[1], 25));
        }

        [Fact]
        public void A_results_table_without_material_keeps_its_header()
        {
            string printed;
            // The columns hold no material, so the block stays one table with its header, and
            // "10.0" prints as "10".
            Table[] tables = Host.Draw("2", "0,0", out printed, "kkkk", "3", "2", "管段数据表", "管段", "流量", "1-2", "10.0", "2-3", "6.5");
            Assert.Equal(new[] { "管段", "流量" }, Program.Row(tables[0], 1));
            Assert.Equal(new[] { "1-2", "10" }, Program.Row(tables[0], 2));
            Assert.Equal(new[] { "2-3", "6.5" }, Program.Row(tables[0], 3));
        }
    }
}
