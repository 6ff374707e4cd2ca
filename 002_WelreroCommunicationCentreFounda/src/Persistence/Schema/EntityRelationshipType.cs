namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
	/// <summary>
	/// Enumerates the possible forms of relationship between two instances of a <see cref="BusinessObject">business object</see>.
	/// </summary>
	public enum EntityRelationshipType
	{
		/// <summary>
		/// One-to-one relationship.
		/// </summary>
		OneToOne, 
	
		/// <summary>
		/// One-to-many relationship.
		/// </summary>
		OneToMany,
		
		/// <summary>
		/// Many-to-one relationship.
		/// </summary>
		ManyToOne,
		
		/// <summary>
		/// Many-to-many relationship.
		/// </summary>
		ManyToMany,

		/// <summary>
		/// A relationship whose members are filled from both sides when business objects are built.
		/// </summary>
		Both
	}
}
