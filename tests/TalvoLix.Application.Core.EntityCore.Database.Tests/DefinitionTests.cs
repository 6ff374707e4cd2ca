/*
 * Integration tests that store rows through Database and read them back through the message,
 * administration, characteristic, classification, flex object and application setting facades
 * against the configured database. Each test starts the back end in the constructor and builds its
 * own rows, with names made unique by Database.Unique. It then calls the facades, using a new
 * instance for each call, and asserts on what comes back. Rows from earlier runs stay in the
 * database. So Single is used only on lookups keyed by this run's unique names or ids, and
 * Contains or a range is used where older rows may also match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welrero.CommunicationCentre.Core.EntityCore.Facade;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// The facades over the part's definitions and loose records: messages, administrations,
    /// characteristics, classifications, flex objects with their classifications and images, and
    /// the groups of application settings.
    /// </summary>
    public class DefinitionTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so every test calls Start. Its Lazy value
        /// runs the mapping and service setup only on the first call of the run.
        /// </summary>
        public DefinitionTests()
        {
            Database.Start();
        }

        [Fact]
        public async Task FindsAMessageBySubjectAndListsMessagesAndTheirTypes()
        {
            MessageType letter = await Database.Save(new MessageType { Id = Guid.NewGuid(), Name = Database.Unique("Brief") });
            string subject = Database.Unique("Uitnodiging");
            var message = new MessageDTO { Id = Guid.NewGuid(), Subject = subject + " ledenavond", MessageTypeId = letter.Id };
            await new MessageFacade().Add(message);

            // The stored subject has text after the unique part, so this lookup is expected to
            // match on part of the subject, not on the whole of it.
            Assert.Equal(message.Id, Assert.Single(new MessageFacade().GetBySubjectForTable(subject)).Id);
            Assert.Contains(await new MessageFacade().GetMessageTypes(), type => type.Id == letter.Id);
            // Only a range is checked, since messages from other runs may be counted too. The
            // message just added makes the count at least 1, and the assertion caps it at 100.
            Assert.InRange((await new MessageFacade().GetFirstHundred()).Count, 1, 100);
        }

        [Fact]
        public async Task ReadsTheDefaultAdministration()
        {
            // Other runs may have left default administrations too. So the test only checks that
            // what the synchronous and asynchronous calls return is marked default.
            await Database.SaveAdministration(isDefault: true);

            Assert.True(new AdministrationFacade().GetDefaultAdministration().IsDefault);
            Assert.True((await new AdministrationFacade().GetDefaultAdministrationAsync()).IsDefault);
        }

        [Fact]
        public async Task FindsACharacteristicDefinitionItsGroupAndItsValues()
        {
            CharacteristicGroup group = await Database.Save(new CharacteristicGroup { Id = Guid.NewGuid(), Name = Database.Unique("Voorkeuren") });
            string name = Database.Unique("Kleur");
            CharacteristicDefinition colour = await Database.Save(new CharacteristicDefinition { Id = Guid.NewGuid(), Name = name, CharacteristicType = "String", CharacteristicGroupId = group.Id });
            Person person = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Kenmerk", Type = "Person" });
            // The value must belong to a party, so the person stored above supplies PartyId.
            await Database.Save(new CharacteristicValue { Id = Guid.NewGuid(), CharacteristicDefinitionId = colour.Id, PartyId = person.Id, ActualValue = "Rood" });

            // Single holds because the definition name and group id are unique to this run. The
            // value is found through its definition id and read back as the text stored.
            Assert.Equal(colour.Id, Assert.Single(new CharacteristicFacade().GetByName(name)).Id);
            Assert.Equal(group.Id, Assert.Single(await new CharacteristicFacade().GetCharacteristicGroupById(group.Id)).Id);
            Assert.Equal("Rood", Assert.Single(await new CharacteristicFacade().GetCharacteristicValuesByCharacteristicDefinition(colour.Id)).ActualValue);
        }

        [Fact]
        public async Task FindsClassificationsByParentNameCurrentSelfServiceAndUser()
        {
            string name = Database.Unique("Sector");
            Classification parent = await Database.Save(new Classification { Id = Guid.NewGuid(), Name = name });
            Classification current = await Database.Save(new Classification { Id = Guid.NewGuid(), Name = name + "-zorg", ParentId = parent.Id, SelfService = true, Targets = "None" });
            // The end date is yesterday, so this child must still be listed under its parent but
            // must drop out of the self-service list.
            Classification ended = await Database.Save(new Classification { Id = Guid.NewGuid(), Name = name + "-mijnbouw", ParentId = parent.Id, SelfService = true, Targets = "None", EndDate = DateTime.Today.AddDays(-1) });
            // This classification has no parent and SelfService is false. It shares the name
            // prefix, so it shows up in the name lookup but stays out of the self-service list.
            Classification internalOnly = await Database.Save(new Classification { Id = Guid.NewGuid(), Name = name + "-intern", SelfService = false, Targets = "None" });
            string userId = Database.Unique("zorgverlener");
            Person person = await Database.Save(new Person { Id = Guid.NewGuid(), Surname = "Zorg", Type = "Person", UserId = userId });
            // The user-id lookup below reaches the current classification through this row and the
            // person's UserId.
            await Database.Save(new BusinessObjectClassification { Id = Guid.NewGuid(), ClassificationId = current.Id, PartyId = person.Id });

            List<ClassificationDTO> selfService = new ClassificationFacade().GetAllSelfServiceByTarget("None");

            // The ordering key puts current first and ended second, whatever order the facade
            // returns. So the check demands exactly these two children.
            Assert.Equal(new[] { current.Id, ended.Id }, new ClassificationFacade().GetChildrenByParentId(parent.Id).Select(c => c.Id).OrderBy(id => id == current.Id ? 0 : 1));
            // All four classifications begin with the unique name, so a count of 4 means the
            // lookup matches names that begin with it, not only equal ones.
            Assert.Equal(4, new ClassificationFacade().GetByName(name).Count);
            Assert.Contains(selfService, c => c.Id == current.Id);
            Assert.DoesNotContain(selfService, c => c.Id == ended.Id || c.Id == internalOnly.Id);
            Assert.Equal(current.Id, Assert.Single(await new ClassificationFacade().GetClassificationsByUserId(userId)).Id);
        }

        [Fact]
        public async Task FindsUpdatesClassifiesAndDeletesAFlexObjectWithItsImages()
        {
            FlexObjectType vacancy = await Database.Save(new FlexObjectType { Id = Guid.NewGuid(), Name = Database.Unique("Vacature") });
            Classification catering = await Database.Save(new Classification { Id = Guid.NewGuid(), Name = Database.Unique("Horeca") });
            string name = Database.Unique("Kok");
            FlexObject saved = await Database.Save(new FlexObject { Id = Guid.NewGuid(), Name = name, FlexObjectTypeId = vacancy.Id });
            var flexObject = new FlexObjectDTO { Id = saved.Id, Name = name, FlexObjectTypeId = vacancy.Id };
            var image = new ImageDTO { Id = Guid.NewGuid(), FlexObjectId = saved.Id, ImageBase64 = "iVBORw0KGgo=" };

            flexObject.Name = name + "-chef";
            await new FlexObjectFacade<FlexObjectDTO, FlexObject>().Update(flexObject);
            // A null old classification with catering as the new one adds catering. The count is
            // taken right after, before the reverse call (old catering, new null) removes the
            // link.
            await new FlexObjectFacade<FlexObjectDTO, FlexObject>().UpdateWithSingleClassification(flexObject, null, new ClassificationDTO { Id = catering.Id });
            int classifiedCount = (await new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetById(saved.Id)).Classifications.Count;
            await new FlexObjectFacade<FlexObjectDTO, FlexObject>().UpdateWithSingleClassification(flexObject, new ClassificationDTO { Id = catering.Id }, null);
            await new FlexObjectFacade<FlexObjectDTO, FlexObject>().UpdateAddImages(flexObject, new List<ImageDTO> { image });

            Assert.Equal(saved.Id, Assert.Single(new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetByNameForTable(name + "-chef")).Id);
            Assert.Contains(await new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetByFlexObjectType(vacancy.Name), f => f.Id == saved.Id);
            Assert.Equal(1, classifiedCount);
            // The reverse call left no classifications on the object.
            Assert.Empty((await new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetById(saved.Id)).Classifications);
            Assert.Equal(image.Id, Assert.Single(new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetImagesForFlexObject(saved.Id)).Id);
            Assert.Equal("iVBORw0KGgo=", (await new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetImageById(image.Id)).ImageBase64);
            await new FlexObjectFacade<FlexObjectDTO, FlexObject>().DeleteImageById(image.Id);
            // After DeleteImageById no images are left. After Delete, GetById returns null rather
            // than throwing.
            Assert.Empty(new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetImagesForFlexObject(saved.Id));
            await new FlexObjectFacade<FlexObjectDTO, FlexObject>().Delete(flexObject);
            Assert.Null(await new FlexObjectFacade<FlexObjectDTO, FlexObject>().GetById(saved.Id));
        }

        [Fact]
        public async Task AddsASettingGroupAndFindsItByNameParentAndAdministrationOfItsSettings()
        {
            Administration administration = await Database.SaveAdministration();
            string name = Database.Unique("Mail");
            // DisplayName extends the name with a suffix, so lookups by name and by display name
            // can be told apart.
            var mail = new ApplicationSettingGroupDTO { Id = Guid.NewGuid(), Name = name, DisplayName = name + " instellingen" };
            await new ApplicationSettingFacade().AddApplicationSettingGroup(mail);
            ApplicationSettingGroup smtp = await Database.Save(new ApplicationSettingGroup { Id = Guid.NewGuid(), Name = Database.Unique("Smtp"), ParentId = mail.Id });
            await Database.Save(new ApplicationSetting { Id = Guid.NewGuid(), Name = Database.Unique("SmtpServer"), Type = "System.String", Value = "127.0.0.1", GroupId = smtp.Id, AdministrationId = administration.Id });

            // The bare name finds nothing (last assertion), even though it begins the display
            // name. So the lookup is expected to match the display name exactly.
            Assert.Equal(mail.Id, Assert.Single(await new ApplicationSettingFacade().GetApplicationSettingGroupByName(name + " instellingen")).Id);
            Assert.Equal(name, (await new ApplicationSettingFacade().GetApplicationSettingGroupById(mail.Id)).Name);
            Assert.Equal(smtp.Id, Assert.Single(await new ApplicationSettingFacade().GetApplicationSettingGroupByParentId(mail.Id)).Id);
            // The administration is tied only to the setting, whose group is smtp. So the lookup
            // by administration returns that child group and not its parent.
            Assert.Equal(smtp.Id, Assert.Single(await new ApplicationSettingFacade().GetApplicationSettingGroupByAdministrationId(administration.Id)).Id);
            Assert.Empty(await new ApplicationSettingFacade().GetApplicationSettingGroupByName(name));
        }
    }
}
