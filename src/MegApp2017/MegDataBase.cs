using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace MegApp2017
{
    /// <summary>
    /// Database helper bound to the drawing that is current when it is constructed; ReportCAD builds a new one each
    /// time another drawing becomes current.
    /// </summary>
    public class MegDataBase
    {
        private readonly Database db = Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Adds a layer of that name and colour and returns its id; isCurrent also makes it the current layer.</summary>
        public ObjectId CreateLayer(string layerName, Color color, bool isCurrent)
        {
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)t.GetObject(db.LayerTableId, OpenMode.ForWrite);
                LayerTableRecord ltr = new LayerTableRecord();
                ltr.Name = layerName;
                ltr.Color = color;
                ObjectId id = lt.Add(ltr);
                db.TransactionManager.AddNewlyCreatedDBObject(ltr, true);
                if (isCurrent)
                {
                    db.Clayer = id;
                }
                t.Commit();
                return id;
            }
        }

        /// <summary>
        /// Adds the entity to model space in a transaction of its own; inside a caller's open transaction, the caller's
        /// commit or abort decides whether it stays.
        /// </summary>
        public ObjectId AppendEntity(Entity entity)
        {
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)t.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                ObjectId id = space.AppendEntity(entity);
                db.TransactionManager.AddNewlyCreatedDBObject(entity, true);
                t.Commit();
                return id;
            }
        }
    }
}
