// Stand-in for AutoCAD's drawing database, in memory: objects, ids, tables, dictionaries and nested transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public struct ObjectId
    {
        public static readonly ObjectId Null;
        private readonly DBObject target;

        internal ObjectId(DBObject target)
        {
            this.target = target;
        }

        /// <summary>
        /// The mode is ignored and a Null id gives null here; AutoCAD throws on a null id.
        /// </summary>
        public DBObject GetObject(OpenMode mode)
        {
            return target;
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.target == b.target;
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return a.target != b.target;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && (ObjectId)obj == this;
        }

        public override int GetHashCode()
        {
            return target == null ? 0 : target.GetHashCode();
        }
    }

    public class DBObject
    {
        /// <summary>Takes the object out of its owner; set by the owner when the object is added.</summary>
        internal Action Erase = delegate { };

        public ObjectId ObjectId
        {
            get { return new ObjectId(this); }
        }

        /// <summary>
        /// Empty in this stub; in AutoCAD these switch an open object between read and write
        /// access.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void DowngradeOpen()
        {
        }
    }

    /// <summary>An object that owns a list of others: a symbol table, or a block such as model space.</summary>
    public class OwnerObject : DBObject, IEnumerable<ObjectId>
    {
        protected readonly List<DBObject> Items = new List<DBObject>();

        protected ObjectId Append(DBObject item)
        {
            Items.Add(item);
            item.Erase = () => Items.Remove(item);
            return item.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return Items.Select(item => item.ObjectId).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class SymbolTable : OwnerObject
    {
        /// <summary>
        /// Names match case-sensitively here and an absent name throws InvalidOperationException;
        /// AutoCAD matches symbol names regardless of case.
        /// </summary>
        public ObjectId this[string name]
        {
            get { return Items.Cast<SymbolTableRecord>().Last(record => record.Name == name).ObjectId; }
        }

        public bool Has(string name)
        {
            return Items.Cast<SymbolTableRecord>().Any(record => record.Name == name);
        }

        /// <summary>
        /// A name already in the table is appended again here, while AutoCAD throws on a duplicate
        /// record name.
        /// </summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            return Append(record);
        }
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LinetypeTable : SymbolTable
    {
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; }
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; }
    }

    public class BlockTableRecord : OwnerObject
    {
        public ObjectId AppendEntity(Entity entity)
        {
            return Append(entity);
        }
    }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, DBObject> entries = new Dictionary<string, DBObject>();

        public bool Contains(string key)
        {
            return entries.ContainsKey(key);
        }

        public ObjectId GetAt(string key)
        {
            return entries[key].ObjectId;
        }

        public ObjectId SetAt(string key, DBObject value)
        {
            entries[key] = value;
            value.Erase = () => entries.Remove(key);
            return value.ObjectId;
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
            : this()
        {
            TypeCode = typeCode;
            Value = value;
        }

        public int TypeCode { get; private set; }
        public object Value { get; private set; }
    }

    public class ResultBuffer
    {
        private readonly TypedValue[] values;

        public ResultBuffer(params TypedValue[] values)
        {
            this.values = values;
        }

        public TypedValue[] AsArray()
        {
            return (TypedValue[])values.Clone();
        }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public class Database
    {
        private readonly LayerTable layers = new LayerTable();
        private readonly LinetypeTable linetypes = new LinetypeTable();
        private readonly DBDictionary namedObjects = new DBDictionary();
        private readonly BlockTableRecord modelSpace = new BlockTableRecord();

        public Database()
        {
            TransactionManager = new TransactionManager();
            // Only layer 0 and Continuous are made here; a new AutoCAD drawing also holds the
            // ByBlock and ByLayer linetypes.
            layers.Add(new LayerTableRecord { Name = "0" });
            linetypes.Add(new LinetypeTableRecord { Name = "Continuous" });
        }

        public TransactionManager TransactionManager { get; private set; }
        /// <summary>
        /// Starts as the Null id here, while a new AutoCAD drawing has layer 0 current.
        /// </summary>
        public ObjectId Clayer { get; set; }

        public ObjectId LayerTableId
        {
            get { return layers.ObjectId; }
        }

        public ObjectId LinetypeTableId
        {
            get { return linetypes.ObjectId; }
        }

        public ObjectId NamedObjectsDictionaryId
        {
            get { return namedObjects.ObjectId; }
        }

        public ObjectId CurrentSpaceId
        {
            get { return modelSpace.ObjectId; }
        }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class TransactionManager
    {
        internal readonly List<Transaction> Open = new List<Transaction>();

        public Transaction StartTransaction()
        {
            Transaction transaction = new Transaction(this);
            Open.Add(transaction);
            return transaction;
        }

        /// <summary>The newest open transaction takes the object: it stays if that one commits, and goes if not.</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add)
            {
                Open[Open.Count - 1].Added.Add(obj);
            }
        }
    }

    public class Transaction : IDisposable
    {
        internal readonly List<DBObject> Added = new List<DBObject>();
        private readonly TransactionManager manager;
        private bool committed;

        internal Transaction(TransactionManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The mode goes unchecked, so an object opened ForRead can still be changed; AutoCAD
        /// throws on writing to a read-opened object.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.GetObject(mode);
        }

        /// <summary>An inner transaction hands its new objects to the one around it.</summary>
        public void Commit()
        {
            committed = true;
            int outer = manager.Open.IndexOf(this) - 1;
            if (outer >= 0)
            {
                manager.Open[outer].Added.AddRange(Added);
            }
        }

        /// <summary>Ends the transaction; without a commit, every object added under it is removed.</summary>
        public void Dispose()
        {
            if (!committed)
            {
                for (int i = Added.Count - 1; i >= 0; i--)
                {
                    Added[i].Erase();
                }
            }
            manager.Open.Remove(this);
        }
    }

    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211
    }

    public class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }
    }

    public enum CellAlignment
    {
        MiddleCenter
    }

    public class Cell
    {
        public double TextHeight { get; set; }
        public CellAlignment Alignment { get; set; }
        public string TextString { get; set; }
    }

    public class Row
    {
        public double Height { get; set; }
    }

    public class CellRange
    {
        public int TopRow { get; private set; }
        public int LeftColumn { get; private set; }
        public int BottomRow { get; private set; }
        public int RightColumn { get; private set; }

        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            return new CellRange { TopRow = topRow, LeftColumn = leftColumn, BottomRow = bottomRow, RightColumn = rightColumn };
        }

        public override string ToString()
        {
            return string.Format("({0},{1})-({2},{3})", TopRow, LeftColumn, BottomRow, RightColumn);
        }
    }

    public class Table : Entity
    {
        public readonly List<CellRange> MergedCells = new List<CellRange>();

        public Point3d Position { get; set; }
        public Cell[,] Cells { get; private set; }
        public Row[] Rows { get; private set; }
        public double ColumnWidth { get; private set; }

        public void SetSize(int rows, int columns)
        {
            Cells = new Cell[rows, columns];
            Rows = new Row[rows];
            for (int r = 0; r < rows; r++)
            {
                Rows[r] = new Row();
                for (int c = 0; c < columns; c++)
                {
                    Cells[r, c] = new Cell { TextString = "" };
                }
            }
        }

        public void SetRowHeight(double height)
        {
            foreach (Row row in Rows)
            {
                row.Height = height;
            }
        }

        public void SetColumnWidth(double width)
        {
            ColumnWidth = width;
        }

        public void MergeCells(CellRange range)
        {
            MergedCells.Add(range);
        }
    }
}
