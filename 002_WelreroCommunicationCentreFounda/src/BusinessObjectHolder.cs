/*
 * Lazily loads the single related business object behind a parent's to-one member. LazyLoad finds
 * the parent's ObjectInfo in the session identity map. If the parent is not tracked there, it
 * refetches the parent by Id in a separate session to get that key data. It then reads the
 * member's key manager, rejects to-many members and fetches the target by foreign key through the
 * holder's own session. When mutation logging watches this relation, it also records the loaded
 * value as an original property value.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;
using System;
using System.Linq;

namespace Welrero.CommunicationCentre.Foundation
{
    [Serializable]
    public class BusinessObjectHolder<TBusinessObject>
        : ValueHolderBase<TBusinessObject> where TBusinessObject : BusinessObject
    {
        public BusinessObjectHolder()
        {
        }

        protected override void LazyLoad()
        {
            if (!this.LazyLoaded &&
                (this.Session != null) &&
                (this.Parent != null) &&
                (this.LazyLoadedMember != null))
            {
                ObjectInfo parentObjinfo = this.Session.Context.IdentityMap[this.Parent];
                // The inner session is used only to obtain the parent's key information, and it is
                // disposed straight after.
                if (parentObjinfo == null)
                { using (Session innerSession = new Session()) using (ExpressionBuilder expb = new ExpressionBuilder()) { BusinessObject parent = innerSession.Fetch(this.Parent.GetType(), expb["Id"].Is(this.Parent.Id)); if (parent != null) { parentObjinfo = innerSession.Context.IdentityMap[parent]; } } }
                if (parentObjinfo != null)
                {
                    ObjectKeyManager keyManager = parentObjinfo[this.LazyLoadedMember.Name];
                    if (keyManager.IsToMany)
                    {
                        throw new NotSupportedException(Resources.LazyLoadingToManyNotSupported);
                    }
                    if (keyManager.ForeignKey != null)
                    {
                        // Fetching through this.Session rather than the inner session attaches the
                        // result to the caller's session.
                        this.UnderlyingValue = this.Session.Fetch<TBusinessObject>(keyManager.ForeignKey);
                        if (this.UnderlyingValue != null)
                        {
                            this.UnderlyingValue.Session = this.Session;
                            if (Settings.Default.MutationLoggingEnabled && this.Session.MutationLogger != null && this.Session.MutationLogger.PropertiesToMonitor.Where(prop => prop.BusinessObject == this.Parent.GetType().Name).Where(prop => prop.Property == keyManager.RelationalMember.Name).Any())
                            {
                                Tuple<string, string, Guid> origVal = new Tuple<string, string, Guid>(keyManager.RelationalMember.Name, this.UnderlyingValue.ToString(), this.UnderlyingValue.Id);
                                // The tuple holds relation name, display text and Id, so repeated
                                // loads of the same value add only one entry.
                                if (!this.Parent.OriginalPropertyValues.Contains(origVal))
                                {
                                    this.Parent.OriginalPropertyValues.Add(origVal);
                                }
                            }
                        }
                        // This is reached only when a foreign key exists, even if the fetch
                        // returned null; with no foreign key the holder stays unloaded and the
                        // next call tries again.
                        this.LazyLoaded = true;
                    }
                }
            }
        }
    }
}
