// Stands in for the VSTO runtime's designer-ribbon collection (Microsoft.Office.Tools.Ribbon.RibbonCollectionBase).
// The add-ins build their ribbons from Ribbon XML and declare no designer ribbons, so every collection is empty.
using System;
using System.Reflection;

namespace Microsoft.Office.Tools.Ribbon
{
    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        // The ribbons shown in one Outlook window (explorer or inspector): a collection of the same kind.
        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase
        {
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this.factory }, null);
        }
    }
}
