/*
 * Registers as a Revit external application: startup hooks a one-time Idling handler, builds the
 * ribbon panel and forwards startup to a CreateModify instance, and shutdown undoes those hooks
 * and forwards shutdown. The handler stores the running UIApplication in a static field for other
 * code to use.
 */
using System;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace Planejados
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public partial class Ribbon : IExternalApplication
    {
        public static string AddInPath = typeof(Ribbon).Assembly.Location;
        /// <summary>
        /// Folder containing the add-in assembly, derived once from AddInPath.
        /// </summary>
        private static string ButtonIconsFolder = Path.GetDirectoryName(AddInPath);
        /// <summary>
        /// Stays null until Revit raises its first Idling event after startup.
        /// </summary>
        public static UIApplication uiApplication;
        public static UIControlledApplication _cachedUiCtrApp;
        CreateModify createModify = new CreateModify();
        LoadOrCreate loadOrCreate = new LoadOrCreate();
        public Result OnStartup(UIControlledApplication application)
        {
            _cachedUiCtrApp = application;
            try
            {
                _cachedUiCtrApp.Idling += OnIdling;
                CreateRibbonSamplePanel(application);
                createModify.OnStartup(application);
            }
            catch (Exception e)
            {
                // Any setup failure shows the full exception text and reports Failed, so Revit
                // treats the add-in as not started.
                TaskDialog.Show("Ribbon Sample", e.ToString());
                return Result.Failed;
            }
            return Result.Succeeded;
        }
        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                _cachedUiCtrApp.Idling -= OnIdling;
                application.ControlledApplication.DocumentCreated -= DocumentCreated;
                application.ControlledApplication.DocumentOpened -= DocumentOpened;
                createModify.OnShutdown(application);
            }
            catch
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }
        public void DocumentCreated(object sender, Autodesk.Revit.DB.Events.DocumentCreatedEventArgs e)
        {
        }

        public void DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
        }

        private void OnIdling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // Detaching first makes this run only once; the Idling sender is the UIApplication.
            _cachedUiCtrApp.Idling -= OnIdling;
            uiApplication = sender as UIApplication;
        }
    }
}
