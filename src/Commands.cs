/*
 * Works with a ribbon panel titled "Planejados" on Revit's Modify tab, and with the generic model
 * family types and schedules of the active project. LoadOrCreate fills two combo boxes of that
 * panel with family types, one for handles and one for doors, and disables the panel's first
 * button. Aplicar reads the current entry of each combo and writes the chosen type ids into
 * parameters of the elements held in CreateModify.SelectedElements. Both find the controls by
 * position in the panel's first row (0 button, 2 handle combo, 4 door combo), and LoadOrCreate
 * must fill the combos before Aplicar has anything to read. CreateTables copies every schedule
 * from a planejados.rvt template next to the add-in assembly into the user's project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Windows;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB.Events;
using System.Windows.Media;
using System.Windows.Controls;
using Autodesk.Revit.DB.Electrical;
using System.Security.Policy;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using System.Reflection;
using ComboBox = Autodesk.Revit.UI.ComboBox;
using ComboBoxData = Autodesk.Revit.UI.ComboBoxData;
using ElementFilter = Autodesk.Revit.DB.ElementFilter;
using ElementId = Autodesk.Revit.DB.ElementId;
using Level = Autodesk.Revit.DB.Level;
using PushButtonData = Autodesk.Revit.UI.PushButtonData;
using PushButton = Autodesk.Revit.UI.PushButton;
using RibbonItem = Autodesk.Windows.RibbonItem;
using RibbonPanel = Autodesk.Windows.RibbonPanel;
using RibbonTab = Autodesk.Windows.RibbonTab;
using RibbonControl = Autodesk.Windows.RibbonControl;
using RibbonMenuItem = Autodesk.Windows.RibbonMenuItem;
using RibbonList = Autodesk.Windows.RibbonList;
using RibbonButton = Autodesk.Windows.RibbonButton;
using RibbonCombo = Autodesk.Windows.RibbonCombo;
using Line = Autodesk.Revit.DB.Line;
using Environment = System.Environment;

namespace Planejados
{
    public class LoadOrCreate
    {
        public void ExecuteCommand(UIApplication uIApplication, string ButtonIconsFolder)
        {
            // The combos and button stay null unless a Modify tab holds a panel with this exact
            // title, and each null combo is then left unfilled below.
            RibbonControl ribbon = ComponentManager.Ribbon;
            RibbonCombo comboPuxadores = null;
            RibbonCombo comboPortas = null;
            try
            {
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    if(tab.Id == "Modify")
                    {
                        foreach (RibbonPanel p in tab.Panels)
                        {
                            if(p.Source.Title == "Planejados")
                            {
                                // The row layout is assumed to be button, then handle combo, then
                                // door combo. A cast or index mismatch throws, the catch shows the
                                // error, and any combo not found yet stays null.
                                RibbonRowPanel p1 = (RibbonRowPanel)p.Source.Items[0];
                                comboPuxadores = (RibbonCombo)p1.Items[2];
                                // Clearing first keeps repeated runs from stacking duplicate
                                // entries.
                                comboPuxadores.Items.Clear();
                                comboPortas = (RibbonCombo)p1.Items[4];
                                comboPortas.Items.Clear();
                                RibbonButton button = (RibbonButton)p1.Items[0];
                                // This button stays disabled here, and Aplicar disables it again
                                // after applying.
                                button.IsEnabled = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Erro", ex.ToString());
            }
            Autodesk.Revit.DB.Document doc = uIApplication.ActiveUIDocument.Document;
            
            if (comboPuxadores != null)
            {
                // Matches types whose type name (SYMBOL_NAME_PARAM) is exactly "Puxador". The last
                // argument makes the comparison case-sensitive.
                ParameterValueProvider value = new ParameterValueProvider(new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM));
                FilterStringRuleEvaluator filter = new FilterStringEquals();
                string name = "Puxador";
                FilterStringRule stringFilter = new FilterStringRule(value, filter, name, true);
                ElementParameterFilter filterRule = new ElementParameterFilter(stringFilter);
                List<Element> symbols = new List<Element>(new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_GenericModel)
                    .OfClass(typeof(FamilySymbol))
                    .WherePasses(filterRule)
                    .OrderBy(x => x.Name)
                    .ToList());
                try
                {

                    // The "Nenhum" entry is added before the types. Aplicar checks for this text
                    // to switch handles off.
                    ComboBoxMemberData item = new ComboBoxMemberData("Nenhum", "Nenhum");
                    comboPuxadores.Items.Add(item);
                    // The collector keeps only FamilySymbol elements, so the cast in this loop
                    // holds.
                    foreach (FamilySymbol symbol in symbols)
                    {
                        Family f = symbol.Family;
                        string n = symbol.Name;

                        // Name carries the type's UniqueId and Text its visible name. Aplicar
                        // passes Name back to Document.GetElement to get the type.
                        ComboBoxMemberData data = new ComboBoxMemberData(symbol.UniqueId, n);
                        data.Image = new BitmapImage(new Uri(Path.Combine(ButtonIconsFolder, "Puxador-S.png"), UriKind.Absolute));
                        // Entries are grouped under their family name in the dropdown.
                        data.GroupName = f.Name;
                        comboPuxadores.Items.Add(data);
                    }
                }
                catch (Exception ex)
                {
                    // A failure partway leaves the combo holding the entries added so far.
                    Autodesk.Revit.UI.TaskDialog.Show("Erro", ex.ToString());
                }

            }
            // Same query as the handle combo, but for types named "Porta". This combo has no
            // "Nenhum" entry, so a door type is chosen whenever it is not empty.
            if (comboPortas != null)
            {
                ParameterValueProvider value = new ParameterValueProvider(new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM));
                FilterStringRuleEvaluator filter = new FilterStringEquals();
                string name = "Porta";
                FilterStringRule stringFilter = new FilterStringRule(value, filter, name, true);
                ElementParameterFilter filterRule = new ElementParameterFilter(stringFilter);
                List<Element> symbols = new List<Element>(new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_GenericModel)
                    .OfClass(typeof(FamilySymbol))
                    .WherePasses(filterRule)
                    .OrderBy(x => x.Name)
                    .ToList());
                try
                {
                    foreach (FamilySymbol symbol in symbols)
                    {
                        Family f = symbol.Family;
                        string n = symbol.Name;

                        ComboBoxMemberData data = new ComboBoxMemberData(symbol.UniqueId, n);
                        data.Image = new BitmapImage(new Uri(Path.Combine(ButtonIconsFolder, "Porta-S.png"), UriKind.Absolute));
                        data.GroupName = f.Name;
                        comboPortas.Items.Add(data);
                    }
                }
                catch (Exception ex)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Erro", ex.ToString());
                }

            }
        }
    }
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class CreateTables : IExternalCommand
    {
        public static ElementSet CreatedTables = new ElementSet();
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The template is looked up in the folder of the assembly that contains Ribbon.
            string dllFolder = System.IO.Path.GetDirectoryName(typeof(Ribbon).Assembly.Location);
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            string activeDocPth = uidoc.Document.PathName;
            // A never-saved project has an empty PathName. A path is needed because the project is
            // closed and reopened by that path at the end.
            if (activeDocPth.Length == 0)
            {
                DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Necessário salvar o arquivo antes de criar tabelas", "Aviso", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                if (dialogResult == DialogResult.OK)
                {
                    // SaveAs lets the user pick the file, and the path is read again afterwards.
                    uidoc.SaveAs();
                    activeDocPth = uidoc.Document.PathName;
                }
                else
                {
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            }
            // Opening the template makes it the active document. The user's project stays open but
            // inactive, so it can be closed later.
            UIDocument uiDoc2 = commandData.Application.OpenAndActivateDocument(System.IO.Path.Combine(dllFolder, "planejados.rvt"));
            Document sourceDoc = uiDoc2.Document;
            CopyPasteOptions copyOptions = new CopyPasteOptions();
            // Schedules whose types clash with names already in the project reuse the project's
            // types.
            copyOptions.SetDuplicateTypeNamesHandler(new MyCopyHandler());

            FilteredElementCollector schedules = new FilteredElementCollector(uiDoc2.Document);

            // Every schedule in the template is copied, whatever its name.
            ICollection<ElementId> ids = schedules.OfClass(typeof(ViewSchedule)).ToElementIds();

            // The transaction runs on the user's project, which receives the copies, and not on
            // the active template.
            using (Transaction t = new Transaction(uidoc.Document, "Insert View Templates"))
            {
                t.Start();
                try
                {
                    // An identity transform is used, since schedules are views and have no model
                    // position.
                    ElementTransformUtils.CopyElements(sourceDoc, ids, uidoc.Document, Autodesk.Revit.DB.Transform.Identity, copyOptions);
                }
                catch (Exception e)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Erro", e.ToString());
                    // Returning before Commit leaves the transaction to be disposed uncommitted,
                    // so nothing is copied. The user's project is made active again and the
                    // template closed without saving.
                    commandData.Application.OpenAndActivateDocument(activeDocPth);
                    uiDoc2.Document.Close(false);
                    return Autodesk.Revit.UI.Result.Failed;
                }
                // Commit is reached only when the copy did not throw.
                t.Commit();
            }
            // Closing with save stores the copied schedules. Reopening the saved path then makes
            // the project active again, for example C:\obra.rvt is saved, closed and opened anew.
            uidoc.Document.Close(true);
            commandData.Application.OpenAndActivateDocument(activeDocPth);
            // The template can be closed only once another document is active, which is why this
            // call comes after the reopen.
            uiDoc2.Document.Close(false);
            

                return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    public class MyCopyHandler : IDuplicateTypeNamesHandler
    {
        /// <summary>
        /// Runs on each name conflict and always keeps the destination's types, so copied elements
        /// point to the types already in the project.
        /// </summary>
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs e)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }

    }


    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class Aplicar : IExternalCommand
    {
        public static ElementSet Aplicado = new ElementSet();
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The same ribbon scan as LoadOrCreate, and it also keeps the button so it can be
            // disabled after a successful apply.
            RibbonControl ribbon = ComponentManager.Ribbon;
            RibbonCombo comboPortas = null;
            RibbonCombo comboPuxadores = null;
            RibbonButton button = null;
            ComboBoxMemberData dataPortas = null;
            ComboBoxMemberData dataPuxadores = null;
            try
            {
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    if (tab.Id == "Modify")
                    {
                        foreach (RibbonPanel p in tab.Panels)
                        {
                            if (p.Source.Title == "Planejados")
                            {
                                var p1 = (RibbonRowPanel)p.Source.Items[0];
                                // The indexes match LoadOrCreate: index 4 holds door types and
                                // index 2 holds handle types.
                                comboPortas = (RibbonCombo)p1.Items[4];
                                comboPuxadores = (RibbonCombo)p1.Items[2];
                                button = (RibbonButton)p1.Items[0];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), "Erro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // Nothing has been changed yet at this point, so failing here leaves the model
                // untouched.
                return Autodesk.Revit.UI.Result.Failed;
            }

            // Current is the entry selected in each combo. A null result skips that part of the
            // update.
            dataPortas = comboPortas.Current as ComboBoxMemberData;
            dataPuxadores = comboPuxadores.Current as ComboBoxMemberData;
            UIApplication uiapp = commandData.Application;  

            using (Transaction t = new Transaction(uiapp.ActiveUIDocument.Document, "Modificar"))
            {
                t.Start();
                try
                {
                    Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
                    if (dataPortas != null)
                    {
                        // Name holds the UniqueId stored by LoadOrCreate, and the string overload
                        // of GetElement resolves it back to the family type.
                        ElementId id = doc.GetElement(dataPortas.Name).Id;

                        foreach (Element e in CreateModify.SelectedElements)
                        {
                            // Each element must have a "Tipo de porta" parameter. A missing one
                            // yields null and throws, which sends control to the catch.
                            e.LookupParameter("Tipo de porta").Set(id);
                        }
                    }
                    if (dataPuxadores != null)
                    {
                        // The comparison is on the visible text, which for the placeholder entry
                        // is "Nenhum".
                        if (dataPuxadores.Text != "Nenhum")
                        {
                            ElementId id = doc.GetElement(dataPuxadores.Name).Id;

                            foreach (Element e in CreateModify.SelectedElements)
                            {
                                e.LookupParameter("Tipo de puxador").Set(id);
                                // "Colocar puxador" is set as an integer: 1 here to place a
                                // handle, 0 in the "Nenhum" branch below.
                                e.LookupParameter("Colocar puxador").Set(1);

                            }
                        }
                        else
                        {
                            foreach (Element e in CreateModify.SelectedElements)
                            {
                                // Only the placing flag changes here, and each element keeps its
                                // current "Tipo de puxador".
                                e.LookupParameter("Colocar puxador").Set(0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString(), "Erro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    // Returning before Commit disposes the transaction uncommitted, so any
                    // parameters set on earlier elements are rolled back too.
                    return Autodesk.Revit.UI.Result.Failed;
                }
                t.Commit();
            }
            if (button != null)
            {
                // The button is disabled only after the transaction commits.
                button.IsEnabled = false;
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
