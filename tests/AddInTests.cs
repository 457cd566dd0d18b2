using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RevitStandIn;
using Xunit;
using RibbonPanel = Autodesk.Windows.RibbonPanel;

// The ribbon is static: tests that start the add-in must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Planejados.Tests
{
    public class AddInTests : IDisposable
    {
        // Two cabinets sharing a door and a handle type, one with "Colocar puxador" 0, a wall and a schedule. The
        // family "Puxador Botão" has a type named otherwise ("puxador"), which must not be listed.
        private const string Project =
            "1|FamilySymbol|OST_GenericModel:Modelos genéricos|Porta|Porta Lisa|\n" +
            "2|FamilySymbol|OST_GenericModel:Modelos genéricos|Porta|Porta Vidro|\n" +
            "3|FamilySymbol|OST_GenericModel:Modelos genéricos|Puxador|Puxador Alça|\n" +
            "4|FamilySymbol|OST_GenericModel:Modelos genéricos|Puxador|Puxador Cava|\n" +
            "5|FamilySymbol|OST_GenericModel:Modelos genéricos|puxador|Puxador Botão|\n" +
            "10|FamilyInstance|OST_Casework:Componentes de gabinete|Armário|Armário|Tipo de porta=#1;Tipo de puxador=#3;Colocar puxador=1\n" +
            "11|FamilyInstance|OST_Casework:Componentes de gabinete|Armário|Armário|Tipo de porta=#1;Tipo de puxador=#3;Colocar puxador=1\n" +
            "12|FamilyInstance|OST_Casework:Componentes de gabinete|Armário|Armário|Tipo de porta=#2;Tipo de puxador=#4;Colocar puxador=0\n" +
            "20|Element|OST_Walls:Paredes|Parede||\n" +
            "30|ViewSchedule|OST_Schedules:Tabelas|Lista de portas||\n";

        /// <summary>
        /// The manifest is looked for in the folder of the assembly that holds Ribbon.
        /// </summary>
        private static readonly string Addin = Path.Combine(Path.GetDirectoryName(typeof(Ribbon).Assembly.Location), "Planejados.addin");
        /// <summary>
        /// A random name per instance keeps tests from sharing a project file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".rvt");
        private readonly Host host = new Host();

        public AddInTests()
        {
            File.WriteAllText(path, Project);
            // Checking startup here makes every test stop at once if the add-in fails to load.
            Assert.Equal(Result.Succeeded, host.Start(Addin));
            host.Open(path);
            // This first idle lets the add-in see the opened document before the test acts.
            host.Idle();
        }

        public void Dispose() => File.Delete(path);

        private void Select(params int[] ids)
        {
            host.Select(ids);
            // The idle is what makes the change visible, since ChangeSelection compares the
            // selected ids only on Idling.
            host.Idle();
        }

        /// <summary>
        /// An id value such as "#3" comes back as "Puxador Alça : Puxador", plain text comes back
        /// as it is, and an empty value gives null.
        /// </summary>
        private string Value(int id, string parameter) =>
            host.Application.ActiveUIDocument.Document.GetElement(new ElementId(id)).LookupParameter(parameter).AsValueString();

        /// <summary>
        /// Members with no group show as ": Nenhum", as in the first expected item of the handle
        /// list.
        /// </summary>
        private static string[] Listed(RibbonCombo combo) =>
            combo.Items.Cast<ComboBoxMemberData>().Select(i => i.GroupName + ": " + i.Text).ToArray();

        /// <summary>
        /// A member with a null group gives a trailing space, as in "Nenhum "; a null Current makes
        /// the cast fail.
        /// </summary>
        private static string Current(RibbonCombo combo) => ((ComboBoxMemberData)combo.Current).Text + " " + ((ComboBoxMemberData)combo.Current).GroupName;

        [Fact]
        public void StartupMovesTheHiddenPanelToModifyAndShutdownSucceeds()
        {
            // No tab with Id Modificarr may exist, while the panel titled Planejados must sit in
            // Modify and start hidden.
            Assert.DoesNotContain(ComponentManager.Ribbon.Tabs, t => t.Id == "Modificarr");
            RibbonPanel panel = ComponentManager.Ribbon.Tabs.Single(t => t.Id == "Modify").Panels.Single(p => p.Source.Title == "Planejados");
            Assert.False(panel.IsVisible);
            // AddStackedItems puts row breaks at indexes 1 and 3, so the three stacked items are
            // at 0, 2 and 4.
            RibbonRowPanel row = (RibbonRowPanel)panel.Source.Items[0];
            Assert.Equal(new[] { "Aplicar", "Puxadores", "Portas" }, new[] { row.Items[0].Text, row.Items[2].Text, row.Items[4].Text });
            Assert.NotNull(host.Find<RibbonButton>("Criar tabelas"));
            Assert.Equal(Result.Succeeded, host.Shutdown());

            // Revit idles before any project is open.
            Host started = new Host();
            started.Start(Addin);
            started.Idle();
        }

        [Fact]
        public void SelectingOnlyCabinetsShowsThePresetListsAndAnyOtherSelectionHidesThem()
        {
            Select(10, 11);
            RibbonCombo puxadores = host.Find<RibbonCombo>("Puxadores");
            RibbonCombo portas = host.Find<RibbonCombo>("Portas");
            Assert.Equal(new[] { ": Nenhum", "Puxador Alça: Puxador", "Puxador Cava: Puxador" }, Listed(puxadores));
            Assert.Equal(new[] { "Porta Lisa: Porta", "Porta Vidro: Porta" }, Listed(portas));
            // Cabinets 10 and 11 both hold #3 and #1, so the lists start on Puxador Alça and Porta
            // Lisa, and Aplicar stays disabled until a pick.
            Assert.Equal("Puxador Puxador Alça", Current(puxadores));
            Assert.Equal("Porta Porta Lisa", Current(portas));
            Assert.False(host.Find<RibbonButton>("Aplicar").IsEnabled);

            Select(12);
            // Cabinet 12 holds Colocar puxador=0, so the handle list shows Nenhum even though its
            // Tipo de puxador is #4.
            Assert.Equal("Nenhum ", Current(puxadores));
            Assert.Equal("Porta Porta Vidro", Current(portas));

            Select();
            Assert.Null(host.Find<RibbonCombo>("Portas"));
            // A wall in the selection hides the lists, even though cabinet 10 is selected with it.
            Select(10, 20);
            Assert.Null(host.Find<RibbonCombo>("Portas"));
        }

        [Fact]
        public void APickEnablesAplicarWhichSetsTheTypesOnEverySelectedCabinet()
        {
            Select(10, 11);
            // Picks count from 1: Portas 2 is Porta Vidro, and below, Puxadores 1 is Nenhum, which
            // sets Colocar puxador to 0.
            host.Pick("Portas", 2);
            Assert.True(host.Find<RibbonButton>("Aplicar").IsEnabled);
            host.Pick("Puxadores", 1);
            Assert.Equal(Result.Succeeded, host.Click("Aplicar"));
            // A successful Aplicar disables the button again until the next pick.
            Assert.False(host.Find<RibbonButton>("Aplicar").IsEnabled);
            foreach (int id in new[] { 10, 11 })
            {
                Assert.Equal("Porta Vidro : Porta", Value(id, "Tipo de porta"));
                Assert.Equal("0", Value(id, "Colocar puxador"));
            }

            Select(12);
            // Puxadores 2 is Puxador Alça, which sets the type on cabinet 12 and turns Colocar
            // puxador back to 1.
            host.Pick("Puxadores", 2);
            Assert.Equal(Result.Succeeded, host.Click("Aplicar"));
            Assert.Equal("Puxador Alça : Puxador", Value(12, "Tipo de puxador"));
            Assert.Equal("1", Value(12, "Colocar puxador"));
        }

        [Fact]
        public void CriarTabelasCopiesTheTemplateSchedulesIntoTheSavedProjectAndReopensIt()
        {
            Assert.Equal(Result.Succeeded, host.Click("Criar tabelas"));
            // The file on disk must hold the project's own schedule first and then the two copied
            // ones, so the click has to save the project.
            Assert.Equal(new[] { "Lista de portas", "Lista de gabinetes", "Lista de puxadores" },
                File.ReadAllLines(path).Where(l => l.Contains("|ViewSchedule|")).Select(l => l.Split('|')[3]));
            // The project stays at the same path and only one document is open, so the click
            // leaves no extra copy open.
            Assert.Equal(path, host.Application.ActiveUIDocument.Document.PathName);
            Assert.Single(host.Application.Documents);
        }

        [Fact]
        public void NetworkAdapterGivesTheMacAndAnIpAddressOfThisMachine()
        {
            NetworkAdapter adapter = new NetworkAdapter();
            Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", adapter.Mac);
            // The IP must be one of this machine's non-loopback unicast addresses.
            Assert.Contains(adapter.IP, NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()));
        }
    }
}
