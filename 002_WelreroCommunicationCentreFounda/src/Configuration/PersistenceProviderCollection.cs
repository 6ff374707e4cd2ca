namespace Welrero.CommunicationCentre.Foundation.Configuration
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>A collection of <see cref="PersistenceProviderSettings"/> objects</summary>
    [SuppressMessage("Microsoft.Design", "CA1017:MarkAssembliesWithComVisible")]
    [ConfigurationCollection(typeof(PersistenceProviderSettings))]
    public sealed class PersistenceProviderCollection : ConfigurationElementCollection, ICollection<PersistenceProviderSettings>
    {
        private ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();
        
        /// <summary>Initializes a new instance of the <see cref="PersistenceProviderCollection"/> class.</summary>
        public PersistenceProviderCollection() : base(System.StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>Adds a <see cref="PersistenceProviderSettings"/> object to the collection</summary>
        /// <param name="provider">A <see cref="PersistenceProviderSettings"/> object to be added.</param>
        public void Add(PersistenceProviderSettings provider)
        {
            BaseAdd(provider);
        }

        /// <summary>Adds a <see cref="PersistenceProviderSettings"/> object to the collection</summary>
        /// <param name="index">The location within the collection where you want to add the <see cref="PersistenceProviderSettings"/> object.</param>
        /// <param name="element">A <see cref="PersistenceProviderSettings"/> object to be added.</param>
        protected override void BaseAdd(int index, ConfigurationElement element)
        {
            if (index == -1)
            {
                BaseAdd(element, false);
            }
            else
            {
                base.BaseAdd(index, element);
            }
        }

        /// <summary>Clears the collection of all <see cref="PersistenceProviderSettings"/> objects.</summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>Creates a new <see cref="PersistenceProviderSettings"/> object.</summary>
        /// <returns>A <see cref="PersistenceProviderSettings"/> object</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new PersistenceProviderSettings();
        }

        /// <summary>Gets the element key for a specified configuration element when overridden in a derived class.</summary>
        /// <returns>An <see cref="System.Object"/> that acts as the key for the specified <see cref="PersistenceProviderSettings"/> object.</returns>
        /// <param name="element">The <see cref="PersistenceProviderSettings"/> to return the key for.</param>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PersistenceProviderSettings)element).Key;
        }

        /// <summary>Gets the index of a specified <see cref="PersistenceProviderSettings"/> object in the collection</summary>
        /// <param name="settings">The <see cref="PersistenceProviderSettings"/> to get the index for.</param>
        /// <returns>An <see cref="System.Int32"/></returns>
        public int IndexOf(PersistenceProviderSettings settings)
        {
            return BaseIndexOf(settings);
        }

        /// <summary>Removes the specified <see cref="PersistenceProviderSettings"/> object from the collection</summary>
        /// <param name="settings">The <see cref="PersistenceProviderSettings"/> to remove.</param>
        public void Remove(PersistenceProviderSettings settings)
        {
            if (BaseIndexOf(settings) >= 0)
            {
                BaseRemove(settings.Key);
            }
        }

        /// <summary>Removes the specified <see cref="PersistenceProviderSettings"/> object from the collection</summary>
        /// <param name="providerName">The name for the <see cref="PersistenceProviderSettings"/> to remove.</param>
        public void Remove(string providerName)
        {
            BaseRemove(providerName);
        }


        /// <summary>Removes a <see cref="PersistenceProviderSettings"/> object from the collection</summary>
        /// <param name="index">The index position of the <see cref="PersistenceProviderSettings"/> object that you want to remove.</param>
        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        /// <summary>Indexer for the <see cref="PersistenceProviderCollection"/> class</summary>
        /// <param name="providerName">The name of the <see cref="PersistenceProviderSettings"/> to get.</param>
        /// <returns>A <see cref="PersistenceProviderSettings"/> object corresponding to the name passed</returns>
        public new PersistenceProviderSettings this[string providerName]
        {
            get
            {
                return (PersistenceProviderSettings)BaseGet(providerName);
            }
        }

        /// <summary>Indexer for the <see cref="PersistenceProviderCollection"/> class</summary>
        /// <param name="index">The index of the <see cref="PersistenceProviderSettings"/> to get/set.</param>
        /// <returns>A <see cref="PersistenceProviderSettings"/> object corresponding to the index passed</returns>
        public new PersistenceProviderSettings this[int index]
        {
            get
            {
                return (PersistenceProviderSettings)BaseGet(index);
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        /// <summary>Gets the Properties.</summary>
        /// <value>The Properties.</value>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }
        #region ICollection<PersistenceProvider> Members

        void ICollection<PersistenceProviderSettings>.Add(PersistenceProviderSettings item)
        {
            BaseAdd(item);
        }

        void ICollection<PersistenceProviderSettings>.Clear()
        {
            BaseClear();
        }

        bool ICollection<PersistenceProviderSettings>.Contains(PersistenceProviderSettings item)
        {
            return BaseIndexOf(item) >= 0;
        }

        void ICollection<PersistenceProviderSettings>.CopyTo(PersistenceProviderSettings[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        int ICollection<PersistenceProviderSettings>.Count
        {
            get
            {
                return Count;
            }
        }

        bool ICollection<PersistenceProviderSettings>.IsReadOnly
        {
            get { return IsReadOnly(); }
        }

        bool ICollection<PersistenceProviderSettings>.Remove(PersistenceProviderSettings item)
        {
            int originalCount = Count;
            Remove(item);
            return Count < originalCount;
        }

        IEnumerator<PersistenceProviderSettings> IEnumerable<PersistenceProviderSettings>.GetEnumerator()
        {
            foreach (object item in this)
            {
                PersistenceProviderSettings typedItem = item as PersistenceProviderSettings;
                if (typedItem != null)
                {
                    yield return typedItem;
                }
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
