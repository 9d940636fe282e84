// Stand-in for AutoCAD's own part: loads the ReportCAD plug-in the way AutoCAD does, stores the layer settings, runs
// typed commands and lists what was drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Forms = System.Windows.Forms;

namespace AutoCADStub
{
    public static class Program
    {
        private static readonly List<IExtensionApplication> Applications = new List<IExtensionApplication>();
        private static readonly Dictionary<string, MethodInfo> Commands = new Dictionary<string, MethodInfo>();
        private static Assembly plugin;

        [DllImport("__Internal")]
        private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

        /// <summary>Usage: AutoCADStub.exe [layer settings file], then one command a line on standard input.</summary>
        public static void Main(string[] args)
        {
            Load(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            if (args.Length > 0)
            {
                StoreSettings(File.ReadAllLines(args[0]));
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Run(line);
            }
            foreach (IExtensionApplication application in Applications)
            {
                application.Terminate();
            }
        }

        /// <summary>
        /// Loads ReportCAD.dll by a path whose last separator is a backslash, as AutoCAD hands it, calls Initialize of
        /// each IExtensionApplication in it and collects its commands.
        /// </summary>
        public static Assembly Load(string folder)
        {
            // Mono finds no ReportCAD.dll.config beside a path like this, so the SetFocus stand-in is mapped here.
            mono_dllmap_insert(IntPtr.Zero, "i:user32.dll", null, folder + "/libuser32.so", null);
            plugin = Assembly.LoadFrom(folder + @"\ReportCAD.dll");
            foreach (Type type in plugin.GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type))
                {
                    IExtensionApplication application = (IExtensionApplication)Activator.CreateInstance(type);
                    application.Initialize();
                    Applications.Add(application);
                }
                foreach (MethodInfo method in type.GetMethods())
                {
                    foreach (CommandMethodAttribute command in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                    {
                        Commands[command.GlobalName.ToUpperInvariant()] = method;
                    }
                }
            }
            return plugin;
        }

        /// <summary>Stores the layer settings, one value a line, as the "ZLSZ" record of the current drawing.</summary>
        public static void StoreSettings(string[] values)
        {
            Type baseClass = plugin.GetType("ReportCAD.BaseClass");
            baseClass.GetMethod("GetNamedDictionary").Invoke(null, new object[] { "ZLSZ" });
            ResultBuffer buffer = new ResultBuffer(values.Select(value => new TypedValue(1, value)).ToArray());
            baseClass.GetMethod("AddXrecordinDictionary").Invoke(null, new object[] { "ZLSZ", buffer });
        }

        /// <summary>
        /// Runs one command line: a plug-in command, NEW or ZOOM. While a modeless form is open the message loop runs;
        /// then the strings the plug-in sent to the command line are run.
        /// </summary>
        public static void Run(string line)
        {
            string name = line.Trim().Split(' ')[0].ToUpperInvariant();
            MethodInfo method;
            if (name == "NEW")
            {
                Application.DocumentManager.Add();
            }
            else if (name == "ZOOM")
            {
                ListTables();
            }
            else if (Commands.TryGetValue(name, out method))
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            else if (name != "")
            {
                Console.WriteLine("未知命令 \"{0}\"。", name);
            }
            if (Forms.Application.OpenForms.Count > 0)
            {
                Forms.Application.Run(new Forms.ApplicationContext(Forms.Application.OpenForms[0]));
            }
            while (Document.Pending.Count > 0)
            {
                Run(Document.Pending.Dequeue());
            }
        }

        /// <summary>The tables in the model space of the drawing.</summary>
        public static Table[] Tables(Database db)
        {
            return ((BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead)).Select(id => (Table)id.GetObject(OpenMode.ForRead)).ToArray();
        }

        /// <summary>The cell texts of one row of the table.</summary>
        public static string[] Row(Table table, int row)
        {
            return Enumerable.Range(0, table.Cells.GetLength(1)).Select(column => table.Cells[row, column].TextString).ToArray();
        }

        private static void ListTables()
        {
            Table[] tables = Tables(Application.DocumentManager.MdiActiveDocument.Database);
            for (int i = 0; i < tables.Length; i++)
            {
                Table table = tables[i];
                LayerTableRecord layer = (LayerTableRecord)table.LayerId.GetObject(OpenMode.ForRead);
                Console.WriteLine("Table {0}: layer {1}, at {2}, {3} x {4}, merged {5}", i + 1, layer == null ? "" : layer.Name,
                    table.Position, table.Cells.GetLength(0), table.Cells.GetLength(1), string.Join(" ", table.MergedCells));
                for (int r = 0; r < table.Cells.GetLength(0); r++)
                {
                    Console.WriteLine("  | " + string.Join(" | ", Row(table, r)) + " |");
                }
            }
            Console.WriteLine("{0} table(s) in the drawing.", tables.Length);
        }
    }
}
