/*
 * Backs .NET application settings with the ApplicationSetting table. GetPropertyValues loads all
 * requested names in one SQL query and converts each stored text Value back to its stored type. It
 * can insert rows for missing settings and caches the finished collection in SettingValues, so
 * later calls skip the database. SetPropertyValues writes only dirty values, updating or inserting
 * rows, saves once and then reloads Settings.Default. String arrays and StringCollections are
 * stored as one text joined with ";#".
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;

namespace Welrero.CommunicationCentre.Core.EntityCore.Properties
{
    [ExcludeFromCodeCoverage]
    public class DBSettingsProvider : SettingsProvider
    {
        /// <summary>
        /// Gates the branch in GetPropertyValues that inserts a row for a setting missing from the
        /// table. Initialize sets it to false.
        /// </summary>
        private bool seedEnabled { get; set; }

        /// <summary>
        /// Joins and splits array values: {"a","b","c"} is stored as "a;#b;#c".
        /// </summary>
        private const string stringArrayDelimiter = ";#";

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // Registers under the fixed name "DBSettingsProvider" whatever name is passed in.
            base.Initialize("DBSettingsProvider", config);

            seedEnabled = false;
        }

        public override string ApplicationName
        {
            // Reports the simple name of the executing assembly. The setter ignores any
            // assignment.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name; }
            set { }
        }

        /// <summary>
        /// Cache of loaded values. Once set, GetPropertyValues returns it unchanged for any later
        /// context or property collection until it is assigned null again.
        /// </summary>
        public SettingsPropertyValueCollection SettingValues { get; set; }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            if (SettingValues == null)
            {
                SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
                // Single quotes are doubled so each name fits inside the quoted IN list. For names
                // A and O'B the clause becomes in ('A', 'O''B').
                var settingNames = collection.Cast<SettingsProperty>().Select(sett => sett.Name.Replace("'", "''")).ToArray();

                var sqlresult = SqlHelper.ExecuteSqlCommand(string.Format(@"
select
	ApplicationSetting.Name,
	ApplicationSetting.Type,
	ApplicationSetting.Value
from
	ApplicationSetting
where
	name in ('{0}')", string.Join("', '", settingNames)));
                var settings = sqlresult.Rows.Cast<DataRow>();

                foreach (SettingsProperty sett in collection)
                {
                    // Matches rows with C# ==, which is ordinal and case-sensitive, so a row whose
                    // name differs only in case does not match.
                    var row = settings.FirstOrDefault(r => r.Field<string>("Name") == sett.Name);

                    // The stored Type wins, and the property's declared type is the fallback. Val
                    // is null when no row exists.
                    var type = (row?["Type"] as string) ?? sett.PropertyType.ToString();

                    var val = row?["Value"] as string;

                    // A SettingsPropertyValue with no PropertyValue assigned falls back to the
                    // property's default, so that is what callers get in each branch that leaves
                    // PropertyValue unset.
                    SettingsPropertyValue value = new SettingsPropertyValue(sett);

                    if (row != null)
                    {
                        // "System.String[]" rows become a StringCollection. Splitting with None
                        // keeps empty entries, so "a;#;#b" gives "a", "" and "b".
                        if (type == "System.String[]")
                        {
                            StringCollection scValues = new StringCollection();

                            scValues.AddRange(val.Split(new string[] { stringArrayDelimiter }, StringSplitOptions.None));
                            
                            value.PropertyValue = scValues;
                        }
                        else if (type.Contains("Welrero") )
                        {
                            Type helperType = Type.GetType(type + ", TalvoLix.Settings");

                            if (!String.IsNullOrEmpty(val))
                            {
                                value.PropertyValue = Enum.Parse(helperType, val);
                            }
                        }
                        else if (type.Contains("[]") && !string.IsNullOrEmpty(val))
                        {
                            value.PropertyValue = val.Split(new string[] { stringArrayDelimiter }, StringSplitOptions.None);
                        }
                        else
                        {
                            // The property's type is replaced by the stored one before converting.
                            // Guid goes through Guid.Parse and other types through
                            // Convert.ChangeType, so Type "System.Int32" with Value "42" yields
                            // int 42.
                            value.Property.PropertyType = Type.GetType(type);

                            if (!string.IsNullOrEmpty(val))
                            {
                                if (Type.GetType(type).Name == "Guid")
                                    value.PropertyValue = Guid.Parse(val);
                                else
                                    value.PropertyValue = Convert.ChangeType(val, Type.GetType(type));
                            }
                        }
                    }
                    else if (row == null && seedEnabled)
                    {
                        // Seeding path for a missing row. It finds an administration and a group,
                        // then inserts the current value as a new ApplicationSetting.
                        using (var entities = new TalvoLixEntities())
                        {
                            Administration administration = null;
                            var identityName = HelperMethods.GetCurrentlyLoggedOnUserId(HttpContext.Current.User);

                            // GroupName is split on dots and its fourth part is the settings class
                            // name, so it needs at least four parts. For example
                            // "A.B.C.UserSettings" gives "UserSettings".
                            var applicationSettingGroupData = context["GroupName"].ToString().Split('.');
                            var className = applicationSettingGroupData[3];

                            // For a logged-on user it takes the single person whose UserId
                            // contains the identity, then that person's single default
                            // administration. For an anonymous user it takes a default
                            // administration from the table.
                            if (!String.IsNullOrEmpty(identityName))
                            {
                                administration = entities.Persons.Where(p => p.UserId.Contains(identityName)).Single().Administrations.Single(a => a.IsDefault == true);
                            }
                            else
                            {
                                administration = entities.Administration.FirstOrDefault(a => a.IsDefault == true);
                            }

                            // Chooses a group whose Name occurs inside the class name, or null
                            // when none does.
                            var applicationSettingGroup = entities.ApplicationSettingGroups.FirstOrDefault(asg => className.Contains(asg.Name));

                            // The new row stores the current value and the default as text, with
                            // "DBSettingsProvider" in both audit user fields.
                            var applicationSetting = new ApplicationSetting()
                            {
                                Id = Guid.NewGuid(),
                                AdministrationId = administration.Id,
                                ApplicationSettingGroup = applicationSettingGroup,
                                DisplayName = className + " | " + value.Name,
                                Name = value.Name,
                                Type = value.Property.PropertyType.FullName,
                                DefaultValue = value.Property.DefaultValue.ToString(),
                                Value = value.PropertyValue.ToString(),
                                UsedInIntelliSense = true,
                                CreatedById = "DBSettingsProvider",
                                CreatedOn = DateTime.Now,
                                ModifiedById = "DBSettingsProvider",
                                LastModifiedOn = DateTime.Now
                            };

                            entities.ApplicationSettings.Add(applicationSetting);
                            // Saves once for each seeded setting, inside its own context.
                            entities.SaveChanges();
                        }
                    }

                    // Marked clean so that loaded values are not written back by SetPropertyValues
                    // until they change.
                    value.IsDirty = false;
                    values.Add(value);
                }

                // Every later call returns this collection without querying.
                SettingValues = values;
            }

            return SettingValues;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // One context and one SaveChanges cover all dirty values, so they are written
            // together.
            using (var entities = new TalvoLixEntities())
            {
                foreach (SettingsPropertyValue sett in collection)
                {
                    if (sett.IsDirty)
                    {
                        // SingleOrDefault throws when two rows share a name. The lookup does not
                        // filter by administration.
                        var applicationSetting = entities.ApplicationSettings.SingleOrDefault(s => s.Name == sett.Name);
                        if (applicationSetting == null)
                        {
                            applicationSetting = new ApplicationSetting()
                            {
                                Id = Guid.NewGuid(),
                                Name = sett.Name,
                                Type = sett.Property.PropertyType.FullName == "System.Collections.Specialized.StringCollection" ? "System.String[]" : sett.Property.PropertyType.FullName,
                                DefaultValue = sett.Property.DefaultValue.ToString(),
                                Value = sett.PropertyValue is StringCollection ? string.Join(stringArrayDelimiter, ((StringCollection)sett.PropertyValue).Cast<string>()) : sett.PropertyValue.ToString(),
                                UsedInIntelliSense = false,
                                CreatedOn = DateTime.Now,
                                LastModifiedOn = DateTime.Now
                            };

                            entities.ApplicationSettings.Add(applicationSetting);
                        }
                        else
                        {
                            var type = sett.Property.PropertyType.FullName;
                            if (type == "System.Collections.Specialized.StringCollection")
                            {
                                type = "System.String[]";

                                var valuesArray = sett.PropertyValue as StringCollection;
                                string[] array = new string[valuesArray.Count];
                                valuesArray.CopyTo(array, 0);

                                var value = "";
                                // Joins by hand with the delimiter after every item but the last.
                                // {"x","y","z"} gives "x;#y;#z", and an empty collection gives "".
                                for (int i = 0; i < array.Length; i++)
                                {
                                    if (i < (array.Length - 1))
                                        value += array[i] + stringArrayDelimiter;
                                    else
                                        value += array[i];
                                }

                                applicationSetting.Value = value;
                            }
                            else
                                applicationSetting.Value = sett.PropertyValue.ToString();

                            // On update, DefaultValue, UsedInIntelliSense and Type are overwritten
                            // along with Value.
                            applicationSetting.DefaultValue = sett.Property.DefaultValue.ToString();
                            applicationSetting.UsedInIntelliSense = true;

                            applicationSetting.Type = type;
                        }
                    }
                }

                entities.SaveChanges();
                // Runs after SaveChanges, so Settings.Default re-reads its values only after the
                // rows are written.
                Settings.Default.Reload();
            }
        }
    }
}
