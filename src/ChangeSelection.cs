using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Planejados
{
    /// <summary>
    /// Watches the active document's selection on Idling and raises SelectionChanged when the selected ids differ
    /// from the last ones seen. Selection holds the selected elements, or null while no document is active.
    /// </summary>
    public class ChangeSelection
    {
        public event EventHandler SelectionChanged;
        public ICollection<Element> Selection { get; private set; }
        private ICollection<ElementId> lastIds = new List<ElementId>();

        public ChangeSelection(UIControlledApplication application)
        {
            application.Idling += OnIdling;
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            UIDocument uidoc = (sender as UIApplication)?.ActiveUIDocument;
            ICollection<ElementId> ids = uidoc?.Selection.GetElementIds() ?? new List<ElementId>();
            if (ids.SequenceEqual(lastIds))
            {
                return;
            }
            lastIds = ids;
            Selection = uidoc == null ? null : ids.Select(id => uidoc.Document.GetElement(id)).ToList();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
