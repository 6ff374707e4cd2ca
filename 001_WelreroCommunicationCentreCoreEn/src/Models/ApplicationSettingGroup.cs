/*
 * Arranges application settings into a tree. ParentId and Parent point up to the parent group and
 * Children points down, and the constructor starts Children and ApplicationSettings empty. When
 * DBSettingsProvider seeds a setting, it takes a group whose Name occurs inside the settings class
 * name.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class ApplicationSettingGroup : BaseEntity, IBusinessObject
    {
        public ApplicationSettingGroup()
        {
            this.ApplicationSettings = new HashSet<ApplicationSetting>();
            this.Children = new HashSet<ApplicationSettingGroup>();
        }
    
        public System.Guid Id { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public Nullable<int> Order { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A null ParentId marks a group with no parent, that is, a root of the tree.
        /// </summary>
        public Nullable<System.Guid> ParentId { get; set; }

        public virtual ICollection<ApplicationSetting> ApplicationSettings { get; set; }
        public virtual ICollection<ApplicationSettingGroup> Children { get; set; }
        public virtual ApplicationSettingGroup Parent { get; set; }

        public override string ToString()
        {
            // Falls back to BaseEntity's ToString when Name is null or empty.
            return string.IsNullOrEmpty(Name) ? base.ToString() : Name;
        }
    }
}
