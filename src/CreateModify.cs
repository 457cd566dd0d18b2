/*
 * A Revit external application that puts a hidden "Planejados" panel on the built-in Modify tab
 * and shows it only while the selection is made up entirely of cabinet components. At startup it
 * builds a panel with an "Aplicar" button and two combo boxes on its own tab, and it hooks Idling,
 * ApplicationInitialized and a ChangeSelection event. Once Revit has initialized, the panel is
 * moved from that tab to the Modify tab and the tab is removed. Each selection change sets the
 * combos from the selected elements' parameters and disables the button, and any later combo
 * change enables it again. A small WMI helper that reads one adapter's IP and MAC, and an enum,
 * sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using System.ComponentModel;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Management;
using RibbonPanel = Autodesk.Windows.RibbonPanel;
using RibbonItem = Autodesk.Windows.RibbonItem;
using RibbonButton = Autodesk.Windows.RibbonButton;
using RibbonTab = Autodesk.Windows.RibbonTab;

namespace Planejados
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    public class CreateModify : IExternalApplication
    {
        private UIControlledApplication _cachedUiCtrApp;
        /// <summary>
        /// Stays null until the first Idling event has fired, and is then passed to LoadOrCreate on
        /// selection changes.
        /// </summary>
        private UIApplication uiApplication;
        public Result OnStartup(UIControlledApplication application)
        {
            _cachedUiCtrApp = application;
            try
            {

                // Subscribed only to capture the UIApplication, which OnStartup does not receive;
                // OnIdling unsubscribes itself on its first call.
                _cachedUiCtrApp.Idling += OnIdling;
                CreateModifyPanel(application);
                // At this point ModifyPanel is still the empty panel from its field initializer;
                // OnApplicationInitialized replaces it with the real panel.
                ModifyPanel.IsVisible = false;

            }
            catch (Exception ex)
            {
                TaskDialog.Show("Ribbon Sample", ex.ToString());
                return Result.Failed;
            }
            return Result.Succeeded;

        }

        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                _cachedUiCtrApp.Idling -= OnIdling;
                application.ControlledApplication.ApplicationInitialized -= OnApplicationInitialized;
                // Throws if CreateModifyPanel failed before creating selecao_alterada, and in that
                // case the catch reports Failed.
                selecao_alterada.SelectionChanged -= Selecao_alterada_SelectionChanged;
            }
            catch
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Path of the assembly that contains type Ribbon, used both as the button's assembly path
        /// and to derive the icon folder.
        /// </summary>
        public static string AddInPath = typeof(Ribbon).Assembly.Location;
        static string ButtonIconsFolder = Path.GetDirectoryName(AddInPath); //this is option, it depends on how you want to handle icons

        private string ApiTabName = "Modificarr";
        private string ApiPanelName = "Planejados";

        public RibbonPanel ModifyPanel = new RibbonPanel();

        private void CreateModifyPanel(UIControlledApplication application)
        {
            application.CreateRibbonTab(ApiTabName);
            Autodesk.Revit.UI.RibbonPanel planejado = application.CreateRibbonPanel(ApiTabName, ApiPanelName);
            // Hidden from creation, so the panel never shows on its own tab before it is moved.
            planejado.Visible = false;

            PushButtonData aplicar = new PushButtonData(
                "Aplicar",
                "Aplicar",
                AddInPath,
                "Planejados.Aplicar");

            ComboBoxData puxadores = new ComboBoxData("Puxadores");

            ComboBoxData portas = new ComboBoxData("Portas");

            // Stacking puts the three controls in one row panel; later lookups read that row by
            // fixed positions (0 for the button, 2 for the handle combo, 4 for the door combo).
            planejado.AddStackedItems(
            aplicar, puxadores, portas);

            selecao_alterada = new ChangeSelection(application);
            selecao_alterada.SelectionChanged += Selecao_alterada_SelectionChanged;
            application.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;
        }

        static RibbonTab adWinSysTab = null;
        static RibbonPanel adWinSysPanel = null;
        /// <summary>
        /// Runs after Revit has built its ribbon, so both the Modify tab and the API-created tab
        /// can be found in ComponentManager.Ribbon.
        /// </summary>
        private void OnApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            RibbonControl ribbon = Autodesk.Windows.ComponentManager.Ribbon;
            adWinSysTab = null;
            adWinSysPanel = null;

            RibbonTab apiTab = null;
            RibbonPanel apiPanel = null;

            ICollection<RibbonItem> itemsColl = new Collection<RibbonItem>();

            foreach (RibbonTab tab in ribbon.Tabs)
            {
                if (tab.Id == "Modify") // gets .UI added to add-in panel
                {
                    adWinSysTab = tab;
                    RibbonPanel panel1 = new RibbonPanel();

                    RibbonPanelSource panelSource1 = new RibbonPanelSource();
                    panelSource1.Name = "Planejados";
                    panelSource1.Id = "Planejados";
                    panelSource1.Title = "Planejados";

                    panel1.Source = panelSource1;
                    panel1.IsVisible = false;
                    adWinSysPanel = panel1;
                    adWinSysPanel.IsVisible = false;
                }

                else
                if (tab.Id == ApiTabName)  // gets .UI added to add-in panel
                {
                    apiTab = tab;
                    foreach (RibbonPanel panel in tab.Panels)
                    {
                        // The API panel is matched by the id pattern the code expects for panels
                        // created through the Revit API, e.g. "CustomCtrl_%Modificarr%Planejados".
                        if (panel.Source.Id == "CustomCtrl_%" + ApiTabName + "%" + ApiPanelName)
                        {
                            apiPanel = panel;
                            foreach (RibbonItem ribItem in panel.Source.Items)
                            {
                                itemsColl.Add(ribItem);
                            }
                            apiPanel.IsVisible = false;
                        }
                    }
                }
            }

            // The panel is moved only when both tabs and the API panel were found; itemsColl is
            // always non-null here, so that test never fails.
            if (adWinSysTab != null && adWinSysPanel != null && apiTab != null && apiPanel != null && itemsColl != null)
            {
                adWinSysTab.Panels.Add(apiPanel);

                foreach (RibbonItem ribitem in itemsColl)
                {
                    adWinSysPanel.Source.Items.Add(ribitem);
                }

                // Removing the panel and then the tab leaves the panel reachable only from the
                // Modify tab.
                apiTab.Panels.Remove(apiPanel);
                ribbon.Tabs.Remove(apiTab);
            }

            RibbonCombo comboPortas = null;
            RibbonCombo comboPuxadores = null;

            // If the row or either combo is not at the expected position, the cast or index fails
            // and the empty catch leaves the combo variables null.
            try
            {
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    if (tab.Id == "Modify") // gets .UI added to add-in panel
                    {
                        foreach (RibbonPanel panel in tab.Panels)
                        {
                            if (panel.Source.Title == "Planejados")
                            {
                                RibbonRowPanel row1 = (RibbonRowPanel)panel.Source.Items[0];

                                comboPortas = (RibbonCombo)row1.Items[4];
                                comboPuxadores = (RibbonCombo)row1.Items[2];

                            }
                        }
                    }
                }
            }
            catch
            {
            }

            if (apiPanel  != null)
            {
                // From here on ModifyPanel is the moved panel, so setting its IsVisible shows or
                // hides the controls on the Modify tab.
                ModifyPanel = apiPanel;
                ModifyPanel.IsVisible = false;
            }

            comboPortas.CurrentChanged += ComboBoxChanged;
            comboPuxadores.CurrentChanged += ComboBoxChanged;
        }

        /// <summary>
        /// Replaced on every non-empty selection before the category check, so it may hold elements
        /// for which the panel stays hidden.
        /// </summary>
        public static ICollection<Element> SelectedElements;

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            _cachedUiCtrApp.Idling -= OnIdling;
            uiApplication = sender as UIApplication;
        }
        ChangeSelection selecao_alterada;
        private void Selecao_alterada_SelectionChanged(object sender, EventArgs e)
        {
            // Hidden first, so every early return or swallowed exception below leaves the panel
            // hidden.
            ModifyPanel.IsVisible = false;

            if (selecao_alterada.Selection == null)
            {
                ModifyPanel.IsVisible = false;
                return;
            }

            if (selecao_alterada.Selection.Count == 0)
            {
                ModifyPanel.IsVisible = false;
            }

            else
            if (selecao_alterada.Selection.Count >= 1)
            {
                try
                {
                    ICollection<Category> categories = new Collection<Category>();
                    ICollection<Element> elements = new Collection<Element>();

                    foreach (Element element in selecao_alterada.Selection)
                    {
                        elements.Add(element);
                        categories.Add(element.Category);
                    }

                    SelectedElements = elements;

                    // Elements whose door-type parameter has no value are left out; if
                    // LookupParameter finds no such parameter, the exception goes to the outer
                    // catch.
                    var byDoorType = elements
                    .Where(x => x.LookupParameter("Tipo de porta").HasValue)
                    .GroupBy(g => g.LookupParameter("Tipo de porta").AsValueString()).ToList();

                    var byHandleType = elements
                    .GroupBy(x => x.LookupParameter("Tipo de puxador").AsValueString()).ToList();

                    var byPlaceHandle = elements
                    .GroupBy(x => x.LookupParameter("Colocar puxador").AsInteger()).ToList();

                    // Only the group whose category name is "Componentes de gabinete" is kept, so
                    // the list holds zero or one group.
                    var cabinetGroups = categories.GroupBy(x => x.Name).Where(x => x.Key == "Componentes de gabinete").ToList();

                // Shown only when every selected element is a cabinet component, e.g. 3 selected
                // with 2 cabinet components gives 2 ≠ 3 and hides the panel.
                if (cabinetGroups.Count() >= 1 && cabinetGroups.ElementAt(0).Count() == elements.Count())
                    {
                        RibbonControl ribbon = Autodesk.Windows.ComponentManager.Ribbon;
                        RibbonButton button = null;
                        RibbonCombo comboPortas = null;
                        RibbonCombo comboPuxadores = null;

                        LoadOrCreate loadOrCreate = new LoadOrCreate();

                    // Uses the UIApplication captured by OnIdling together with the add-in folder.
                    loadOrCreate.ExecuteCommand(uiApplication, ButtonIconsFolder);

                    // Looks up the controls again by the same fixed row positions that
                    // OnApplicationInitialized uses; a failure leaves them null.
                    try
                    {
                        foreach (RibbonTab tab in ribbon.Tabs)
                        {
                            if (tab.Id == "Modify") // gets .UI added to add-in panel
                            {
                                foreach (RibbonPanel panel in tab.Panels)
                                {
                                    if (panel.Source.Title == "Planejados")
                                    {
                                        RibbonRowPanel row1 = (RibbonRowPanel)panel.Source.Items[0];

                                        button = (RibbonButton)row1.Items[0];
                                        comboPortas = (RibbonCombo)row1.Items[4];
                                        comboPuxadores = (RibbonCombo)row1.Items[2];

                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                        ModifyPanel.IsVisible = true;

                        // The first group covers the whole selection only when every element has
                        // the same door-type value, e.g. 4 elements all with one value give one
                        // group of 4.
                        if (byDoorType.Count > 0 && byDoorType[0].Count() == categories.Count())
                        {
                            // The key is split on ':'; the first part is matched against the
                            // item's group name and the last part against its text, each by
                            // Contains. A key without ':' yields one part that is used for both.
                            var v = byDoorType[0].Key.Split(':');

                            foreach (ComboBoxMemberData item in comboPortas.Items)
                            {
                                if (v.Last().Contains(item.Text) && v.First().Contains(item.GroupName))
                                {
                                    comboPortas.Current = item;
                                }
                            }
                        }

                        // Same single-value test for the handle type, without the HasValue filter
                        // used for doors.
                        if (byHandleType[0].Count() == categories.Count())
                        {
                            var v = byHandleType[0].Key.Split(':');

                            foreach (ComboBoxMemberData item in comboPuxadores.Items)
                            {
                                if (v.Last().Contains(item.Text) && v.First().Contains(item.GroupName))
                                {
                                    comboPuxadores.Current = item;
                                }
                            }
                        }

                        // When every element has "Colocar puxador" equal to 0, "Nenhum" is
                        // selected, overriding any handle chosen just above.
                        if (byPlaceHandle[0].Count() == categories.Count() && byPlaceHandle[0].Key == 0)
                        {
                            foreach (ComboBoxMemberData item in comboPuxadores.Items)
                            {
                                if (item.Text == "Nenhum")
                                {
                                    comboPuxadores.Current = item;
                                }
                            }
                        }



                        // Done after the combo assignments, so the button ends up disabled
                        // whatever those assignments triggered; only a later combo change enables
                        // it.
                        button.IsEnabled = false;
                    }
                    
                    else
                    {
                        ModifyPanel.IsVisible = false;

                    }

                }
                catch
                {
                    return;
                }
            }
            return;
        }
        /// <summary>
        /// Bound to both combos' CurrentChanged, so any change of door or handle enables "Aplicar"
        /// again, found at row position 0.
        /// </summary>
        private void ComboBoxChanged(object sender, RibbonPropertyChangedEventArgs args)
        {
            RibbonControl ribbon = Autodesk.Windows.ComponentManager.Ribbon;

            try
            {
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    if (tab.Id == "Modify") // gets .UI added to add-in panel
                    {
                        foreach (RibbonPanel panel in tab.Panels)
                        {
                            if (panel.Source.Title == "Planejados")
                            {
                                RibbonRowPanel row1 = (RibbonRowPanel)panel.Source.Items[0];

                                RibbonButton button = (RibbonButton)row1.Items[0];

                                button.IsEnabled = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                return;
            }
            return;
        }
    }

    public class NetworkAdapter
    {
        private string _MAC;
        private string _IP;

        public string Mac { get { return _MAC; } }
        public string IP { get { return _IP; } }

        /// <summary>
        /// Queries WMI for IP-enabled adapter configurations; each adapter overwrites the fields,
        /// so the last one returned wins, and with none both stay null.
        /// </summary>
        public NetworkAdapter()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'"))
            using (ManagementObjectCollection moc = searcher.Get())
            foreach (ManagementObject mo in moc)
            {
                string[] ip = (string[])mo["IPAddress"];
                string mac = mo["MacAddress"].ToString();

                // Keeps only the first address listed for that adapter.
                _IP = ip[0];
                _MAC = mac;
            }
        }
    }

    public enum BasedType
    {
        Point,
        Line,
    }
}
