/*
 * Stores one named configuration value as text, together with the CLR type name it converts back
 * to. It may be scoped to an administration and placed in an ApplicationSettingGroup.
 * DBSettingsProvider reads and writes these rows.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class ApplicationSetting : BaseEntity, IBusinessObject, IAdministrationHolder
    {
        public System.Guid Id { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public Nullable<int> Order { get; set; }
        /// <summary>
        /// Holds a full type name, for example "System.Int32". String collections are stored under
        /// the name "System.String[]".
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Text form of the value. Arrays are joined with ";#", so {"a","b"} is stored as "a;#b".
        /// </summary>
        public string Value { get; set; }
        public Nullable<System.Guid> GroupId { get; set; }
        public Nullable<System.Guid> AdministrationId { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        /// <summary>
        /// DBSettingsProvider sets this to true when it seeds or updates a row, and to false when
        /// it inserts a row while saving.
        /// </summary>
        public Nullable<bool> UsedInIntelliSense { get; set; }

        public virtual Administration Administration { get; set; }
        public virtual ApplicationSettingGroup ApplicationSettingGroup { get; set; }

        public override string ToString()
        {
            // Falls back to BaseEntity's ToString when Name is null or empty.
            return string.IsNullOrEmpty(Name) ? base.ToString() : Name;
        }
    }
}
