// Stands in for the ribbon objects Office hands to an add-in's callbacks: the IRibbonUI given to
// onLoad (it records what the add-in invalidates) and the IRibbonControl given to every control
// callback (its id, and the window it sits in as context).
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    public sealed class RibbonUI : IRibbonUI
    {
        public RibbonUI()
        {
            this.InvalidatedControls = new List<string>();
        }

        // How often the whole ribbon was invalidated.
        public int Invalidations { get; private set; }

        // The ids passed to InvalidateControl, in order.
        public List<string> InvalidatedControls { get; private set; }

        public void Invalidate()
        {
            this.Invalidations++;
        }

        public void InvalidateControl(string ControlID)
        {
            this.InvalidatedControls.Add(ControlID);
        }
    }

    public sealed class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context = null)
        {
            this.Id = id;
            this.Context = context;
        }

        public string Id { get; private set; }

        // The explorer or inspector (Outlook) or the window (Word) the control sits in.
        public object Context { get; private set; }
    }
}
