/*
 * Stand-in for the CAD program itself: the host that opens one drawing, loads a plug-in and runs its
 * commands. Run as `mono AutoCAD.exe <path to plug-in dll>`, then type one command a line. Besides the
 * plug-in's commands it knows VIEW x y height, LIST, CLOSE and QUIT. It has no renderer: LIST prints
 * the model space, and each window that opens is named on the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Application = System.Windows.Forms.Application;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

namespace Autodesk.AutoCAD
{
    public static class Host
    {
        private static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Form> namedForms = new HashSet<Form>();
        /* A space, tab or line end ends a command, as in the CAD program. */
        private static readonly char[] separators = { ' ', '\t', '\n' };

        public static IExtensionApplication Plugin { get; private set; }

        /* Opens a new drawing, loads the plug-in, calls Initialize and builds the ribbon. */
        public static void Load(string pluginPath)
        {
            Document document = new Document();
            Core.Application.DocumentManager.MdiActiveDocument = document;
            HostApplicationServices.WorkingDatabase = document.Database;

            Assembly plugin = Assembly.LoadFrom(pluginPath);
            foreach (MethodInfo method in plugin.GetTypes().SelectMany(type => type.GetMethods()))
            {
                CommandMethodAttribute attribute = method.GetCustomAttribute<CommandMethodAttribute>();
                if (attribute != null)
                    commands[attribute.GlobalName] = method;
            }
            Type application = plugin.GetTypes().First(type => typeof(IExtensionApplication).IsAssignableFrom(type));
            Plugin = (IExtensionApplication)Activator.CreateInstance(application);
            Plugin.Initialize();

            ComponentManager.Ribbon = new RibbonControl();
            ComponentManager.OnItemInitialized();
        }

        /* Runs one typed line, then what the commands sent with SendStringToExecute. */
        public static void Run(string line)
        {
            Execute(line.Split(separators, StringSplitOptions.RemoveEmptyEntries));
            Queue<string> pending = Core.Application.DocumentManager.MdiActiveDocument.Pending;
            while (pending.Count > 0)
            {
                // Each word of a sent string runs as its own command with no arguments. In the CAD
                // program a space acts as Enter, and the following words answer the running
                // command's prompts.
                foreach (string command in pending.Dequeue().Split(separators, StringSplitOptions.RemoveEmptyEntries))
                    Execute(new[] { command });
            }
            NameNewForms();
        }

        private static void NameNewForms()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(namedForms.Add).ToList())
                Console.WriteLine("窗口: " + form.Text);
        }

        private static void Execute(string[] words)
        {
            if (words.Length == 0)
                return;
            Document document = Core.Application.DocumentManager.MdiActiveDocument;
            MethodInfo method;
            switch (words[0].ToUpperInvariant())
            {
                case "VIEW":
                    Core.Application.SystemVariables["VIEWCTR"] = new Point3d(double.Parse(words[1]), double.Parse(words[2]), 0);
                    Core.Application.SystemVariables["VIEWSIZE"] = double.Parse(words[3]);
                    document.OnViewChanged();
                    break;
                case "LIST":
                    foreach (Entity entity in document.Database.ModelSpace.Entities.Where(entity => !entity.IsErased))
                        Console.WriteLine(Describe(entity));
                    break;
                case "CLOSE":
                    // Only BeginDocumentClose is raised here; the drawing stays open and active,
                    // whereas the CAD program's CLOSE closes it.
                    document.OnBeginDocumentClose();
                    break;
                default:
                    if (commands.TryGetValue(words[0], out method))
                        method.Invoke(method.DeclaringType.IsInstanceOfType(Plugin) ? Plugin : Activator.CreateInstance(method.DeclaringType), null);
                    else
                        Console.WriteLine("未知命令: " + words[0]);
                    break;
            }
        }

        private static string Describe(Entity entity)
        {
            string text = entity.GetType().Name + " 图层=" + entity.Layer;
            RasterImage image = entity as RasterImage;
            if (image == null)
                return text;
            CoordinateSystem3d orientation = image.Orientation;
            RasterImageDef imageDef = (RasterImageDef)image.ImageDefId.GetObject(OpenMode.ForRead);
            return text + string.Format(" 原点=({0:0.###}, {1:0.###}) 宽={2:0.###} 高={3:0.###} 文件={4}",
                orientation.Origin.X, orientation.Origin.Y, orientation.Xaxis.Length, orientation.Yaxis.Length, imageDef.SourceFileName);
        }

        /* Commands run on the UI thread, whose message loop keeps modeless windows live. */
        [STAThread]
        public static void Main(string[] args)
        {
            Control ui = new Control();
            IntPtr handle = ui.Handle;
            Load(args[0]);
            Console.WriteLine("已加载 " + args[0]);
            foreach (RibbonTab tab in ComponentManager.Ribbon.Tabs)
                Console.WriteLine("选项卡: " + tab.Title + " / " + string.Join(", ", tab.Panels.Select(panel => panel.Source.Title)));
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += (sender, e) => NameNewForms();
            timer.Start();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && !line.Trim().Equals("QUIT", StringComparison.OrdinalIgnoreCase))
                    ui.Invoke((Action)(() =>
                    {
                        try { Run(line); }
                        catch (System.Exception ex) { Console.WriteLine("命令出错: " + (ex.InnerException ?? ex).Message); }
                    }));
                ui.Invoke((Action)(() => { Plugin.Terminate(); Application.ExitThread(); }));
            }) { IsBackground = true }.Start();
            Application.Run();
        }
    }
}
