/*
 * COM handle for refreshing a ribbon: Invalidate refreshes all of its controls, while
 * InvalidateControl refreshes one control chosen by its id string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
  [ComImport]
  [Guid("000C03A7-0000-0000-C000-000000000046")]
  public interface IRibbonUI
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    void Invalidate();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    void InvalidateControl([In, MarshalAs(UnmanagedType.BStr)] string ControlID);
  }
}
