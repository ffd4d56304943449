/*
 * Wires the plugin into AutoCAD. On load it waits for the ribbon, then adds a tab with buttons and
 * starts a background version check. Commands let the user pick a .prj projection file and an .lrp
 * image in either order. Both paths live in shared static fields on ProjTool.ProjAssoFile. Once
 * both are set, LoadLRP reads the current screen corners, has GdalTool cut a matching image,
 * attaches it on a dedicated layer through CadTool, and subscribes EventTool to the document's
 * view-change and close events so later view changes re-run ScreenReDraw. On unload the cache
 * folder beside the image is deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using System.Windows.Forms;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Windows;
using LocaSpace.Toolkit;
using System.Net.Sockets;

namespace GalraNex
{
    //必须从Autodesk.AutoCAD.Runtime.IExtensionApplication接口继承
    // ########### 做为插件加载时，该类为AutoCAD主线程类 ############
    public class CADMain : IExtensionApplication
    {
        
        /* 检查License是否有效 */
        private bool CheckLicence()
        {
            bool isOpen = false;
            bool isExpire = false;
            bool isCantPublish = false;
            int leftday = 0;
            // Decision table: a failed query gives false; not expired gives true; expired with
            // isCantPublish set gives false; expired otherwise gives true. isOpen and leftday are
            // filled but never consulted.
            bool flag = LSOTileFetcher.GetLicInfo(out isOpen, out isExpire, out isCantPublish, out leftday);

            if (flag)
            {
                if (!isExpire)
                    return true;    //正常
                else
                {
                    if (isCantPublish)
                        return false;
                    else
                        return true;
                }
            }
            else
            {
                return false;      //当作过期处理
            }
        }

        /* 初始化时实现与系统相关的用户设置 */
        public void Initialize()
        {
            // The ribbon may not exist yet when the plugin loads, so tab creation is deferred to
            // ItemInitialized, whose handler unsubscribes itself once the ribbon is available.
            ComponentManager.ItemInitialized += ComponentManager_ItemInitialized;
        }

        /* 检查版本更新 */
        private void CheckVersion()
        {
            // 1. 判断当前版本号
            string filename = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            // Rebuilds this assembly's path from its directory and file name and reads its file
            // version; with no version string the check ends silently.
            FileVersionInfo vi = FileVersionInfo.GetVersionInfo(filename);
            string nowVersion = vi.FileVersion;
            if (string.IsNullOrEmpty(nowVersion))
            {
                return;
            }

            // 2. 判断服务器版本号
            string updateXml = "http://update.example/viewer/Config/GalraNexUpdate.xml";
            // Reads the NowVersion value from a remote XML file; a null or empty result ends the
            // check without any message.
            var serVersion = XMLTool.GetXml(updateXml, "NowVersion");
            if (string.IsNullOrEmpty(serVersion))
            {
                return;
            }

            string[] nowVs = nowVersion.Split('.');
            string[] serVs = serVersion.Split('.');
            if (nowVs.Length == 4 && serVs.Length == 4)
            {
                bool isOlder = false;
                for (int i = 0; i < nowVs.Length; i++)
                {

                    if (int.Parse(nowVs[i]) < int.Parse(serVs[i]))
                    {
                        isOlder = true;
                        break;
                    }
                    else if (int.Parse(nowVs[i]) == int.Parse(serVs[i]))
                    {
                        continue;
                    }
                    else if (int.Parse(nowVs[i]) > int.Parse(serVs[i]))
                    {
                        break;
                    }
                }
                if (isOlder)
                {
                    /* 提示用户更新 */
                    string strInfo = "当前CAD插件有新版本，请打开图新地球公众版并关闭CAD软件后进行插件更新。";
                    // This call runs on the background task started in
                    // ComponentManager_ItemInitialized, so it does not hold up ribbon setup; the
                    // text asks the user to update the plugin with CAD closed.
                    MessageBox.Show(strInfo, "更新提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }
            }
        }

        private void ComponentManager_ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            // The event fires for many ribbon items; the first time Ribbon is non-null the handler
            // unsubscribes and does its one-time work, so the tab is added once per session.
            if (ComponentManager.Ribbon != null)
            {
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
                // The version check includes a network read and runs on a thread-pool task;
                // AddCusBtn below stays on the calling thread and does not wait for it.
                Task.Run(() =>
                {
                    /* 插件更新提示 */
                    CheckVersion();
                });

                /* 添加插件选项卡 */
                AddCusBtn();
            }
        }

        /* 添加插件选项卡按钮 */
        private void AddCusBtn()
        {
            // Builds one tab with a single panel holding the projection, image and contact buttons
            // from RibbonButtonInfos. An exception while adding buttons is swallowed, leaving
            // whichever buttons were already added.
            RibbonControl rc = ComponentManager.Ribbon;

            /* 添加选项卡 */
            RibbonTab rTab = RibbonTool.AddTab(rc, "图新地球插件", "GalraNex", true);

            /* 添加Panel */
            RibbonPanelSource insertPanel = RibbonTool.AddPanel(rTab, "插入影像");

            /* 添加Button到Panel */
            try
            {
                insertPanel.Items.Add(RibbonButtonInfos.PrjBtn);
                insertPanel.Items.Add(RibbonButtonInfos.ImageBtn);
                insertPanel.Items.Add(RibbonButtonInfos.ContactBtn);
            }
            catch (System.Exception)
            {
            }
        }

        /* 联系我们 */
        [CommandMethod("CONTACTUS")]
        public void ContactUs()
        {
            // Shown modeless, so the command returns immediately.
            ContactForm form = new ContactForm();
            form.Show();
        }

        /* 添加影像 */
        [CommandMethod("SELECTLRPFILE")]
        public void SelectLrpFile()
        {
            // Each file-selection command checks the licence first and shows LicenceForm instead
            // of the dialog when it fails.
            if (!CheckLicence())        // 判断license是否有效
            {
                ShowLicenceHint();
                return;
            }
            /* 打开文件（.lrp格式）*/
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Lrp文件|*.lrp";
            ofd.Title = "请选择Lrp文件";
            if (ofd.ShowDialog() != DialogResult.OK) return;     // 取消时保留原来选择的文件

            //保存文件路径
            ProjTool.ProjAssoFile.imgFilePath = ofd.FileName;
            if (string.IsNullOrEmpty(ProjTool.ProjAssoFile.imgFilePath))       // 文件为空
            {
                return;
            }

            // Loading needs both paths. If the projection is still missing the user is prompted,
            // and SelectPrjFile triggers LoadLRP once it is chosen.
            if (string.IsNullOrEmpty(ProjTool.ProjAssoFile.projFilePath))      // 投影文件为空
            {
                string strMsg = "请选择投影配置文件";
                MessageBox.Show(strMsg, "提示");
                return;
            }
            else    // 投影文件和影像文件均不为空
            {
                this.LoadLRP();
            }
        }

        // 显示许可证不可用的提示窗口
        private void ShowLicenceHint()
        {
            LicenceForm licenceForm = new LicenceForm();
            licenceForm.Show();
        }

        /* 选择投影文件 */
        [CommandMethod("SELECTPRJFILE")]
        public void SelectPrjFile()
        {
            if (!CheckLicence())        // 判断license是否有效
            {
                ShowLicenceHint();
                return;
            }
            /* 打开文件（.prj格式）*/
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Prj文件|*.prj";
            ofd.Title = "请选择Prj文件";
            if (ofd.ShowDialog() != DialogResult.OK) return;     // 取消时保留原来选择的文件

            // 保存文件路径
            ProjTool.ProjAssoFile.projFilePath = ofd.FileName;

            // 如果投影文件不为空
            if (!string.IsNullOrEmpty(ProjTool.ProjAssoFile.projFilePath))
            {
                // Parses the projection into ProjTool's shared state even when no image has been
                // picked yet, so choosing the projection first is supported.
                ProjTool.GetProjInfo(ProjTool.ProjAssoFile.projFilePath);   //读取投影信息

                if (string.IsNullOrEmpty(ProjTool.ProjAssoFile.imgFilePath))    // 图片文件为空
                {
                    return;
                }
                else
                {
                    LoadLRP();
                }
            }
        }

        /* CAD加载lrp */
        [CommandMethod("LoadLRP")]
        public void LoadLRP()
        {
            // Only null is rejected here. Empty strings, which BeginDocumentClose stores, pass on
            // to CreateJpgFromLRP, which returns false for an empty projection path.
            if (ProjTool.ProjAssoFile.imgFilePath == null || ProjTool.ProjAssoFile.projFilePath == null) return;    //Null判断

            // Refreshes ScreenTool.CadScreen with the current view corners; CreateJpgFromLRP reads
            // those values, so this call must come first.
            ScreenTool.GetCadScreenFourCoords();

            /* 调用GDAL从Lrp影像切片 */
            bool boolCreateJpgFromImage = GdalTool.CreateJpgFromLRP();

            // Layer creation, insertion and event subscription happen only when the image was
            // produced; each successful call subscribes the handlers again.
            if (boolCreateJpgFromImage)
            {
                /* 新增自定义图层 */
                if (CadTool.CreateLayer())
                {
                    /* 将jpg插入到CAD图层内 */
                    CadTool.AddImageAttach();

                    /* 视图改变事件响应 */
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    // From here on, each view change may queue ScreenReDraw, and closing the
                    // document resets the shared paths.
                    doc.ViewChanged += EventTool.ViewChanged;
                    doc.BeginDocumentClose += EventTool.BeginDocumentClose;
                }
            }
        }

        /* 视图拖拽或旋转，影像需要更新 */
        [CommandMethod("ScreenReDraw")]
        public void ScreenReDraw()
        {
            /*  调用GDAL从Lrp影像切片 */
            var boolCreateJpgFromImage = GdalTool.CreateJpgFromLRP();
            // Unlike LoadLRP, this does not refresh the screen corners itself; it relies on
            // EventTool.ViewChanged having just called GetCadScreenFourCoords.
            if (boolCreateJpgFromImage)
            {
                CadTool.AddImageAttach();
            }

            // Clearing the flag lets the next view change queue another redraw. It is reset even
            // when the cut failed, so one failure does not block later updates.
            EventTool.boolIsUpdate = false;
        }

        /* 清理临时文件 */
        public void Terminate()
        {
            // Nothing to clean when no image was chosen or the document-close handler emptied the
            // path.
            if (string.IsNullOrEmpty(ProjTool.ProjAssoFile.imgFilePath))
            {
                return;
            }
            string path = Path.GetDirectoryName(ProjTool.ProjAssoFile.imgFilePath) + "\\cache";
            DirectoryInfo direct = new DirectoryInfo(path);
            if (Directory.Exists(path))
            {
                // Removes the cache folder recursively, including every generated image in it.
                direct.Delete(true);
            }
        }
    }
}
