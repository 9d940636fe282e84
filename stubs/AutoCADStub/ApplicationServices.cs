// Stand-in for AutoCAD's application and document services, in memory, so that ReportCAD runs without AutoCAD.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager
        {
            get { return Core.Application.DocumentManager; }
        }

        /// <summary>Shows the form and returns; the host runs the message loop while it is open.</summary>
        public static void ShowModelessDialog(Form form)
        {
            form.Show();
        }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
    }

    public class DocumentCollection
    {
        public event DocumentCollectionEventHandler DocumentCreateStarted;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;

        internal DocumentCollection()
        {
            MdiActiveDocument = new Document();
            HostApplicationServices.WorkingDatabase = MdiActiveDocument.Database;
        }

        public Document MdiActiveDocument { get; private set; }

        /// <summary>Opens a new, empty drawing that becomes current, raising the events in AutoCAD's order.</summary>
        public Document Add()
        {
            Raise(DocumentCreateStarted);
            Document document = new Document();
            Raise(DocumentToBeDeactivated);
            MdiActiveDocument = document;
            HostApplicationServices.WorkingDatabase = document.Database;
            Raise(DocumentCreated);
            Raise(DocumentBecameCurrent);
            return document;
        }

        private void Raise(DocumentCollectionEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new DocumentCollectionEventArgs());
            }
        }
    }

    public class Document
    {
        /// <summary>The strings sent by SendStringToExecute, for the host's command line.</summary>
        internal static readonly Queue<string> Pending = new Queue<string>();

        public Document()
        {
            Database = new Database();
            Editor = new Editor();
            Window = new Window();
        }

        public Database Database { get; private set; }
        public Editor Editor { get; private set; }
        public Window Window { get; private set; }

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Pending.Enqueue(command);
        }
    }

    /// <summary>A drawing held by one caller at a time; with one thread here, there is nothing to wait for.</summary>
    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Window
    {
        public IntPtr Handle
        {
            get { return IntPtr.Zero; }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static readonly DocumentCollection DocumentManager = new DocumentCollection();
    }
}
