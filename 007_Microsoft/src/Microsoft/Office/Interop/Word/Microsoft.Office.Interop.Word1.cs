/*
 * Declares managed views of the Word COM objects used to reach and edit a selection: indexing
 * Windows gives a Window, whose Selection property gives a Selection whose Text can be read,
 * replaced or added to through InsertAfter. Each interface is ComImport with a fixed interface ID
 * and InternalCall members, so calls go straight to the native Word object. DispId 0 together with
 * DefaultMember marks the member used when the object itself is read as a value.
 */
namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Text sits at DispId 0 and is also named by DefaultMember, so late-bound access to the object
	/// without a member name reaches Text.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("00020975-0000-0000-C000-000000000046")]
	[global::System.Reflection.DefaultMember("Text")]
	public interface Selection
	{
		[global::System.Runtime.InteropServices.DispId(0)]
		string Text
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(0)]
			[return: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			// The setter marshals the assigned string in as a BSTR under the same DispId as the
			// getter.
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(0)]
			[param: global::System.Runtime.InteropServices.In]
			[param: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// InsertAfter has its own DispId and also takes a BSTR, so it is a separate native call
		/// from the Text setter.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(104)]
		void InsertAfter([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Text);
	}
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("00020962-0000-0000-C000-000000000046")]
	[global::System.Reflection.DefaultMember("Caption")]
	public interface Window
	{
		/// <summary>
		/// The return type is fully qualified, which pins it to Word's Selection rather than the
		/// Outlook interface of the same name.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(4)]
		global::Microsoft.Office.Interop.Word.Selection Selection
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(4)]
			[return: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Caption's DispId 0 matches the DefaultMember attribute on Window, so reading the window
		/// as a value yields its caption.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(0)]
		string Caption
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(0)]
			[return: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(0)]
			[param: global::System.Runtime.InteropServices.In]
			[param: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
	}
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("00020961-0000-0000-C000-000000000046")]
	public interface Windows : global::System.Collections.IEnumerable
	{
		/// <summary>
		/// The indexer takes a VARIANT Index and returns a typed Window, while the inherited
		/// IEnumerable lets callers iterate the windows with foreach.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(0)]
		global::Microsoft.Office.Interop.Word.Window this[[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index]
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[global::System.Runtime.InteropServices.DispId(0)]
			[return: global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
