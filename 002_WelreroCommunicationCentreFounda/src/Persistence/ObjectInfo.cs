/*
 * Describes one tracked object: its ObjectKey, a weak reference to the live business object, and
 * one ObjectKeyManager for each relational member of its entity. The managers are built from the
 * entity's AllMembers on first use and cached, and lookups by member name cache positions in that
 * list. Equality and hashing go only through the key, so two infos for the same key are equal
 * whatever their targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using System.Collections.ObjectModel;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    public class ObjectInfo : IEquatable<ObjectInfo>, IEnumerable<ObjectKeyManager>
    {
        private ObjectKey _key;
        /// <summary>
        /// Stays null until GetManagers first runs; its order follows AllMembers, and the positions
        /// stored in indexes depend on that order.
        /// </summary>
        private List<ObjectKeyManager> _managers;
        private WeakObjectReference _weakTarget;

        /// <summary>
        /// Maps a member name, exactly as it was passed, to its position in the managers list; a
        /// default Hashtable is case-sensitive, so 'Name' and 'name' get separate entries pointing
        /// at the same index.
        /// </summary>
        private Hashtable indexes = new Hashtable();

        private List<ObjectKeyManager> GetManagers()
        {
            if (_managers == null)
            {
                _managers = new List<ObjectKeyManager>();

                foreach (Member member in _key.Entity.AllMembers)
                {
                    if (member.IsRelational)
                    {
                        _managers.Add(new ObjectKeyManager(member));
                    }
                }
            }

            return _managers;
        }

        internal ObjectInfo(ObjectKey key)
        {
            if (key == null) throw new ArgumentNullException("key");

            _key = key;
        }

        public Entity Entity
        {
            get
            {
                return _key.Entity;
            }
        }

        public ReadOnlyCollection<ObjectKeyManager> Managers
        {
            get
            {
                return this.GetManagers().AsReadOnly();
            }
        }

        /// <summary>
        /// Checks the cache first. Otherwise it scans the managers, matching alias or name while
        /// ignoring case, and the first match wins and is cached. A null name throws
        /// ArgumentNullException; a name with no match throws ArgumentException and is not cached,
        /// so every retry scans again.
        /// </summary>
        public ObjectKeyManager this[string memberName]
        {
            get
            {
                if (memberName == null) throw new ArgumentNullException("memberName");

                if (indexes.Contains(memberName))
                {
                    return GetManagers()[(int)indexes[memberName]];
                }

                List<ObjectKeyManager> managers = GetManagers();
                for (int i = 0; i < managers.Count; i++)
                {
                    ObjectKeyManager manager = managers[i];

                    if (memberName.Equals(manager.RelationalMember.Alias, StringComparison.OrdinalIgnoreCase) ||
                        memberName.Equals(manager.RelationalMember.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        indexes.Add(memberName, i);
                        return manager;
                    }
                }

                throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, "No ObjectKeyManager corresponding to '{0}' could be found.", memberName));
            }
        }

        public ObjectKey ObjectKey
        {
            get
            {
                return _key;
            }
        }

        internal WeakObjectReference WeakTarget
        {
            get
            {
                return _weakTarget;
            }
            set
            {
                _weakTarget = value;
            }
        }

        /// <summary>
        /// Null when no weak reference has been assigned, or when the referenced value is not a
        /// BusinessObject.
        /// </summary>
        public BusinessObject Target
        {
            get
            {
                return (_weakTarget == null) ? null : (_weakTarget.Target as BusinessObject);
            }
        }

        public Type KeyType
        {
            get
            {
                return _key.Type;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ObjectInfo);
        }

        public override int GetHashCode()
        {
            return _key.GetHashCode();
        }

        public bool Equals(ObjectInfo other)
        {
            return other != null && this._key.Equals(other._key);
        }

        public IEnumerator<ObjectKeyManager> GetEnumerator()
        {
            return this.GetManagers().GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
