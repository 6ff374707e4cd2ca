using System;
using System.Collections.Generic;
using System.Linq;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    /// <summary>
    ///	This class is responsible for representing a walker of object dependencies.
    /// </summary>
    public sealed class DependencyWalker
    {
        /// <summary>
        /// Private constructor prevents automatic generation of a default public constructor.
        /// </summary>
        private DependencyWalker()
        {
            // does nothing by design
        }

        /// <summary>
        /// Objects on the current search path of the running walk.
        /// </summary>
        [ThreadStatic]
        private static Stack<BusinessObject> currentPath;

        /// <summary>
        /// Returns a stack of business objects to determine a correct
        /// insert order of the business objects.
        /// </summary>
        /// <param name="obj">Business object to traverse.</param>
        /// <param name="session">Session and object context.</param>
        /// <returns>
        /// Stack of business objects.
        /// </returns>
        public static Stack<BusinessObject> GetDependencyStack(BusinessObject obj, Session session)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            var stack = new Stack<BusinessObject>();
            currentPath = new Stack<BusinessObject>();
            InternalGetDependencyStack(obj, stack, session);
            return stack;
        }

        /// <summary>
        /// Calculates the dependency stack.
        /// </summary>
        /// <param name="obj">The object to calculate the dependency stack for.</param>
        /// <param name="stack">The stack at the current search level.</param>
        /// <param name="session">The session in use.</param>
        private static void InternalGetDependencyStack(BusinessObject obj, Stack<BusinessObject> stack, Session session)
        {
            //check for cycle
            if (currentPath.Contains(obj))
            {
                throw new PersistenceException("Cannot persist object: detected a dependency cycle in the object cache");
            }

            if (stack.Contains(obj))
            {
                // reached again from a later dependant: move it above that dependant
                var above = new Stack<BusinessObject>();
                while (!stack.Peek().Equals(obj))
                {
                    above.Push(stack.Pop());
                }
                stack.Pop();
                while (above.Count > 0)
                {
                    stack.Push(above.Pop());
                }
            }

            //add the obj to the stack
            stack.Push(obj);
            currentPath.Push(obj);

            MappingSchema schema = session.Schema;
            PersistenceContext context = session.Context;

            Entity entity = schema.EntitySchema.GetEntityForType(obj.GetType());
            if (entity == null)
            {
                throw new PersistenceException(
                    "The type '{0}' is not defined in the MappingSchema",
                    obj.GetType().AssemblyQualifiedName);
            }

            Map map = schema.FindMap(entity);
            if (map == null)
            {
                throw new PersistenceException(
                    "No mapping for the type '{0}' could be found in the MappingSchema",
                    obj.GetType().AssemblyQualifiedName);
            }

            var inheritanceStack = session.Schema.GetInheritanceStack(map);

            while (inheritanceStack.Count > 0)
            {
                var tables = inheritanceStack.Pop().Table;
                foreach (Column column in tables.Columns.Where(c => !c.IsNullable && !c.IsPrimaryKey))
                {
                    //find the relationship that uses the column specified
                    Relationship relationship = schema.RelationalSchema.FindRelationshipByParentColumn(column);
                    if (relationship != null)
                    {
                        //if the child column is a key, then it is a parent in a one to one relationship
                        //so we need to skip this other wise we end up in an infinite recursion
                        if (relationship.ColumnJoin.ChildColumn.IsPrimaryKey &&
                            relationship.ColumnJoin.ParentColumn.IsPrimaryKey)
                        {
                            continue;
                        }

                        //find the relationship map for the relationship found
                        RelationshipMap relationshipMap =
                            schema.FindRelationshipMapByRelationship(relationship.Name);

                        if (relationshipMap == null)
                        {
                            throw new PersistenceException(
                                "Missing required RelationshipMap for '{0}'",
                                relationship.Name);
                        }

                        //determine the parent / child relationship based on the column specified and the relationship
                        Member member = relationship.ColumnJoin.ChildColumn.Equals(column)
                            ? relationshipMap.EntityRelationship.ChildMember
                            : relationshipMap.EntityRelationship.ParentMember;

                        //get the current key map
                        ObjectInfo objectInfo = context.IdentityMap[obj];
                        if (objectInfo == null)
                        {
                            throw new PersistenceException(
                                "Object '{0}' missing in context! Please check that the BusinessObjectFactory is in the same domain as the call to DependencyWalker.",
                                obj);
                        }

                        ObjectKeyManager keyManager = objectInfo[member.Name];

                        if (relationshipMap.EntityRelationship.EntityRelationshipType ==
                            EntityRelationshipType.ManyToOne
                            || relationshipMap.EntityRelationship.EntityRelationshipType ==
                            EntityRelationshipType.OneToOne)
                        {
                            var dependency = context.GetBusinessObject(keyManager.ForeignKey);
                            if (dependency != null && dependency.State == BusinessObjectState.Inserted)
                            {
                                InternalGetDependencyStack(dependency, stack, session);
                            }
                        }
                        else
                        {
                            foreach (var t in keyManager.ForeignKeys)
                            {
                                var ch = context.GetBusinessObject(t);
                                if (ch != null && ch.State == BusinessObjectState.Inserted)
                                {
                                    InternalGetDependencyStack(ch, stack, session);
                                }
                            }
                        }
                    }
                }
            }

            currentPath.Pop();
        }

        /// <summary>
        /// Checks if the specified object has any dependencies.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <param name="session">The session in use.</param>
        /// <returns>
        ///   <c>true</c> if it has dependencies; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasDependencies(BusinessObject obj, Session session)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            var entity = session.Schema.EntitySchema.GetEntityForType(obj.GetType());
            if (entity == null)
            {
                throw new PersistenceException(Resources.NoEntityForType, obj.GetType().FullName);
            }

            var map = session.Schema.FindMap(entity);
            if (map == null)
            {
                throw new PersistenceException(Resources.NoMapForType, obj.GetType().FullName);
            }

            var inheritanceStack = session.Schema.GetInheritanceStack(map);
            while (inheritanceStack.Count > 0)
            {
                var table = inheritanceStack.Pop().Table;
                foreach (var column in table.Columns.Where(c => !c.IsNullable))
                {
                    var relationshipMap = session.Schema.FindRelationshipMap(column);
                    if (relationshipMap == null)
                    {
                        continue;
                    }

                    var objInfo = session.Context.IdentityMap[obj];
                    if (objInfo == null)
                    {
                        throw new PersistenceException(Resources.ObjectNotInContext, obj.ToString());
                    }

                    var key = objInfo[relationshipMap.EntityRelationship.ParentMember.Name];

                    if (key.IsToMany)
                    {
                        continue;
                    }

                    var foreignKey = key.ForeignKey;
                    if (foreignKey == null)
                    {
                        var property = obj.GetType().GetProperty(key.RelationalMember.Name);

                        if (property == null)
                        {
                            continue;
                        }

                        var businessObject = property.GetValue(obj, null) as BusinessObject;
                        if (businessObject?.State == BusinessObjectState.Inserted)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var dependency = session.Context.GetBusinessObject(foreignKey);
                        if (dependency?.State == BusinessObjectState.Inserted)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
