// Stands in for the VSTO runtime's Outlook add-in base and form-region types
// (Microsoft.Office.Tools.Outlook.OutlookAddInBase, FormRegionCollectionBase, IFormRegion).
// The add-ins declare no form regions, so every form-region collection is empty.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Outlook
{
    public abstract class OutlookAddInBase : AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }

        public IList<IFormRegion> GetFormRegions()
        {
            return new List<IFormRegion>();
        }

        public FormRegionCollectionBase GetFormRegions(object windowOrInspector, Type formRegionCollectionType)
        {
            return (FormRegionCollectionBase)Activator.CreateInstance(formRegionCollectionType, new List<IFormRegion>());
        }
    }

    public interface IFormRegion
    {
    }

    public abstract class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list)
            : base(list)
        {
        }
    }
}
