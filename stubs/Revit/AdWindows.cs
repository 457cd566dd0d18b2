// Stand-in for Revit's ribbon library (AdWindows.dll, namespace Autodesk.Windows): only the types and members that
// src/ calls. The ribbon holds Revit's own tabs, "Modify" and "Add-Ins", from the start.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        internal const string AddInsTab = "Add-Ins";
        public static RibbonControl Ribbon { get; internal set; } = new RibbonControl();
    }

    public class RibbonControl
    {
        /// <summary>
        /// Only these two tabs exist here, while Revit's ribbon also holds tabs such as
        /// Architecture, View and Manage, so a search for any other built-in tab finds nothing.
        /// </summary>
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>
        {
            new RibbonTab { Id = "Modify" },
            new RibbonTab { Id = ComponentManager.AddInsTab },
        };
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public bool IsVisible { get; set; } = true;
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public class RibbonRowPanel : RibbonItem
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonRowBreak : RibbonItem { }

    public class RibbonButton : RibbonItem
    {
        internal string AssemblyPath, ClassName;
        public ImageSource LargeImage { get; set; }
    }

    public class RibbonPropertyChangedEventArgs : EventArgs { }

    public class RibbonCombo : RibbonList
    {
        private object current;
        public List<object> Items { get; } = new List<object>();
        public event EventHandler<RibbonPropertyChangedEventArgs> CurrentChanged;

        public object Current
        {
            get => current;
            set
            {
                if (value != current)
                {
                    current = value;
                    CurrentChanged?.Invoke(this, new RibbonPropertyChangedEventArgs());
                }
            }
        }
    }

    public class RibbonList : RibbonItem { }
    public class RibbonMenuItem : RibbonItem { }
}
