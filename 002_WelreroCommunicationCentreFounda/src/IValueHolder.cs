/*
 * Internal contract for holding a member's value, bound through SetParameters to a session, parent
 * business object and schema member.
 */
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;

namespace Welrero.CommunicationCentre.Foundation
{
	internal interface IValueHolder
	{
		void SetParameters(Session session, BusinessObject parent, Member lazyLoadedMember);

		object Value { get; set; }
		/// <summary>
		/// Read-only, unlike Value, which can also be assigned.
		/// </summary>
		object UnderlyingValue { get; }

		bool LazyLoaded { get; }
	}
}
