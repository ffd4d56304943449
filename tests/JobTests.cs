/*
 * Drives the plug-in end to end through the Host class. Each JobTests case loads the plug-in into
 * a new drawing and makes a temporary folder holding a small georeferenced raster. It then types
 * commands with Host.Run and checks the console output, the LIST of model-space entities, the cut
 * image file and the static state of ProjTool, CadTool and LayerTool. Parallel runs are off
 * because that static state, the console and the active document are shared by every case. After
 * each case, CloseAll closes every open window and drops the test proxy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using GalraNex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalraNex.Tests
{
    /* Each test opens a new drawing in the CAD host's stand-in and drives the plug-in as a user would. */
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Colours in row order: index i goes to column i % 3 and row i / 3, so Red, Lime and Blue
        /// form the top row, and Yellow, Cyan and Magenta the bottom row.
        /// </summary>
        private static readonly Color[] pixels = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Cyan, Color.Magenta };
        /// <summary>
        /// A new folder for each test instance; Dispose deletes it together with whatever the
        /// plug-in cached there.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "galranex-" + Guid.NewGuid().ToString("N"));

        public JobTests()
        {
            // Host.Load makes a new document the active one, so each case starts with an empty
            // model space, and it runs the plug-in's Initialize again.
            Host.Load(typeof(CADMain).Assembly.Location);
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            CloseAll();
            Directory.Delete(folder, true);
        }

        internal static void CloseAll()
        {
            // Later web requests go out directly instead of to a loopback server left running by
            // ServeThroughProxy.
            WebRequest.DefaultWebProxy = null;
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Invoke(new Action(form.Close));
        }

        private static string Run(string line)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Host.Run does not catch command errors, so an error reaches the test after the
            // console has been restored.
            try { Host.Run(line); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /* A 3 x 2 raster of 10 units a pixel over [0,30] x [0,20], with the .prj that SELECTPRJFILE would pick. */
        private string MakeRaster(bool withWorldFile = true)
        {
            string lrp = Path.Combine(folder, "map.lrp");
            using (Bitmap raster = new Bitmap(3, 2))
            {
                for (int i = 0; i < pixels.Length; i++)
                    raster.SetPixel(i % 3, i / 3, pixels[i]);
                // The raster is saved as PNG under the .lrp name; FetchImage reads any format that
                // System.Drawing opens.
                raster.Save(lrp, ImageFormat.Png);
            }
            if (withWorldFile)
                File.WriteAllLines(lrp + "w", new[] { "10", "0", "0", "-10", "5", "15" });
            File.WriteAllText(Path.Combine(folder, "map.prj"), "PROJCS[\"Local\"]");
            /* SELECTPRJFILE and SELECTLRPFILE set these behind the licence */
            ProjTool.ProjAssoFile.imgFilePath = lrp;
            ProjTool.ProjAssoFile.projFilePath = Path.Combine(folder, "map.prj");
            return lrp;
        }

        private static string[] Images()
        {
            // LIST prints one line for each model-space entity that is not erased, so the line
            // count is the entity count.
            return Run("LIST").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /* Serves body to every request on loopback, as the update server does through a proxy; counts the requests. */
        internal static int served;
        internal static void ServeThroughProxy(byte[] body)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream);
                        // Reads and drops the request up to its blank line; the path is ignored,
                        // so every URL gets the same body.
                        while (reader.ReadLine() != "") { }
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                        Interlocked.Increment(ref served);
                    }
                }
            }) { IsBackground = true }.Start();
            // Port 0 let the system pick a free port. With this proxy set, every WebRequest that
            // uses the default proxy reaches this server, whatever host its URL names.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        }

        internal static Form WaitForForm(string title, int milliseconds)
        {
            for (int waited = 0; waited < milliseconds; waited += 100, Thread.Sleep(100))
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
                if (form != null)
                    return form;
            }
            return null;
        }

        [Fact]
        public void PluginStartAddsTabAndPanel()
        {
            // Single holds because each Load builds a new ribbon, so tabs from earlier loads don't
            // accumulate.
            RibbonTab tab = ComponentManager.Ribbon.Tabs.Single();
            Assert.Equal("图新地球插件", tab.Title);
            Assert.Equal("插入影像", tab.Panels.Single().Source.Title);
        }

        [Fact]
        public void ContactUsShowsQRCodeOnlyWhenServed()
        {
            Run("CONTACTUS");
            // With no server set up, the picture box holds no image.
            Assert.Null(Application.OpenForms.OfType<ContactForm>().Single().Controls.OfType<PictureBox>().Single().Image);

            using (MemoryStream png = new MemoryStream())
            {
                new Bitmap(2, 2).Save(png, ImageFormat.Png);
                // Once a 2 x 2 PNG is served, a newly constructed form shows that picture, so the
                // image is fetched each time a form is built.
                ServeThroughProxy(png.ToArray());
            }
            ContactForm form = new ContactForm();
            Assert.Equal(new Size(2, 2), form.Controls.OfType<PictureBox>().Single().Image.Size);
        }

        [Theory]
        [InlineData("SELECTPRJFILE")]
        [InlineData("SELECTLRPFILE")]
        public void SelectCommandsStopAtRefusedLicence(string command)
        {
            // Cleared first so the asserts below show that the refused licence stopped the command
            // before it set either path.
            ProjTool.ProjAssoFile.imgFilePath = null;
            ProjTool.ProjAssoFile.projFilePath = null;
            // The only output is the licence window's title, which Host.Run prints for each window
            // that newly opens.
            Assert.Equal("窗口: 许可提示", Run(command).Trim());
            Assert.Null(ProjTool.ProjAssoFile.imgFilePath);
            Assert.Null(ProjTool.ProjAssoFile.projFilePath);
        }

        [Fact]
        public void RibbonClickRunsButtonCommand()
        {
            // Execute only queues the string; the empty Run then drains the queue and names the
            // window that opened.
            new RibbonCommandHandler().Execute(new RibbonButton { CommandParameter = "CONTACTUS " });
            Assert.Contains("窗口: 联系我们", Run(""));
        }

        [Fact]
        public void LoadImageCutsViewAndAttachesItOnPluginLayerAtBottom()
        {
            MakeRaster();
            // The expected width of 26.667 is VIEWSIZE 20 times the 800 / 600 screen ratio,
            // centred on x 20.
            Run("VIEW 20 10 20");      // 800 x 600 pixels: x in [6.67,33.33], y in [0,20]
            Run("LoadLRP");

            string[] images = Images();
            Assert.Single(images);
            // The origin is the lower-left corner of the view; width and height are the lengths of
            // the image's two axes.
            Assert.StartsWith("RasterImage 图层=图新CAD插件 原点=(6.667, 0) 宽=26.667 高=20 文件=", images[0]);
            string cache = ProjTool.ProjAssoFile.jpgFilePath;
            Assert.EndsWith("cache\\map.tif", images[0]);
            using (Bitmap cut = new Bitmap(new MemoryStream(File.ReadAllBytes(cache))))
            {
                // 800 x 600 pixels over 26.667 x 20 units gives 1/30 unit a pixel, one cut pixel
                // for each screen pixel.
                Assert.Equal(new Size(800, 600), cut.Size);
                // Pixel centre x = 6.667 + 50.5 / 30 = 8.35 gives floor((8.35 - 5) / 10 + 0.5) =
                // column 0. y = 20 - 100.5 / 30 = 16.65 gives floor((16.65 - 15) / -10 + 0.5) =
                // row 0.
                Assert.Equal(Color.Red.ToArgb(), cut.GetPixel(50, 100).ToArgb());       // x 8.3, y 16.7
                Assert.Equal(Color.Magenta.ToArgb(), cut.GetPixel(650, 500).ToArgb());  // x 28.3, y 3.3
                Assert.Equal(Color.Lime.ToArgb(), cut.GetPixel(300, 200).ToArgb());     // x 16.7, y 13.3
                // Centre x = 6.667 + 799.5 / 30 = 33.32 maps to column 3, past the raster's last
                // column 2, so the pixel is transparent.
                Assert.Equal(0, cut.GetPixel(799, 300).A);                              // x 33.3: beside the raster
            }

            Database db = HostApplicationServices.WorkingDatabase;
            // AppendEntity takes the layer from the current layer, and the image is on the
            // plug-in's layer. Yet layer 0 is current again, so the command switched layers and
            // then switched back.
            Assert.Equal("0", ((LayerTableRecord)db.Clayer.GetObject(OpenMode.ForRead)).Name);
            // The plug-in's layer now exists, so adding it again reports LayerNameExist; the empty
            // name fails the symbol-name check.
            Assert.Equal(LayerTool.AddLayerStatus.LayerNameExist, LayerTool.AddLayer(db, "图新CAD插件").status);
            Assert.Equal(LayerTool.AddLayerStatus.IllegalLayerName, LayerTool.AddLayer(db, "").status);
        }

        [Fact]
        public void LoadImageAttachesNothingWhenTheCutFails()
        {
            // Without map.lrpw, FetchImage returns false.
            MakeRaster(withWorldFile: false);
            Run("LoadLRP");
            Assert.Empty(Images());
        }

        [Fact]
        public void FollowViewReplacesImageOnlyWhenViewMoves()
        {
            MakeRaster();
            Run("VIEW 20 10 20");
            Run("LoadLRP");
            Run("VIEW 40 10 20");
            // The origin moved with the centre, from 6.667 to 26.667, and Single shows the old
            // image was replaced rather than joined by a second one.
            Assert.Contains("原点=(26.667, 0)", Images().Single());
            ObjectId image = CadTool.objId;

            // The same view again keeps the same image id, so nothing is cut or replaced while the
            // view stays put.
            Run("VIEW 40 10 20");
            Assert.Equal(image, CadTool.objId);
            Assert.Single(Images());
        }

        [Fact]
        public void CloseClearsPathsAndUnloadDeletesCache()
        {
            string lrp = MakeRaster();
            Run("LoadLRP");
            string cache = Path.Combine(folder, "cache");
            Assert.True(Directory.Exists(cache));

            // Terminate deletes the cache folder, while the image stays in the drawing.
            Host.Plugin.Terminate();
            Assert.False(Directory.Exists(cache));

            // CLOSE only raises BeginDocumentClose; the plug-in answers by setting both paths and
            // CadTool.atName to empty strings, not null.
            Run("CLOSE");
            Assert.Equal("", ProjTool.ProjAssoFile.imgFilePath);
            Assert.Equal("", ProjTool.ProjAssoFile.projFilePath);
            Assert.Equal("", CadTool.atName);

            /* after the close, a view change or a LoadLRP cuts and attaches nothing */
            Run("VIEW 50 10 20");
            Run("LoadLRP");
            Assert.Single(Images());
        }

        [Fact]
        public void ClearImageErasesDefinitionEntityAndDictionary()
        {
            MakeRaster();
            Run("LoadLRP");
            Database db = HostApplicationServices.WorkingDatabase;

            // ClearFileReference erases the image, and objId keeps the erased id, so IsErased is
            // true.
            CadTool.ClearFileReference();
            Assert.Equal("", CadTool.atName);
            Assert.Empty(Images());
            Assert.True(CadTool.objId.IsErased);

            // EmptyFileReference, called on the database, leaves no live image dictionary, so
            // GetImageDictionary returns Null.
            db.EmptyFileReference();
            Assert.True(RasterImageDef.GetImageDictionary(db).IsNull);
        }

        [Fact]
        public void LogAppendsLineBesideDll()
        {
            GdalTool.Log("test", "INFO", "日志内容");
            // The file sits under the dll's folder in logs, then the log name, then the day as
            // yyyyMMdd, and is named by the hour; it is read back in the system's default
            // encoding.
            string log = Path.Combine(Path.GetDirectoryName(typeof(CADMain).Assembly.Location), "logs", "test",
                DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HH") + ".txt");
            Assert.EndsWith(" >>> INFO >>> 日志内容", File.ReadAllLines(log, Encoding.Default).Last());
        }
    }

    /* The version check runs when the plug-in starts; each case loads it once, with the update server already up. */
    public class VersionCheckTests : IDisposable
    {
        public void Dispose()
        {
            JobTests.CloseAll();
        }

        [Theory]
        [InlineData("1.0.1.0", true)]
        [InlineData("1.0.0.0", false)]
        [InlineData("0.9.9.9", false)]
        public void VersionCheckPromptsOnlyForNewerVersion(string serverVersion, bool prompted)
        {
            // The server is up before Load because the check runs as the plug-in starts; the reply
            // is XML carrying NowVersion.
            JobTests.ServeThroughProxy(Encoding.UTF8.GetBytes("<GalraNexUpdate><NowVersion>" + serverVersion + "</NowVersion></GalraNexUpdate>"));
            int before = JobTests.served;
            Host.Load(typeof(CADMain).Assembly.Location);
            // Waits up to 10 seconds for the plug-in's request to reach the server.
            for (int waited = 0; JobTests.served == before && waited < 10000; waited += 100)
                Thread.Sleep(100);
            Assert.Equal(prompted, JobTests.WaitForForm("更新提示", prompted ? 10000 : 1000) != null);
        }
    }
}
