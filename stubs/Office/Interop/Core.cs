// Stands in for the Office core interop types (Microsoft.Office.Core) the add-ins call besides the
// ribbon interfaces, which are the project's own (007_Microsoft/src/Microsoft/Office/Core).
using System.Collections;

namespace Microsoft.Office.Core
{
    public interface MetaProperties : IEnumerable
    {
        int Count { get; }
        MetaProperty this[object Index] { get; }
    }

    public interface MetaProperty
    {
        string Name { get; }
        MsoMetaPropertyType Type { get; }
        object Value { get; set; }
    }

    public enum MsoMetaPropertyType
    {
        msoMetaPropertyTypeNumber = 6
    }
}
