using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    /// <summary>
    /// Represents an identity map of business objects and object infos.
    /// </summary>
    internal class IdentityMap : IEnumerable<KeyValuePair<ObjectInfo, WeakObjectReference>>, IEnumerable<KeyValuePair<WeakObjectReference, ObjectInfo>>
    {
        /// <summary>
        /// Local storage of objects mapped to object info.
        /// </summary>
        private Dictionary<ObjectInfo, WeakObjectReference> _objectInfoMap;

        /// <summary>
        /// Local storage of object info mapped to objects.
        /// </summary>
        private Dictionary<WeakObjectReference, ObjectInfo> _objectMap;

        /// <summary>
        /// Local storage of the garbage collector.
        /// </summary>
        private GarbageCollector _gc;

        /// <summary>
        /// Gets the number of objects in the identity map.
        /// </summary>
        public int Count => _objectInfoMap.Count;

        /// <summary>
        /// Initializes a new instance of the IdentityMap class.
        /// </summary>
        public IdentityMap()
        {
            _objectInfoMap = new Dictionary<ObjectInfo, WeakObjectReference>();
            _objectMap = new Dictionary<WeakObjectReference, ObjectInfo>();
            _gc = new GarbageCollector(this);
        }

        /// <summary>
        /// Adds the specified pair to the identity map.
        /// </summary>
        /// <param name="info">The Object Info to add.</param>
        /// <param name="obj">The Business Object to add.</param>
        public void Add(ObjectInfo info, BusinessObject obj)
        {
            _gc.Clean();

            WeakObjectReference existingObject;
            if (_objectInfoMap.TryGetValue(info, out existingObject))
            {
                if (Equals(existingObject.Target, obj))
                {
                    return;
                }
                if (existingObject.IsAlive)
                {
                    throw new PersistenceException("Cannot add object: an object with the same info key already exists");
                }
                _objectInfoMap.Remove(info);
                _objectMap.Remove(existingObject);
            }

            info.WeakTarget = new WeakObjectReference(obj);
            _objectInfoMap.Add(info, info.WeakTarget);
            _objectMap.Add(info.WeakTarget, info);
        }

        /// <summary>
        /// Cleans all objects references that are no longer valid from the identity map.
        /// </summary>
        internal void Clean()
        {
            Collection<KeyValuePair<ObjectInfo, WeakObjectReference>> dead = new Collection<KeyValuePair<ObjectInfo, WeakObjectReference>>();
            foreach (var item in _objectInfoMap)
            {
                if (!item.Value.IsAlive)
                {
                    dead.Add(item);
                }
            }

            if (dead.Count > 0)
            {
                foreach (var item in dead)
                {
                    _objectInfoMap.Remove(item.Key);
                    _objectMap.Remove(item.Value);
                }
            }
        }

        /// <summary>
        /// Determines whether [contains] [the specified weak object reference].
        /// </summary>
        /// <param name="value">The weak object reference to check.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] [the specified weak object reference]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(WeakObjectReference value)
        {
            return _objectMap.ContainsKey(value);
        }

        /// <summary>
        /// Determines whether [contains] [the specified business object].
        /// </summary>
        /// <param name="obj">The business object to check.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] [the specified business object]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(BusinessObject obj)
        {
            return Contains(new WeakObjectReference(obj));
        }

        /// <summary>
        /// Removes the specified object info.
        /// </summary>
        /// <param name="info">The object info.</param>
        public void Remove(ObjectInfo info)
        {
            _objectInfoMap.Remove(info);
            _objectMap.Remove(info.WeakTarget);
        }

        /// <summary>
        /// Gets the object info in the identity map related to the business object.
        /// </summary>
        public ObjectInfo this[BusinessObject obj]
        {
            get
            {
                WeakObjectReference reference = new WeakObjectReference(obj);
                ObjectInfo info;
                if (_objectMap.TryGetValue(reference, out info))
                {
                    return info;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the business object in the identity map related to the object info.
        /// </summary>
        public BusinessObject this[ObjectInfo info]
        {
            get
            {
                WeakObjectReference reference;
                if (_objectInfoMap.TryGetValue(info, out reference))
                {
                    return reference.Target as BusinessObject;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets object info in the identity map related to the business object id.
        /// </summary>
        public ObjectInfo this[Guid businessObjectId]
        {
            get
            {
                var result = _objectInfoMap.FirstOrDefault(oim => oim.Key.Target?.Id.Equals(businessObjectId) == true);
                if (!result.Equals(default(KeyValuePair<ObjectInfo, WeakObjectReference>)))
                {
                    return result.Key;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the business objects of the specified type
        /// </summary>
        /// <param name="t">Type of business object</param>
        /// <returns>Collection of BusinessObject</returns>
        public Collection<BusinessObject> GetBusinessObjects(Type t)
        {
            Collection<BusinessObject> collection = new Collection<BusinessObject>();

            foreach (var item in _objectMap.Keys.ToArray())
            {
                var target = item.Target;
                if (target == null || !t.IsAssignableFrom(target.GetType()))
                {
                    continue;
                }

                collection.Add(target as BusinessObject);
            }

            return collection;
        }

        #region IEnumerator<KeyValuePair<ObjectInfo, WeakObjectReference>> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<KeyValuePair<ObjectInfo, WeakObjectReference>> GetEnumerator()
        {
            return _objectInfoMap.GetEnumerator();
        }

        #endregion

        #region IEnumerator<KeyValuePair<WeakObjectReference, ObjectInfo>> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator<KeyValuePair<WeakObjectReference, ObjectInfo>> IEnumerable<KeyValuePair<WeakObjectReference, ObjectInfo>>.GetEnumerator()
        {
            return _objectMap.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Responsible for maintaining the state and logic of the garbage collector for the identity map.
        /// </summary>
        private class GarbageCollector
        {
            /// <summary>
            /// Minimum time interval between clean-ups.
            /// </summary>
            private const long _minimumInterval = TimeSpan.TicksPerSecond * 2; //two seconds

            /// <summary>
            /// Minimum size of cache before first clean-up.
            /// </summary>
            private const int _minimumSize = 200;

            /// <summary>
            /// Ratio between clean-up duration and next skip interval.
            /// </summary>
            private const int _ratio = 10;

            /// <summary>
            /// Duration of last clean-up.
            /// </summary>
            private long _duration;

            /// <summary>
            /// Time of previous clean-up.
            /// </summary>
            private long _previousCleanup;

            /// <summary>
            /// True whilst cleaning is in progress.
            /// </summary>
            private bool _cleaning;

            /// <summary>
            /// Identity map on which to work.
            /// </summary>
            private IdentityMap _identityMap;

            /// <summary>
            /// Constructs a new garbage collector.
            /// </summary>
            internal GarbageCollector(IdentityMap identityMap)
            {
                _identityMap = identityMap;
            }

            /// <summary>
            /// Called automatically during access to the cache. On uneven intervals, removes any no longer referenced items.
            /// </summary>
            internal void Clean()
            {
                if (_cleaning || _identityMap.Count <= _minimumSize) return;
                var interval = DateTime.Now.Ticks - _previousCleanup;
                if (interval < 0 || interval > _minimumInterval)
                {
                    if (interval > _ratio * _duration)
                    {
                        _cleaning = true;

                        _duration = DateTime.Now.Ticks;
                        _identityMap.Clean();
                        _duration = DateTime.Now.Ticks - _duration;

                        _previousCleanup = DateTime.Now.Ticks;
                        _cleaning = false;
                    }
                }
            }
        }
    }
}
