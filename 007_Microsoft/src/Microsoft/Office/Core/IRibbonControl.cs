/*
 * COM interface giving a ribbon control's identifier as a BSTR string and its context as a
 * late-bound IDispatch object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
  [ComImport]
  [Guid("000C0395-0000-0000-C000-000000000046")]
  public interface IRibbonControl
  {
    /// <summary>
    /// Calls go by dispatch id, so ids 1 and 2 must match the host's.
    /// </summary>
    [DispId(1)]
    string Id { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(2)]
    object Context { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
  }
}
