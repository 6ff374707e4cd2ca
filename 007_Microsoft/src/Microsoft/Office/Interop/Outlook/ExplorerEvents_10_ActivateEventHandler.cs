/*
 * Parameterless handler signature for an Outlook explorer's Activate event.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_ActivateEventHandler();
}
