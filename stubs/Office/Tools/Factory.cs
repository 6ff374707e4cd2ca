// Stands in for the VSTO runtime's factories and the collections they create
// (Microsoft.Office.Tools.Factory, CustomTaskPaneCollection; Microsoft.Office.Tools.Outlook.Factory;
// Microsoft.Office.Tools.Ribbon.RibbonFactory). OfficeStandIn.AddInHost implements the factories.
using System;
using System.ComponentModel;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        Ribbon.RibbonFactory GetRibbonFactory();

        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider hostContext, object hostItem, string primaryCookie, string identifier, object containerComponent);
    }

    // The add-ins add no task panes; the collection only takes part in initialization and disposal.
    public sealed class CustomTaskPaneCollection : ISupportInitialize, IDisposable
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory
    {
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }
}
