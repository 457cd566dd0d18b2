// Stand-in for Revit's user interface API (RevitAPIUI.dll): only the types and members that src/ calls. Its ribbon
// is built on the AdWindows stand-in (AdWindows.cs); dialogs print on the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        internal List<ElementId> Ids = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() => Ids.ToList();
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction) => Console.WriteLine(title + ": " + mainInstruction);
    }

    public class UIDocument
    {
        internal UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();

        // Revit's Save As dialog: the file name is asked on the console.
        public void SaveAs()
        {
            Console.Write("Save as: ");
            Document.PathName = Path.GetFullPath(Console.ReadLine());
            Document.Write();
        }
    }

    public class UIApplication
    {
        internal List<UIDocument> Documents = new List<UIDocument>();
        public UIDocument ActiveUIDocument { get; internal set; }

        internal UIDocument Activate(Document document)
        {
            Documents.Add(ActiveUIDocument = new UIDocument(document));
            return ActiveUIDocument;
        }

        public UIDocument OpenAndActivateDocument(string fileName) =>
            ActiveUIDocument = Documents.FirstOrDefault(d => d.Document.PathName == Path.GetFullPath(fileName))
                ?? Activate(Document.Read(fileName, this));
    }

    public class UIControlledApplication
    {
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
        public event EventHandler<IdlingEventArgs> Idling;

        internal void RaiseIdling(UIApplication application) => Idling?.Invoke(application, new IdlingEventArgs());

        /// <summary>
        /// A repeated tab name adds a second tab here, while Revit throws for a name already in
        /// use.
        /// </summary>
        public void CreateRibbonTab(string tabName) => ComponentManager.Ribbon.Tabs.Add(new RibbonTab { Id = tabName });

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(ComponentManager.AddInsTab, panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            Windows.RibbonPanel panel = new Windows.RibbonPanel
            {
                Source = new RibbonPanelSource { Id = "CustomCtrl_%" + tabName + "%" + panelName, Title = panelName }
            };
            // A tab that is not found throws InvalidOperationException from First, and a repeated
            // panel name is accepted; Revit rejects both.
            ComponentManager.Ribbon.Tabs.First(t => t.Id == tabName).Panels.Add(panel);
            return new RibbonPanel(panel);
        }
    }

    public class RibbonPanel
    {
        private readonly Windows.RibbonPanel panel;
        internal RibbonPanel(Windows.RibbonPanel ribbonPanel) { panel = ribbonPanel; }

        public bool Visible { get => panel.IsVisible; set => panel.IsVisible = value; }

        public void AddItem(RibbonItemData item) => panel.Source.Items.Add(item.Create());

        /// <summary>
        /// Nothing is returned here, while Revit returns the created items.
        /// </summary>
        public void AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
        {
            RibbonRowPanel row = new RibbonRowPanel();
            row.Items.AddRange(new[] { item1.Create(), new RibbonRowBreak(), item2.Create(), new RibbonRowBreak(), item3.Create() });
            panel.Source.Items.Add(row);
        }
    }

    public abstract class RibbonItemData
    {
        internal abstract RibbonItem Create();
    }

    public class PushButtonData : RibbonItemData
    {
        private readonly string text, assemblyName, className;

        /// <summary>
        /// The name is dropped, so two buttons in a panel may share one; Revit requires it to be
        /// unique within the panel.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            this.text = text;
            this.assemblyName = assemblyName;
            this.className = className;
        }

        public ImageSource LargeImage { get; set; }

        internal override RibbonItem Create() =>
            new RibbonButton { Text = text, LargeImage = LargeImage, AssemblyPath = assemblyName, ClassName = className };
    }

    public class ComboBoxData : RibbonItemData
    {
        private readonly string name;
        public ComboBoxData(string name) { this.name = name; }
        internal override RibbonItem Create() => new RibbonCombo { Text = name };
    }

    public class ComboBoxMemberData
    {
        public ComboBoxMemberData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; }
        public string GroupName { get; set; }
        public ImageSource Image { get; set; }
    }

    public class ComboBox { }
    public class PushButton { }
}
