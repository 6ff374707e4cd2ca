using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Web;
using System.Web.Hosting;
using System.Security.Principal;
using System.Threading;
using System.Web.Security;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Claims;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Query;
using Welrero.CommunicationCentre.Foundation.Security;
using InvalidExpressionException = Welrero.CommunicationCentre.Foundation.Query.InvalidExpressionException;

namespace Welrero.CommunicationCentre.Foundation
{
	/// <summary>
	/// A <see cref="Session"/> is the primary mechanism for working with business objects.  It implements IDisposable as it uses unmanaged 
	/// resources (primarily database connections) that may need to be released when interacting with a business object.  The way in which 
	/// unmanaged resources are deallocated is determined by the <see cref="PersistenceProvider"/> being used - it currently ships with providers
	/// for MS-SQL Server, Oracle, and OLEDB. 
	/// </summary>
	[Serializable]
	public sealed class Session : IDisposable
	{
		#region [ Instance Fields ]

		private MutationLogger _mutationLogger;

		private Guid _id;

		private Collection<BusinessObject> _cache = new Collection<BusinessObject>();
		private Collection<BusinessObject> _changedObjects;

		private Collection<Guid> _notPersistedObjectIds;

		private MappingSchema _schema;

		[NonSerialized]
		private PersistenceContext _context;

		[NonSerialized]
		private PersistenceProvider _persistenceProvider;

		private string _currentUser;

		#endregion

		#region [ Static Fields ]

		private static object _syncRoot = new object();

		private static Dictionary<string, Dictionary<string, List<string>>> _namespaceBindings;

		private static Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>> _filteredNamespaceBindings;

		private static Dictionary<string, XmlSchema> _xmlPropertySchemas;

		private static List<Tuple<string, Guid, string>> _usersForNames = new List<Tuple<string, Guid, string>>();

		#endregion

		#region [ Construction ]

		/// <summary>
		/// Initializes a new instance of the <see cref="Session"/> class.
		/// </summary>
		public Session() {
			_changedObjects = new Collection<BusinessObject>();
			_notPersistedObjectIds = new Collection<Guid>();

			_id = Guid.NewGuid();
			if(Settings.Default.MutationLoggingEnabled) {
				this._mutationLogger = GlobalExtensions.MutationLogging.MutationLoggerFactory.GetInstance();
			}
			_currentUser = GetCurrentUser();
		}

		internal Session(bool getCurrentUserAndEnableLogging)
		{
			_changedObjects = new Collection<BusinessObject>();
			_notPersistedObjectIds = new Collection<Guid>();

			_id = Guid.NewGuid();
			if(getCurrentUserAndEnableLogging) {
				if(Settings.Default.MutationLoggingEnabled) {
					this._mutationLogger = new MutationLogger();
				}
				_currentUser = GetCurrentUser();
			}
		}

		#endregion

		#region [ IDataModified ]
		
		/// <summary>
		/// Gets the single Mutation Logger for a whole session.
		/// </summary>
		[XmlIgnore]
		public MutationLogger MutationLogger
		{
			get { return this._mutationLogger; }
		}

		public bool MutationLoggerDisabled
		{
			get { return (this._mutationLogger != null && this._mutationLogger.TemporarilyDisabled); }
			set { if(this._mutationLogger != null) { this._mutationLogger.TemporarilyDisabled = value; } }
		}
		

		#endregion

		#region [ Properties ]

		/// <summary>
		/// Gets the unique id of this Session
		/// </summary>
		public Guid Id {
			get { return _id; }
		}

		/// <summary>
		/// List of businessobjects that have changed (e.g. need to be persisted)
		/// </summary>
		public Collection<BusinessObject> ChangedObjects {
			get { return _changedObjects; }
		}

		public Collection<Guid> NotPersistedObjectIds {
			get { return _notPersistedObjectIds; }
		}

		/// <summary>
		/// Gets the <see cref="MappingSchema"/> this <see cref="Session"/> uses.
		/// </summary>
		public MappingSchema Schema {
			get {
				if(IsDisposed) {
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_GetProperty, "Schema", "Session"));
				}
				if(_schema == null) {
					lock(_syncRoot) {
						if(_schema == null) {
							MappingSchema temp = MappingSchema.GetSchema(PersistenceProvider.RelationalSchema);
							Thread.MemoryBarrier();
							_schema = temp;
						}
					}
				}
				return _schema;
			}
		}

		public string CurrentUser
		{
			get { return _currentUser; }
		}

		internal PersistenceContext Context {
			get {
				if(IsDisposed) {
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_GetProperty, "Context", "Session"));
				}
				if(_context == null) {
					lock(_syncRoot) {
						if(_context == null) {
							PersistenceContext temp = new CommonPersistenceContext(this);
							Thread.MemoryBarrier();
							_context = temp;
						}
					}
				}
				return _context;
			}
		}

		/// <summary>
		/// Gets the <see cref="PersistenceProvider"/> this <see cref="Session"/> used to convert BusinessObjects to and from a dedicated database.
		/// </summary>
		public PersistenceProvider PersistenceProvider {
			get {
				if(IsDisposed) {
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_GetProperty, "PersistenceProvider", "Session"));
				}
				if(_persistenceProvider == null) {
					lock(_syncRoot) {
						if(_persistenceProvider == null) {
							PersistenceProvider temp = PersistenceProviderFactory.GetProvider(this, null);
							Thread.MemoryBarrier();
							_persistenceProvider = temp;
						}
					}
				}
				return _persistenceProvider;
			}
			set { _persistenceProvider = value; }
		}

		#endregion

		#region [ Methods ]

		#region [ CreateNew Methods ]

		/// <summary>
		/// Creates a new <see cref="BusinessObject"/> of type <paramref name="businessObjectType"/>.
		/// </summary>
		/// <param name="businessObjectType">The <see cref="Type"/> of <see cref="BusinessObject"/> to create.</param>
		/// <returns>A newly instantiated (and persisted) <see cref="BusinessObject"/> of type <paramref name="businessObjectType"/>.</returns>
		public BusinessObject Create(Type businessObjectType) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "Create", "Session"));
			}
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "'{0}' is not assignable from '{1}'", typeof(BusinessObject).FullName, businessObjectType.FullName), "businessObjectType");
            }

		    try {
				BusinessObject result = Activator.CreateInstance(businessObjectType) as BusinessObject;
				result.Initialize();
				result.State = BusinessObjectState.Inserted;

				CancelEventArgs e = new CancelEventArgs();
				result.OnMaterializing(e);
				if(!e.Cancel) {
					result.CreatedOn = DateTime.Now;
					Context.Add(result);
					result.Session = this;
					result.OnMaterialized();

					if(!ChangedObjects.Contains(result)) {
						ChangedObjects.Add(result);
					}

					return result;
				}
			}
			catch(Exception ex) {
				throw new BusinessObjectException(ex, "There was an error instantiating a new instance of the type '{0}'. Please examine the inner exception for more information.", businessObjectType.FullName);
			}
			
			return null;
		}

		/// <summary>
		/// Creates a new <see cref="BusinessObject"/> of type <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">The <see cref="Type"/> of <see cref="BusinessObject"/> to create.</typeparam>
		/// <returns>A newly instantiated (and persisted) <see cref="BusinessObject"/> of type <typeparamref name="T"/>.</returns>
		public T Create<T>() where T : BusinessObject {
			return Create(typeof(T)) as T;
		}

		#endregion

		#region [ Fetch Methods ]

		#region [ Fetch by BusinessObjectType ]

		/// <summary>
		/// Fetches the first instance it finds for the given business object type.  No prioritization is given to a newly loaded object.  It checks in the following order:
		/// <list type="ordered">
		/// <item><description>Anywhere in the cache</description></item>
		/// <item><description>Anywhere in the data store</description></item>
		/// </list>
		/// </summary>
		/// <param name="businessObjectType">Type of BusinessObject to fetch.</param>
		/// <returns>A BusinessObject of the requested type, or <see langword="null"/> if nothing is found.</returns>
		/// <remarks><para>If no <paramref name="businessObjectType"/> is specified, <see langword="null"/> is returned.</para></remarks>
		public BusinessObject Fetch(Type businessObjectType) {
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "'{0}' is not assignable from '{1}'", typeof(BusinessObject).FullName, businessObjectType.FullName), "businessObjectType");
			}

			foreach(KeyValuePair<ObjectInfo, WeakObjectReference> pair in Context.IdentityMap) {
				if(businessObjectType.IsAssignableFrom(pair.Key.KeyType)) {
					if(pair.Value.IsAlive) {
						return pair.Value.Target as BusinessObject;
					}
				}
			}
			
			BusinessObject result = PersistenceProvider.BuildObjectFromCommand(businessObjectType, PersistenceProvider.CreateFetchCommand(businessObjectType), true);
			if(result != null) {
			    result.Session = this;
			}
			return result;
		}

		/// <summary>
		/// Fetches the first instance it finds for the given business object type.  No prioritization is given to a newly loaded object.  It checks in the following order:
		/// <list type="ordered">
		/// <item><description>Anywhere in the cache</description></item>
		/// <item><description>Anywhere in the data store</description></item>
		/// </list>
		/// </summary>
		/// <typeparam name="T">The business object type to fetch.</typeparam>
		/// <returns></returns>
		/// <remarks><para>If no <paramref name="businessObjectType"/> is specified, <see langword="null"/> is returned.</para></remarks>
		public T Fetch<T>() where T : BusinessObject {
			return Fetch( typeof( T ) ) as T;
		}

		#endregion

		#region [ Fetch by Key ]

		internal BusinessObject Fetch(Type businessObjectType, ObjectKey key, bool cacheOnly) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "Fetch", "Session"));
			}
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(key == null) {
				throw new ArgumentNullException("key");
			}

			BusinessObject result = Context.GetBusinessObject(key);
			if(result == null) {
				Entity entity = Schema.EntitySchema.GetEntityForType(businessObjectType);
				Map map = Schema.FindMap(entity);

				foreach(Map derivedMap in Schema.GetDerivedMaps(map)) {
					ObjectKey derivedKey = new ObjectKey(derivedMap.Entity);
					derivedKey.KeyValue = key.KeyValue;
					result = Fetch(derivedMap.Entity.EntityType, derivedKey, cacheOnly);
					if(result != null) {
						break;
					}
				}
				if(result == null && !cacheOnly && !businessObjectType.IsAbstract) {
					result = PersistenceProvider.BuildObjectFromCommand(businessObjectType, PersistenceProvider.CreateFetchCommand(key), true);
				}
			}

			if(result != null) {
			    result.Session = this;
			}
			return result;
		}

		internal T Fetch<T>(ObjectKey key) where T : BusinessObject {
			return Fetch(typeof(T), key, false) as T;
		}

		#endregion

		#region [ Fetch by SearchCriteria ]

		/// <summary>
		/// Fetches the first instance it finds for the given business object type that matches 
		/// the supplied <see cref="Expression"/> that is specified in the 
		/// parameter <paramref name="searchCriteria"/>.
		/// </summary>
		/// <param name="businessObjectType">Type of BusinessObject to fetch.</param>
		/// <param name="searchCriteria">Criteria on which to search on.</param>
		/// <returns>A BusinessObject that matches the specified search criteria.</returns>
		public BusinessObject Fetch(Type businessObjectType, Expression searchCriteria) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "Fetch", "Session"));
			}
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "'{0}' is not assignable from '{1}'", typeof(BusinessObject).FullName, businessObjectType.FullName), "businessObjectType");
			}
			
			IList<Map> mappings = null;
			if(businessObjectType == typeof(BusinessObject)) {
				mappings = Schema.Mappings;
			}
			else if(businessObjectType == typeof(BusinessObjectPrincipal)) {
				mappings = new List<Map>();
				foreach(Map mapping in Schema.Mappings) {
					if(mapping.Entity.EntityType.BaseType == typeof(BusinessObjectPrincipal)) {
						mappings.Add(mapping);
					}
				}
			}
			else {
				Entity entity = Schema.EntitySchema.GetEntityForType(businessObjectType);
				Map map = Schema.FindMap(entity);
				mappings = Schema.GetDerivedMaps(map) as List<Map>;
			}

			BusinessObject result = null;
			foreach(Map mapping in mappings) {
				Expression searchCloned = searchCriteria == null ? null : searchCriteria.Clone() as Expression;
				result = Fetch(mapping.Entity.EntityType, searchCloned);
				if(result != null) {
					break;
				}
			}
			if(result == null && !businessObjectType.IsAbstract) {
				result = FetchCore(businessObjectType, searchCriteria);
			}

			if(result != null) {
			    result.Session = this;
			}
			return result;
		}

		private BusinessObject FetchCore(Type businessObjectType, Expression searchCriteria) {
			if(searchCriteria == null) {
				return Fetch(businessObjectType);
			}
			if((searchCriteria.Builder.Transience & Transience.None) == Transience.None) {
				return null;
			}
			BusinessObject result = null;
			if((searchCriteria.Builder.Transience & Transience.All) == Transience.All) {
				// This means we can ignore dealing with temporal business objects (which is a much faster way to go).
				// Let's see if the search criteria can be converted into an ObjectKey.
				ObjectKey key = BuildObjectKeyFromExpression(businessObjectType, searchCriteria);
				if(key != null) {
					if((searchCriteria.Builder.QueryLocation & QueryLocations.Cache) == QueryLocations.Cache) {
						result = Context.GetBusinessObject(key);
					}
					if(result == null && (searchCriteria.Builder.QueryLocation & QueryLocations.DataStore) == QueryLocations.DataStore) {
						result = PersistenceProvider.BuildObjectFromCommand(businessObjectType, PersistenceProvider.CreateFetchCommand(key), false);
					}
					if(!CheckTransience(searchCriteria.Builder.Transience, result as ITransientBusinessObject)) {
						return null;
					}
					return result;
				}
			}
			
			InitializeExpression(searchCriteria, businessObjectType);
			Collection<string> failures = new Collection<string>();
			if(!searchCriteria.IsValid(failures)) {
				throw BuildInvalidExpressionException(failures);
			}

			if((searchCriteria.Builder.QueryLocation & QueryLocations.Cache) == QueryLocations.Cache) {
				foreach(BusinessObject b in Context.IdentityMap.GetBusinessObjects(businessObjectType)) {
					if(searchCriteria.CheckForConformity(b, this)) {
						result = b;
						if(CheckTransience(searchCriteria.Builder.Transience, result as ITransientBusinessObject)) {
							break;
						}
						result = null;
						break;
					}
				}
			}
			if(result == null && (searchCriteria.Builder.QueryLocation & QueryLocations.DataStore) == QueryLocations.DataStore) {
				if((searchCriteria.Builder.QueryLocation & QueryLocations.DataStore) == QueryLocations.DataStore) {
					result = PersistenceProvider.BuildObjectFromCommand(businessObjectType, PersistenceProvider.CreateFetchCommand(searchCriteria), false);
					return result;
				}
			}

			return result;
		}

		/// <summary>
		/// Fetches the first instance it finds for the given business object type that matches 
		/// the supplied <see cref="Expression"/> that is specified in the 
		/// parameter <paramref name="searchCriteria"/>.
		/// </summary>
		/// <typeparam name="T">The business object type to fetch.</typeparam>
		/// <param name="searchCriteria">Criteria on which to search on.</param>
		/// <returns>A BusinessObject that matches the specified search criteria.</returns>
		public T Fetch<T>(Expression searchCriteria) where T : BusinessObject {
			return Fetch(typeof(T), searchCriteria) as T;
		}

		private ObjectKey BuildObjectKeyFromExpression(Type businessObjectType, Expression searchCriteria) {
			try {
				ObjectKey result = ObjectKeyManager.CreateEmptyObjectKey(Schema, businessObjectType);
				InitializeExpression(searchCriteria, businessObjectType);
				Collection<string> failures = new Collection<string>();
				if(!searchCriteria.IsValid(failures)) {
					throw BuildInvalidExpressionException(failures);
				}
				if(searchCriteria.BuildObjectKey(result)) {
					return result;
				}
			}
			catch {
			}
			return null;
		}
		private static InvalidExpressionException BuildInvalidExpressionException(Collection<string> failures) {
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(Resources.CSF_Query_InvalidExpression);
			foreach(string failure in failures) {
				builder.AppendLine(failure);
			}
			return new InvalidExpressionException(builder.ToString());
		}

		#endregion

		#region [ Fetch Related Business Objects ]

		/// <summary>
		/// Fetches the related business objects referenced by the given relational member.
		/// </summary>
		/// <typeparam name="TBusinessObject">The type of business objects to fetch.</typeparam>
		/// <param name="obj">The business object that contains the foreign key relationship.</param>
		/// <param name="relationalMember">The relational member.</param>
		/// <returns>A collection of business objects that are related to the given business object by the given relational member.</returns>
		public Collection<TBusinessObject> FetchRelatedBusinessObjects<TBusinessObject>(BusinessObject obj, Member relationalMember) where TBusinessObject : BusinessObject {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "FetchRelatedBusinessObjects", "Session"));
			}
			if(obj == null) {
				throw new ArgumentNullException("obj");
			}
			if(relationalMember == null) {
				throw new ArgumentNullException("relationalMember");
			}
			if(!relationalMember.IsRelational) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.SessionFetchRelatedBusinessObjectsMemberNotRelational, relationalMember.Name), "relationalMember");
			}
			if(!relationalMember.DeclaringType.IsAssignableFrom(obj.GetType())) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.SessionFetchRelatedBusinessObjectsObjDoesNotDefineMember, obj.GetType().FullName, relationalMember.Name), "relationalMember");
			}
			ObjectInfo objInfo = Context.IdentityMap[obj];
			if(objInfo == null) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.ObjectNotInContext, obj.ToString()), "obj");
			}
			ObjectKeyManager manager = objInfo[relationalMember.Name];
			if(manager == null) {
				throw new PersistenceException(Properties.Resources.ObjectKeyManagerNotFound, relationalMember.Name);
			}
			
			Collection<TBusinessObject> result = new Collection<TBusinessObject>();

			Context.ConstructGraph(objInfo, obj);
			Action<ObjectKey> fetchBusinessObject =
				delegate(ObjectKey key) {
					TBusinessObject b = this.Fetch<TBusinessObject>(key);
					if(b != null) {
						result.Add(b);
					}
				};
			if(manager.IsToMany) {
				foreach(ObjectKey key in manager.ForeignKeys) {
					fetchBusinessObject(key);
				}
			}
			else if(manager.ForeignKey != null) {
				fetchBusinessObject(manager.ForeignKey);
			}
			if(obj.State != BusinessObjectState.Inserted) {
				Entity entity = Schema.EntitySchema.GetEntityForType(typeof(TBusinessObject));
				if(entity == null) {
					throw new MappingSchemaException(Properties.Resources.NoEntityForType, typeof(TBusinessObject).FullName);
				}
				Map map = Schema.FindMap(entity);
				if(map == null) {
					throw new MappingSchemaException(Properties.Resources.NoMapForType, typeof(TBusinessObject).FullName);
				}
				Guid[] existingObjects = result.Select(delegate(TBusinessObject b) { return b.Id; }).ToArray();

				Action<Map> fetchFromProvider =
					delegate(Map m) {
						foreach(BusinessObject b in PersistenceProvider.BuildAllObjectsFromCommand(m.Entity.EntityType, PersistenceProvider.CreateFetchAllCommand(obj, relationalMember, m), true).Where(delegate(BusinessObject bo) { return !existingObjects.Contains(bo.Id); })) {
							TBusinessObject t = b as TBusinessObject;
							if(t != null) {
								t.Session = this;
								result.Add(t);
							}
						}
					};

				foreach(Map derivedMap in Schema.GetDerivedMaps(map)) {
					fetchFromProvider(derivedMap);
				}
				if(!typeof(TBusinessObject).IsAbstract) {
					fetchFromProvider(map);
				}
			}
			return result;
		}

		#endregion

		#region [ FetchAll ]

		/// <summary>
		/// Fetches all the instances of the requested type.
		/// </summary>
		/// <typeparam name="TBusinessObject">The type of business object to fetch.</typeparam>
		/// <returns>Collection of business objects that match the requested type.</returns>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<TBusinessObject> FetchAll<TBusinessObject>() where TBusinessObject : BusinessObject {
			return FetchAll<TBusinessObject>( -1 );
		}

		/// <summary>
		/// Fetches all the instances of the requested type.
		/// </summary>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<TBusinessObject> FetchAll<TBusinessObject>( int maxResults ) where TBusinessObject : BusinessObject {
			Collection<TBusinessObject> businessObjects = new Collection<TBusinessObject>();
			foreach( BusinessObject bo in FetchAll( typeof( TBusinessObject ), maxResults ) ) {
				TBusinessObject tbo = bo as TBusinessObject;
				if( tbo != null ) {
					tbo.Session = this;
					businessObjects.Add( tbo );
				}
			}
			return businessObjects;
		}

		/// <summary>
		/// Fetches all the instances requested for a specific type.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<BusinessObject> FetchAll(Type type) {
			return FetchAll(type, null, -1);
		}

		/// <summary>
		/// Fetches all the instances requested for a specific type.
		/// </summary>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<BusinessObject> FetchAll(Type type, int maxResults) {
			return FetchAll(type, null, maxResults);
		}

		/// <summary>
		/// Fetches all instances of a type that reside in the supplied collection.
		/// </summary>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<T> FetchAll<T>(Expression searchCriteria) where T : BusinessObject {
			return FetchAll<T>( searchCriteria, -1 );
		}

		/// <summary>
		/// Fetches all instances of a type that reside in the supplied collection.
		/// </summary>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<T> FetchAll<T>( Expression searchCriteria, int maxResults ) where T : BusinessObject {
			Collection<T> businessObjects = new Collection<T>();
			foreach( BusinessObject bo in FetchAll( typeof( T ), searchCriteria, maxResults ) ) {
				T tbo = bo as T;
				if( tbo != null ) {
					tbo.Session = this;
					businessObjects.Add( tbo );
				}
			}
			return businessObjects;
		}

		/// <summary>
		/// Fetches all instances of a type that reside in the supplied collection.
		/// </summary>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<BusinessObject> FetchAll(Type businessObjectType, Expression searchCriteria) {
			return FetchAll(businessObjectType, searchCriteria, -1);
		}

		/// <summary>
		/// Fetches all instances of a type that reside in the supplied collection.
		/// </summary>
		/// <remarks><para>No prioritization is given to newly loaded objects.</para></remarks>
		public Collection<BusinessObject> FetchAll(Type businessObjectType, Expression searchCriteria, int maxResults) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "FetchAll", "Session"));
			}
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "'{0}' is invalid: it does not derive from '{1}'", businessObjectType.FullName, typeof(BusinessObject).FullName), "businessObjectType");
			}

			IList<Map> mappings = null;
			if(businessObjectType == typeof(BusinessObject)) {
				mappings = Schema.Mappings;
			}
			else {
				mappings = new List<Map>();

				mappings = new List<Map>();
				if(!businessObjectType.IsAbstract) {
					// Just load the single entity we are looking for
					foreach( Map mapping in Schema.Mappings ) {
						if( mapping.Entity.EntityType == businessObjectType ) {
							mappings.Add( mapping );
							break;
						}
					}
				}
				else {
					// Go through the whole schema looking for derived types
					foreach( Map mapping in Schema.Mappings ) {
						if( businessObjectType.IsAssignableFrom( mapping.Entity.EntityType ) ) {
							mappings.Add( mapping );
						}
					}
				}
			}
			Collection<BusinessObject> result = new Collection<BusinessObject>();
			foreach(Map mapping in mappings) {
				if(!mapping.Entity.EntityType.IsAbstract) {
					// We want to maintain the real base server order in the returned list in the request by maxResults.
					// This means that we need to fetch each time with a max results loaded, and append while breaking ifEquals we've added too many.
					// *********** NOTE *********** 
					// This does not maintain the global sort order, because it loads the concrete types in order, not sorted by
					// the most derived querytype as everything else would.  I see no way around this at the present time, for
					// this reason only.
					Expression s = (searchCriteria == null ? null : searchCriteria.Clone() as Expression);
					if(s != null)
						InitializeExpression(s, mapping.Entity.EntityType);

					int remaining = maxResults == -1 ? Int32.MaxValue : maxResults - result.Count;
					foreach(BusinessObject obj in FetchAllCore(mapping.Entity.EntityType, s, Math.Min(remaining, maxResults))) {
						if(!result.Contains(obj)) {
							BusinessObject obj2 = obj;
							obj2.Session = this;
							result.Add( obj2 );
						}
						if(--remaining <= 0) {
							break;
						}
					}
					if( remaining <= 0 ) {
						break;
					}
				}
			}

			return result;
		}

		private Collection<BusinessObject> FetchAllCore(Type type, Expression searchCriteria, int maxResults) {
			if(searchCriteria != null) {
				if((searchCriteria.Builder.Transience & Transience.None) == Transience.None) {
					return new Collection<BusinessObject>();
				}
				ObjectKey key = BuildObjectKeyFromExpression(type, searchCriteria);
				if(key != null) {
					BusinessObject result = Fetch(type, key, !((searchCriteria.Builder.QueryLocation & QueryLocations.DataStore) == QueryLocations.DataStore));
					if(result != null && CheckTransience(searchCriteria.Builder.Transience, result as ITransientBusinessObject)) {
						return new Collection<BusinessObject>() { result };
					}
					return new Collection<BusinessObject>();
				}
			}
			Collection<BusinessObject> temp = new Collection<BusinessObject>();
			bool found = false;
			if(searchCriteria == null || (searchCriteria.Builder.QueryLocation & QueryLocations.Cache) == QueryLocations.Cache) {
				Collection<BusinessObject> cachedObjects = Context.IdentityMap.GetBusinessObjects(type);
				if(searchCriteria == null) {
					foreach(BusinessObject b in cachedObjects) {
						if(maxResults != -1 && temp.Count >= maxResults) {
							break;
						}
						found = true;
						temp.Add(b);
					}
				}
				else {
					InitializeExpression(searchCriteria, type);
					Collection<string> failures = new Collection<string>();
					if(!searchCriteria.IsValid(failures)) {
						throw BuildInvalidExpressionException(failures);
					}
					foreach(BusinessObject b in cachedObjects) {
						if(maxResults != -1 && temp.Count >= maxResults) {
							break;
						}
						if(searchCriteria.CheckForConformity(b, this) && CheckTransience(searchCriteria.Builder.Transience, b as ITransientBusinessObject)) {
							found = true;
							temp.Add(b);
						}
					}
				}
			}
			if(searchCriteria == null || (searchCriteria.Builder.QueryLocation & QueryLocations.DataStore) == QueryLocations.DataStore) {
				if(searchCriteria != null) {
					InitializeExpression(searchCriteria, type);
					Collection<string> failures = new Collection<string>();
					if(!searchCriteria.IsValid(failures)) {
						throw BuildInvalidExpressionException(failures);
					}
				}
				Collection<BusinessObject> objects = PersistenceProvider.BuildAllObjectsFromCommand(type, searchCriteria == null ? PersistenceProvider.CreateFetchAllCommand(type, maxResults) : PersistenceProvider.CreateFetchAllCommand(searchCriteria, maxResults), true);
				Guid[] existingObjects = temp.Select(delegate(BusinessObject b) { return b.Id; }).ToArray();

				IEnumerator<BusinessObject> enumerator = objects.GetEnumerator();
				int count = maxResults == -1 ? Int32.MaxValue : (int)(maxResults - existingObjects.Count());
				while(enumerator.MoveNext() && count > 0) {
					BusinessObject b = enumerator.Current;
					if(b != null) {
						if(!found || !existingObjects.Contains(b.Id)) {
							temp.Add(b);
							--count;
						}
					}
				}
			}
			OrderExpression orderExpression = searchCriteria as OrderExpression;
			if(found && orderExpression != null) {
				return OrderObjects(temp, orderExpression.OrderByExpression, orderExpression.Direction);
			}
			return temp;
		}
		private Collection<BusinessObject> OrderObjects(Collection<BusinessObject> temp, Expression orderByExpression, OrderDirection direction) {
			Collection<BusinessObject> results = new Collection<BusinessObject>();
			foreach(BusinessObject obj in temp) {
				if(results.Count == 0) {
					results.Add(obj);
					continue;
				}
				IComparable value = orderByExpression.GetValue(obj, this) as IComparable;
				if(value == null) {
					if(direction == OrderDirection.Ascending)
						results.Insert(0, obj);
					else
						results.Add(obj);
				}
				else if(results.Count == 1) {
					if((direction == OrderDirection.Ascending && value.CompareTo(orderByExpression.GetValue(results[0], this)) >= 0) ||
						(direction == OrderDirection.Descending && value.CompareTo(orderByExpression.GetValue(results[0], this)) < 0)) {
						results.Add(obj);
					}
					else {
						results.Insert(0, obj);
					}
				}
				else {
					int high = results.Count;
					int low = 0;
					int mid = high / 2;

					while(true) {
						if(mid == low) {
							if((direction == OrderDirection.Ascending && value.CompareTo(orderByExpression.GetValue(results[low], this)) >= 0) ||
								(direction == OrderDirection.Descending && value.CompareTo(orderByExpression.GetValue(results[low], this)) < 0)) {
								results.Insert(low + 1, obj);
							}
							else {
								results.Insert(low, obj);
							}
							break;
						}
						else if(mid == high) {
							if(mid > results.Count) {
								results.Add(obj);
							}
							else {
								results.Insert(mid, obj);
							}
							break;
						}
						else {
							if((high - low) == 1) {
								results.Insert(high, obj);
								break;
							}

							if((direction == OrderDirection.Ascending && value.CompareTo(orderByExpression.GetValue(results[mid], this)) >= 0) ||
								(direction == OrderDirection.Descending && value.CompareTo(orderByExpression.GetValue(results[mid], this)) < 0)) {
								low = mid;
								mid = Math.Min(high, Math.Max(low + (high - low) / 2, low + 1));
							}
							else {
								high = mid;
								mid = Math.Max(low, Math.Min(low + (high - low) / 2, high - 1));
							}
						}
					}
				}
			}
			return results;
		}

		private void InitializeExpression(Expression expression, Type type) {
			expression.Initialize(this);
			expression.Builder.Session = this;
			if(expression.Builder.QueryType == null || !type.IsAssignableFrom(expression.Builder.QueryType)) {
				expression.Builder.QueryType = type;
			}
			
			CompoundExpression compound = expression as CompoundExpression;
			if(compound != null) {
				if(compound.LeftHandSide != null) {
					InitializeExpression(compound.LeftHandSide, type);
				}
				if(compound.Operator.Operator != ExpressionOperators.Exists && compound.RightHandSide != null) {
					InitializeExpression(compound.RightHandSide, type);
				}
			}
			OrderExpression orderExpression = expression as OrderExpression;
			if(orderExpression != null) {
				if(orderExpression.BaseExpression != null) {
					InitializeExpression(orderExpression.BaseExpression, type);
				}
				if(orderExpression.OrderByExpression != null) {
					InitializeExpression(orderExpression.OrderByExpression, type);
				}
			}
		}

		#endregion

		#endregion

		#region [ Refresh ]

		/// <summary>
		/// Refreshes the state of a BusinessObject by overwriting any changed property in the object with the current state
		/// in the data store.
		/// </summary>
		/// <param name="obj">The BusinessObject to refresh.</param>
		public void Refresh(BusinessObject obj, bool mergeChanges) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "Refresh", "Session"));
			}
			if(obj == null) {
				throw new ArgumentNullException("obj");
			}
			if(obj.OriginalValueRecord == null || obj.OriginalValueRecord.IsEmpty) {
				return;
			}
			ObjectInfo info = Context.IdentityMap[obj];
			if(info == null) {
				throw new ContextException(string.Format(CultureInfo.CurrentUICulture, Properties.Resources.Refresh_BusinessObjectNotFoundInSession, obj));
			}
			BusinessObject fromStore = PersistenceProvider.BuildObjectFromCommand(obj.GetType(), PersistenceProvider.CreateFetchCommand(info.ObjectKey), false);
			if(fromStore == null) {
				return;
			}
			BusinessObjectRecord currentValueRecord = PersistenceProvider.BuildValueRecord(obj);
			Entity entity = Schema.EntitySchema.FindEntity(obj.GetType());
			//Following are considered always 'RowInfo' properties and they should never be refreshed but left as is.
			string[] rowInfoProperties = new string[] { "CreatedBy", "CreatedOn", "Id", "LastModifiedOn", "ModifiedBy" };
			foreach(var property in fromStore.OriginalValueRecord.Properties) {
				if(!rowInfoProperties.Contains(property)) {
					Member member = entity.AllMembers.FirstOrDefault(m => m.Name == property || m.Alias == property);
					if(member != null && member.MemberInfo != null) {
						if(!rowInfoProperties.Contains(member.Name) && !rowInfoProperties.Contains(member.Alias)) {
							object storeValue = fromStore.OriginalValueRecord[property];
							object cachedValue = obj.OriginalValueRecord[property];
							object currentValue = currentValueRecord[property];
							ConversionOptions options = member.ConvertToLocalTime ? ConversionOptions.ConvertToLocal : ConversionOptions.None;
							bool storeCached = !BusinessObjectRecord.Compare(member.Name, cachedValue, storeValue, options);
							bool currentCached = !BusinessObjectRecord.Compare(member.Name, cachedValue, currentValue, options);
							bool currentStore = !BusinessObjectRecord.Compare(member.Name, currentValue, storeValue, options);
							if(storeCached) {
								if(currentCached) {
									if(currentStore) {
										string[] specialRowInfoProperties = new string[] { "UpdatedOn", "UpdatedBy", "Number", "PaymentApiResponse" };
										if(mergeChanges && !specialRowInfoProperties.Contains(property)) {
											throw new ConcurrencyException(String.Format("There is a conflicting change on member '{0}': '{1}' object '{2}' cannot be refreshed.\r\n", property, obj.GetType().Name, obj.Id)
												+ String.Format("Cached value: {0}\r\n", DisplayValue(cachedValue))
												+ String.Format("Current value: {0}\r\n", DisplayValue(currentValue))
												+ String.Format("Data store value: {0}", DisplayValue(storeValue))) { ConflictingBusinessObject = obj };
										}
										TypeHelper.SetValue(member.MemberInfo, obj, storeValue, member.ConvertToLocalTime ? ConversionOptions.ConvertToLocal : ConversionOptions.None);
										obj.OriginalValueRecord[property] = fromStore.OriginalValueRecord[property];
									}
									else {
										obj.OriginalValueRecord[property] = fromStore.OriginalValueRecord[property];
									}
								}
								else {
									TypeHelper.SetValue(member.MemberInfo, obj, storeValue, member.ConvertToLocalTime ? ConversionOptions.ConvertToLocal : ConversionOptions.None);
									obj.OriginalValueRecord[property] = fromStore.OriginalValueRecord[property];
								}
							}
							else if(currentCached && !mergeChanges) {
								TypeHelper.SetValue(member.MemberInfo, obj, cachedValue, member.ConvertToLocalTime ? ConversionOptions.ConvertToLocal : ConversionOptions.None);
							}
						}
					}
				}
			}
			if(!mergeChanges) {
				obj.State = BusinessObjectState.Unchanged;
			}
		}
		private static object DisplayValue(object valueToDisplay)
		{
			object display;
			if(valueToDisplay == null || valueToDisplay.GetType() != typeof(string) || (valueToDisplay.GetType() == typeof(string) && ((string)valueToDisplay).Length < 200)){
				display = valueToDisplay;
			}
			else{
				display = "Value too big to show";
			}

			return display;
		}
		#endregion

		#region [ Update ]

		/// <summary>
		/// Updates a <see cref="BusinessObject"/> and all of its dependants in the appropriate transactional order.
		/// </summary>
		/// <param name="obj">The <see cref="BusinessObject"/> to update.</param>
		public void Update(BusinessObject obj) {
			if(obj == null) {
				throw new ArgumentNullException("obj");
			}
			if(obj.Session == null)
				return;

			if(!obj.Session.Equals(this)) // an object of another session is registered in this one
			{

				Register(obj);
				
                //Make sure to add the business object to the list of changed objects, so it's found when Fetching should this be rolled back
				if (obj.State != BusinessObjectState.Unchanged && 
					obj.State != BusinessObjectState.Unknown && 
					obj.State != BusinessObjectState.Unchanged){
					ChangedObjects.Add(obj);
				}
				LogMessage(obj, new StackTrace());
			}

			obj.UpdatedOn = DateTime.Now;
			obj.UpdatedBy = CurrentUser;
			if( obj.State == BusinessObjectState.Unchanged && obj.CollectionMutations.Count( ) > 0 ) {
				ProcessMutationsForLogging( obj );
			}

			BusinessObject[] objectsToPersist = new BusinessObject[] { obj };
            Collection<BusinessObject> businessObjectsProcessed = new Collection<BusinessObject>();
			while(objectsToPersist != null) {
				foreach(BusinessObject temp in objectsToPersist) {
					if(temp != null && !(businessObjectsProcessed.Contains(temp) && temp.State == BusinessObjectState.Unchanged)) {
                        if (!businessObjectsProcessed.Contains(temp)) businessObjectsProcessed.Add(temp);
						if(!Context.IdentityMap.Contains(temp)) {
							Context.Add(temp);
						}
						if(temp.State != BusinessObjectState.Inserted) {
							Refresh(temp, true);
						}
						//Let's set our Session on the objects we know about so we can log
						var changedObjects = new List<BusinessObject>(Context.BuildChangedObjectsList(temp, true));
						changedObjects.ForEach(changedObject => {
							if(changedObject.Session != null && !changedObject.Session.Equals(this) && !obj.Equals(changedObject)){
								Register(changedObject);
								LogMessage(changedObject, new StackTrace());
							}
						});

						changedObjects.Sort(
							delegate(BusinessObject obj1, BusinessObject obj2) {
								return (int)obj1.State - (int)obj2.State;
							}
						);
						List<BusinessObject> objectsToRepeat = new List<BusinessObject>();
						foreach(BusinessObject changedObject in changedObjects) {
							if(!objectsToRepeat.Contains(changedObject)) {
								if(!DependencyWalker.HasDependencies(changedObject, this)) {
									IList<BusinessObject> temporaryObjects = PersistObject(changedObject, false);
									if(!businessObjectsProcessed.Contains(changedObject)) businessObjectsProcessed.Add(changedObject);
									if(temporaryObjects != null && temporaryObjects.Count > 0) {
										temporaryObjects.Where(ob => !objectsToRepeat.Contains(ob))
											.ToList().ForEach(bo => objectsToRepeat.Add(bo));
										if(!objectsToRepeat.Contains(changedObject)) {
											objectsToRepeat.Add(changedObject);
										}
									}
									else {
										if(changedObject.State == BusinessObjectState.Unknown) {
											Context.Remove(changedObject);
										}
									}
								}
								else {
									objectsToRepeat.Add(changedObject);
								}
							}
						}
						objectsToPersist = objectsToRepeat.Count > 0 ? objectsToRepeat.ToArray() : null;
                    }
				}
			}
		}
		private void LogMessage(BusinessObject obj, StackTrace st)
		{
			if(Settings.Default.ErrorLoggingEnabled) 
			{
				string client = Settings.Default.CurrentCustomerName;
				string user = CurrentUser;
				string module = "Session (mismatch)";
				string detail = st.ToString();
				string operation = obj.GetType().Name + ": " + obj.Id.ToString();
				DateTime errorDate = DateTime.Now;
				bool retVal = false;

				using(WccLoggingService.LoggingServiceClient loggingService = new WccLoggingService.LoggingServiceClient()) 
				{
					//Only send to Welrero if supposed to
					if(Settings.Default.LogAtWelrero) 
					{
						// Only call out if something's set, otherwise it spams the event log with unhelpful error messages
						try 
						{
							if(Settings.Default.WelreroLoggingUrl != "") 
							{
								loggingService.Endpoint.Address = new System.ServiceModel.EndpointAddress(Settings.Default.WelreroLoggingUrl);
								retVal = loggingService.LogException(errorDate, client, user, module, "", " ", operation, "", detail);
							}
						}
						catch 
						{
							retVal = false;
						}
					}

					//if logging at welrero failed, log at customer
					if(!retVal) 
					{
						// Only call out if something's set, otherwise it spams the event log with unhelpful error messages
						try 
						{
							if(Settings.Default.CustomerLoggingUrl != "") 
							{
								loggingService.Endpoint.Address = new System.ServiceModel.EndpointAddress(Settings.Default.CustomerLoggingUrl);
								retVal = loggingService.LogException(errorDate, client, user, module, "", " ", operation, "", detail);
							}
						}
						catch 
						{
						}
					}
				}
			}
		}
		/// <summary>
		/// Updates each <see cref="BusinessObject"/> that is maintained by this <see cref="Session"/>.
		/// </summary>
		public void UpdateAllChangedObjects() {
			BusinessObject[] toUpdate = ChangedObjects.ToArray();
			while(toUpdate != null) {
				List<BusinessObject> toPersist = new List<BusinessObject>();
				foreach(BusinessObject obj in toUpdate) {
					if(obj != null && obj.State != BusinessObjectState.Unchanged && obj.State != BusinessObjectState.Unknown) {
						IList<BusinessObject> objAdded = PersistObject(obj, false);
						if(objAdded != null && objAdded.Count > 0) {
							toPersist.AddRange(objAdded);
						}
						if(objAdded != null && obj.State != BusinessObjectState.Unchanged) {
							toPersist.Add(obj);
						}
					}
				}
				toUpdate = toPersist.Count > 0 ? toPersist.ToArray() : null;
			}
		}

		/// <summary>
		/// If supported by the underlying <see cref="PersistenceProvider"/>, this method only pushes changes in the specified <see cref="BusinessObject"/> 
		/// <paramref name="obj"/> to the datsource.
		/// </summary>
		/// <param name="obj">The item to persist.</param>
		/// <remarks>
		/// <para>The method inspects the existing <see cref="BusinessObject"/> <paramref name="obj"/> in the datasource, and persists any 
		/// changed properties.</para>
		/// <para>The object is modified depending upon its <see cref="PersistenceState"/> as follows:</para>
		/// <list type="table">
		///		<listheader>
		///			<term>State</term>
		///			<description>Result</description>
		///		</listheader>
		///		<item>
		///			<term>New</term>
		///			<description>It's related objects are persisted, followed by it and any objects related
		///				to it.  The property <see cref="IPersistable.State"/> is set to <see cref="PersistenceState.Unmodified"/>.
		///			</description>
		///		</item>
		///		<item>
		///			<term>Deleted</term>
		///			<description>All related objects are persisted, followed by the object.  The <see cref="ObjectKey"/> is 
		///				set to <see langword="null"/> and <see cref="IPersistable.State"/> is set to <see cref="PersistenceState.Deleted"/>.
		///				It is then removed from the <see cref="Session"/> which owns it.
		///			</description>
		///		</item>
		///		<item>
		///			<term>Modified</term>
		///			<description>The object is persisted (updated), and then all related objects are persisted followed by any objects
		///				that are related to it.  The property <see cref="IPersistable.State"/> is set to <see cref="PersistenceState.Unmodified"/>.
		///			</description>
		///		</item>
		///	</list>
		/// </remarks>
		public void UpdateObjectOnly(BusinessObject obj) {
			if(obj == null) {
				throw new ArgumentNullException("obj");
			}
			BusinessObjectState originalState = obj.State;
			if(obj.State != BusinessObjectState.Inserted) {
				Refresh(obj, true);
			}
			ObjectInfo info = Context.IdentityMap[obj];
			Context.ConstructGraph(info, obj);
			if(obj.State != BusinessObjectState.Inserted) {
				foreach(ObjectKeyManager manager in info.Where(m => !m.RelationalMember.IsHidden && m.RelationalMember.IsLazyLoadable && m.RelationalMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToMany)) {
					UpdateManyToManyAssociations(obj, info, manager, obj.State == BusinessObjectState.Deleted);
				}
			}
			List<BusinessObject> temp = PersistObject(obj, true);
			if(temp != null && temp.Contains(obj)) {
				PersistObject(obj, true);
			}
			if(obj.State == BusinessObjectState.Unknown && originalState == BusinessObjectState.Deleted) {
				Context.Remove(obj);
			}
		}

		private List<BusinessObject>  PersistObject(BusinessObject obj, bool persistObjectOnly) {
			List<BusinessObject> moreToPersist = null;
			DbCommand command = null;
			CancelEventArgs e = new CancelEventArgs();
			switch(obj.State) {
				case BusinessObjectState.Deleted:
					List<BusinessObject> before = ChangedObjects.ToList<BusinessObject>();
					obj.OnDeleting(e);
					if(!e.Cancel) {

						ProcessMutationsForLogging( obj );

						List<BusinessObject> temp = Context.PrepareForDeletion(obj, persistObjectOnly);
						bool deleteObjectOnly = temp.Count == 0;

						if(deleteObjectOnly) {
							// The object can be just deleted without removing any references
							command = PersistenceProvider.CreateDeleteCommand(obj.GetType(), obj);
							if(command != null) {
								ExecuteCommand(command);
								obj.State = BusinessObjectState.Unknown;
								obj.OnDeleted();
								if(ChangedObjects.Contains(obj)) {
									ChangedObjects.Remove(obj);
								}
							}
						}
						List<BusinessObject> objectsAfterDelete = ChangedObjects.ToList<BusinessObject>();
						if(!deleteObjectOnly) {
							temp.Where(ro => !objectsAfterDelete.Contains(ro)).ToList().ForEach(bo => objectsAfterDelete.Add(bo));
						}
						moreToPersist = objectsAfterDelete.Except(before).ToList<BusinessObject>();
						if(!deleteObjectOnly && !moreToPersist.Contains(obj)) {
							moreToPersist.Add(obj);
						}
					}
					else {
						moreToPersist = null;
					}
					break;
				case BusinessObjectState.Inserted:
					before = ChangedObjects.ToList<BusinessObject>();
					obj.OnInserting(e);
					obj.ModifiedBy = obj.CreatedBy = this._currentUser;
					if(!e.Cancel) {

						ProcessMutationsForLogging( obj );

						command = PersistenceProvider.CreateInsertCommand(obj.GetType(), obj);
						if(command != null) {
							ExecuteCommand(command);
							obj.State = BusinessObjectState.Updated;
							obj.OnInserted();
						}
						moreToPersist = ChangedObjects.ToList<BusinessObject>().Except(before).ToList<BusinessObject>();
						if(!moreToPersist.Contains(obj)) {
							moreToPersist.Add(obj);
						}
					}
					else {
						moreToPersist = null;
					}
					break;
				case BusinessObjectState.Updated:
					before = ChangedObjects.ToList<BusinessObject>();
					obj.OnUpdating(e);
					obj.ModifiedBy = this._currentUser;
					if(!e.Cancel) {
						
						ProcessMutationsForLogging( obj );
						
						if (obj.Changed)
						{
							command = PersistenceProvider.CreateUpdateCommand(obj.GetType(), obj);
							if (command != null)
							{
								ExecuteCommand(command);
								if (obj.OriginalValueRecord == null || obj.OriginalValueRecord.IsEmpty)
								{
									obj.OriginalValueRecord = PersistenceProvider.BuildValueRecord(obj);
								}
							}
						}
						ObjectInfo info = Context.IdentityMap[obj];
						foreach(ObjectKeyManager manager in info.Where(m => !m.RelationalMember.IsHidden && m.RelationalMember.IsLazyLoadable && m.RelationalMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToMany)) {
							UpdateManyToManyAssociations(obj, info, manager, false);
						}
						Refresh(obj, true);
						obj.State = BusinessObjectState.Unchanged;
						obj.OnUpdated();
						if(ChangedObjects.Contains(obj)) {
							ChangedObjects.Remove(obj);
						}
						moreToPersist = ChangedObjects.ToList<BusinessObject>().Except(before).ToList<BusinessObject>();
					}
					else {
						moreToPersist = null;
					}
					break;
				case BusinessObjectState.Unchanged:
					Refresh(obj, true);
					if(ChangedObjects.Contains(obj)) {
						ChangedObjects.Remove(obj);
					}
					break;
			}
			return moreToPersist;
		}

		public void ProcessMutationsForLogging( BusinessObject obj )
		{
			var operation = obj.State == BusinessObjectState.Inserted ? Operation.Create : obj.State == BusinessObjectState.Deleted ? Operation.Delete : Operation.Update;
			if( Settings.Default.MutationLoggingEnabled ) {
				_mutationLogger.ProcessMutationsForLogging( obj, operation, CurrentUser, obj.Id, NotPersistedObjectIds, Id );
			}
		}

		private void UpdateManyToManyAssociations(BusinessObject obj, ObjectInfo objInfo, ObjectKeyManager manager, bool onlyDelete) {
			IValueHolder holder = manager.RelationalMember.ValueHolderField.GetValue(obj) as IValueHolder;
			if(holder == null || !holder.LazyLoaded) {
				return;
			}

			Collection<ObjectKey> validTargetKeys = new Collection<ObjectKey>();
			if(!onlyDelete) {
				foreach(ObjectKey key in manager.ForeignKeys) {
					BusinessObject foreignObj = Context.GetBusinessObject(key);
					if(foreignObj != null && foreignObj.State != BusinessObjectState.Unknown) {
						validTargetKeys.Add(key);
						using(DbCommand command = PersistenceProvider.CreateInsertCommand(manager.RelationalMember, objInfo.ObjectKey, key)) {
							command.Connection.Open();
							command.ExecuteNonQuery();
							command.Connection.Close();
						}
					}
				}
			}
			using(DbCommand command = PersistenceProvider.CreateDeleteCommand(manager.RelationalMember, objInfo.ObjectKey, validTargetKeys)) {
				command.Connection.Open();
				command.ExecuteNonQuery();
				command.Connection.Close();
			}
		}
		private static void ExecuteCommand(DbCommand command) {
			using(command) {
				command.CommandTimeout = Settings.Default.CommandTimeout;
				command.Connection.Open();
				command.ExecuteNonQuery();
				command.Connection.Close();
			}
		}

		#endregion

		#region [ XmlPropertySchema handling ]

		/// <summary>
		/// Returns a <see cref="XmlSchemaSet"/> of the XML Schemas that have been registered for the requested <see cref="Type"/>.
		/// </summary>
		/// <param name="businessObjectType">The type that owns the property</param>
		/// <param name="propertyName">The name of the property that holds the XML Property value</param>
		/// <returns>An <see cref="XmlSchemaSet"/> which contains all the schemas, and any schemas they may include that are bound to the type and property in question.</returns>
		public static XmlSchemaSet GetSchemasFor(Type businessObjectType, string propertyName) {
			return GetSchemasFor(businessObjectType, propertyName, null, null);
		}

		/// <summary>
		/// Returns a <see cref="XmlSchemaSet"/> of the XML Schemas that have been registered for a requested <see cref="Type"/>
		/// that match a specified value for a particular named property.
		/// </summary>
		/// <param name="businessObjectType">The type that owns the property</param>
		/// <param name="propertyName">The name of the property that holds the XML Property value</param>
		/// <param name="filterPropertyName">The name of the property on the type that when combined with value can filter matches</param>
		/// <param name="filterValue">The value by which we are restricting the match results</param>
		/// <returns>An <see cref="XmlSchemaSet"/> which contains all the schemas, and any schemas they may include that are bound to the type and property in question.</returns>
		public static XmlSchemaSet GetSchemasFor(Type businessObjectType, string propertyName, string filterPropertyName, string filterValue) {
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.InvalidBusinessObjectType, businessObjectType.FullName), "businessObjectType");
			}
			if(propertyName == null) {
				throw new ArgumentNullException("propertyName");
			}
			MemberInfo info = TypeHelper.GetMemberInfo(businessObjectType, propertyName, false);
			if(info == null) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.NotAMemberInType, propertyName, businessObjectType.FullName), "propertyName");
			}
			if(!typeof(XmlNode).IsAssignableFrom(TypeHelper.GetMemberType(info))) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.InvalidMemberType, propertyName, "System.Xml.XmlNode"), "propertyName");
			}
			XmlSchemaSet schemas = new XmlSchemaSet();
			if(filterPropertyName == null) {
				if(NamespaceBindings.ContainsKey(businessObjectType.FullName) && NamespaceBindings[businessObjectType.FullName].ContainsKey(propertyName)) {
					foreach(string ns in NamespaceBindings[businessObjectType.FullName][propertyName]) {
						schemas.Add(XmlPropertySchemas[ns]);
					}
				}
			}
			else {
				Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>> property;
				Dictionary<string, Dictionary<string, List<string>>> filter;
				Dictionary<string, List<string>> value;
				List<string> schemaNames;

				if(
					filterValue != null &&
					FilteredNamespaceBindings != null &&
					FilteredNamespaceBindings.TryGetValue(businessObjectType.FullName, out property) &&
					property.TryGetValue(propertyName, out filter) &&
					filter.TryGetValue(filterPropertyName, out value) &&
					value.TryGetValue(filterValue, out schemaNames)
				) {
					foreach(string schemaName in schemaNames) {
						schemas.Add(XmlPropertySchemas[schemaName]);
					}
				}
			}
			return schemas;
		}

		private static Dictionary<string, Dictionary<string, List<string>>> NamespaceBindings {
			get {
				if(_namespaceBindings == null) {
					ReadNamespaceBindings();
				}
				return _namespaceBindings;
			}
		}

		private static Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>> FilteredNamespaceBindings {
			get {
				if(_namespaceBindings == null) {
					ReadNamespaceBindings();
				}
				return _filteredNamespaceBindings;
			}
		}

		/// <summary>
		/// Gets a dictionary of XmlSchemas keyed on target namespace.
		/// </summary>
		/// <remarks>
		/// Each schema that is read in from the list of Schemas as defined by <see cref="Settings.XmlPropertySchemasPath"/>
		/// is indexed by the target namespace of the schema.
		/// </remarks>
		public static Dictionary<string, XmlSchema> XmlPropertySchemas {
			get {
				if(_xmlPropertySchemas == null) {
					ReadXmlPropertySchemas();
				}
				return _xmlPropertySchemas;
			}
		}

		private static void ReadXmlPropertySchemas() {
			_xmlPropertySchemas = new Dictionary<string, XmlSchema>();
			StringBuilder log = new StringBuilder();
			DefaultSettingValueAttribute defaultValue = Attribute.GetCustomAttribute(typeof(Settings).GetProperty("XmlPropertySchemasPath"), typeof(DefaultSettingValueAttribute)) as DefaultSettingValueAttribute;
			string path = null;
			string path2 = StaticResources.XmlPropertySchemasPath;
			if(path2 != defaultValue.Value) {
				if(Directory.Exists(path2)) {
					path = path2;
				}
				else if(HostingEnvironment.IsHosted) {
					if(path2[0] != '~' && path2[0] != '/' && path2[0] != '\\') {
						path2 = '/' + path2;
					}
					path2 = HostingEnvironment.MapPath(path2);
					if(Directory.Exists(path2)) {
						path = path2;
					}
				}
				else {
					string temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path2);
					if(Directory.Exists(temp)) {
						path = temp;
					}
					else if(ClickOnceDeployment.IsNetworkDeployed) {
						temp = Path.Combine(ClickOnceDeployment.DataDirectory, path2);
						if(Directory.Exists(temp)) {
							path = temp;
						}
						else {

							throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentUICulture, Resources.CSF_XmlPropertySchemasPathInvalid, path2));
						}
					}
					else {

						throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentUICulture, Resources.CSF_XmlPropertySchemasPathInvalid, path2));
					}
				}
			}
			else if(!Directory.Exists(path2)) {
				string temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path2);
				if(Directory.Exists(temp)) {
					path = temp;
				}
				else if(HostingEnvironment.IsHosted) {
					if(path2[0] != '~' && path2[0] != '/' && path2[0] != '\\') {
						path2 = '/' + path2;
					}
					path2 = HostingEnvironment.MapPath(path2);
					if(Directory.Exists(path2)) {
						path = path2;
					}
				}
				else if(ClickOnceDeployment.IsNetworkDeployed) {
					temp = Path.Combine(ClickOnceDeployment.DataDirectory, path2);
					if(Directory.Exists(temp)) {
						path = temp;
					}
				}
			}
			else {
				path = path2;
			}

			if(path == null) {
				ReadSchemasFromPacakage(log);
			}
			else {
				ReadSchemasFromDirectory(path, log);
			}

			if(log.Length > 0) {
				try {
					EventLog.WriteEntry("Welrero CC", log.ToString(), EventLogEntryType.Warning);
				}
				catch {
				}
			}
		}

		private static void ReadSchemasFromPacakage(StringBuilder logEntry) {
			using(MemoryStream stream = new MemoryStream(Resources.XmlPropertySchemas)) {
				using(ZipPackage package = Package.Open(stream) as ZipPackage) {
					foreach(PackagePart part in package.GetParts()) {
						using(Stream packageStream = part.GetStream()) {
							try {
								XmlSchema schema = XmlSchema.Read(packageStream, delegate(object sender, ValidationEventArgs e) {
									logEntry.AppendLine(string.Format(CultureInfo.CurrentUICulture, "Error validating '{0}':", part.Uri));
									logEntry.AppendLine(e.ToString());
								});
								if(schema != null) {
									if(schema.TargetNamespace != null && !_xmlPropertySchemas.ContainsKey(schema.TargetNamespace)) {
										_xmlPropertySchemas.Add(schema.TargetNamespace, schema);
									}
									else {
										Array.ForEach<XmlQualifiedName>(schema.Namespaces.ToArray(),
											delegate(XmlQualifiedName @namespace) {
												if(@namespace.Namespace.ToUpperInvariant() != "HTTP://WWW.W3.ORG/2001/XMLSCHEMA" && !_xmlPropertySchemas.ContainsKey(@namespace.Namespace)) {
													_xmlPropertySchemas.Add(@namespace.Namespace, schema);
												}
											}
										);
									}
								}
							}
							catch(XmlException xmlEx) {
								throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Resources.CSF_XmlPropertySchema_ParseError, part.Uri), xmlEx);
							}
						}
					}
				}
			}
		}

		private static void ReadSchemasFromDirectory(string directory, StringBuilder logEntry) {
			Array.ForEach<string>(Directory.GetFiles(directory, "*.x*")
				, delegate(string fileName) {
					if(Path.GetExtension(fileName).Equals(".xml", StringComparison.OrdinalIgnoreCase) || Path.GetExtension(fileName).Equals(".xsd", StringComparison.OrdinalIgnoreCase)) {
						FileStream fs = null;
						try {
							fs = File.OpenRead(fileName);
							XmlSchema schema = XmlSchema.Read(fs
								, delegate(object sender, ValidationEventArgs e) {
									logEntry.AppendLine(string.Format("Error validating '{0}':", fileName));
									logEntry.AppendLine(e.ToString());
								}
							);
							if(schema != null) {
								if(schema.TargetNamespace != null && !_xmlPropertySchemas.ContainsKey(schema.TargetNamespace)) {
									_xmlPropertySchemas.Add(schema.TargetNamespace, schema);
								}
								else {
									Array.ForEach<XmlQualifiedName>(schema.Namespaces.ToArray(),
										delegate(XmlQualifiedName @namespace) {
											if(@namespace.Namespace.ToLower() != "http://www.w3.org/2001/xmlschema" && !_xmlPropertySchemas.ContainsKey(@namespace.Namespace)) {
												_xmlPropertySchemas.Add(@namespace.Namespace, schema);
											}
										}
									);
								}
							}
						}
						catch(XmlException xmlEx) {
							throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Properties.Resources.ErrorReadingSchema, fileName, xmlEx.Message));
						}
						finally {
							if(fs != null) {
								fs.Dispose();
							}
						}
					}
				}
			);
			Array.ForEach<string>(Directory.GetDirectories(directory)
				, delegate(string subDirectory) {
					ReadSchemasFromDirectory(subDirectory, logEntry);
				}
			);
		}

		private static void ReadNamespaceBindings() {
			XPathDocument xdoc = null;
			string xmlSchemaMappingPath = StaticResources.XmlSchemaMappingPath;
			if(xmlSchemaMappingPath == null || xmlSchemaMappingPath.Length == 0) {
				using(StringReader stream = new StringReader(Resources.XmlSchemaMapping)) {
					xdoc = new XPathDocument(stream);
					ParseSchema(xdoc);
				}
			}
			else {
				bool fileFound = File.Exists(xmlSchemaMappingPath);
				if(!fileFound) {
					if(HostingEnvironment.IsHosted) {
						if(xmlSchemaMappingPath[0] != '~' && xmlSchemaMappingPath[0] != '/' && xmlSchemaMappingPath[0] != '\\') {
							xmlSchemaMappingPath = '/' + xmlSchemaMappingPath;
						}
						xmlSchemaMappingPath = HostingEnvironment.MapPath(xmlSchemaMappingPath);
						fileFound = File.Exists(xmlSchemaMappingPath);
					}
					else {
						try {
							string temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xmlSchemaMappingPath);
							if(File.Exists(temp)) {
								xmlSchemaMappingPath = temp;
								fileFound = true;
							}
							else if(ClickOnceDeployment.IsNetworkDeployed) {
								temp = Path.Combine(ClickOnceDeployment.DataDirectory, xmlSchemaMappingPath);
								if(File.Exists(temp)) {
									xmlSchemaMappingPath = temp;
									fileFound = true;
								}
							}
						}
						catch(Exception) {
						}
					}
				}
				if(!fileFound) {
					DefaultSettingValueAttribute defaultValue = Attribute.GetCustomAttribute(typeof(Settings).GetProperty("XmlSchemaMappingPath"), typeof(DefaultSettingValueAttribute)) as DefaultSettingValueAttribute;
					if(StaticResources.XmlSchemaMappingPath == defaultValue.Value) {
						using(StringReader stream = new StringReader(Resources.XmlSchemaMapping)) {
							xdoc = new XPathDocument(stream);
							ParseSchema(xdoc);
						}
					}
					else {
					    throw new ConfigurationErrorsException( string.Format( CultureInfo.InvariantCulture, Resources.CSF_XmlSchemaMappingPathInvalid, xmlSchemaMappingPath ) );
					}
				}
				else {
					try {
						xdoc = new XPathDocument(xmlSchemaMappingPath);
					}
					catch(Exception xmlMappingEx) {
					    throw new ConfigurationErrorsException( string.Format( CultureInfo.InvariantCulture, Resources.CSF_XmlSchemaMapping_ParseError, xmlSchemaMappingPath ), xmlMappingEx );
					}
					ParseSchema(xdoc);
				}
			}
		}

		private static void ParseSchema(XPathDocument xdoc) {
			XPathNavigator nav = xdoc.CreateNavigator().SelectSingleNode("/SchemaConfig");
			if(nav == null) {
				throw new ConfigurationErrorsException(Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_MissingRoot);
			}
			_namespaceBindings = new Dictionary<string, Dictionary<string, List<string>>>();
			XPathNodeIterator iterator = nav.Select("BusinessObject");
			while(iterator.MoveNext()) {
				XPathNavigator typeAttr = iterator.Current.SelectSingleNode("@Type");
				if(typeAttr == null) {
					throw new ConfigurationErrorsException(Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_BusinessObjectMissingType);
				}
				Type businessObjectType = TypeHelper.FindTypeInCurrentDomain(typeAttr.Value);
				if(businessObjectType == null) {
					throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_BusinessObjectInvalidType, typeAttr.Value));
				}
				if(!_namespaceBindings.ContainsKey(businessObjectType.FullName)) {
					_namespaceBindings.Add(businessObjectType.FullName, new Dictionary<string, List<string>>());
				}
				XPathNodeIterator temp = iterator.Current.Select("Property");
				while(temp.MoveNext()) {
					XPathNavigator propertyAttr = temp.Current.SelectSingleNode("@Name");
					if(propertyAttr == null) {
						throw new ConfigurationErrorsException(String.Format(CultureInfo.InvariantCulture, Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_PropertyMissingName, businessObjectType.FullName));
					}
					string propertyName = propertyAttr.Value;
					MemberInfo p = TypeHelper.GetMemberInfo(businessObjectType, propertyName, false);
					if(p == null) {
						throw new ConfigurationErrorsException(String.Format(CultureInfo.InvariantCulture, Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_PropertyInvalidName, businessObjectType.FullName, propertyName));
					}
					if(!_namespaceBindings[businessObjectType.FullName].ContainsKey(p.Name)) {
						_namespaceBindings[businessObjectType.FullName].Add(p.Name, new List<string>());
					}
					ReadNamespaces(temp.Current.Select("Schema"), businessObjectType, p.Name, null, null);
					XPathNodeIterator filterIterator = temp.Current.Select("Filter");
					while(filterIterator.MoveNext()) {
						XPathNavigator filterAttr = filterIterator.Current.SelectSingleNode("@Property");
						if(filterAttr == null) {
							throw new ConfigurationErrorsException(String.Format(CultureInfo.InvariantCulture, Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_FilterMissingProperty, businessObjectType.FullName, propertyName));
						}
						XPathNavigator filterValueAttr = filterIterator.Current.SelectSingleNode("@Value");
						if(filterValueAttr == null) {
							throw new ConfigurationErrorsException(String.Format(CultureInfo.InvariantCulture, Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_FilterMissingValue, businessObjectType.FullName, propertyName, filterAttr.Value));
						}
						ReadNamespaces(filterIterator.Current.Select("Schema"), businessObjectType, p.Name, filterAttr.Value, filterValueAttr.Value);
					}
				}
			}
		}
		private static void ReadNamespaces(XPathNodeIterator namespaceIterator, Type businessObjectType, string propertyName, string filterPropertyName, string filterPropertyValue) {
			while(namespaceIterator.MoveNext()) {
				XPathNavigator namespaceAttr = namespaceIterator.Current.SelectSingleNode("@Namespace");
				if(namespaceAttr == null) {
					throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_SchemaMissingNamespace, businessObjectType.FullName, propertyName));
				}
				string ns = namespaceAttr.Value;
				if(!_namespaceBindings[businessObjectType.FullName][propertyName].Contains(ns)) {
					if(!XmlPropertySchemas.ContainsKey(ns)) {
						throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Config_ErrorParsingXmlSchemaConfigPath_SchemaInvalidNamespace, businessObjectType.FullName, propertyName, ns));
					}
					_namespaceBindings[businessObjectType.FullName][propertyName].Add(ns);
					if(filterPropertyName != null && filterPropertyValue != null) {
						if(_filteredNamespaceBindings == null) {
							_filteredNamespaceBindings = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>>();
						}
						if(!_filteredNamespaceBindings.ContainsKey(businessObjectType.FullName)) {
							_filteredNamespaceBindings.Add(businessObjectType.FullName, new Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>());
						}
						if(!_filteredNamespaceBindings[businessObjectType.FullName].ContainsKey(propertyName)) {
							_filteredNamespaceBindings[businessObjectType.FullName].Add(propertyName, new Dictionary<string, Dictionary<string, List<string>>>());
						}
						if(!_filteredNamespaceBindings[businessObjectType.FullName][propertyName].ContainsKey(filterPropertyName)) {
							_filteredNamespaceBindings[businessObjectType.FullName][propertyName].Add(filterPropertyName, new Dictionary<string, List<string>>());
						}
						if(!_filteredNamespaceBindings[businessObjectType.FullName][propertyName][filterPropertyName].ContainsKey(filterPropertyValue)) {
							_filteredNamespaceBindings[businessObjectType.FullName][propertyName][filterPropertyName].Add(filterPropertyValue, new List<string>());
						}
						if(!_filteredNamespaceBindings[businessObjectType.FullName][propertyName][filterPropertyName][filterPropertyValue].Contains(ns)) {
							_filteredNamespaceBindings[businessObjectType.FullName][propertyName][filterPropertyName][filterPropertyValue].Add(ns);
						}
					}
				}
			}
		}

		#endregion

		#region [ Register/Unregister ]

		/// <summary>
		/// Adds a <see cref="BusinessObject"/> to the internal cache.
		/// </summary>
		/// <param name="obj"></param>
		public void Register(BusinessObject obj) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "Register", "Session"));
			}
			if(!_cache.Contains(obj)) {
				_cache.Add(obj);
			}
		}
		/// <summary>
		/// Unregisters a <see cref="BusinessObject"/> from the session's internal cache - this method should be used to purge an object.
		/// </summary>
		/// <param name="obj"></param>
		/// <remarks>
		/// <para>When called with a new <see cref="BusinessObject"/>, they can be removed totally.  In the case of <see cref="BusinessObject"/>s that have been
		/// fetched from the data store, they are unregistered from the session, but residual references and items will be removed as per the eventual
		/// garbage collection.</para>
		/// </remarks>
		public void Unregister(BusinessObject obj) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "Unregister", "Session"));
			}
			if(_cache.Contains(obj)) {
				_cache.Remove(obj);
			}
		}

		#endregion

		#region [ Count ]

		/// <summary>
		/// Gets the number of <see cref="BusinessObject"/>s exist in a particular <see cref="QueryLocations">location</see> that match a given 
		/// <see cref="Expression"/>.
		/// </summary>
		/// <typeparam name="TBusinessObject">The type of <see cref="BusinessObject"/> to count.</typeparam>
		/// <param name="expression">An <see cref="Expression"/> against which to count <see cref="BusinessObject"/>s that match.</param>
		/// <returns>An <see langword="int"/> representing the number of <see cref="BusinessObject"/>s of type <paramref name="businessObjectType"/> 
		/// satisfying <paramref name="expression"/> in the <see cref="QueryLocations">location</see> specified by it - see ExpressionBuilder.QueryLocation 
		/// property.</returns>
		public int Count<TBusinessObject>(Expression expression) where TBusinessObject : BusinessObject {
			return Count(typeof(TBusinessObject), expression);
		}

		/// <summary>
		/// Gets the number of <see cref="BusinessObject"/>s exist in a particular <see cref="QueryLocations">location</see> that match a given <see cref="Expression"/> 
		/// and with the supplied name.
		/// </summary>
		/// <param name="businessObjectTypeName">The fully qualified name of the <see cref="BusinessObject"/> to count.</param>
		/// <param name="expression">An <see cref="Expression"/> against which to count <see cref="BusinessObject"/>s that match.</param>
		/// <returns>An <see langword="int"/> representing the number of <see cref="BusinessObject"/>s of type <paramref name="businessObjectType"/> 
		/// satisfying <paramref name="expression"/> in the <see cref="QueryLocations">location</see> specified by it - see ExpressionBuilder.QueryLocation 
		/// property.</returns>
		public int Count(string businessObjectTypeName, Expression expression) {
			if(businessObjectTypeName == null || businessObjectTypeName.Length == 0) {
				throw new ArgumentNullException("businessObjectTypeName");
			}
			Type type = TypeHelper.FindTypeInCurrentDomain(businessObjectTypeName);
			if(type == null) {
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, Properties.Resources.CannotFindType, businessObjectTypeName), "businessObjectTypeName");
			}
			return Count(type, expression);
		}


		/// <summary>
		/// Gets the number of <see cref="BusinessObject"/>s exist in a particular <see cref="QueryLocations">location</see> that match a given <see cref="Expression"/>.
		/// </summary>
		/// <param name="businessObjectType">The type of <see cref="BusinessObject"/> to count.</param>
		/// <param name="expression">An <see cref="Expression"/> against which to count <see cref="BusinessObject"/>s that match.</param>
		/// <returns>An <see langword="int"/> representing the number of <see cref="BusinessObject"/>s of type <paramref name="businessObjectType"/> 
		/// satisfying <paramref name="expression"/> in the <see cref="QueryLocations">location</see> specified by it - see ExpressionBuilder.QueryLocation 
		/// property.</returns>
		public int Count(Type businessObjectType, Expression expression) {
			if(IsDisposed) {
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Disposed_Method, "Count", "Session"));
			}
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(expression == null) {
				throw new ArgumentNullException("expression");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.TypeNotBusinessObjectType, businessObjectType.FullName), "businessObjectType");
			}
			InitializeExpression(expression, businessObjectType);
			Collection<Guid> ids = new Collection<Guid>();
			if((expression.Builder.QueryLocation & QueryLocations.Cache) == QueryLocations.Cache) {
				foreach(BusinessObject bo in Context.IdentityMap.GetBusinessObjects(businessObjectType)) {
					if(!ids.Contains(bo.Id) && expression.CheckForConformity(bo, this)) {
						ids.Add(bo.Id);
					}
				}
			}
			if((expression.Builder.QueryLocation & QueryLocations.DataStore) == QueryLocations.DataStore) {
				using(DbCommand command = PersistenceProvider.CreateCountCommand(expression)) {
					command.CommandTimeout = Settings.Default.CommandTimeout;
					if(command.Connection.State != ConnectionState.Open) {
						try {
							command.Connection.Open();
						}
						catch {
							command.Connection = PersistenceProvider.CreateConnection();
							command.Connection.Open();
						}
					}
					using(DbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection)) {
						if(reader.HasRows) {
							if(expression.Builder.QueryLocation == (expression.Builder.QueryLocation & QueryLocations.DataStore)) {
								int count = 0;
								while(reader.Read()) {
									count += reader.GetInt32(0);
								}
								return count;
							}
							if((expression.Builder.QueryLocation & QueryLocations.Cache) == QueryLocations.Cache) {
								while(reader.Read()) {
									Guid id = reader.GetGuid(0);
									if(!ids.Contains(id))
										ids.Add(id);
								}
							}
							else {
								int count = 0;
								while(reader.Read()) {
									++count;
								}
								return count;
							}
						}
					}
				}
			}
			return ids.Count;
		}

		#endregion

		#region [ Dispose Methods ]

		/// <summary>
		/// Gets a <see cref="Boolean"/> value indicating whether this object has been disposed.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if disposed; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsDisposed {
			get;
			private set;
		}

		/// <summary>
		/// Disposes unmanaged and optionally managed resources.
		/// </summary>
		/// <param name="includeManaged"><see langword="true"/> to dispose managed resources; otherwise, <see langword="false"/>.</param>
		public void Dispose(bool includeManaged) {
			if(!IsDisposed) {
				IsDisposed = true;
				if(!includeManaged) {
					return;
				}
				_cache = null;
				_context = null;
				_persistenceProvider = null;
				_schema = null;
			}
		}

		/// <summary>
		/// Releases the resources acquired by this instance.
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		#endregion

		#region [ Helper Methods ]

		private static bool CheckTransience(Transience transience, ITransientBusinessObject tbo) {
			if(tbo == null) {
				return true;
			}
			if((transience & Transience.All) == Transience.All) {
				return true;
			}
			if((transience & Transience.Historic) == Transience.Historic && tbo.StartDate < DateTime.Today && tbo.EndDate != DateTime.MinValue && tbo.EndDate < DateTime.Today) {
				return true;
			}
			if((transience & Transience.Future) == Transience.Future && tbo.StartDate > DateTime.Today) {
				return true;
			}
			if((transience & Transience.Current) == Transience.Current) {
				if(tbo.StartDate == DateTime.MinValue || tbo.StartDate <= DateTime.Today) {
					if(tbo.EndDate == DateTime.MinValue || tbo.EndDate >= DateTime.Today) {
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#region [ FetchView Methods ]

		/// <summary>
		/// Executes a query that selects all <see cref="ViewExpression"/> members of a <see cref="BusinessObject"/> of type 
		/// <typeparamref name="TBusinessObject"/> 
		/// </summary>
		/// <typeparam name="TBusinessObject">The type of <see cref="BusinessObject"/> (and views) to be fetched.</typeparam>
		/// <param name="expression">The <see cref="Expression"/> to build a <see cref="System.Data.DataTable"/> from.</param>
		/// <returns>A <see cref="System.Data.DataTable"/> of the <see cref="Expression.Name">named</see> columns defined via <see cref="ViewExpression"/>s.</returns>
		/// <remarks><para>This method is the primary means of calling for the SelectView database query.</para></remarks>
		public DataTable FetchView<TBusinessObject>(Expression expression)
			where TBusinessObject : BusinessObject {
			return FetchView(typeof(TBusinessObject), expression);
		}

		/// <summary>
		/// Executes a query that selects all <see cref="ViewExpression"/> members of a <see cref="BusinessObject"/> of type 
		/// <paramref name="businessObjectType"/> .
		/// </summary>
		/// <param name="businessObjectType">The type of BusinessObject (and views) to be fetched.</param>
		/// <param name="expression">The <see cref="Expression"/> to build a <see cref="System.Data.DataTable"/> from.</param>
		/// <returns>A DataTable of the <see cref="Expression.Name">named</see> columns defined via <see cref="ViewExpression"/>s.</returns>
		/// <remarks><para>This method is the primary means of calling for the SelectView database query.</para></remarks>
		public DataTable FetchView(Type businessObjectType, Expression expression) {
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(expression == null) {
				throw new ArgumentNullException("expression");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
				throw new ArgumentException(String.Format(CultureInfo.CurrentUICulture, Resources.InvalidType, businessObjectType.FullName, typeof(BusinessObject).FullName), "businessObjectType");
			}
			if(expression.Builder == null || expression.Builder.View == null || expression.Builder.View.Count == 0) {
				throw new ArgumentException(String.Format(CultureInfo.CurrentUICulture, Resources.CSF_Query_NoViewDefined, string.IsNullOrEmpty(expression.Name) ? "" : "'" + expression.Name + "' "), "expression");
			}
			IList<Map> maps = null;
			if(businessObjectType == typeof(BusinessObject)) {
				maps = Schema.Mappings;
			}
			else {
				maps = new List<Map>();
				if(!businessObjectType.IsAbstract) {
					foreach( Map map in Schema.Mappings ) {
						if( map.Entity.EntityType == businessObjectType ) {
							maps.Add( map );
							break;
						}
					}
				}
				else {
					foreach( Map map in Schema.Mappings ) {
						if( businessObjectType.IsAssignableFrom( map.Entity.EntityType ) ) {
							maps.Add( map );
						}
					}
				}
			}
			DataTable dataTable = CreateTable(businessObjectType, expression);
			foreach(Map map in maps) {
				if(!map.Entity.EntityType.IsAbstract) {
					Expression e = expression.Clone() as Expression;
					InitializeExpression(e, map.Entity.EntityType);
					using(DbCommand command = PersistenceProvider.CreateViewCommand(e)) {
						if(command.Connection.State != ConnectionState.Open) {
							try {
								command.Connection.Open();
							}
							catch {
								command.Connection = PersistenceProvider.CreateConnection();
								command.Connection.Open();
							}
						}
						using(DbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection)) {
							dataTable.Load(reader);
						}
					}
				}
			}
			return dataTable;
		}

		/// <summary>
		/// Executes a query that selects all <see cref="ViewExpression"/> members of a <see cref="BusinessObject"/> of type 
		/// <paramref name="businessObjectType"/> .
		/// </summary>
		/// <param name="businessObjectType">The type of BusinessObject to be fetched.</param>
		/// <param name="expression">The <see cref="Expression"/> to build a <see cref="System.Data.DataTable"/> from.</param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="count"></param>
		/// <returns>A DataTable of the <see cref="Expression.Name">named</see> columns defined via <see cref="ViewExpression"/>s.</returns>
		/// <remarks><para>This method is the primary means of calling for the SelectView database query.</para></remarks>
		public DataTable FetchView(Type businessObjectType, Expression expression, int pageIndex, int pageSize, ref int count) {
			if(businessObjectType == null) {
				throw new ArgumentNullException("businessObjectType");
			}
			if(expression == null) {
				throw new ArgumentNullException("expression");
			}
			if(!typeof(BusinessObject).IsAssignableFrom(businessObjectType)) {
				throw new ArgumentException(String.Format(CultureInfo.CurrentUICulture, Resources.InvalidType, businessObjectType.FullName, typeof(BusinessObject).FullName), "businessObjectType");
			}
			if(expression.Builder == null || expression.Builder.View == null || expression.Builder.View.Count == 0) {
				throw new ArgumentException(String.Format(CultureInfo.CurrentUICulture, Resources.CSF_Query_NoViewDefined, string.IsNullOrEmpty(expression.Name) ? "" : "'" + expression.Name + "' "), "expression");
			}
			IList<Map> maps = null;
			if(businessObjectType == typeof(BusinessObject)) {
				maps = Schema.Mappings;
			}
			else {
				maps = new List<Map>();
				if(!businessObjectType.IsAbstract) {
					foreach(Map m in Schema.Mappings) {
						if(m.Entity.EntityType == businessObjectType) {
							maps.Add(m);
							break;
						}
					}
				}
				else {
					foreach(Map m in Schema.Mappings) {
						if(businessObjectType.IsAssignableFrom(m.Entity.EntityType)) {
							maps.Add(m);
						}
					}
				}
			}
			DataTable dataTable = CreateTable(businessObjectType, expression);
			Expression e = expression.Clone() as Expression;
			InitializeExpression(e, businessObjectType);
			using(DbCommand command = PersistenceProvider.CreateViewCommand(e, pageIndex, pageSize, ref count)) {
				if(command.Connection.State != ConnectionState.Open) {
					bool needNewConnection = false;
					try {
						command.Connection.Open();
					}
					catch(System.Data.SqlClient.SqlException)//SQLServer error for already open connection.
					{
						needNewConnection = true;
					}
					catch(System.InvalidOperationException)//Oracle error for already open connection
					{
						needNewConnection = true;
					}
					if(needNewConnection) {
						command.Connection = PersistenceProvider.CreateConnection();
						command.Connection.Open();
					}
				}
				using(DbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection)) {
					dataTable.Load(reader);
				}
			}
			return dataTable;
		}
		public DataTable FetchView(Expression expression, string viewName) {
			return FetchView(expression, viewName, Guid.Empty);
		}
		public DataTable FetchView(Expression expression, string viewName, Guid administrationId) {
			return FetchView(expression, viewName, -1, administrationId);
		}
		public DataTable FetchView(Expression expression, string viewName, int maxResults) {
			return FetchView(expression, viewName, maxResults, Guid.Empty);
		}
		public DataTable FetchView(Expression expression, string viewName, int maxResults, Guid administrationId) {
			if(expression == null) {
				throw new ArgumentNullException("expression");
			}
			if(string.IsNullOrEmpty(viewName))
			{
				throw new ArgumentNullException("viewName");
			}
			InitializeExpression(expression, expression.Builder.QueryType ?? typeof(BusinessObject));
			DataTable dataTable = new DataTable(viewName);
			dataTable.Locale = CultureInfo.CurrentUICulture;
			using(DbCommand command = PersistenceProvider.CreateViewCommand(expression, viewName, maxResults, administrationId)) {
				if(command.Connection.State != ConnectionState.Open) {
					try {
						command.Connection.Open();
					}
					catch {
						command.Connection = PersistenceProvider.CreateConnection();
						command.Connection.Open();
					}
				}
				using(DbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection)) {
					dataTable.Load(reader);
				}
			}
			return dataTable;
		}
		public DataTable ApplyView(Guid businessObjectId, string viewName, Guid administrationId) {
			if(string.IsNullOrEmpty(viewName))
			{
				throw new ArgumentNullException("viewName");
			}
			DataTable dataTable = new DataTable(viewName);
			dataTable.Locale = CultureInfo.CurrentUICulture;
			using(DbCommand command = PersistenceProvider.CreateApplyViewCommand(businessObjectId, viewName, administrationId)) {
				try {
					command.Connection.Open();
				}
				catch {
					command.Connection = PersistenceProvider.CreateConnection();
					command.Connection.Open();
				}

				using(DbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection)) {
					dataTable.Load(reader);
				}
			}

			return dataTable;
		}
		private DataTable CreateTable(Type businessObjectType, Expression expression) {
			DataTable result = new DataTable(StringHelper.ChangeCase(Resources.ResourceManager.GetString(businessObjectType.Name + "_Plural", CultureInfo.CurrentUICulture) ?? businessObjectType.Name, CasingStyle.Lower, CultureInfo.CurrentUICulture));
			result.Locale = CultureInfo.CurrentUICulture;
			InitializeExpression(expression, businessObjectType);
			for(int index = 0; index < expression.Builder.View.Count; ++index) {
				ViewExpression view = expression.Builder.View[index];
				DataColumn column = result.Columns.Add();
				if(view.Expression != null) {
					if(!string.IsNullOrEmpty(view.Expression.Name)) {
						column.ColumnName = view.Expression.Name;
					}
					else {
						view.Expression.Name = column.ColumnName = "Column" + index.ToString();
					}
					if(!string.IsNullOrEmpty(view.Expression.Description)) {
						column.Caption = view.Expression.Description;
					}
				}
				column.ReadOnly = true;
			}
			return result;
		}
		#endregion
        #endregion

        #region [ Declarations ]

        /// <summary>
        /// Gets the current identifier for the logged-in user.
        /// </summary>
        /// <returns>The identifier used to uniquely identify the current user.</returns>
        public static string GetCurrentUser()
        {
            WccMembershipProvider provider = Membership.Providers.Cast<MembershipProvider>().FirstOrDefault((p) => p is WccMembershipProvider) as WccMembershipProvider;
            if (provider == null)
            {
                return "UNKNOWN";
            }
            //User identity can vary depending on if called from a service or service callback, web application or winform.
            IIdentity identity;
            if (HostingEnvironment.IsHosted && HttpContext.Current != null)
            {
                identity = HttpContext.Current.User.Identity;
            }
            else if( Thread.CurrentPrincipal == null || !Thread.CurrentPrincipal.Identity.IsAuthenticated)
            {
                identity = WindowsIdentity.GetCurrent();
            }
            else
            {
                identity = Thread.CurrentPrincipal.Identity;
            }
            WccMembershipUser user = null;

            WindowsIdentity windowsIdentity = identity as WindowsIdentity;
            string userId = null;

            Guid administrationId = (Settings.Default.MultiAdministration == MultiAdministrationType.NotUsed ? Guid.Empty : Welrero.CommunicationCentre.Utilities.Common.GetAdministrationIdFromCookie());

            if (windowsIdentity != null && windowsIdentity.User != null)
            {
                userId = windowsIdentity.User.ToString();
                if (string.IsNullOrEmpty(userId))
                {
                    return "UNKNOWN";
                }
                Tuple<string, Guid, string> userForName;
                lock (_usersForNames)
                {
                    userForName = _usersForNames.FirstOrDefault(un => un.First.Equals(userId) && un.Second.Equals(administrationId));
                }
                if (userForName != null)
                {
                    return userForName.Third;
                }

                user = provider.GetUser(windowsIdentity.User.ToString()) as WccMembershipUser;
            }
            else if (identity != null && !string.IsNullOrEmpty(identity.Name))
            {
                ClaimsIdentity claimsIdentity = identity as ClaimsIdentity;
                if (claimsIdentity != null)
                {
                    bool isWindowsIdentity = false;
                    bool isWccMembershipIdentity = false;
                    foreach (var claim in claimsIdentity.Claims)
                    {
                        if (claim.ClaimType == "http://schemas.microsoft.com/sharepoint/2009/08/claims/identityprovider")
                        {
                            isWindowsIdentity = claim.Value.ToLower() == "windows";
                            isWccMembershipIdentity = claim.Value.ToLower().Contains("wccmembershipprovider");
                            break;
                        }
                    }

                    if (isWindowsIdentity)
                    {
                        foreach (var claim in claimsIdentity.Claims)
                        {
                            if (claim.ClaimType == "http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid")
                            {
                                userId = claim.Value;
                                break;
                            }
                        }
                    }

                    if (isWccMembershipIdentity)
                    {
                        foreach (var claim in claimsIdentity.Claims)
                        {
                            if (claim.ClaimType == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
                            {
                                userId = claim.Value;
                                break;
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(userId))
                    {
                        return "UNKNOWN";
                    }
                    Tuple<string, Guid, string> userForName;
                    lock (_usersForNames)
                    {
                        userForName = _usersForNames.FirstOrDefault(un => un.First.Equals(userId) && un.Second.Equals(administrationId));
                    }
                    if (userForName != null)
                    {
                        return userForName.Third;
                    }
                    if (isWindowsIdentity)
                    {
                        user = provider.GetUser(userId);
                    }

                    // When logging in from the WCC client, WCC membership user provider populates the identity name with a guid.
                    if (isWccMembershipIdentity)
                    {
                        // The user is guaranteed to exist because the login request is initiated from the WccMembershipUser class
                        user = provider.GetUser(userId, false) as WccMembershipUser;
                    }
                }
                else
                {
                    userId = identity.Name;
                    if (string.IsNullOrEmpty(userId))
                    {
                        return "UNKNOWN";
                    }
                    Tuple<string, Guid, string> userForName;
                    lock (_usersForNames)
                    {
                        userForName = _usersForNames.FirstOrDefault(un => un.First.Equals(userId) && un.Second.Equals(administrationId));
                    }
                    if (userForName != null)
                    {
                        return userForName.Third;
                    }
                    user = provider.GetUser(identity.Name, false) as WccMembershipUser;
                }
            }

            string currentUser = user == null ? "UNKNOWN" : user.ProviderUserKey.ToString();
            if (string.IsNullOrEmpty(userId))
            {
                return "UNKNOWN";
            }
            else
            {
                lock (_usersForNames)
                {
                    if (_usersForNames.Count > 1000)
                    {
                        _usersForNames.Clear();
                    }
                    Tuple<string, Guid, string> userForName = _usersForNames.FirstOrDefault(un => un.First.Equals(userId) && un.Second.Equals(administrationId));
                    if (userForName == null)
                    {
                        _usersForNames.Add(new Tuple<string, Guid, string>(userId, administrationId, currentUser));
                    }
                    else
                    {
                        userForName.Third = currentUser;
                    }
                }
            }
            return currentUser;
        }

        public static void RefreshUserRecord(string secureIdentifier)
        {
            if (string.IsNullOrEmpty(secureIdentifier))
            {
                throw new ArgumentNullException("secureIdentifier");
            }
            WccMembershipProvider provider = Membership.Providers.Cast<MembershipProvider>().FirstOrDefault((p) => p is WccMembershipProvider) as WccMembershipProvider;
            if (provider != null)
            {
                Guid administrationId = (Settings.Default.MultiAdministration == MultiAdministrationType.PasstrowWithNoCheck ? Welrero.CommunicationCentre.Utilities.Common.GetAdministrationIdFromCookie() : Guid.Empty);
                WccMembershipUser user = provider.GetUser(secureIdentifier);
                lock (_usersForNames)
                {
                    _usersForNames.RemoveAll((un) => un.First.Equals(secureIdentifier) && un.Second.Equals(administrationId));
                    if (user != null)
                    {
                        string currentUser = user.ProviderUserKey.ToString();
                        _usersForNames.Add(new Tuple<string, Guid, string>(secureIdentifier, administrationId, currentUser));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the currently logged in user into the CurrentUser property.
        /// </summary>
        /// <returns></returns>
        public void RefreshCurrentUser()
        {
            _currentUser = Session.GetCurrentUser();
        }

        #endregion
		
		/// <summary>
		/// Gets the party account that is associated with the user in the supplied context.
		/// </summary>
		/// <param name="context">The HTTP context in which the user principal is stored.</param>
		/// <returns>
		/// A party that is associated with the user, or <see langword="null"/> if the user is anonymous or is not associated with
		/// a registered party account.
		/// </returns>
		public BusinessObjectPrincipal GetPartyFromUser(HttpContext context) {
			if(context == null) {
				throw new ArgumentNullException("context");
			}
			if(context.User != null) {
				BusinessObjectPrincipal result = null;
				if(context.User.Identity != null && context.User.Identity.IsAuthenticated) {
					if(context.User.Identity.GetType() == typeof(WindowsIdentity)) {
						SecurityIdentifier si = (context.User.Identity as WindowsIdentity).User;
						if(si != null) {
							using(ExpressionBuilder builder = new ExpressionBuilder()) {
								result = Fetch<BusinessObjectPrincipal>(builder["SecurityIdentifier"].Is(si.ToString()));
							}
						}
					}
					else {
						string identity = context.User.Identity.Name;
						using(ExpressionBuilder builder = new ExpressionBuilder()) {
							result = Fetch<BusinessObjectPrincipal>(builder["UserId"].Is(identity));
						}
					}
				}
				return result;
			}
			throw new ArgumentException(Properties.Resources.SessionContextUserNull, "context");
		}
	}
}
