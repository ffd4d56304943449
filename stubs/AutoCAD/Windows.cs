/*
 * Stand-in for the CAD program's ribbon (Autodesk.Windows): only what the plug-in uses, nothing drawn.
 * Images and orientation are plain objects, so that the stand-in needs no WPF and loads under Mono.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; internal set; }

        /// <summary>
        /// Raised once, with a null sender and no item, after the host builds the ribbon. The CAD
        /// program raises it for each ribbon item as that item is initialized.
        /// </summary>
        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;

        internal static void OnItemInitialized() { ItemInitialized?.Invoke(null, new RibbonItemEventArgs()); }
    }

    public class RibbonItemEventArgs : EventArgs
    {
    }

    public enum RibbonItemSize { Standard = 0, Large = 1 }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonButton> Items { get; } = new List<RibbonButton>();
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public string Command { get; set; }
        public object ExpandedContent { get; set; }
    }

    public class RibbonButton
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public object Orientation { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
        public object ToolTip { get; set; }
        /* A click calls CommandHandler.Execute with the button. */
        public ICommand CommandHandler { get; set; }
        public object CommandParameter { get; set; }

        public event EventHandler MouseEntered;
        public event EventHandler MouseLeft;
    }
}
