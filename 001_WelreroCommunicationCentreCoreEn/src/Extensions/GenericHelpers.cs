/*
 * Reflection and expression-tree helpers for the data layer: dynamic sorting and equality
 * predicates over IQueryable sources, change detection between an old and a new instance of an
 * entity, copying received scalar values onto a loaded entity, and filtering by date validity and
 * administration. ProcessPropertyMutations returns records for scalar, byte-array and foreign-key
 * properties. ProcessCollectionMutations returns records for collection members added or removed,
 * matched by Id. GetPagedParties chains GetCurrent and an administration filter before handing the
 * query to the paging helper. No state is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class GenericHelpers
    {
        /// <summary>
        /// Builds the call Queryable.OrderBy(x =&gt; x.Name) or OrderByDescending as an expression
        /// and runs it through the source's provider, so a query provider can translate the sort
        /// instead of it running in memory.
        /// </summary>
        public static IQueryable<T> OrderByPropertyOrField<T>(this IQueryable<T> queryable, string propertyOrFieldName, bool ascending = true)
        {
            var type = typeof(T);
            var method = ascending ? "OrderBy" : "OrderByDescending";

            var parameter = Expression.Parameter(type);
            // Expression.PropertyOrField throws ArgumentException when T has no member of that
            // name, so an unknown sort name fails here before any query runs.
            var propExpression = Expression.PropertyOrField(parameter, propertyOrFieldName);
            var sortLambda = Expression.Lambda(propExpression, parameter);

            // The two generic arguments are the element type and the member's type, e.g. a string
            // Name on T gives OrderBy<T, string>.
            var sortExpression = Expression.Call(typeof(Queryable), method, new[] { type, propExpression.Type }, queryable.Expression, sortLambda);

            return queryable.Provider.CreateQuery<T>(sortExpression);
        }

        /// <summary>
        /// Produces the predicate x =&gt; x.Property == value. Expression.Equal throws when the two
        /// sides have no equality operator between them, so the value's type should match the
        /// property type.
        /// </summary>
        public static Expression<Func<TItem, bool>> PropertyEquals<TItem, TValue>(this PropertyInfo property, TValue value)
        {
            var parameter = Expression.Parameter(typeof(TItem));

            return Expression.Lambda<Func<TItem, bool>>(
                Expression.Equal(
                    Expression.Property(parameter, property),
                    Expression.Constant(value)), parameter);
        }

        /// <summary>
        /// Same predicate as the overload above, but the property is looked up by name on TItem and
        /// the constant's type comes from the runtime type of the boxed value.
        /// </summary>
        public static Expression<Func<TItem, bool>> PropertyEquals<TItem>(this string propertyName, object value)
        {
            PropertyInfo property = typeof(TItem).GetProperty(propertyName);

            var parameter = Expression.Parameter(typeof(TItem));

            return Expression.Lambda<Func<TItem, bool>>(
                Expression.Equal(
                    Expression.Property(parameter, property),
                    Expression.Constant(value)), parameter);
        }

        /// <summary>
        /// Two null references, or the same array passed twice, count as equal. Otherwise lengths
        /// and then each byte are compared, stopping at the first difference.
        /// </summary>
        public static bool ByteArraysEqual(byte[] b1, byte[] b2)
        {
            if (b1 == b2) return true;
            if (b1 == null || b2 == null) return false;
            if (b1.Length != b2.Length) return false;
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Compares two instances of T property by property and returns one PropertyMutation per
        /// change. Audit columns are skipped, and collection-typed properties are left to
        /// ProcessCollectionMutations. Both objects must be non-null, because GetValue is called on
        /// each.
        /// </summary>
        public static List<MutationLogger.PropertyMutation> ProcessPropertyMutations<T>(this T obj1, T obj2)
        {
            // convert the parameters into reflected properties
            var props1 = typeof(T).GetProperties();

            var dataChanges = new List<MutationLogger.PropertyMutation>();

            Type tColl = typeof(ICollection<>);

            // Audit columns change on every save, so they are excluded to keep them out of the
            // change list.
            string[] filteredColumnNames = { "CreatedOn", "CreatedById", "LastModifiedOn", "LastModifiedById", "ModifiedById" };

            foreach (var pi in props1)
            {
                var pt = pi.PropertyType;

                if (filteredColumnNames.Contains(pi.Name))
                    continue;

                var val1 = typeof(T).GetProperty(pi.Name).GetValue(obj1, null);
                var val2 = typeof(T).GetProperty(pi.Name).GetValue(obj2, null);

                // Reference equality catches identical references and two nulls; the Equals check
                // below handles boxed value types and strings with equal content.
                if (val1 == val2)
                    continue;

                if (val1 != null && val1.Equals(val2)) { continue; }

                // byte[] properties: only their lengths are logged
                if (pt.Name == "Byte[]")
                {
                    // Arrays are compared byte by byte, and only their sizes are logged, e.g. a
                    // 2048-byte photo replaced by a 1024-byte one gives "byte[2048]" to
                    // "byte[1024]".
                    if (!ByteArraysEqual(val1 as byte[], val2 as byte[]))
                    {
                        var propertyMutation = new MutationLogger.PropertyMutation() { PropertyName = pi.Name };

                        if (val1 != null)
                        {
                            propertyMutation.OldId = "-";
                            propertyMutation.OldValue = $"byte[{(val1 as byte[]).Length}]";
                        }
                        if (val2 != null)
                        {
                            propertyMutation.NewId = "-";
                            propertyMutation.NewValue = $"byte[{(val2 as byte[]).Length}]";
                        }

                        dataChanges.Add(propertyMutation);
                    }
                    continue;
                }

                // This matches only when the declared type's generic definition is ICollection<>
                // itself; types that merely implement ICollection<T>, such as List<T>, are
                // excluded by the next check.
                if (pt.IsGenericType && tColl.IsAssignableFrom(pt.GetGenericTypeDefinition()))
                {
                    //nothing to do here.                    
                    continue;
                }

                if (!pt.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == tColl))
                {
                    var sOldVal = (val1 != null ? val1.ToString() : "") ?? "";
                    var sNewVal = (val2 != null ? val2.ToString() : "") ?? "";

                    // A value whose ToString yields an Entity Framework proxy type name is a
                    // navigation object with no readable display text, so it is not logged.
                    if (sOldVal.Contains("System.Data.Entity.DynamicProxies") || sNewVal.Contains("System.Data.Entity.DynamicProxies"))
                    {
                        //nothing to do here.                    
                        continue;
                    }

                    //If it's a foreign key, it will include the display text of the object
                    if (pi.Name.EndsWith("Id") && pi.Name.Length > 2 && !pi.Name.Equals("UserId") && !pi.Name.Equals("PartyVerifierId") && typeof(T).GetProperty(pi.Name.Substring(0, pi.Name.Length - 2)) != null)
                    {
                        string sProppertyInfoName = "";
                        sProppertyInfoName = pi.Name.Substring(0, (pi.Name.Length - 2)); //Remove the Id

                        var oProp = typeof(T).GetProperty(sProppertyInfoName);

                        if (oProp != null)
                        {
                            // The navigation property must hold an IBusinessObject, otherwise this
                            // cast throws InvalidCastException.
                            var oldObj = (IBusinessObject)oProp.GetValue(obj1, null);
                            string oldValue = "";

                            var newObj = (IBusinessObject)oProp.GetValue(obj2, null);
                            string newValue = "";

                            MethodInfo toItemObjectMethodInfo = null;

                            if (oldObj != null)
                            {
                                toItemObjectMethodInfo = oldObj.GetType().GetMethod("ToString");
                            }
                            if (newObj != null)
                            {
                                toItemObjectMethodInfo = newObj.GetType().GetMethod("ToString");
                            }

                            // Invoke on the virtual ToString dispatches to each object's own
                            // override, so each side gets its own display text.
                            if (toItemObjectMethodInfo != null)
                            {
                                if (oldObj != null)
                                {
                                    oldValue = toItemObjectMethodInfo.Invoke(oldObj, null).ToString();
                                }

                                if (newObj != null)
                                {
                                    newValue = toItemObjectMethodInfo.Invoke(newObj, null).ToString();
                                }
                            }

                            dataChanges.Add(new MutationLogger.PropertyMutation()
                            {
                                OldId = oldObj != null ? oldObj.Id.ToString() : null,
                                OldValue = oldValue,
                                NewId = newObj != null ? newObj.Id.ToString() : null,
                                NewValue = newValue,
                                PropertyName = sProppertyInfoName
                            });
                        }                        
                    }
                    else if (sOldVal == sNewVal)
                    { 
                        //ignore not changed object members.
                    }
                    else
                    {
                        // Skips a name that already has an entry, such as a navigation property
                        // already recorded under that name through its foreign key.
                        if (!dataChanges.Any(p => p.PropertyName == pi.Name))
                        {
                            // Scalar mutations keep the raw values rather than their strings, and
                            // "-" marks that there is no related Id.
                            dataChanges.Add(new MutationLogger.PropertyMutation()
                            {
                                OldId = "-",
                                OldValue = val1,
                                NewId = "-",
                                NewValue = val2,
                                PropertyName = pi.Name
                            });
                        }
                    }
                }
            }

            return dataChanges;
        }

        /// <summary>
        /// For each simple property holding a null nullable enum, assigns the value from its
        /// DefaultValueAttribute if one is present. Properties of any other type, and enums that
        /// already have a value, are left unchanged.
        /// </summary>
        public static void InitializeScalarProperties<TBusinessObjectDTO>(this TBusinessObjectDTO businessObjectDTO)
        {
            foreach (PropertyInfo pi in businessObjectDTO.GetType().GetProperties())
            {
                if (TypeHelper.IsSimple(pi.PropertyType))
                {
                    var proppertyInfo = businessObjectDTO.GetType().GetProperty(pi.Name);
                    var value = proppertyInfo.GetValue(businessObjectDTO, null);
                    var type = Nullable.GetUnderlyingType(proppertyInfo.PropertyType);
                    if (value == null && type != null && type.IsEnum)
                    {
                        var defaultValue = proppertyInfo.GetCustomAttributes(typeof(System.ComponentModel.DefaultValueAttribute), true).Cast<System.ComponentModel.DefaultValueAttribute>().SingleOrDefault()?.Value;
                        if (defaultValue != null)
                        {
                            pi.SetValue(businessObjectDTO, defaultValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each simple property from receivedObject onto objectFromDB when the received
        /// value differs. A null received value is never copied, so a received null cannot clear a
        /// stored value.
        /// </summary>
        public static void UpdateScalarProperties<TBusinessObjectDTO>(TBusinessObjectDTO objectFromDB, TBusinessObjectDTO receivedObject) where TBusinessObjectDTO : IBusinessObject
        {
            try
            {
                // convert the parameters into reflected properties
                foreach (PropertyInfo pi in objectFromDB.GetType().GetProperties())
                {
                    if (TypeHelper.IsSimple(pi.PropertyType))
                    {
                        var val1 = objectFromDB.GetType().GetProperty(pi.Name).GetValue(objectFromDB, null);
                        var val2 = receivedObject.GetType().GetProperty(pi.Name).GetValue(receivedObject, null);

                        // DateTime.MinValue counts as not supplied, e.g. a default(DateTime) in
                        // the received object leaves the stored date as it was.
                        if (val2 is DateTime)
                        {
                            if ((DateTime)val2 != DateTime.MinValue && (val1 == null || val1.Equals(val2) == false))
                            {
                                pi.SetValue(objectFromDB, val2);
                            }
                        }
                        else
                        {
                            if (val2 != null)
                            {
                                if (val1 == null || val1.Equals(val2) == false)
                                {
                                    pi.SetValue(objectFromDB, val2);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows the original exception with its stack trace unchanged.
                throw;
            }
        }

        /// <summary>
        /// For each collection property whose contents differ, lists members removed and added,
        /// matched by Id. For example, old Ids {1, 2} and new Ids {2, 3} give Remove 1 and Add 3.
        /// If either object is null, an empty list is returned.
        /// </summary>
        public static List<MutationLogger.CollectionMutation> ProcessCollectionMutations<T>(this T obj1, T obj2)
        {
            List<MutationLogger.CollectionMutation> dataChanges = new List<MutationLogger.CollectionMutation>();
            if (obj1 != null && obj2 != null)
            {
                // convert the parameters into reflected properties
                var props1 = typeof(T).GetProperties();

                IEnumerable<IBusinessObject> removedElements = new List<IBusinessObject>();
                IEnumerable<IBusinessObject> addedElements = new List<IBusinessObject>();

                Type tColl = typeof(ICollection<>);

                foreach (var pi in props1)
                {
                    var pt = pi.PropertyType;

                    var val1 = typeof(T).GetProperty(pi.Name).GetValue(obj1, null);
                    var val2 = typeof(T).GetProperty(pi.Name).GetValue(obj2, null);

                    if (val1 == val2)
                        continue;

                    if (val1 != null && val1.Equals(val2)) { continue; }

                    // Only properties that are, or implement, ICollection<T> go on to the
                    // membership comparison.
                    if (!(pt.IsGenericType && tColl.IsAssignableFrom(pt.GetGenericTypeDefinition())) && !pt.GetInterfaces().Any(x =>
                        x.IsGenericType && x.GetGenericTypeDefinition() == tColl))
                    {
                        continue;
                    }
                    var oProp = typeof(T).GetProperty(pi.Name);
                    // The as-casts give null when the element type does not implement
                    // IBusinessObject, and such collections are then skipped.
                    var oldCollection = oProp.GetValue(obj1, null) as IEnumerable<IBusinessObject>;
                    var newCollection = oProp.GetValue(obj2, null) as IEnumerable<IBusinessObject>;

                    if (oldCollection != null && newCollection != null)
                    {
                        // These queries are deferred and run in the foreach loops below, each
                        // check scanning the other collection, so the cost grows with the product
                        // of the two sizes.
                        removedElements = oldCollection.Where(element => !newCollection.Any(newElement => newElement.Id == element.Id));
                        addedElements = newCollection.Where(element => !oldCollection.Any(oldElement => oldElement.Id == element.Id));

                        foreach (var removedElement in removedElements)
                        {
                            dataChanges.Add(new MutationLogger.CollectionMutation
                            {
                                Action = NotifyCollectionChangedAction.Remove,
                                PropertyName = pi.Name,
                                BusinessObjectId = removedElement.Id,
                                DisplayName = removedElement.ToString()
                            });
                        }

                        foreach (var addedElement in addedElements)
                        {
                            dataChanges.Add(new MutationLogger.CollectionMutation
                            {
                                Action = NotifyCollectionChangedAction.Add,
                                PropertyName = pi.Name,
                                BusinessObjectId = addedElement.Id,
                                DisplayName = addedElement.ToString()
                            });
                        }
                    }
                }
            }

            return dataChanges;
        }

        /// <summary>
        /// Returns IQueryable of the specified type for current objects
        /// </summary>
        public static IQueryable<T> GetCurrent<T>(this IQueryable<T> queryable, bool isCurrent = true) where T : BaseEntity, ITransientBusinessObject
        {
            if (isCurrent)
            {
                // Both bounds are strict and a null bound is open: an item whose StartDate is
                // exactly now is not yet current, and one with no dates is always current.
                queryable = queryable.Where(obj => (obj.StartDate == null || obj.StartDate < DateTime.Now) && (obj.EndDate == null || obj.EndDate > DateTime.Now));
            }
            return queryable;
        }
        /// <summary>
        /// Returns the enumerable of the specified type for current objects
        /// </summary>
        public static IEnumerable<T> GetCurrent<T>(this IEnumerable<T> businessObjects, bool isCurrent = true) where T : BusinessObjectDTO, ITransientBusinessObject
        {
            if (isCurrent)
            {
                // Same rule as the IQueryable overload, applied in memory to DTOs.
                businessObjects = businessObjects.Where(obj => (obj.StartDate == null || obj.StartDate < DateTime.Now) && (obj.EndDate == null || obj.EndDate > DateTime.Now));
            }
            return businessObjects;
        }
        /// <summary>
        /// Gets the administration identifier to filter.
        /// </summary>
        /// <param name="apiControllerConfiguration">The API controller configuration.</param>
        public static Guid? GetAdministrationIdToFilter(System.Web.Http.HttpConfiguration apiControllerConfiguration)
        {
            //Verificando se a requisição tem filtro de administração ativado e filtrando
            Guid? administrationId = null;
            // The filter is found by text: any registered filter whose ToString contains
            // "AdministrationFilter" turns on filtering for the current user's administration.
            // With no such filter the result is null, meaning no administration filter.
            if (apiControllerConfiguration.Filters.Where(f => f.Instance.ToString().Contains("AdministrationFilter")).Any())
            {
                administrationId = HttpContext.Current.User.Identity.GetAdministrationId();
            }
            return administrationId;
        }

        /// <summary>
        /// Applies the optional current-date filter and the administration filter, then hands
        /// paging, ordering and mapping to TPartyDTO to HelperMethods.CreateMappedPagedResults.
        /// </summary>
        public static async Task<PagedResults<TPartyDTO>> GetPagedParties<TParty, TPartyDTO>(int page,
            int pageSize, string orderBy, bool ascending, IQueryable<TParty> queryable, bool isCurrent, Guid? administrationId)
            where TParty : Party
        {
            if (isCurrent)
                queryable = queryable.GetCurrent();

            //Verificando se a requisição tem filtro de administração ativado e filtrando
            if (administrationId != null && administrationId != Guid.Empty && administrationId.HasValue)
            {
                // A null or empty Guid means no filter; otherwise only parties linked to that
                // administration are kept.
                queryable = queryable.Where(o => o.Administrations.Any(a => a.Id == administrationId)).AsQueryable();
            }

            return await HelperMethods.CreateMappedPagedResults<TParty, TPartyDTO>(queryable, page, pageSize, orderBy, ascending, false);
        }
    }
}
