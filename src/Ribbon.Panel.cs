/*
 * Builds the add-in's own ribbon panel, holding one large button that starts the CreateTables
 * command.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace Planejados
{
    public partial class Ribbon
    {
        /// <summary>
        /// The "Planejados" panel on the Add-Ins tab, with the button that runs CreateTables.
        /// </summary>
        private void CreateRibbonSamplePanel(UIControlledApplication application)
        {
            RibbonPanel panel = application.CreateRibbonPanel("Planejados");

            // On click Revit loads AddInPath and creates the class with this full type name, so it
            // must match CreateTables' namespace and name.
            PushButtonData tabelas = new PushButtonData(
                "Criar tabelas",
                "Criar tabelas",
                AddInPath,
                "Planejados.CreateTables");
            tabelas.LargeImage = new BitmapImage(new Uri(Path.Combine(ButtonIconsFolder, "Tabelas.png"), UriKind.Absolute));

            panel.AddItem(tabelas);
        }
    }
}
