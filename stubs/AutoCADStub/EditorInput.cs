// Stand-in for AutoCAD's editor, geometry and runtime types: the point prompt is answered on the console.
using System;
using System.Globalization;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel
    }

    public class PromptPointResult
    {
        public PromptPointResult(PromptStatus status, Point3d value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; private set; }
        public Point3d Value { get; private set; }
    }

    public class Editor
    {
        /// <summary>Reads "x,y" or "x,y,z"; anything else, or the end of input, cancels.</summary>
        public PromptPointResult GetPoint(string message)
        {
            Console.Write(message + ": ");
            string[] parts = (Console.In.ReadLine() ?? "").Split(',');
            double[] xyz = new double[3];
            // A malformed answer cancels at once here; AutoCAD's point prompt reports invalid
            // input and asks again.
            bool ok = parts.Length == 2 || parts.Length == 3;
            for (int i = 0; ok && i < parts.Length; i++)
            {
                ok = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i]);
            }
            return new PromptPointResult(ok ? PromptStatus.OK : PromptStatus.Cancel, new Point3d(xyz[0], xyz[1], xyz[2]));
        }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
        }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }
}
