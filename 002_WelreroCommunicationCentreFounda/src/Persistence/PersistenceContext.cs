using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Collections;
using System.Linq;
using System.Reflection;

using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;


namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    /// <summary>
    /// Records Businessobjects in memory; manages ObjectKeys. Class is abstract.
    /// </summary>
    public abstract class PersistenceContext
    {
        // do not access these members directly - use properties where available
        private Session _session;
        private IdentityMap _identityMap;
        
        MappingSchema _mappingSchema;

        internal PersistenceContext(Session session)
        {
	        _identityMap = new IdentityMap();

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            _session = session;
            _mappingSchema = session.Schema;

            if (_mappingSchema.EntitySchema == null)
            {
                throw new ArgumentException("The MappingSchema contains no object definitions.", "session");
            }

            _mappingSchema.EntitySchema.Compile();
        }

        /// <summary>
        /// Add BusinessObject to context, setting its ObjectKeys
        /// </summary>
        /// <remarks>
        /// </remarks>
        public ObjectInfo Add(BusinessObject obj) {
            return Add(obj, true);
        }

        internal ObjectInfo Add(BusinessObject obj, bool insert) {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            ObjectInfo info = null;

            bool added = false;
            if (!insert || !_identityMap.Contains(obj)) {
                info = CreateObjectInfo(obj);
                if (insert) {
                    _identityMap.Add(info, obj);
                    added = true;
                }
            } else {
                info = _identityMap[obj];
            }

            foreach (ObjectKeyManager manager in info.Managers) {
                if (manager.RelationalMember.IsLazyLoadable) {
                    IValueHolder valueHolder = (IValueHolder) manager.RelationalMember.ValueHolderField.GetValue(obj);
                    if (valueHolder == null) {
                        throw new ContextException(
                            String.Format(CultureInfo.CurrentUICulture,
                                "Lazy loading of '{0}.{1}' failed: the valueHolder field does not contain an instance of IValueHolder",
                                manager.RelationalMember.DeclaringType.Name, manager.RelationalMember.Name));
                    }

                    if (!valueHolder.LazyLoaded) {
                        valueHolder.SetParameters(_session, obj, manager.RelationalMember);
                    }
                }
            } // foreach

            // raises BusinessObjectAdded
            if (added) {
                OnBusinessObjectAdded(obj, info);
            }

            // returns the details of the added object
            return info;
        }

        /// <summary>
        /// Called when an instance of BusinessObject added in context.
        /// </summary>
        /// <remarks>Does nothing.</remarks>
        protected virtual void OnBusinessObjectAdded(BusinessObject obj, ObjectInfo info)
        { 
        }

      /// <summary>
      /// Called when an instance of BusinessObject removed in context.
      /// </summary>
      /// <remarks>Does nothing.</remarks>
      protected virtual void OnBusinessObjectRemoved(BusinessObject obj, ObjectInfo info)
      {

      }

      /// <summary>
      /// Remove a BusinessObject's representation from IdentityMap
      /// </summary>
      public void Remove(BusinessObject businessObject)
      {

        ObjectInfo info = _identityMap[businessObject];

        if (info != null)
        {
          OnBusinessObjectRemoved(businessObject, info);
   
          _identityMap.Remove(info);
        }
   
      }
    
	 internal MappingSchema MappingSchema
	   {
            get { return _mappingSchema; }
      }

	   internal virtual IdentityMap IdentityMap
	   {
		   get
		   {
			   return _identityMap;
		   }
	   }

		/// <summary>
		/// Retrieves a BusinessObject from the BusinessObjectRepresentation
		/// </summary>
		public BusinessObject GetBusinessObject(ObjectKey key)
		{
			if (key == null)
			{
				return null;
			}

            ObjectInfo objInfo = new ObjectInfo(key);
            return _identityMap[objInfo];
		}

		public ObjectInfo GetObjectInfo(ObjectKey key)
		{
		    ObjectInfo objInfo = new ObjectInfo(key);
		    BusinessObject businessObject = _identityMap[objInfo];

		    return businessObject != null ? _identityMap[businessObject] : null;
		}

		/// <summary>
		/// Create an ObjectKey for a BusinessObject
		/// </summary>
		public ObjectKey CreateObjectKey(BusinessObject obj)
		{
			Entity entity = MappingSchema.EntitySchema.GetEntityForType(obj.GetType());
			if (entity == null)
			{
				return null;
			}
			ObjectKey result = new ObjectKey(entity);
			result.KeyValue = entity.KeyMember.MemberInfo.GetValue(obj);
			return result;
		}

		protected ObjectInfo CreateObjectInfo(BusinessObject obj)
		{
			ObjectKey key = CreateObjectKey(obj);
			if (key == null)
			{
				throw new ContextException(
					String.Format(CultureInfo.CurrentUICulture, "'{0}' cannot be found in the MappingSchema",
								  obj.GetType().FullName));
			}
			key.Validate();
			return new ObjectInfo(key);
		}

		protected internal void ConstructGraph(ObjectInfo objInfo, BusinessObject obj)
		{
			for (int i = (objInfo.Managers.Count - 1); i >= 0; i--)
			{
				ObjectKeyManager manager = objInfo.Managers[i];
				Member relationMember = manager.RelationalMember; // relational member
				if (relationMember.IsHidden) {
					continue;
				}

				if (manager.IsToMany) {
					IEnumerable propertyValue = (relationMember.IsLazyLoadable
						? (relationMember.ValueHolderField.GetValue(obj) as IValueHolder).UnderlyingValue
						: relationMember.MemberInfo.GetValue(obj)) as IEnumerable;
					if (propertyValue != null) {
						TraverseCollection(propertyValue, objInfo, manager, false);
					}
				} else {
					try {
						object oldBusinessObjectId = DBNull.Value;
						if (manager.ForeignKey != null) {
							oldBusinessObjectId = manager.ForeignKey.KeyValue;
						}

						BusinessObject relatedObject = (relationMember.IsLazyLoadable
													? (relationMember.ValueHolderField.GetValue(obj) as IValueHolder).UnderlyingValue
													: relationMember.MemberInfo.GetValue(obj)) as BusinessObject;
						if (relatedObject != null) {
							//when the property is one-to-one bidirectional
							//and the related is changed, then the old related should be destroyed
							if (oldBusinessObjectId != DBNull.Value && !oldBusinessObjectId.Equals(relatedObject.Id)) {
								DestroyOldForeignKey(manager.RelationalMember, oldBusinessObjectId);
							}
							HandleRelatedObject(relatedObject, objInfo, manager, false);
						} else {
							//the related was set to null
							//if the relation is not self, destroy the related business object
							if (oldBusinessObjectId != DBNull.Value
								&& manager.RelationalMember.DeclaringType.Equals(manager.RelationalMember.LinkedMember.DeclaringType) == false) {
									DestroyOldForeignKey(manager.RelationalMember, oldBusinessObjectId);
								}
						}
					} catch (NullReferenceException ex) {
						ex.ToString();
						throw;
					}

				} // else
			} // for
		} // ConstructGraph

		private void DestroyOldForeignKey(Member relationMember, object oldBusinessObjectId) {
			ObjectInfo linkedObjInfo = IdentityMap[(Guid)oldBusinessObjectId];
			if (linkedObjInfo != null) {
				ObjectKeyManager linkedManager = linkedObjInfo.Managers.FirstOrDefault(m => m.RelationalMember.Name == relationMember.LinkedMember.Name);
				if (linkedManager.IsToMany) {
					linkedManager.ForeignKeys.Clear();
				}
			}
		}

		private void TraverseCollection(IEnumerable collection, ObjectInfo objInfo, ObjectKeyManager manager, bool destroy) {
			manager.ForeignKeys.Clear();
			IEnumerator enumerator = collection.GetEnumerator();
			while (enumerator.MoveNext()) {
				BusinessObject businessObject = enumerator.Current as BusinessObject;
				if (businessObject == null) {
					continue;
				}
				HandleRelatedObject(businessObject, objInfo, manager, destroy);
			}
		}

		private void HandleRelatedObject(BusinessObject relatedObject, ObjectInfo objInfo, 
											ObjectKeyManager manager, bool destroy) {
			ObjectInfo relatedObjInfo;
			if (!IdentityMap.Contains(relatedObject)) {
				relatedObjInfo = Add(relatedObject);
			} else {
				relatedObjInfo = IdentityMap[relatedObject];
			}

			if (manager.IsToMany) {
				if (destroy) {
					if (manager.ForeignKeys.Contains(relatedObjInfo.ObjectKey)) {
						manager.ForeignKeys.Remove(relatedObjInfo.ObjectKey);
					}
				} else {
					if (!manager.ForeignKeys.Contains(relatedObjInfo.ObjectKey)) {
						manager.ForeignKeys.Add(relatedObjInfo.ObjectKey);
					}
				}
			} else {
				if (destroy) {
					manager.ForeignKey = null;
				} else {
					manager.ForeignKey = relatedObjInfo.ObjectKey;
				}
			}

			ObjectKeyManager linkedManager = relatedObjInfo[manager.RelationalMember.LinkedMember.Name];
			if (linkedManager.IsToMany) {
				if (destroy) {
					if (linkedManager.ForeignKeys.Contains(objInfo.ObjectKey)) {
						linkedManager.ForeignKeys.Remove(objInfo.ObjectKey);
					}
				} else {
					if (!linkedManager.ForeignKeys.Contains(objInfo.ObjectKey)) {
						linkedManager.ForeignKeys.Add(objInfo.ObjectKey);
					}
				}
			} else {
				if (destroy) {
					linkedManager.ForeignKey = null;
				} else {
					linkedManager.ForeignKey = objInfo.ObjectKey;
				}
			}
		}


        protected internal void DestroyGraph(ObjectInfo info, BusinessObject obj)
        {
            foreach (ObjectKeyManager manager in info.Managers)
            {
                Member relationMember = manager.RelationalMember; // relational member
                if (relationMember.IsHidden) {
                    continue;
                }

                if (manager.IsToMany) {
                    IEnumerable propertyValue = (relationMember.IsLazyLoadable
                                               ? (relationMember.ValueHolderField.GetValue(obj) as IValueHolder).UnderlyingValue
                                               : relationMember.MemberInfo.GetValue(obj)) as IEnumerable;
                    if (propertyValue != null) {
                        TraverseCollection(propertyValue, info, manager, true);
                    }
                } else {
                    BusinessObject relatedObject = (relationMember.IsLazyLoadable
                                                ? (relationMember.ValueHolderField.GetValue(obj) as IValueHolder).UnderlyingValue
                                                : relationMember.MemberInfo.GetValue(obj)) as BusinessObject;
                    if (relatedObject != null) {
                        HandleRelatedObject(relatedObject, info, manager, true);
                    }
                } // else
            } // foreach
        } // DestroyGraph


        public Collection<BusinessObject> BuildChangedObjectsList(BusinessObject obj, bool checkIfDirty)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            Collection<BusinessObject> changedObjectsList = new Collection<BusinessObject>();
            BuildChangedObjectsList(obj, changedObjectsList, new Dictionary<BusinessObject, string>(), checkIfDirty);

            return changedObjectsList;
        }


        private void BuildChangedObjectsList(BusinessObject obj, Collection<BusinessObject> list, Dictionary<BusinessObject, string> visitedObjects, bool checkIfDirty)
        {
            if (visitedObjects.ContainsKey(obj))
            {
                if (
                        //object is in the process of building the list
                        //don't process
                        String.IsNullOrEmpty(visitedObjects[obj])

                        //object has been built for the list from all visiting paths
                        //don't process
                        //"!" - defined in code below
                        || visitedObjects[obj].Equals("!")
                    )
                {
                    return;
                }
            }

            ObjectInfo info;
            if (!_identityMap.Contains(obj)  || (info = _identityMap[obj]) == null)
            {
                throw new ContextException(
                    String.Format(CultureInfo.CurrentUICulture,
                    "BusinessObject '{0}' not found! Make sure the BusinessObject is registered with the PersistenceContext " +
                    "before attempting to perform persistence operations on it.", obj));
            }

            //clean dirty list
            this.IdentityMap.Clean();
            
            ConstructGraph(info, obj);

            ObjectKeyManager[] managers = new ObjectKeyManager[info.Managers.Count];
            info.Managers.CopyTo(managers, 0);

            IEnumerable<ObjectKeyManager> managersList;

            //"visitedObjects" Stores the business objects visited during build operation
            //business objects with state stored in the dictionary indicate that they are partially visited during the first run.
            //business objects with "!" (or in other words, IsNullOrEmpty () != true) indicate that they have been counted.
            //states are stored to prevent stack overflow
            //e.g. A<-->B(one to many) and 
            //     C<-->B(many to many)
            //the build steps of C:
            //1. get business object C
            //2. loop through C's relationships
            //3. get C's many to many related business objects B

            //4. get business object B (list of business object B related to C)
            //5. loop through B's relationships
            //6. for A<-->B(one to many) [the same code path, so same relationship. In a different run, this can be treated as it's the first run]
            //   since C has not been completed, go back to C
            //7. [stack overflow]
            bool IsFirstRun = false;
            if (!visitedObjects.ContainsKey(obj))
            {
                visitedObjects.Add(obj, "");

                //if it's the first time processing the business object,
                //all managers are processed.
                managersList = managers;
                IsFirstRun = true;
            }
            else
            {
                //if the business object has already been processed, process only the many to many relationships
                //because the way the relationships are stored (as is)
                //errors might be cause if managers other than many to many are not processed
                managersList = managers.Where(
                    m => m.RelationalMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToMany
                        //relationship has not been visited/processed during the current run
                        && !visitedObjects[obj].Contains(m.RelationalMember.EntityRelationship.Name)
                );
            }

            //if it's not been visited for the first run and no many to many relationships to be processed
            //just quit!
            if (!IsFirstRun && managersList.Count () == 0)
            {
                visitedObjects[obj] = "!";
                return;
            }


            foreach (ObjectKeyManager manager in managersList)
            {
                if (manager.RelationalMember.IsLazyLoadable 
                    && !(TypeHelper.GetValue(manager.RelationalMember.ValueHolderField, obj) as IValueHolder).LazyLoaded)
                {
                    continue;
                }

                //relationship (collection of relationships) has been processed when it's many to many
                if (manager.RelationalMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToMany)
                {
                    visitedObjects[obj] += manager.RelationalMember.EntityRelationship.Name + " ";
                    HandleManyToManyManager(manager, obj, list, visitedObjects, checkIfDirty);
                }

                else if (manager.IsToMany)
                {
                    HandleOneToManyManager(manager, obj, list, visitedObjects, checkIfDirty);
                }
                else
                {
                    HandleToOneManager(manager, obj, list, visitedObjects, checkIfDirty);
                }
            }


            if (obj.State != BusinessObjectState.Unchanged
                && !list.Contains(obj))
            {
                list.Add(obj);
            }
        }


        private void HandleToOneManager(ObjectKeyManager manager,
            BusinessObject obj,
            Collection<BusinessObject> list,
            Dictionary<BusinessObject, string> visitedObjects, bool checkIfDirty
        )
        {
            if (manager == null || manager.ForeignKey == null)
            {
                return;
            }

            if (obj.State == BusinessObjectState.Unchanged)
            {
                if (!object.Equals(
                            //OriginalValueRecord was initialised to a DataRow (BusinessObject.cs - Initialize ())
    						obj.OriginalValueRecord[
    							manager.RelationalMember.Alias ?? manager.RelationalMember.Name
    						],
    						manager.ForeignKey.KeyValue
                    )
                )
                {
                    obj.State = BusinessObjectState.Updated;
                }
            }


            BusinessObject relatedObject = GetBusinessObject(manager.ForeignKey);
            if (relatedObject != null)
            {
                this.BuildChangedObjectsList(relatedObject, list, visitedObjects, checkIfDirty);
            }

        }

        private void HandleOneToManyManager(
            ObjectKeyManager manager,
            BusinessObject obj,
            Collection<BusinessObject> list,
            Dictionary<BusinessObject, string> visitedObjects,
            bool checkIfDirty
        )
        {
            ObjectKey[] relatedManagerList = new ObjectKey[manager.ForeignKeys.Count];
            manager.ForeignKeys.CopyTo(relatedManagerList, 0);

            foreach (ObjectKey objKey in relatedManagerList)
            {
                BusinessObject relatedObject = GetBusinessObject(objKey);

                //session.Delete is changing the state of deleted original object
                //however the business object might not be available in the context
                if (relatedObject == null)
                {
                    if (manager.RelationalMember.IsHidden) {
                        //Remove ObjectKey from one-to-many relationship if it is a hidden property
                        manager.ForeignKeys.Remove(objKey);
                    } else if (manager.RelationalMember.IsLazyLoadable 
                            && manager.RelationalMember.MemberInfo is FieldInfo
                            //if the business object is not loaded, it cannot be recreated!
                            //error out to indicate that there may be data loss
                            && (((FieldInfo) manager.RelationalMember.MemberInfo).GetValue(obj) as IValueHolder).LazyLoaded) 
                    {
                        throw new ContextException(String.Format(CultureInfo.CurrentUICulture, "LazyLoaded member '{0}.{1}' gone; possible data loss.", obj.GetType().Name, manager.RelationalMember.Name));
                    }
                }
                else
                {
                    this.BuildChangedObjectsList(relatedObject, list, visitedObjects, checkIfDirty);
                }

            }

            if (manager.RelationalMember.IsHidden)
            {
                return;
            }

            //scan for related objects that are removed from the relationship
            Member linkedMember = manager.RelationalMember.LinkedMember;
            foreach (BusinessObject relatedObject in this.IdentityMap.GetBusinessObjects(linkedMember.DeclaringType))
            {
                ObjectKeyManager linkedManager
                    = this.IdentityMap[relatedObject].Managers.First(m => (m.RelationalMember == linkedMember));

                if (linkedManager.ForeignKey == null)
                {
                    continue;
                }

                //both object keys are the same
                if (obj.Id.Equals(linkedManager.ForeignKey.KeyValue)
                    //but the keys are not found in current graph
                    && !relatedManagerList.Any(k => relatedObject.Id.Equals(k.KeyValue))
                )
                {
                    linkedManager.ForeignKey = null;
                    if (relatedObject.State == BusinessObjectState.Unchanged)
                    {
                        relatedObject.State = BusinessObjectState.Updated;
                    }

                    this.BuildChangedObjectsList(relatedObject, list, visitedObjects, checkIfDirty);
                }
            }
        }


        private void HandleManyToManyManager(ObjectKeyManager manager,
            BusinessObject obj,
            Collection<BusinessObject> list,
            Dictionary<BusinessObject, string> visitedObjects,
            bool checkIfDirty
        )
        {
            if (manager.ForeignKeys.Count == 0)
            {
                if (obj.State == BusinessObjectState.Updated
                    || obj.State == BusinessObjectState.Unchanged)
                {
                    if (checkIfDirty && _session.PersistenceProvider.CheckManyToManyIsDirty(obj, manager.RelationalMember))
                    {
                        obj.State = BusinessObjectState.Updated;
                    }
                }
            }

            ObjectKey[] relatedManagerList = new ObjectKey[manager.ForeignKeys.Count];
            manager.ForeignKeys.CopyTo(relatedManagerList, 0);

            foreach (ObjectKey objKey in relatedManagerList)
            {

                BusinessObject relatedObject = GetBusinessObject(objKey);
                if (relatedObject == null && manager.RelationalMember.IsHidden)
                {
                    //simply remove related business object in dataset
                    manager.ForeignKeys.Remove(objKey);
                    continue;
                }


                if (
                        obj.State == BusinessObjectState.Unchanged
                     && visitedObjects[obj].Contains(manager.RelationalMember.EntityRelationship.Name)
                     && manager.RelationalMember.IsLazyLoadable
                    && (TypeHelper.GetValue(manager.RelationalMember.ValueHolderField, obj) as IValueHolder).LazyLoaded
                    )
                {
                    if (checkIfDirty && _session.PersistenceProvider.CheckManyToManyIsDirty(obj, manager.RelationalMember))
                    {
                        obj.State = BusinessObjectState.Updated;
                    }
                }

                if (relatedObject != null)
                {
                    BuildChangedObjectsList(relatedObject, list, visitedObjects, checkIfDirty);
                }
            }

        }
       
        internal List<BusinessObject> PrepareForDeletion(BusinessObject obj, bool deleteObjectOnly)
        {
            List<BusinessObject> changedObjects = new List<BusinessObject>();

            ObjectInfo info = this.IdentityMap[obj];
            //iterate over ObjectKeyManagers in info
            foreach (ObjectKeyManager manager in info.Managers)
            {
                Member relationalMember = manager.RelationalMember;

                if ((manager.IsToMany) && (manager.ForeignKeys.Count > 0))
                {
                    foreach (ObjectKey foreignKey in manager.ForeignKeys)
                    {
                        DeleteReference(
                            foreignKey,
                            relationalMember,
                            info,
                            obj,
                            changedObjects,
                            deleteObjectOnly
                        );
                    }
                    manager.ForeignKeys.Clear();
                }
                else if ((! manager.IsToMany) && (manager.ForeignKey != null))
                {
                    DeleteReference(
                        manager.ForeignKey,
                        relationalMember,
                        info,
                        obj,
                        changedObjects,
                        deleteObjectOnly
                    );
                    manager.ForeignKey = null;
                }
            }

            if (deleteObjectOnly)
            {
                // even if the object isn't marked for deletion from the DB, the reference has to be removed from the context
                // so that it doesn't get passed to ConstructGraph later and generate a related object with no record for itself in the DB
                _identityMap.Remove(info);
            }

            return changedObjects;
        }

        private void DeleteReference(ObjectKey foreignKey, Member relationalMember, ObjectInfo objInfo, BusinessObject obj, List<BusinessObject> changedObjects, bool deleteObjectReferenceOnly)
        {

            BusinessObject relatedObject = this.GetBusinessObject(foreignKey);
            if (relatedObject != null)
            {
                ObjectInfo relatedObjInfo = this.IdentityMap[relatedObject];
                ObjectKeyManager relatedObjManager = relatedObjInfo[relationalMember.LinkedMember.Name];

                #region remove from collection on related object
                if (! relationalMember.LinkedMember.IsHidden)
                {
                    // remove from collection on related object
             
                    if (relatedObjManager.IsToMany)
                    {
                        
                        IList parentObject = null;
                        if (relationalMember.LinkedMember.IsLazyLoadable)
                        {
                            IValueHolder valueHolder = TypeHelper.GetValue(relationalMember.LinkedMember.ValueHolderField, relatedObject) as IValueHolder;

                            if (! deleteObjectReferenceOnly)
                            {
                                parentObject = valueHolder.Value as IList;
                            }
                        }
                        else 
                        {
                            parentObject = relationalMember.LinkedMember.MemberInfo.GetValue(relatedObject) as IList;
                        }

                        if ((parentObject != null) && (parentObject.Contains(obj)))
                        {
                            parentObject.Remove(obj);
                        }
                    }
                    else
                    {
                        if (relationalMember.LinkedMember.IsLazyLoadable)
                        {
                            IValueHolder valueHolder = TypeHelper.GetValue(relationalMember.LinkedMember.ValueHolderField, relatedObject) as IValueHolder;
                            valueHolder.Value = null;
                        }
                        else
                        {
                            relationalMember.LinkedMember.MemberInfo.SetValue(relatedObject, null, relationalMember.LinkedMember.ConvertToLocalTime  ? ConversionOptions.SetDateTimeKind : ConversionOptions.Default);
                        }
                    }
                }
                #endregion

                if (!relationalMember.IsHidden)
                {
                    #region remove from collection on this object
                    // remove from collection on this object

                    if (objInfo[relationalMember.Name].IsToMany)
                    {
                        
                        IList parentObject = null;
                        if (relationalMember.IsLazyLoadable)
                        {
                            IValueHolder valueHolder = TypeHelper.GetValue(relationalMember.ValueHolderField, obj) as IValueHolder;

                            if (!deleteObjectReferenceOnly)
                            {
                                parentObject = valueHolder.Value as IList;
                            }
                        }
                        else
                        {
                            parentObject = relationalMember.MemberInfo.GetValue(obj) as IList;
                        }

                        if ((parentObject != null) && (parentObject.Contains(relatedObject)))
                        {
                            parentObject.Remove(relatedObject);
                        }
                    } 
                    else
                    {
                        if (relationalMember.IsLazyLoadable)
                        {
                            IValueHolder valueHolder = TypeHelper.GetValue(relationalMember.ValueHolderField, obj) as IValueHolder;
                            valueHolder.Value = null;
                        }
                        else
                        {
                            relationalMember.MemberInfo.SetValue(obj, null, relationalMember.ConvertToLocalTime ? ConversionOptions.SetDateTimeKind : ConversionOptions.Default);
                        }
                    }
                    #endregion
                }

                if (relatedObjManager.IsToMany)
                {
                    relatedObjManager.ForeignKeys.Remove(objInfo.ObjectKey);
                } 
                else
                {
                    relatedObjManager.ForeignKey = null;
                }

                if (! deleteObjectReferenceOnly)
                {
                    /* we don't want to change the Updated stated when a parent object is deleted
                     * because then we would be re-inserting the object with the same key.
                     * This prevents a Delete on a parent record resulting in an Insert on a child record
                     * under some crazy circumstances.  i.e. connections, contacts, etc.
                     * we need this in the case of Notifications table which uses the same key in two places
                     * to satisfy something in the spec.
                     */
                    if ((! relationalMember.IsParentSide) ||
                        (relationalMember.LinkedMember != null && ! relationalMember.LinkedMember.IsHidden && ! relatedObjManager.IsToMany ))
                    {
                        if (relatedObject.State == BusinessObjectState.Unchanged)
                        {
                            relatedObject.State = BusinessObjectState.Updated;
                        }
                        if (! changedObjects.Contains(relatedObject))
                        {
                            changedObjects.Add(relatedObject);
                        }
                    }
                }
            }
        }
    }
}
