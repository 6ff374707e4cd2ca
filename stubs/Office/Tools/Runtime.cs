// Stands in for the VSTO runtime types the generated add-in code names
// (Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute, ICachedDataProvider).
// OfficeStandIn.AddInHost finds the add-in class of an assembly by its StartupObject attribute.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}
