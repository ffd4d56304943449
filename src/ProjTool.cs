/*
 * Reads a projection file's whole text into one lower-cased string and declares a second set of
 * fields for paths and a byte buffer of related image files. Both structs hold only static fields,
 * so all callers share one process-wide copy. GetProjInfo must run before prjStr is read, or it
 * stays null.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Policy;
using System.Text;
using System.Windows.Threading;
using Runtime = Autodesk.AutoCAD.Runtime;

namespace GalraNex
{
    public static class ProjTool
    {
        public struct ProjInfo
        {
            public static string prjStr;
        }

        public static void GetProjInfo(string prjFilePath)
        {
            // Encoding.Default is the machine's ANSI code page, so non-ASCII text decodes
            // differently by system locale.
            using (StreamReader sr = new StreamReader(prjFilePath,Encoding.Default))
            {
                ProjInfo.prjStr = sr.ReadToEnd().ToLower();
            }
        }

        public struct ProjAssoFile
        {
            public static string imgFilePath;
            public static string projFilePath;
            public static string jpgFilePath;
            public static string tfwFilePath;
            public static string tifFilePath;
            public static byte[] jpgBuffer;
            public static string lrcFilePath;
        }
    }
}
