// Stands in for the host CAD application's document API (Autodesk.Revit.DB): an in-memory document.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }
    }

    public class Element
    {
        internal readonly int CategoryId;
        private Dictionary<Guid, string> values = new Dictionary<Guid, string>();
        // Stored entities are copies that nothing changes afterwards, so copied elements may share them.
        private Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();

        // A new element of the given category in the document, with a new Id and UniqueId.
        public Element(Document document, BuiltInCategory category)
        {
            Document = document;
            CategoryId = (int)category;
            document.Add(this);
        }

        private ElementId id;
        internal bool Deleted;

        // A deleted element is an invalid object: reading its Id throws.
        public ElementId Id
        {
            get
            {
                if (Deleted)
                    throw new InvalidOperationException("The element was deleted.");
                return id;
            }
            private set { id = value; }
        }
        public string UniqueId { get; private set; }
        public Document Document { get; }

        // Non-null exactly when the GUID is bound to a category set holding this element's category.
        public Parameter get_Parameter(Guid guid)
        {
            InstanceBinding binding;
            if (Document.ParameterBindings.Map.TryGetValue(guid, out binding) && binding.CategoryIds.Contains(CategoryId))
                return new Parameter(values, guid);
            return null;
        }

        public Entity GetEntity(Schema schema)
        {
            Entity entity;
            return entities.TryGetValue(schema.SchemaGuid, out entity) ? entity.Copy() : new Entity(null);
        }

        public void SetEntity(Entity entity)
        {
            entities[entity.Schema.SchemaGuid] = entity.Copy();
        }

        public bool DeleteEntity(Schema schema)
        {
            return entities.Remove(schema.SchemaGuid);
        }

        // A copy in the same document keeping the parameter values and entities, with a new Id and UniqueId.
        public Element Copy()
        {
            Element copy = (Element)MemberwiseClone();
            copy.values = new Dictionary<Guid, string>(values);
            copy.entities = new Dictionary<Guid, Entity>(entities);
            Document.Add(copy);
            return copy;
        }

        internal void SetId(int id)
        {
            Id = new ElementId(id);
            UniqueId = Guid.NewGuid().ToString();
        }
    }

    public class Opening : Element
    {
        public Opening(Element host, BuiltInCategory category)
            : base(host.Document, category)
        {
            Host = host;
        }

        public Element Host { get; }
    }

    public class Document
    {
        // The framework binds its parameters to this category (the first id of its list in
        // REXBaseParameters), so project information can carry them.
        private const BuiltInCategory ProjectInformationCategory = (BuiltInCategory)(-2003101);

        internal readonly List<Element> Elements = new List<Element>();
        private readonly Application application;
        private int lastId;
        private DisplayUnit displayUnitSystem;

        // A new document of the session, holding only its project information and that category.
        public Document(Application application)
        {
            this.application = application;
            ProjectUnit = new ProjectUnit(this);
            AddCategory(ProjectInformationCategory, true);
            ProjectInformation = new Element(this, ProjectInformationCategory);
        }

        public Element ProjectInformation { get; }
        public DocumentSettings Settings { get; } = new DocumentSettings();
        public BindingMap ParameterBindings { get; } = new BindingMap();
        public ProjectUnit ProjectUnit { get; }

        // Setting another value raises the session's DocumentChanged.
        public DisplayUnit DisplayUnitSystem
        {
            get { return displayUnitSystem; }
            set
            {
                if (value == displayUnitSystem)
                    return;
                displayUnitSystem = value;
                application.OnDocumentChanged(this);
            }
        }

        public Category AddCategory(BuiltInCategory category, bool allowsBoundParameters)
        {
            Category c = new Category(new ElementId((int)category), allowsBoundParameters);
            Settings.Categories.List.Add(c);
            return c;
        }

        public Element GetElement(ElementId id)
        {
            return Elements.Find(e => e.Id.IntegerValue == id.IntegerValue);
        }

        public void Delete(Element element)
        {
            Elements.Remove(element);
            element.Deleted = true;
        }

        internal void Add(Element element)
        {
            element.SetId(++lastId);
            Elements.Add(element);
        }
    }

    public class DocumentSettings
    {
        internal DocumentSettings()
        {
        }

        public CategoryCollection Categories { get; } = new CategoryCollection();
    }

    // The host's collections: filled by the stand-in, enumerated by the code
    public class HostCollection<T> : IEnumerable
    {
        internal List<T> List = new List<T>();

        public int Size
        {
            get { return List.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }

    public class CategoryCollection : HostCollection<Category>
    {
    }

    public class Category
    {
        internal Category(ElementId id, bool allowsBoundParameters)
        {
            Id = id;
            AllowsBoundParameters = allowsBoundParameters;
        }

        // The BuiltInCategory value.
        public ElementId Id { get; }
        public bool AllowsBoundParameters { get; }
    }

    public class CategorySet : HostCollection<Category>
    {
        internal CategorySet()
        {
        }

        // A set: a category of an id already held is not added again.
        public void Insert(Category item)
        {
            if (!List.Exists(c => c.Id.IntegerValue == item.Id.IntegerValue))
                List.Add(item);
        }

        public void Clear()
        {
            List.Clear();
        }
    }

    public class ElementSet : HostCollection<Element>
    {
        public void Insert(Element element)
        {
            if (!List.Contains(element))
                List.Add(element);
        }
    }

    public class InstanceBinding
    {
        // The ids of the categories the set held when the binding was made.
        internal readonly List<int> CategoryIds;

        internal InstanceBinding(CategorySet categories)
        {
            CategoryIds = categories.List.ConvertAll(c => c.Id.IntegerValue);
        }
    }

    // Bindings of shared-parameter definitions to categories, keyed by the definition's GUID.
    public class BindingMap
    {
        internal readonly Dictionary<Guid, InstanceBinding> Map = new Dictionary<Guid, InstanceBinding>();

        internal BindingMap()
        {
        }

        // False, binding nothing, when the GUID is already bound.
        public bool Insert(ExternalDefinition key, InstanceBinding item)
        {
            if (Map.ContainsKey(key.GUID))
                return false;
            Map.Add(key.GUID, item);
            return true;
        }

        // False when the GUID is not bound.
        public bool Remove(ExternalDefinition key)
        {
            return Map.Remove(key.GUID);
        }

        public bool Contains(ExternalDefinition key)
        {
            return Map.ContainsKey(key.GUID);
        }
    }

    // A bound shared parameter of one element: its value is kept with the element, per GUID.
    public class Parameter
    {
        private readonly Dictionary<Guid, string> values;
        private readonly Guid guid;

        internal Parameter(Dictionary<Guid, string> values, Guid guid)
        {
            this.values = values;
            this.guid = guid;
        }

        public bool Set(string value)
        {
            values[guid] = value;
            return true;
        }

        // Null when never set.
        public string AsString()
        {
            string value;
            values.TryGetValue(guid, out value);
            return value;
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;

        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2)
        {
            filters = new List<ElementFilter> { filter1, filter2 };
        }

        public LogicalOrFilter(IList<ElementFilter> filters)
        {
            this.filters = new List<ElementFilter>(filters);
        }

        internal override bool Passes(Element element)
        {
            return filters.Exists(f => f.Passes(element));
        }
    }

    // Every element of this stand-in is an instance: none is an element type.
    public class ElementIsElementTypeFilter : ElementFilter
    {
        private readonly bool inverted;

        public ElementIsElementTypeFilter()
        {
        }

        public ElementIsElementTypeFilter(bool inverted)
        {
            this.inverted = inverted;
        }

        internal override bool Passes(Element element)
        {
            return inverted;
        }
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly int categoryId;

        public ElementCategoryFilter(BuiltInCategory category)
        {
            categoryId = (int)category;
        }

        internal override bool Passes(Element element)
        {
            return element.CategoryId == categoryId;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private List<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = new List<Element>(document.Elements);
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            elements = elements.FindAll(filter.Passes);
            return this;
        }

        public IList<Element> ToElements()
        {
            return elements;
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UpdaterData
    {
    }

    // Named members: this stand-in's own numbering, in alphabetical order from -3000100 up. The raw
    // ids the framework casts (-2000266 to -2009600) are not declared.
    public enum BuiltInCategory
    {
        OST_Casework = -3000100,
        OST_Ceilings,
        OST_Columns,
        OST_CommunicationDevices,
        OST_CurtainWallPanels,
        OST_DataDeviceTags,
        OST_DataDevices,
        OST_DetailComponents,
        OST_DoorTags,
        OST_Doors,
        OST_DuctAccessory,
        OST_DuctFitting,
        OST_ElectricalEquipment,
        OST_ElectricalFixtures,
        OST_FireAlarmDeviceTags,
        OST_FireAlarmDevices,
        OST_Floors,
        OST_Furniture,
        OST_GenericModel,
        OST_Grids,
        OST_LightingDeviceTags,
        OST_LightingDevices,
        OST_LightingFixtures,
        OST_Lines,
        OST_Mass,
        OST_MechanicalEquipment,
        OST_NurseCallDeviceTags,
        OST_NurseCallDevices,
        OST_Parking,
        OST_PipeAccessory,
        OST_PipeFitting,
        OST_PlumbingFixtures,
        OST_Rebar,
        OST_Roofs,
        OST_RoomTags,
        OST_Rooms,
        OST_SecurityDeviceTags,
        OST_SecurityDevices,
        OST_SpecialityEquipment,
        OST_SprinklerTags,
        OST_Sprinklers,
        OST_Stairs,
        OST_StructuralColumns,
        OST_StructuralFoundation,
        OST_StructuralFraming,
        OST_StructuralStiffener,
        OST_StructuralTruss,
        OST_TelephoneDeviceTags,
        OST_TelephoneDevices,
        OST_TextNotes,
        OST_Topography,
        OST_Walls,
        OST_Windows,
        OST_Wire
    }

    public enum LanguageType
    {
        English,
        German,
        Spanish,
        French,
        Italian,
        Dutch,
        Chinese_Simplified,
        Chinese_Traditional,
        Japanese,
        Korean,
        Russian,
        Czech,
        Polish,
        Hungarian,
        Brazilian_Portuguese
    }

    public enum DisplayUnit
    {
        METRIC,
        IMPERIAL
    }

    public enum UnitType
    {
        UT_Undefined = -1,
        UT_Length,
        UT_Area,
        UT_Volume,
        UT_Angle,
        UT_Force
    }

    // The metric units in UnitType order, then the imperial ones in the same order.
    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -1,
        DUT_METERS,
        DUT_SQUARE_METERS,
        DUT_CUBIC_METERS,
        DUT_DECIMAL_DEGREES,
        DUT_KILONEWTONS,
        DUT_FEET,
        DUT_SQUARE_FEET,
        DUT_CUBIC_FEET,
        DUT_DEGREES_AND_MINUTES,
        DUT_KIPS
    }

    public enum UnitSymbolType
    {
        UST_NONE,
        UST_UNIT
    }

    public class FormatOptions
    {
        internal FormatOptions(DisplayUnitType units, double rounding, UnitSymbolType unitSymbol)
        {
            Units = units;
            Rounding = rounding;
            Unitsymbol = unitSymbol;
        }

        public double Rounding { get; }
        public UnitSymbolType Unitsymbol { get; }
        public DisplayUnitType Units { get; }
    }

    // The project's unit formats follow the document's display unit system.
    public class ProjectUnit
    {
        private readonly Document document;

        internal ProjectUnit(Document document)
        {
            this.document = document;
        }

        public FormatOptions get_FormatOptions(UnitType unitType)
        {
            if (unitType == UnitType.UT_Undefined)
                return new FormatOptions(DisplayUnitType.DUT_UNDEFINED, 0.01, UnitSymbolType.UST_NONE);
            if (document.DisplayUnitSystem == DisplayUnit.METRIC)
                return new FormatOptions((DisplayUnitType)unitType, 0.01, UnitSymbolType.UST_UNIT);
            return new FormatOptions((DisplayUnitType)((int)unitType + (int)DisplayUnitType.DUT_FEET), 1.0 / 64, UnitSymbolType.UST_UNIT);
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class Rebar : Element
    {
        public Rebar(Element host)
            : base(host.Document, BuiltInCategory.OST_Rebar)
        {
            Host = host;
        }

        public Element Host { get; }
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    // The framework imports this namespace but uses no type from it.
    internal class AnalysisNamespace
    {
    }
}
