/*
 * Registers a command that opens the FrmRow form as a modeless dialog. When AutoCAD loads the
 * extension, it hooks document-manager events so the static handles in BaseClass follow the
 * current drawing. Initialize runs StartInI, which subscribes four handlers once, guarded by
 * BaseClass.m_doc being null. Only DocumentBecameCurrent does work. It re-reads the working
 * database and editor, makes a new MegDataBase, then calls RemoveEvents1 and AddEvents1, which
 * each refresh the same three fields again.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using MegApp2017;
using System;
using System.Runtime.InteropServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace ReportCAD
{
    public class Command : IExtensionApplication
    {


        #region 自动载入事件

        [DllImport("User32.dll")]
        public static extern IntPtr SetFocus(IntPtr hwnd);

        #region 自动载入
        //启动Report报表

        [CommandMethod("ReportCcx")]
        public void ReportCcx()
        {
            FrmRow newfrm = new FrmRow();
            // The form is shown modeless, so the user can keep working in the drawing while it is
            // open.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(newfrm);
        }

        public void Initialize()
        {
            StartInI();
        }
        //退出事件；
        public void Terminate()
        {

        }

        public void StartInI()
        {
            try
            {
                // The null check stops repeated calls from subscribing the handlers again, which
                // would run each handler more than once per event.
                if (BaseClass.m_doc == null)
                {
                    BaseClass.m_doc = Application.DocumentManager.MdiActiveDocument;
                    Application.DocumentManager.DocumentBecameCurrent += new DocumentCollectionEventHandler(DocumentManager_DocumentBecameCurrent);//文档被激活
                    Application.DocumentManager.DocumentToBeDeactivated += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDeactivated);//文档即将停用
                    Application.DocumentManager.DocumentCreateStarted += new DocumentCollectionEventHandler(DocumentManager_DocumentCreateStarted);//文档开始创建
                    Application.DocumentManager.DocumentCreated += new DocumentCollectionEventHandler(DocumentManager_DocumentCreated);//文档创建
                }
            }
            catch
            {

            }
        }

        private void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {

        }

        private void DocumentManager_DocumentCreateStarted(object sender, DocumentCollectionEventArgs e)
        {

        }

        private void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {

        }

        private void DocumentManager_DocumentBecameCurrent(object sender, DocumentCollectionEventArgs e)
        {
            try
            {

                // Replaces the handles captured when BaseClass was first loaded, which would
                // otherwise keep pointing at the previously active drawing.
                BaseClass.db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                BaseClass.megData = new MegApp2017.MegDataBase();
                BaseClass.ed = Application.DocumentManager.MdiActiveDocument.Editor;

                RemoveEvents1();
                AddEvents1();

            }
            catch
            {


            }
        }




        [CommandMethod("AddEvents1")]
        public void AddEvents1()
        {
            try
            {
                BaseClass.ed = Application.DocumentManager.MdiActiveDocument.Editor;
                BaseClass.db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                BaseClass.megData = new MegApp2017.MegDataBase();
            }
            catch
            {

            }
        }
        #endregion
        #region 删除响应CAD事件(IsCad_LX=1)
        //移除CAD事件

        [CommandMethod("RemoveEvents1")]
        public void RemoveEvents1()
        {
            try
            {
                BaseClass.ed = Application.DocumentManager.MdiActiveDocument.Editor;
                BaseClass.db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                BaseClass.megData = new MegApp2017.MegDataBase();

            }
            catch
            {

            }
        }
        #endregion





        #endregion

    }
}
