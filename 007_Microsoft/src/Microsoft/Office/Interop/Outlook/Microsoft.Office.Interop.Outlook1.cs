/*
 * Declares managed views of Outlook COM objects: two event-handler delegate signatures and the
 * Recipients and Selection collection interfaces. Each interface is ComImport with a fixed
 * interface ID, so a native COM object cast to it is queried for that ID rather than implemented
 * in managed code. Members have InternalCall bodies and DispIds, so the runtime forwards each call
 * to the native object. Marshaling attributes fix the native type of every argument and return
 * value, such as BSTR strings, VARIANT indexes and interface pointers.
 */
namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// Handler shape for a new-inspector event; the argument arrives as a native interface pointer
	/// wrapped in the typed Inspector interface.
	/// </summary>
	public delegate void InspectorsEvents_NewInspectorEventHandler([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Inspector Inspector);
	/// <summary>
	/// The added item is marshaled as IDispatch and typed only as object, so a handler has to cast
	/// it to a concrete item interface to use its members.
	/// </summary>
	public delegate void ItemsEvents_ItemAddEventHandler([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Item);
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("0006303B-0000-0000-C000-000000000046")]
	public interface Recipients : global::System.Collections.IEnumerable
	{
		/// <summary>
		/// Members of a ComImport interface without an explicit interface type map to vtable slots
		/// in declaration order, so inserting or reordering members changes which native method
		/// each call reaches.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(80)]
		int Count
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(80)]
			get;
		}

		/// <summary>
		/// DispId 0 makes this the default member, and Index goes across as a VARIANT, so an int or
		/// a string is passed through for the native side to interpret, whereas Remove below takes
		/// only an int.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(0)]
		Recipient this[[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index]
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(0)]
			[return: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Name is sent as a BSTR, and the returned Recipient is an interface pointer wrapped in
		/// the typed interface.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(111)]
		[return: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		Recipient Add([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(84)]
		void Remove([global::System.Runtime.InteropServices.In] int Index);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(126)]
		bool ResolveAll();
	}
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("00063087-0000-0000-C000-000000000046")]
	public interface Selection : global::System.Collections.IEnumerable
	{
		[global::System.Runtime.InteropServices.DispId(80)]
		int Count
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(80)]
			get;
		}

		/// <summary>
		/// Unlike the Recipients indexer, this one returns object marshaled as IDispatch, so the
		/// result has no static item type and must be cast.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(0)]
		object this[[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index]
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(0)]
			[return: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
			get;
		}
	}
}
