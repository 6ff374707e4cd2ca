/*
 * Plain data holder extending ProductDTO with a Guid identifier, flex-element text and a
 * description.
 */
using System;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	[IgnoreInCodeCoverage]
	public class MembershipTypeDTO : ProductDTO
	{
		/// <summary>
		/// The new modifier hides ProductDTO's Id, so code that accesses this object through a
		/// ProductDTO reference gets the base member.
		/// </summary>
		public new Guid Id { get; set; }
        public string FlexElements { get; set; }

        public string Description { get; set; }
    }
}
