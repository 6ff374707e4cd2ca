/*
 * Builds domain objects and their keys from the current row of a DbDataReader, using the setters
 * that the base builder derives from the map. A row's key-column value becomes an ObjectKey, and
 * its ordinary columns are written to a new object. Each column's read value is also copied into a
 * record that becomes the object's original values. The object is then added to the session
 * context, whose key managers link single references to objects already in the context, or else
 * store only the foreign key, before the object is marked unchanged.
 */
namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql
{
    using System;
    using System.Collections.Concurrent;
    using System.Data.Common;
    using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
    using Welrero.CommunicationCentre.Foundation.Persistence.Common;
    using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
    using BusinessPropertySetter = Welrero.CommunicationCentre.Foundation.Persistence.Common.BusinessObjectBuilder.BusinessPropertySetter;

    public class SqlBusinessObjectBuilder : BusinessObjectBuilder
    {
        public SqlBusinessObjectBuilder(Session session, Map map)
            : base(session, map)
        {
        }

        /// <summary>
        /// Reads only the key setter's column, so the reader must already be on a row; the raw
        /// column value is stored without conversion.
        /// </summary>
        public override ObjectKey BuildObjectKey(DbDataReader reader)
        {
            var result = new ObjectKey(this.Map.Entity);
            var keySetter = this.KeySetter;
            var keyValue = reader[keySetter.ColumnName];
            result.KeyValue = keyValue;
            return result;
        }

        public override BusinessObject BuildBusinessObject(DbDataReader reader)
        {
            var entity = this.Map.Entity;
            // Abstract entity types cannot be instantiated, so callers get null for them and must
            // allow for it.
            if (entity.EntityType.IsAbstract)
            {
                return null;
            }

            var result = Activator.CreateInstance(entity.EntityType) as BusinessObject;

            try
            {
                // The flag stays set while fields are filled and is cleared in the finally block
                // even if a step throws.
                result.IsMaterializing = true;
                var initialValueRecord = new BusinessObjectRecord();

                var modifiedOn = DateTime.MinValue;
                var modifiedBy = string.Empty;
                var properties = this.BusinessPropertySetters;
                foreach (var property in properties.Values)
                {
                    var memberName = property.Member.Alias ?? property.Member.Name;
                    var conversionOptions = property.ConversionOptions;
                    var value = reader[property.ColumnName];

                    if (!property.IsRelational)
                    {
                        // The Kind is replaced, not converted, so a stored 12:00 is read as 12:00
                        // UTC and becomes 14:00 on a UTC+2 machine.
                        if (value is DateTime && property.Member.ConvertToLocalTime)
                        {
                            var utcValue = (DateTime)value;
                            utcValue = new DateTime(utcValue.Ticks, DateTimeKind.Utc);
                            value = utcValue.ToLocalTime();
                        }

                        // When two setters share a member name through an alias, the later
                        // setter's value overwrites the earlier one.
                        if (initialValueRecord.ContainsKey(memberName))
                        {
                            initialValueRecord[memberName] = value;
                        }
                        else
                        {
                            initialValueRecord.Add(memberName, value, conversionOptions);
                        }

                        // The original-values record keeps the value before this transform, so
                        // later comparisons work against the column value, after any local-time
                        // conversion.
                        value = TypeHelper.TransformValue(property.PropertyType, value, property.ConversionOptions);
                        TypeHelper.SetValue(property.Member.MemberInfo, result, value, property.ConversionOptions);
                    }
                    else
                    {
                        // Relational columns are only recorded, not set on the object; the raw key
                        // stored here is read again when references are linked.
                        if (initialValueRecord.ContainsKey(memberName))
                        {
                            initialValueRecord[memberName] = value;
                        }
                        else
                        {
                            initialValueRecord.Add(memberName, value, conversionOptions);
                        }
                    }

                    // Captured by member name so they can be reapplied after Initialize; for a
                    // non-relational column the value is the transformed one.
                    if (string.Equals(property.Member.Name, "LastModifiedOn", StringComparison.Ordinal))
                    {
                        modifiedOn = (DateTime)value;
                    }
                    else if (string.Equals(property.Member.Name, "ModifiedBy", StringComparison.Ordinal))
                    {
                        modifiedBy = value as string;
                    }
                }

                var time = DateTime.Now;
                // Registration must come first, because the returned info supplies the key
                // managers and puts the object in the identity map.
                var info = this.Session.Context.Add(result);
                this._spentAddingToContext += DateTime.Now - time;
                // setting foreign keys for lookup fields
                time = DateTime.Now;
                foreach (ObjectKeyManager key in info.Managers)
                {
                    var member = key.RelationalMember;

                    // Collection relations are skipped; only single references are resolved here.
                    if (!key.IsToMany)
                    {
                        var property = properties[member];
                        // Builds the related key from the raw column value kept in the
                        // original-values record.
                        var objectId = new ObjectKey(property.RelatedEntity) { KeyValue = initialValueRecord[member.Alias ?? member.Name] };
                        var target = this.Session.Context.GetBusinessObject(objectId);

                        // If the related object is already in the context, its identity-map key is
                        // used and the member is filled; otherwise only the foreign key is stored.
                        if (target != null)
                        {
                            key.ForeignKey =
                                this.Session.Context.IdentityMap[target].ObjectKey;

                            if (!member.IsHidden)
                            {
                                // For lazy members the existing holder receives the target; if the
                                // member holds no IValueHolder, nothing is assigned.
                                if (member.IsLazyLoadable)
                                {
                                    var holder = TypeHelper.GetValue(member.MemberInfo, result) as IValueHolder;

                                    if (holder != null)
                                    {
                                        holder.Value = target;
                                    }
                                }
                                else
                                {
                                    TypeHelper.SetValue(
                                        member.MemberInfo,
                                        result,
                                        target,
                                        member.ConvertToLocalTime ? ConversionOptions.Utc : ConversionOptions.Default);
                                }
                            }
                        }
                        else
                        {
                            key.ForeignKey = objectId;
                        }
                    }
                }

                this._spentSettingManagers += DateTime.Now - time;
                result.Initialize();
                result.OriginalValueRecord = initialValueRecord;

                // MinValue and an empty string mean the row gave no value, so the defaults left by
                // Initialize are kept.
                if (modifiedOn != DateTime.MinValue)
                {
                    result.LastModifiedOn = modifiedOn;
                }

                if (!string.IsNullOrEmpty(modifiedBy))
                {
                    result.ModifiedBy = modifiedBy;
                }

                result.Session = this.Session;
                // Marked unchanged last, after the session is set, so values filled during loading
                // do not count as edits.
                result.State = BusinessObjectState.Unchanged;
                result.OnMaterialized();
            }
            finally
            {
                result.IsMaterializing = false;
            }

            return result;
        }
    }
}
