/*
 * Pairs an entity relationship with either one database relationship or a child and a parent
 * relationship. BusinessObjectBuilder reads Relationship and its ColumnJoin, so it depends on maps
 * made with the two-argument constructor.
 */
using System;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class RelationshipMap
    {
        public RelationshipMap(Relationship relationship, EntityRelationship entityRelationship)
        {
            this.Relationship = relationship;
            this.EntityRelationship = entityRelationship;                                    
        }

        /// <summary>
        /// This form leaves Relationship null, so code that reads Relationship, as
        /// BusinessObjectBuilder does, cannot use maps built this way.
        /// </summary>
        public RelationshipMap(EntityRelationship entityRelationship, Relationship childRelationship, Relationship parentRelationship)
        {
            this.EntityRelationship = entityRelationship;
            this.ChildRelationship = childRelationship;
            this.ParentRelationship = parentRelationship;
        }
        

        public Relationship ChildRelationship { get; private set; }
        public Relationship ParentRelationship { get; private set; }

        public Relationship Relationship { get; private set; }        
        public EntityRelationship EntityRelationship { get; private set; }
    }
}
