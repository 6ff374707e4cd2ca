/*
 * Lazily fills a collection holder with a parent's to-many related objects and can route
 * collection changes into mutation logging. The constructor and LazyLoad both make sure a
 * collection instance exists, so an empty one is returned when loading is skipped. Loading needs
 * an unloaded holder with session, parent and member set, and the parent must already be in the
 * identity map, because no refetch happens here. Fetched items are attached to the session and
 * added without duplicates. A change handler is then hooked to the parent when the logger watches
 * this member.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Welrero.CommunicationCentre.Foundation
{
    [Serializable]
    public class BusinessObjectListHolder<TCollection, TBusinessObject>
        : ValueHolderBase<TCollection> where TCollection : ICollection<TBusinessObject>,
    new() where TBusinessObject : BusinessObject
    {
        public BusinessObjectListHolder()
        {
            this.UnderlyingValue = new TCollection();
        }
        protected override void LazyLoad()
        {
            // This guards against the value having been cleared since construction.
            if (this.UnderlyingValue == null)
            {
                this.UnderlyingValue = new TCollection();
            }

            if (!this.LazyLoaded &&
                (this.Session != null) &&
                (this.Parent != null) &&
                (this.LazyLoadedMember != null))
            {
                ObjectInfo parentObjinfo = this.Session.Context.IdentityMap[this.Parent];
                if (parentObjinfo != null)
                {
                    ObjectKeyManager keyManager = parentObjinfo[this.LazyLoadedMember.Name];
                    if (keyManager.IsToMany)
                    {
                        // Null items are skipped, and the Contains check stops items already in
                        // the collection, such as ones added before the load, from being added
                        // twice.
                        foreach (TBusinessObject item in this.Session.FetchRelatedBusinessObjects<TBusinessObject>(
                            this.Parent, this.LazyLoadedMember))
                        {
                            if (item != null)
                            {
                                item.Session = this.Session;
                                if (!this.UnderlyingValue.Contains(item))
                                {
                                    this.UnderlyingValue.Add(item);
                                }
                            }
                        }
                        // Only the to-many path marks the holder loaded; a to-one member with no
                        // foreign key leaves it unloaded without throwing.
                        this.LazyLoaded = true;
                    }
                    else if (keyManager.ForeignKey != null)
                    {
                        // A to-one member that does have a foreign key is rejected here.
                        throw new NotSupportedException(Resources.LazyLoadingToManyNotSupported);
                    }
                }

                // The flag starts as true, so if reading the setting throws
                // SettingsPropertyNotFoundException, logging counts as enabled for this call. The
                // registered SettingsLoaded handler updates only this captured local later.
                bool mutationLoggingEnabled = true;
                do
                {
                    try
                    {
                        mutationLoggingEnabled = Settings.Default.MutationLoggingEnabled;
                    }
                    catch (SettingsPropertyNotFoundException)
                    {
                        bool mutationLoggingEnabledDetermined = false;
                        Settings.Default.SettingsLoaded += (sender, e) => { mutationLoggingEnabled = Settings.Default.MutationLoggingEnabled; mutationLoggingEnabledDetermined = true; };
                    }
                }
                while (false);
                // This check runs even when the parent was not found in the identity map.
                // Monitored properties are matched against the member's Alias here, not its Name.
                if (mutationLoggingEnabled && this.Session.MutationLogger != null && this.UnderlyingValue is System.Collections.Specialized.INotifyCollectionChanged &&
                    this.Session.MutationLogger.PropertiesToMonitor.Where(prop => prop.BusinessObject == this.Parent.GetType().Name).Where(prop => prop.Property == this.LazyLoadedMember.Alias).Any())
                {
                    System.Collections.Specialized.NotifyCollectionChangedEventHandler notification = (sender, e) =>
                           {
                               // The handler passes the member alias and the original event
                               // arguments to the parent.
                               this.Parent.OnCollectionChanged(this.LazyLoadedMember.Alias, e);
                           };
                    (this.UnderlyingValue as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= notification;
                    (this.UnderlyingValue as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += notification;
                }
            }
        }
    }
}
