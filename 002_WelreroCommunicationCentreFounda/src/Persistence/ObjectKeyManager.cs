/*
 * Tracks the foreign keys that one relationship member of a business object currently points at.
 * It holds a single ObjectKey when this member's side of the relationship refers to one object, or
 * a collection of keys when it refers to many. IsToMany decides which of the two stores may be
 * used, and ForeignKey and ForeignKeys throw NotSupportedException when used from the wrong side.
 * A static helper builds an ObjectKey with no key value for a business object type found in a
 * mapping schema.
 */
using System;
using System.Collections.ObjectModel;

using Welrero.CommunicationCentre.Foundation.Persistence.Schema;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
	public class ObjectKeyManager
	{
		#region Member Data Fields
		Member _relationshipMember;
		ObjectKey _foreignKey;
		Collection<ObjectKey> _foreignKeys;
		/// <summary>
		/// Null until IsToMany is first read; after that it caches the computed answer, so the
		/// relationship type is only evaluated once per manager.
		/// </summary>
		bool? _isToMany;
		#endregion

		#region Constructor
		internal ObjectKeyManager(Member relationshipMember)
		{
			if(relationshipMember == null)
			{
				throw new ArgumentNullException("relationshipMember");
			}
			_relationshipMember = relationshipMember;
			// The collection is created for every manager, including to-one ones, where
			// ForeignKeys never returns it.
			_foreignKeys = new Collection<ObjectKey>();
		}
		#endregion

		#region Properties
		public Member RelationalMember
		{
			get { return _relationshipMember; }
		}

		public ObjectKey ForeignKey
		{
			get
			{
				if (IsToMany)
				{
					// A to-many member must use ForeignKeys instead, so the single key and the
					// collection are never both in use.
					throw new NotSupportedException(Properties.Resources.ObjectKeyManagerForeignKeyToMany);
				}
				return _foreignKey;
			}
			set
			{
				if (IsToMany)
				{
					throw new NotSupportedException(Properties.Resources.ObjectKeyManagerForeignKeyToMany);
				}
				_foreignKey = value;
			}
		}

		public Collection<ObjectKey> ForeignKeys
		{
			get
			{
				if (!IsToMany)
				{
					throw new NotSupportedException(Properties.Resources.ObjectKeyManagerForeignKeysToOne);
				}
				return _foreignKeys;
			}
		}



		public bool IsToMany
		{
            get
			{
				if (!_isToMany.HasValue)
				{
					// To-many when the relationship is many-to-many, when this member is the
					// parent side of a one-to-many, or when it is not the parent side of a
					// many-to-one; for example, a one-to-many member with IsParentSide false gives
					// false and uses ForeignKey.
					_isToMany =
						_relationshipMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToMany ||
						(_relationshipMember.IsParentSide && _relationshipMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.OneToMany) ||
						(!_relationshipMember.IsParentSide && _relationshipMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToOne);
				}
				return _isToMany.Value;
			}
      }
      #endregion


      #region public static methods

      /// <summary>
      /// Creates an empty <see cref="ObjectKey">ObjectKey</see> for a specified businessObjectType, using the schema provided to retrieve the  Entity.
      /// </summary>
      /// <param name="schema">
      /// MappingSchema to use. It is used to retrieve Entity for businessObjectType.
      /// </param>
      /// <param name="businessObjectType">
      /// Type that this ObjectKey is for.
      /// </param>
      /// <returns></returns>
      /// <exception cref="ArgumentNullException">schema or businessObjectType is null.</exception>
      /// <exception cref="ContextException">When schema is not a schema containing representation of businessObjectType.</exception>
      public static ObjectKey CreateEmptyObjectKey(MappingSchema schema, Type businessObjectType)
      {
         if (schema == null) {
            throw new ArgumentNullException("schema");
         }
         if (businessObjectType == null) {
            throw new ArgumentNullException("businessObjectType");
         }
         // Types not derived from BusinessObject are rejected before the schema lookup.
         if (! typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
            throw new ContextException(
               string.Format(System.Globalization.CultureInfo.CurrentUICulture,
                  Foundation.Properties.Resources.ContextExceptionNotBusinessObjectType, businessObjectType.FullName));
         }
         Entity entity = schema.EntitySchema.GetEntityForType(businessObjectType);
         if (entity == null) {
            throw new ContextException(
               string.Format(System.Globalization.CultureInfo.CurrentUICulture,
                  Foundation.Properties.Resources.ContextExceptionTypeNotInSchema, businessObjectType.FullName));
         }
         // Only the entity is given here; no key value is assigned, so the caller must set
         // KeyValue.
         return new ObjectKey(entity);
      }
      #endregion
   }
}
