// Stand-in for Revit's database API (RevitAPI.dll): only the types and members that src/ calls. A project is a plain
// text file, one element a line: id|class|category|name|family|parameters, e.g.
// 10|FamilyInstance|OST_Casework:Componentes de gabinete|Armário|Armário|Tipo de porta=#1;Colocar puxador=1
// ('#' marks an element id). Lines that start with '#' are comments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }
    public enum JournalingMode { UsingCommandData, NoCommandData }

    /// <summary>
    /// These attributes drop their argument, while Revit's keep it as a property for the add-in
    /// loader to read.
    /// </summary>
    public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { } }
    public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { } }
    public class JournalingAttribute : Attribute { public JournalingAttribute(JournalingMode mode) { } }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB.Events;

    public class ControlledApplication
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
#pragma warning disable CS0067 // src/ only detaches from these.
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
#pragma warning restore CS0067

        internal void Initialize() => ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs { }
    public class DocumentCreatedEventArgs : EventArgs { }
    public class DocumentOpenedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.DB.Architecture { internal class Placeholder { } }
namespace Autodesk.Revit.DB.Electrical { internal class Placeholder { } }
namespace Autodesk.Revit.DB.ExtensibleStorage { internal class Placeholder { } }
namespace Autodesk.Revit.DB.Structure { internal class Placeholder { } }

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter { SYMBOL_NAME_PARAM = -1 }
    public enum BuiltInCategory { OST_GenericModel }
    /// <summary>
    /// The enum holds only OST_GenericModel, so OfCategory can select no other category here,
    /// unlike Revit's full list.
    /// </summary>
    public enum DuplicateTypeAction { UseDestinationTypes }

    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInParameter parameter) : this((int)parameter) { }
        public int IntegerValue { get; }
        public override bool Equals(object obj) => (obj as ElementId)?.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }

    public class Category
    {
        internal string BuiltIn;
        public string Name { get; internal set; }
    }

    public class Element
    {
        internal Dictionary<string, string> Values = new Dictionary<string, string>();
        internal string FamilyName;
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        /// <summary>
        /// The unique id here is the element id in eight hex digits, while a Revit unique id is a
        /// longer GUID-based string.
        /// </summary>
        public string UniqueId => Id.IntegerValue.ToString("x8");
        public string Name { get; internal set; }
        public Category Category { get; internal set; }

        public Parameter LookupParameter(string name) => Values.ContainsKey(name) ? new Parameter(this, name) : null;

        internal static Element Parse(string line, Document document)
        {
            string[] f = line.Split('|');
            Element e = (Element)Activator.CreateInstance(Type.GetType("Autodesk.Revit.DB." + f[1], true));
            string[] category = f[2].Split(':');
            e.Document = document;
            e.Id = new ElementId(int.Parse(f[0]));
            e.Category = f[2] == "" ? null : new Category { BuiltIn = category[0], Name = category[1] };
            e.Name = f[3];
            e.FamilyName = f[4];
            foreach (string p in f[5].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                e.Values[p.Split('=')[0]] = p.Split('=')[1];
            }
            return e;
        }

        internal string Line() => string.Join("|", Id.IntegerValue, GetType().Name,
            Category == null ? "" : Category.BuiltIn + ":" + Category.Name, Name, FamilyName,
            string.Join(";", Values.Select(v => v.Key + "=" + v.Value)));
    }

    public class Family : Element { }
    public class FamilyInstance : Element { }
    public class ViewSchedule : Element { }
    public class Level { }
    public class Line { }

    public class FamilySymbol : Element
    {
        public Family Family => new Family { Document = Document, Name = FamilyName };
    }

    public class Parameter
    {
        private readonly Element owner;
        private readonly string name;
        internal Parameter(Element element, string parameterName) { owner = element; name = parameterName; }
        private string Value => owner.Values[name];

        public bool HasValue => Value != "";
        public int AsInteger() => int.Parse(Value);

        public string AsValueString()
        {
            if (!Value.StartsWith("#"))
            {
                return HasValue ? Value : null;
            }
            Element type = owner.Document.GetElement(new ElementId(int.Parse(Value.Substring(1))));
            return type == null ? null : type.FamilyName + " : " + type.Name;
        }

        /// <summary>
        /// The value is written with no transaction started and true is always returned; Revit
        /// throws when a document is changed outside a transaction.
        /// </summary>
        public bool Set(int value) { owner.Values[name] = value.ToString(); return true; }
        public bool Set(ElementId value) { owner.Values[name] = "#" + value.IntegerValue; return true; }
    }

    public class Document
    {
        internal List<Element> Elements = new List<Element>();
        internal UIApplication Application;
        public string PathName { get; internal set; } = "";

        internal static Document Read(string path, UIApplication application)
        {
            Document document = new Document { Application = application, PathName = Path.GetFullPath(path) };
            document.Elements = File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#"))
                .Select(l => Element.Parse(l, document)).ToList();
            return document;
        }

        internal void Write() => File.WriteAllLines(PathName, Elements.Select(e => e.Line()));

        /// <summary>
        /// Here the active document closes too and ActiveUIDocument is cleared, while Revit's API
        /// refuses to close the active document.
        /// </summary>
        public bool Close(bool saveModified)
        {
            if (saveModified)
            {
                Write();
            }
            Application.Documents.RemoveAll(d => d.Document == this);
            if (Application.ActiveUIDocument?.Document == this)
            {
                Application.ActiveUIDocument = null;
            }
            return true;
        }

        public Element GetElement(ElementId id) => Elements.FirstOrDefault(e => e.Id.Equals(id));
        public Element GetElement(string uniqueId) => Elements.FirstOrDefault(e => e.UniqueId == uniqueId);
    }

    public class ElementSet { }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private List<Element> elements;
        private Dictionary<Element, Dictionary<string, string>> values;

        public Transaction(Document document, string name) { this.document = document; }

        /// <summary>
        /// Start returns nothing here, while Revit's Start and Commit return a TransactionStatus.
        /// </summary>
        public void Start()
        {
            elements = document.Elements.ToList();
            values = elements.ToDictionary(e => e, e => new Dictionary<string, string>(e.Values));
        }

        public void Commit() => values = null;

        // Disposed without Commit: what was changed since Start is undone.
        public void Dispose()
        {
            if (values == null)
            {
                return;
            }
            document.Elements = elements;
            foreach (var v in values)
            {
                v.Key.Values = v.Value;
            }
        }
    }

    public class ParameterValueProvider
    {
        private readonly ElementId parameter;
        public ParameterValueProvider(ElementId parameterId) { parameter = parameterId; }
        /// <summary>
        /// Only the type name parameter is read here, and any other gives null, which equals no
        /// rule string; Revit reads whichever parameter the id names.
        /// </summary>
        internal string Value(Element e) => parameter.IntegerValue == (int)BuiltInParameter.SYMBOL_NAME_PARAM ? e.Name : null;
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string rule, bool caseSensitive);
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string rule, bool caseSensitive) =>
            string.Equals(value, rule, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public class FilterStringRule
    {
        private readonly ParameterValueProvider provider;
        private readonly FilterStringRuleEvaluator evaluator;
        private readonly string value;
        private readonly bool caseSensitive;

        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
        {
            provider = valueProvider;
            this.evaluator = evaluator;
            value = ruleString;
            this.caseSensitive = caseSensitive;
        }

        internal bool Passes(Element e) => evaluator.Evaluate(provider.Value(e), value, caseSensitive);
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly FilterStringRule rule;
        public ElementParameterFilter(FilterStringRule filterRule) { rule = filterRule; }
        internal override bool Passes(Element e) => rule.Passes(e);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;
        /// <summary>
        /// Enumerating with no filter applied lists every element here, whereas Revit throws until
        /// a filter such as OfClass or OfCategory is applied.
        /// </summary>
        public FilteredElementCollector(Document document) { elements = document.Elements; }

        private FilteredElementCollector Where(Func<Element, bool> passes)
        {
            elements = elements.Where(passes);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category?.BuiltIn == category.ToString());
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);
        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transform
    {
        public static Transform Identity => new Transform();
    }

    public class DuplicateTypeNamesHandlerArgs { }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler Handler;
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => Handler = handler;
    }

    public static class ElementTransformUtils
    {
        // Each element is copied with a new id. Where the destination already holds one of the same class and name,
        // the handler is asked, and UseDestinationTypes keeps the destination's one.
        public static ICollection<ElementId> CopyElements(Document source, ICollection<ElementId> ids, Document destination,
            Transform transform, CopyPasteOptions options)
        {
            List<ElementId> copied = new List<ElementId>();
            foreach (Element e in ids.Select(source.GetElement))
            {
                if (destination.Elements.Any(d => d.GetType() == e.GetType() && d.Name == e.Name)
                    && options.Handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs()) == DuplicateTypeAction.UseDestinationTypes)
                {
                    continue;
                }
                Element copy = Element.Parse(e.Line(), destination);
                copy.Id = new ElementId(destination.Elements.Select(d => d.Id.IntegerValue).DefaultIfEmpty(0).Max() + 1);
                destination.Elements.Add(copy);
                copied.Add(copy.Id);
            }
            return copied;
        }
    }
}
