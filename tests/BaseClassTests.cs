/*
 * Drives ReportCAD's BaseClass through the stub host in a fresh drawing per check. The checks
 * cover four things: the "ZLSZ" settings record round trip, TUC returning false on a missing or
 * cut record, the layer TUC builds from one fire-text settings group, and whether BaseClass's
 * static db and ed follow a new drawing. FireTextLayer stores one group, runs TUC twice and looks
 * up the layer by name.
 */
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCADStub;
using Xunit;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace ReportCAD.Tests
{
    public class BaseClassTests
    {
        /// <summary>Runs TUC twice in a new drawing with one fire-text group; returns the one layer "消防" made.</summary>
        private static LayerTableRecord FireTextLayer(string flag, string red, string green, string blue, string linetype, string lineweight)
        {
            Database db = Host.New();
            Program.StoreSettings(Host.Settings("消防文字", flag, "消防", red, green, blue, linetype, lineweight));
            // TUC runs a second time so that Single below fails if the repeat adds another "消防"
            // layer, which this stub's layer table would accept.
            Assert.True((bool)Host.Call("TUC"));
            Assert.True((bool)Host.Call("TUC"));
            return ((LayerTable)db.LayerTableId.GetObject(OpenMode.ForRead)).Select(id => (LayerTableRecord)id.GetObject(OpenMode.ForRead))
                .Single(layer => layer.Name == "消防");
        }

        [Fact]
        public void Settings_record_is_created_stored_and_read_back()
        {
            Host.New();
            Assert.False((bool)Host.Call("is_HasNamedDictionary", "ZLSZ"));
            // Before the record exists, reading it gives an empty buffer rather than null or an
            // exception.
            Assert.Empty(((ResultBuffer)Host.Call("GetXrecordinDictionary", "ZLSZ")).AsArray());
            Assert.NotEqual(ObjectId.Null, (ObjectId)Host.Call("GetNamedDictionary", "ZLSZ"));
            Assert.True((bool)Host.Call("is_HasNamedDictionary", "ZLSZ"));
            Host.Call("AddXrecordinDictionary", "ZLSZ", new ResultBuffer(new TypedValue(1, "a"), new TypedValue(1, "b")));
            Assert.Equal(new object[] { "a", "b" }, ((ResultBuffer)Host.Call("GetXrecordinDictionary", "ZLSZ")).AsArray().Select(value => value.Value));
        }

        [Fact]
        public void Tuc_is_false_without_a_whole_settings_record()
        {
            Host.New();
            Assert.False((bool)Host.Call("TUC"));
            // Keeping only the first 73 * 8 values still makes TUC return false, so a cut record
            // is refused as well as a missing one.
            Program.StoreSettings(Host.Settings("消防文字", "0", "消防", "10", "20", "30", "Continuous", "30").Take(73 * 8).ToArray());
            Assert.False((bool)Host.Call("TUC"));
        }

        [Fact]
        public void Tuc_makes_the_fire_text_layer_once()
        {
            // Flag "0" keeps the RGB colour as given; "DASHED" is not in a new drawing, which
            // holds only Continuous, and the layer falls back to Continuous.
            LayerTableRecord layer = FireTextLayer("0", "10", "20", "30", "DASHED", "30");
            Assert.Equal(ColorMethod.ByColor, layer.Color.ColorMethod);
            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { layer.Color.Red, layer.Color.Green, layer.Color.Blue });
            Assert.Equal("Continuous", ((LinetypeTableRecord)layer.LinetypeObjectId.GetObject(OpenMode.ForRead)).Name);
            Assert.Equal(LineWeight.LineWeight030, layer.LineWeight);

            // Flag "1" turns the RGB colour into an ACI colour, the nearest palette entry to
            // 200,30,40, and "-1" gives ByLayer.
            layer = FireTextLayer("1", "200", "30", "40", "Continuous", "-1");
            Assert.Equal(ColorMethod.ByAci, layer.Color.ColorMethod);
            Assert.Equal(Color.FromRgb(200, 30, 40).ColorIndex, layer.Color.ColorIndex);
            Assert.Equal(LineWeight.ByLayer, layer.LineWeight);
        }

        [Fact]
        public void A_new_drawing_becomes_the_plugin_drawing()
        {
            Database db = Host.New();
            System.Type baseClass = Host.Plugin.GetType("ReportCAD.BaseClass");
            // Host.New's drawing and the active editor must be the very objects in BaseClass's
            // static fields, so the plug-in rebinds them when a drawing becomes current.
            Assert.Same(db, baseClass.GetField("db").GetValue(null));
            Assert.Same(AcadApplication.DocumentManager.MdiActiveDocument.Editor, baseClass.GetField("ed").GetValue(null));
        }
    }
}
