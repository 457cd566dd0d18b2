// Stand-in for Revit itself: what Revit does when it starts an add-in from its .addin manifest and when the user works
// in it. Used by both the start program (stubs/RevitHost) and the tests.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RibbonPanel = Autodesk.Windows.RibbonPanel;

[assembly: InternalsVisibleTo("Planejados.Tests")]

namespace RevitStandIn
{
    public class Host
    {
        public UIApplication Application { get; } = new UIApplication();
        private readonly UIControlledApplication controlled = new UIControlledApplication();
        private IExternalApplication addIn;

        // Loads the application named by the manifest, calls OnStartup, then raises ApplicationInitialized.
        public Result Start(string addinFile)
        {
            ComponentManager.Ribbon = new RibbonControl();
            XElement manifest = XDocument.Load(addinFile).Root.Element("AddIn");
            string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addinFile)), manifest.Element("Assembly").Value);
            addIn = (IExternalApplication)Assembly.LoadFrom(assembly).CreateInstance(manifest.Element("FullClassName").Value);
            Result result = addIn.OnStartup(controlled);
            controlled.ControlledApplication.Initialize();
            return result;
        }

        // Opens the project file, or a new unsaved project where there is none.
        public void Open(string path)
        {
            if (path == null)
            {
                Application.Activate(new Document { Application = Application });
            }
            else
            {
                Application.OpenAndActivateDocument(path);
            }
        }

        /// <summary>
        /// Revit raises Idling by itself, over and over while it waits for the user; here it is
        /// raised once per call, so selection changes reach ChangeSelection only when this runs.
        /// </summary>
        public void Idle() => controlled.RaiseIdling(Application);

        public void Select(params int[] ids) => Application.ActiveUIDocument.Selection.Ids = ids.Select(i => new ElementId(i)).ToList();

        public void Save()
        {
            if (Application.ActiveUIDocument.Document.PathName == "")
            {
                Application.ActiveUIDocument.SaveAs();
            }
            else
            {
                Application.ActiveUIDocument.Document.Write();
            }
        }

        // Picks item number (from 1) of a list on a visible panel.
        public void Pick(string list, int number)
        {
            RibbonCombo combo = Find<RibbonCombo>(list);
            combo.Current = combo.Items[number - 1];
        }

        // Clicks a button on a visible panel; a disabled or missing one does nothing and gives null.
        public Result? Click(string text)
        {
            RibbonButton button = Find<RibbonButton>(text);
            if (button == null || !button.IsEnabled)
            {
                return null;
            }
            IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyPath).CreateInstance(button.ClassName);
            string message = "";
            // Revit shows the message text in an error dialog when a command returns Failed with a
            // message set; this stub drops it, so only the returned Result is reported.
            return command.Execute(new ExternalCommandData(Application), ref message, new ElementSet());
        }

        public Result Shutdown() => addIn.OnShutdown(controlled);

        public T Find<T>(string text) where T : RibbonItem => ComponentManager.Ribbon.Tabs.SelectMany(t => t.Panels)
            .Where(p => p.IsVisible).SelectMany(Items).OfType<T>().FirstOrDefault(i => i.Text == text);

        private static IEnumerable<RibbonItem> Items(RibbonPanel panel) =>
            panel.Source.Items.SelectMany(i => i is RibbonRowPanel row ? row.Items : new List<RibbonItem> { i });

        // The active project and the ribbon as the user sees it.
        public string Describe()
        {
            StringBuilder text = new StringBuilder();
            string project = Application.ActiveUIDocument?.Document.PathName;
            text.AppendLine("Project: " + (project == null ? "none" : project == "" ? "new, unsaved" : project));
            foreach (RibbonTab tab in ComponentManager.Ribbon.Tabs)
            {
                text.AppendLine("Tab " + tab.Id);
                foreach (RibbonPanel panel in tab.Panels)
                {
                    text.AppendLine("  Panel " + panel.Source.Title + ": " + (panel.IsVisible ? "visible" : "hidden"));
                    foreach (RibbonItem item in Items(panel))
                    {
                        if (item is RibbonButton)
                        {
                            text.AppendLine("    Button " + item.Text + ": " + (item.IsEnabled ? "enabled" : "disabled"));
                        }
                        if (item is RibbonCombo combo)
                        {
                            text.AppendLine("    List " + combo.Text);
                            for (int n = 0; n < combo.Items.Count; n++)
                            {
                                ComboBoxMemberData member = (ComboBoxMemberData)combo.Items[n];
                                text.AppendLine("      " + (n + 1) + ". " + (member.GroupName == null ? "" : member.GroupName + ": ")
                                    + member.Text + (member == combo.Current ? "  <- current" : ""));
                            }
                        }
                    }
                }
            }
            return text.ToString();
        }
    }
}
