// Stand-in for AutoCAD's .NET API (application, documents, editor, commands): a document wraps a
// Database, the editor writes to standard output and its selection takes all of model space.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Linq;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Database Database { get; }
        public Editor Editor { get; }

        public Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Windows.Window MainWindow { get; } = new Windows.Window();

        /// <summary>
        /// The owner handle is ignored here and the window is shown on its own; AutoCAD shows it
        /// modal to that owner.
        /// </summary>
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window) => window.ShowDialog();
    }
}

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        /// <summary>
        /// Always IntPtr.Zero here, where AutoCAD gives the handle of its main window.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Error }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] _ids;
        internal SelectionSet(ObjectId[] ids) { _ids = ids; }
        public ObjectId[] GetObjectIds() => _ids;
    }

    public class PromptSelectionResult
    {
        public PromptStatus Status { get; internal set; }
        public SelectionSet Value { get; internal set; }
    }

    public class Editor
    {
        private readonly ApplicationServices.Document _document;
        internal Editor(ApplicationServices.Document document) { _document = document; }

        /// <summary>
        /// Writes to standard output here; AutoCAD writes to its command line.
        /// </summary>
        public void WriteMessage(string message) => Console.Write(message);

        // Answers as a user who types ALL: every entity in model space.
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            WriteMessage(options.MessageForAdding);
            using (Transaction tr = _document.Database.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tr.GetObject(_document.Database.BlockTableId, OpenMode.ForRead);
                ObjectId[] ids = ((BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead)).ToArray();
                return new PromptSelectionResult { Status = ids.Length > 0 ? PromptStatus.OK : PromptStatus.Error, Value = new SelectionSet(ids) };
            }
        }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName { get; }
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
    }

    public class RXClass
    {
        public string DxfName { get; }
        internal RXClass(string dxfName) { DxfName = dxfName; }
    }
}

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    // Only the namespace is imported; a namespace needs a type to exist in an assembly.
    public class Brep
    {
    }
}
