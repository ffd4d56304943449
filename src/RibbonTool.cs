/*
 * Extension methods build an AutoCAD ribbon: AddTab adds a titled, identified tab to a ribbon
 * control, and AddPanel puts a panel on that tab.
 */
using Autodesk.Windows;

namespace GalraNex
{
    public static class RibbonTool
    {
        public static RibbonTab AddTab(this RibbonControl ribbonCtrl, string title,string ID,bool isActive) 
        {
            RibbonTab ribbonT = new RibbonTab();
            ribbonT.Title = title;
            ribbonT.Id = ID;
            ribbonCtrl.Tabs.Add(ribbonT);
            ribbonT.IsActive = isActive;
            return ribbonT;
        }
        public static RibbonPanelSource AddPanel(this RibbonTab tab, string title)
        {
            RibbonPanelSource rps = new RibbonPanelSource();
            rps.Title = title;
            RibbonPanel rp = new RibbonPanel();
            rp.Source = rps;
            tab.Panels.Add(rp);
            // Callers get the panel's source, where ribbon items are added.
            return rps;
        }
    }
}
