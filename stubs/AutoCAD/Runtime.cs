/* Stand-in for the CAD program's runtime types (Autodesk.AutoCAD.Runtime, Autodesk.AutoCAD.EditorInput). */
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /* What the host calls when it loads (Initialize) and unloads (Terminate) a plug-in. */
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /* Marks a method the host runs when the user types GlobalName. */
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    /* The command line of a drawing; the plug-in imports its namespace and uses none of it. */
    public sealed class Editor
    {
    }
}
