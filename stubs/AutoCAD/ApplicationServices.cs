/* Stand-in for the CAD program's application services (Autodesk.AutoCAD.ApplicationServices): the open drawing and the system variables. */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);

    public class DocumentBeginCloseEventArgs : EventArgs
    {
    }

    public class Document
    {
        /* What SendStringToExecute sent; the host runs it once the current command ends. */
        internal readonly Queue<string> Pending = new Queue<string>();

        public Database Database { get; } = new Database();

        public event EventHandler ViewChanged;
        public event DocumentBeginCloseEventHandler BeginDocumentClose;

        /// <summary>
        /// The three flags are ignored here; in the CAD program they choose activation, wrap-up of
        /// an inactive document and echo of the command.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Pending.Enqueue(command);
        }

        internal void OnViewChanged() { ViewChanged?.Invoke(this, EventArgs.Empty); }

        internal void OnBeginDocumentClose() { BeginDocumentClose?.Invoke(this, new DocumentBeginCloseEventArgs()); }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }
        public Document CurrentDocument { get { return MdiActiveDocument; } }
    }

    /* The application object; the plug-in only names it. */
    public static class Application
    {
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        internal static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "VIEWCTR", new Point3d(0, 0, 0) },
            { "VIEWSIZE", 600.0 },
            { "SCREENSIZE", new Point2d(800, 600) },
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>
        /// Only the three variables above exist here, and an unknown name throws
        /// KeyNotFoundException, where the CAD program throws its own exception type.
        /// </summary>
        public static object GetSystemVariable(string name)
        {
            return SystemVariables[name];
        }
    }
}
