/*
 * Parameterless handler signature for an Outlook inspector's Close event.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void InspectorEvents_CloseEventHandler();
}
