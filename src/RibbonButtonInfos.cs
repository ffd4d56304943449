/*
 * Builds the add-in's three ribbon buttons, each tied to a command name and an icon in an Images
 * folder beside the loaded assembly. Every get creates a new button and overwrites the backing
 * field, so reading a property twice gives two separate buttons. The projection and image buttons
 * get tooltips; the contact button has none.
 */
using System.Reflection;
using System.Windows.Controls;

namespace GalraNex
{
    public static class RibbonButtonInfos
    {
        private static RibbonButtonEX prjBtn;
        public static RibbonButtonEX PrjBtn
        {
            get
            {
                prjBtn = new RibbonButtonEX("配置投影", Autodesk.Windows.RibbonItemSize.Large,
                    Orientation.Vertical, "SELECTPRJFILE");
                // Location is the full path of the assembly file, and its directory keeps icons
                // found wherever the add-in is installed, e.g. a DLL in D:\Addin gives
                // D:\Addin\Images\local.png.
                string assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                prjBtn.SetImg( assemblyPath + "\\Images\\local.png");
                // The tooltip's Command repeats the button's command string, and ExpandedContent
                // holds the longer help text shown when the tooltip expands.
                Autodesk.Windows.RibbonToolTip prjTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "投影",
                    Content = "配置投影",
                    Command = "SELECTPRJFILE",
                    ExpandedContent = "使用 SELECTPRJFILE 命令，可以选择配置好的prj文件作为投影参考。"
                };
                prjBtn.ToolTip = prjTip;
                return prjBtn;
            }
        }

        private static RibbonButtonEX imageBtn;
        public static RibbonButtonEX ImageBtn
        {
            get
            {
                imageBtn = new RibbonButtonEX("选择影像", Autodesk.Windows.RibbonItemSize.Large,
                    Orientation.Vertical, "SELECTLRPFILE");
                string assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                imageBtn.SetImg(assemblyPath + "\\Images\\image.png");
                Autodesk.Windows.RibbonToolTip imageTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "影像",
                    Content = "选择影像文件",
                    Command = "SELECTLRPFILE",
                    ExpandedContent = "使用 SELECTLRPFILE 命令，可以选择图新地球独有的lrp影像文件作为参考底图。"
                };
                imageBtn.ToolTip = imageTip;
                return imageBtn;
            }
        }

        private static RibbonButtonEX contactBtn;
        public static RibbonButtonEX ContactBtn
        {
            get
            {
                contactBtn = new RibbonButtonEX("联系我们", Autodesk.Windows.RibbonItemSize.Large,
                    Orientation.Vertical, "CONTACTUS");
                string assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                contactBtn.SetImg(assemblyPath + "\\Images\\us.png");
                return contactBtn;
            }
        }
    }
}
