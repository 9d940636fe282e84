using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AutoCADStub;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportCAD.Tests
{
    /// <summary>
    /// ReportCAD loaded once by the host, from a folder of its own whose wjm.dat names the tests' results file.
    /// </summary>
    public static class Host
    {
        public static readonly Assembly Plugin;
        public static readonly string Folder;
        private static readonly string Results;

        static Host()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "ReportCAD.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(Folder);
            foreach (string file in new[] { "ReportCAD.dll", "libuser32.so" })
            {
                File.Copy(Path.Combine(output, file), Path.Combine(Folder, file), true);
            }
            Results = Path.Combine(Folder, "results.txt");
            File.WriteAllLines(Path.Combine(Folder, "wjm.dat"), new[] { Results, Path.Combine(Folder, "report.doc") });
            Plugin = Program.Load(Folder);
        }

        public static object Call(string method, params object[] args)
        {
            return Plugin.GetType("ReportCAD.BaseClass").GetMethod(method).Invoke(null, args);
        }

        /// <summary>Opens a new drawing, which becomes current.</summary>
        public static Database New()
        {
            Program.Run("NEW");
            return AcadApplication.DocumentManager.MdiActiveDocument.Database;
        }

        /// <summary>A layer settings record of 74 groups: the groups given, then empty ones.</summary>
        public static string[] Settings(params string[] groups)
        {
            return groups.Concat(Enumerable.Repeat("", 74 * 8 - groups.Length)).ToArray();
        }

        /// <summary>
        /// In a new drawing with a fire-text layer set, runs ReportCcx, enters the count in the dialog, clicks its
        /// button, answers the point prompt with the point given and any message box with OK; returns the tables drawn
        /// and what the host printed.
        /// </summary>
        public static Table[] Draw(string count, string point, out string printed, params string[] results)
        {
            File.WriteAllLines(Results, results);
            Database db = New();
            Program.StoreSettings(Settings("消防文字", "0", "消防文字", "255", "0", "0", "Continuous", "30"));
            bool clicked = false;
            EventHandler click = (sender, e) =>
            {
                if (Application.OpenForms.Count > 1)
                {
                    Application.OpenForms[1].Close();
                }
                else if (!clicked)
                {
                    clicked = true;
                    Form form = Application.OpenForms[0];
                    form.Controls.OfType<TextBox>().Single().Text = count;
                    form.Controls.OfType<Button>().Single().PerformClick();
                }
            };
            Application.Idle += click;
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetIn(new StringReader(point + "\n"));
            Console.SetOut(writer);
            try
            {
                Program.Run("ReportCcx");
            }
            finally
            {
                Application.Idle -= click;
                Console.SetIn(input);
                Console.SetOut(output);
            }
            printed = writer.ToString();
            return Program.Tables(db);
        }
    }
}
