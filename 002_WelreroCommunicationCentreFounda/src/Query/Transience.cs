using System;

namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Identifies the extent of transient, or life-cycled, objects that should be considered when executing a query.
	/// </summary>
	[Flags()]
	public enum Transience
	{
		/// <summary>
		/// Transient objects with no classification are not considered a candidate.
		/// </summary>
		None = 0x1,
		
		/// <summary>
		/// Historic transient objects should be considered a candidate.
		/// </summary>
		Historic = 0x0002,
		
		/// <summary>
		/// Current transient objects should be considered a candidate.
		/// </summary>
		Current = 0x0004,
		
		/// <summary>
		/// The transient objects that are valid today; the same as <see cref="Current"/>.
		/// </summary>
		Transient = Current,

		/// <summary>
		/// Future transient objects should be considered a candidate.
		/// </summary>
		Future = 0x0008,
		
		/// <summary>
		/// All transient objects should be considered a candidate.
		/// </summary>
		All = Historic + Current + Future,
	}
}
