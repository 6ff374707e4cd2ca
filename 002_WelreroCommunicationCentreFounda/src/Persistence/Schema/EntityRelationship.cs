/*
 * Links a parent entity and a child entity through one member on each side. When either member is
 * not supplied, the constructor creates a hidden member named after the relationship and adds it
 * to that entity's Members. It then points both end members back at this relationship.
 * Relationships are equal when their names match, ignoring case.
 */
#region

using System;
using Welrero.CommunicationCentre.Foundation.Properties;

#endregion

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class EntityRelationship
        : IEquatable<EntityRelationship>
    {
        public EntityRelationship(
            string name,
            Entity parent, Member parentMember,
            Entity child, Member childMember,
            EntityRelationshipType type)
        {
            // An empty name is rejected along with a null one, both as ArgumentNullException; the
            // name also forms the hidden member names.
            if (name == null || name.Length == 0)
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            Parent = parent;

            if (parentMember == null)
            {
                // For a relationship "OrderLines", this creates "OrderLines_HiddenParentMember".
                // IsHidden stops Member.MemberInfo from trying to resolve it on the CLR type.
                parentMember = new Member(parent, name + "_HiddenParentMember");
                parentMember.IsHidden = true;
                parent.Members.Add(parentMember);
            }

            // Any relationship already set on the parent member is overwritten.
            parentMember.EntityRelationship = this;

            ParentMember = parentMember;
            Child = child;
            if (childMember != null)
            {
                // The comparison is by reference, so a child member already bound to a different
                // relationship instance is rejected even when that relationship has the same name.
                if (childMember.EntityRelationship != null && childMember.EntityRelationship != this)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaMemberEndPointForMultipleRelationships,
                                                     childMember.Name, name);
                }
            }
            else
            {
                childMember = new Member(child, name + "_HiddenChildMember");
                childMember.IsHidden = true;
                child.Members.Add(childMember);
            }

            childMember.EntityRelationship = this;

            ChildMember = childMember;
            EntityRelationshipType = type;
        }


        public string Name { get; private set; }

        public Entity Parent { get; private set; }

        public Member ParentMember { get; private set; }

        public Entity Child { get; private set; }

        public Member ChildMember { get; private set; }

        public EntityRelationshipType EntityRelationshipType { get; private set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as EntityRelationship);
        }

        public bool Equals(EntityRelationship other)
        {
            return (other != null && String.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase));
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }
    }
}
