/*
 * Keeps shared AutoCAD handles for the active drawing in static fields and provides helpers that
 * store and read settings as an Xrecord inside a sub-dictionary of the drawing's named objects
 * dictionary. TUC reads the record kept under the key ZLSZ, walks it in fixed blocks of eight
 * values, and creates each listed layer that does not yet exist, using the color, linetype and
 * line weight from its block. Every helper locks the active document and moves keyboard focus to
 * its window before opening a transaction. Each catches all exceptions and returns false,
 * ObjectId.Null or an empty ResultBuffer instead of throwing. The static db and ed are captured
 * when the class is first used, and Command replaces them when another document becomes current.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace ReportCAD
{
    public static class BaseClass  //CAD
    {
		/// <summary>
		/// Set once by Command.StartInI, whose null check on this field keeps the document event
		/// handlers from being added twice.
		/// </summary>
		public static Document m_doc;
		public static ObjectId layerId;
		public static MegApp2017.MegDataBase megData = new MegApp2017.MegDataBase();
		public static MegApp2017.MegEditInput megEdit = new MegApp2017.MegEditInput();
		public static MegApp2017.MegTrans megTrans = new MegApp2017.MegTrans();
		public static Database db = Application.DocumentManager.MdiActiveDocument.Database;
		public static Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
		public static DocumentCollection docs = Application.DocumentManager;
		
		/// <summary>
		/// Win32 call that gives keyboard focus to a window handle; each helper passes the active
		/// document's window before working on the drawing.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern IntPtr SetFocus(IntPtr hwnd);
		/// <summary>
		/// Returns false when the settings dictionary is missing or any step throws. Layers created
		/// for earlier entries before a throw stay in the drawing, since each layer uses its own
		/// transactions.
		/// </summary>
		public static bool TUC()
        {
			try
			{ 
				// Locking the active document is required for database writes made outside a
				// command context, such as from a modeless dialog.
				using (Application.DocumentManager.MdiActiveDocument.LockDocument())
				{
					Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
					SetFocus(Application.DocumentManager.MdiActiveDocument.Window.Handle);
					layerId = new ObjectId();

					if (!is_HasNamedDictionary("ZLSZ"))
                    {
						return false;
					}
					ResultBuffer rb = GetXrecordinDictionary("ZLSZ");
					//取图层值
					TypedValue[] values = rb.AsArray();
					string strLayerName = "";
					int j = 0;
					// The record is read as 74 blocks of eight values: label, flag, layer name,
					// red, green, blue, linetype name and line weight. Entry i=2, for example,
					// uses values[16] to values[23]. A record too short for the indexes read
					// throws, and the outer catch turns that into false.
					for (int i = 0; i < 74; i++)
					{
						// Only blocks whose label equals this literal are processed; every other
						// block is skipped.
						if (string.Compare(values[i * 8].Value.ToString(), "消防文字") == 0)
						{
							j++;
							bool isDimJihao = false;
							// A flag of exactly 1 selects an index color for the new layer, any
							// other integer keeps the RGB color, and a non-integer throws.
							if (int.Parse(values[i * 8 + 1].Value.ToString()) == 1)
							{
								isDimJihao = true;
							}
							else
							{
								isDimJihao = false;
							}


							strLayerName = values[i * 8 + 2].Value.ToString(); //取图层名
							// Reset again for each entry, so a layer of an earlier entry does not stop
							// this entry's layer from being made.
							layerId = new ObjectId();

							using (Transaction t = db.TransactionManager.StartTransaction())
							{
								LayerTable lt = (LayerTable)t.GetObject(db.LayerTableId, OpenMode.ForRead);

								foreach (var item in lt)
								{
									LayerTableRecord ltr = (LayerTableRecord)t.GetObject(item, OpenMode.ForRead);
									if (ltr.Name == strLayerName)
									{
										layerId = item;
									}
								}
								t.Commit();
							}

							//建相应的图层
							if (layerId == ObjectId.Null)
							{
								//创建图层
								byte R = byte.Parse(values[i * 8 + 3].Value.ToString());
								byte G = byte.Parse(values[i * 8 + 4].Value.ToString());
								byte B = byte.Parse(values[i * 8 + 5].Value.ToString());
								// byte.Parse rejects components outside 0 to 255, so an
								// out-of-range color makes TUC return false.
								Color color1 = Color.FromRgb(R, G, B);
								if (!isDimJihao)
								{
									layerId = megData.CreateLayer(strLayerName, color1, false);
								}
								else
								{
									// With the flag set, the layer gets the index color that
									// color1 reports through ColorIndex instead of the RGB value.
									layerId = megData.CreateLayer(strLayerName, Color.FromColorIndex(ColorMethod.ByAci, color1.ColorIndex), false);
								}
								//设线性
								using (Transaction t = db.TransactionManager.StartTransaction())
								{
									// Reopens the layer returned by CreateLayer for write in a new
									// transaction to set its linetype and line weight.
									LayerTableRecord ltr = (LayerTableRecord)t.GetObject(layerId, OpenMode.ForWrite);
									LinetypeTable linetypeTable = (LinetypeTable)db.LinetypeTableId.GetObject(OpenMode.ForRead);
									string linetypeLayerName = values[i * 8 + 6].Value.ToString();
									// A linetype name that is not loaded in the drawing falls back
									// to Continuous, which every drawing has.
									if (linetypeTable.Has(linetypeLayerName))
									{
										ltr.LinetypeObjectId = linetypeTable[linetypeLayerName];
									}
									else
									{
										ltr.LinetypeObjectId = linetypeTable["Continuous"];
									}
									LinetypeTableRecord ltr1 = (LinetypeTableRecord)t.GetObject(ltr.LinetypeObjectId, OpenMode.ForRead);

									//设线宽
									double linewide = double.Parse(values[i * 8 + 7].Value.ToString());
									// The parsed number must equal a listed value exactly, in
									// hundredths of a millimetre. The values -1, -2 and -3 map to
									// ByLayer, ByBlock and the default. Any other value, such as
									// 0.3 or 7, matches no case and leaves the layer's line weight
									// unchanged.
									switch (linewide)
									{
										case -1:
											ltr.LineWeight = LineWeight.ByLayer;
											break;
										case -2:
											ltr.LineWeight = LineWeight.ByBlock;
											break;
										case -3:
											ltr.LineWeight = LineWeight.ByLineWeightDefault;
											break;
										case 0:
											ltr.LineWeight = LineWeight.LineWeight000;
											break;
										case 5:
											ltr.LineWeight = LineWeight.LineWeight005;
											break;
										case 9:
											ltr.LineWeight = LineWeight.LineWeight009;
											break;
										case 13:
											ltr.LineWeight = LineWeight.LineWeight013;
											break;
										case 15:
											ltr.LineWeight = LineWeight.LineWeight015;
											break;
										case 18:
											ltr.LineWeight = LineWeight.LineWeight018;
											break;
										case 20:
											ltr.LineWeight = LineWeight.LineWeight020;
											break;
										case 25:
											ltr.LineWeight = LineWeight.LineWeight025;
											break;
										case 30:
											ltr.LineWeight = LineWeight.LineWeight030;
											break;
										case 35:
											ltr.LineWeight = LineWeight.LineWeight035;
											break;
										case 40:
											ltr.LineWeight = LineWeight.LineWeight040;
											break;
										case 50:
											ltr.LineWeight = LineWeight.LineWeight050;
											break;
										case 53:
											ltr.LineWeight = LineWeight.LineWeight053;
											break;
										case 60:
											ltr.LineWeight = LineWeight.LineWeight060;
											break;
										case 70:
											ltr.LineWeight = LineWeight.LineWeight070;
											break;
										case 80:
											ltr.LineWeight = LineWeight.LineWeight080;
											break;
										case 90:
											ltr.LineWeight = LineWeight.LineWeight090;
											break;
										case 100:
											ltr.LineWeight = LineWeight.LineWeight100;
											break;
										case 106:
											ltr.LineWeight = LineWeight.LineWeight106;
											break;
										case 120:
											ltr.LineWeight = LineWeight.LineWeight120;
											break;
										case 140:
											ltr.LineWeight = LineWeight.LineWeight140;
											break;
										case 158:
											ltr.LineWeight = LineWeight.LineWeight158;
											break;
										case 200:
											ltr.LineWeight = LineWeight.LineWeight200;
											break;
										case 211:
											ltr.LineWeight = LineWeight.LineWeight211;
											break;
									}
									t.Commit();
								}

							}

						}
					}

					// True is returned even when no block matched the label and no layer was
					// created.
					return true;
				}
			}
			catch
			{
				return false;

			}
		}

		/// <summary>
		/// Reports whether the named objects dictionary has a top-level entry under searchKey. Any
		/// exception, including having no active document, yields false.
		/// </summary>
		public static bool is_HasNamedDictionary(string searchKey)
        {
			try
			{
				using (Application.DocumentManager.MdiActiveDocument.LockDocument())
				{
					SetFocus(Application.DocumentManager.MdiActiveDocument.Window.Handle);
					using (var trans = db.TransactionManager.StartTransaction())
					{
						try
						{
							var dict = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
							if (dict.Contains(searchKey))
							{
								return true;
							}
							else
							{
								return false;
							}
						}
						catch 
						{
							return false;
						}
					}
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the id of the entry under searchKey, first creating an empty DBDictionary there
		/// if none exists. The dictionary is upgraded to write only for the insert. An exception
		/// before SetAt returns ObjectId.Null, and the uncommitted transaction is discarded when
		/// disposed.
		/// </summary>
		public static ObjectId GetNamedDictionary(string searchKey)
        {
			try
			{
				using (Application.DocumentManager.MdiActiveDocument.LockDocument())
				{
					SetFocus(Application.DocumentManager.MdiActiveDocument.Window.Handle);
					ObjectId id = ObjectId.Null;
					using (var trans = db.TransactionManager.StartTransaction())
					{
						try
						{
							var dict = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
							if (!dict.Contains(searchKey))
							{
								DBDictionary acDBDict = new DBDictionary();
								dict.UpgradeOpen();
								id = dict.SetAt(searchKey, acDBDict);
								db.TransactionManager.AddNewlyCreatedDBObject(acDBDict, true);
								dict.DowngradeOpen();
								trans.Commit();
							}
							else
							{
								id = dict.GetAt(searchKey);
							}
							return id;
						}
						catch
						{
							return id;
						}
					}
				}
			}
			catch
			{
				return ObjectId.Null;
			}
		}

		/// <summary>
		/// Stores rb as an Xrecord under the fixed key bbbb inside the existing sub-dictionary
		/// named searchKey; SetAt with an existing key replaces that entry. When searchKey is
		/// absent nothing is written and ObjectId.Null is returned, so GetNamedDictionary must run
		/// first.
		/// </summary>
		public static ObjectId AddXrecordinDictionary(string searchKey, ResultBuffer rb)
		{
			try
			{
				using (Application.DocumentManager.MdiActiveDocument.LockDocument())
				{
					SetFocus(Application.DocumentManager.MdiActiveDocument.Window.Handle);
					ObjectId id = ObjectId.Null;
					using (var trans = db.TransactionManager.StartTransaction())
					{
						try
						{
							var dict = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
							if (dict.Contains(searchKey))
							{


								id = dict.GetAt(searchKey);
								DBDictionary codesDict = (DBDictionary)trans.GetObject(id, OpenMode.ForWrite);
								Xrecord xrec = new Xrecord();
								xrec.Data = rb;
								codesDict.SetAt("bbbb", xrec);
								db.TransactionManager.AddNewlyCreatedDBObject(xrec, true);
								trans.Commit();
							}
							// This is the sub-dictionary's id, not the Xrecord's.
							return id;
						}
						catch
						{
							return id;
						}
					}
				}
			}
			catch
			{
				return ObjectId.Null;
			}
		}

		/// <summary>
		/// Reads the Xrecord that AddXrecordinDictionary stored under bbbb. When searchKey or that
		/// entry is missing, or any step throws, it returns an empty ResultBuffer rather than null.
		/// </summary>
		public static ResultBuffer GetXrecordinDictionary(string searchKey)
		{
			try
			{
				using (Application.DocumentManager.MdiActiveDocument.LockDocument())
				{
					SetFocus(Application.DocumentManager.MdiActiveDocument.Window.Handle);
					ResultBuffer rb = new ResultBuffer();
					ObjectId id = ObjectId.Null;
					using (var trans = db.TransactionManager.StartTransaction())
					{
						try
						{
							var dict = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
							if (dict.Contains(searchKey))
							{
								id = dict.GetAt(searchKey);
								DBDictionary codesDict = (DBDictionary)trans.GetObject(id, OpenMode.ForWrite);
								ObjectId id1 = codesDict.GetAt("bbbb");
								Xrecord xr = (Xrecord)trans.GetObject(id1, OpenMode.ForRead);
								rb = xr.Data;
								trans.Commit();
							}
							return rb;
						}
						catch
						{
							return rb;
						}
					}
				}
			}
			catch
			{
				return new ResultBuffer();
			}
		}
	}
}
