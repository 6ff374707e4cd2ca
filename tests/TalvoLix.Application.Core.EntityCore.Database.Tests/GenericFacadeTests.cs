/*
 * Integration tests that run the generic facade operations on roles against the configured
 * database. They cover add, read by id, existence and name checks, predicate lookups, paging,
 * update and delete, plus selections stored as Predicate rows. Each test uses a unique name
 * prefix, so sorting and filtering see only its own roles, and each operation gets a fresh
 * RoleFacade.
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
    /// BaseFacade's jobs (each call with a facade of its own, as the host has one per request):
    /// create, read, look up, page, update and delete; and stored selections.
    /// </summary>
    public class GenericFacadeTests
    {
        public GenericFacadeTests()
        {
            Database.Start();
        }

        /// <summary>
        /// Builds a role with a new id, valid from today to a year ahead; only the name differs
        /// between roles.
        /// </summary>
        private static RoleDTO Role(string name)
        {
            return new RoleDTO { Id = Guid.NewGuid(), Name = name, StartDate = DateTime.Today, EndDate = DateTime.Today.AddYears(1) };
        }

        [Fact]
        public async Task AddsReadsFindsPagesUpdatesAndDeletes()
        {
            string prefix = Database.Unique("Rol");
            RoleDTO treasurer = Role(prefix + "-b");
            await new RoleFacade().Add(treasurer);
            RoleDTO secretary = Role(prefix + "-a");
            await new RoleFacade().Add(secretary);

            Assert.Equal(treasurer.Name, (await new RoleFacade().GetById(treasurer.Id)).Name);
            Assert.True(await new RoleFacade().Exists("Name", treasurer.Name));
            Assert.Equal(treasurer.Id, Assert.Single(new RoleFacade().GetByName(treasurer.Name)).Id);
            Assert.Equal(treasurer.Id, (await new RoleFacade().GetByPredicate(r => r.Name == treasurer.Name)).Id);
            // With null ids there is no id restriction. Sorted by Name, a page size of 1 and page
            // 2 pick the second name: the "-b" treasurer, though it was added first.
            List<RoleDTO> secondPage = new RoleFacade().GetAllByPredicatePaged("Name", 1, 2, null, r => r.Name == secretary.Name || r.Name == treasurer.Name);
            Assert.Equal(treasurer.Id, Assert.Single(secondPage).Id);

            treasurer.Description = "Penningmeester";
            await new RoleFacade().Update(treasurer);
            RoleDTO updated = await new RoleFacade().GetById(treasurer.Id);
            Assert.Equal("Penningmeester", updated.Description);

            await new RoleFacade().DeleteById(treasurer.Id);
            Assert.False(await new RoleFacade().Exists("Name", treasurer.Name));
            // The untracked read still lists the secretary exactly once after the treasurer's
            // deletion.
            Assert.Single(await new RoleFacade().GetAllNoTracking(), r => r.Id == secretary.Id);
        }

        [Fact]
        public async Task PagesWithinTheIdsOfASelection()
        {
            string prefix = Database.Unique("Rol");
            RoleDTO[] roles = { Role(prefix + "-a"), Role(prefix + "-b"), Role(prefix + "-c") };
            foreach (RoleDTO role in roles)
            {
                await new RoleFacade().Add(role);
            }

            // Only the listed ids are read, in name order, so roles[1] is left out though it
            // shares the prefix. The second call adds a predicate on top of the id list.
            List<RoleDTO> page = new RoleFacade().GetAllByPredicatePaged("Name", 10, 1, new List<Guid> { roles[0].Id, roles[2].Id });
            List<RoleDTO> filtered = new RoleFacade().GetAllByPredicatePaged("Name", 10, 1, new List<Guid> { roles[0].Id, roles[2].Id }, r => r.Name.EndsWith("c"));

            Assert.Equal(new[] { roles[0].Id, roles[2].Id }, page.Select(r => r.Id));
            Assert.Equal(roles[2].Id, Assert.Single(filtered).Id);
        }

        [Fact]
        public async Task RunsAStoredLinqOrSqlSelection()
        {
            string prefix = Database.Unique("Rol");
            RoleDTO a = Role(prefix + "-a"), b = Role(prefix + "-b");
            // b is added before a, so the name order of the Linq result differs from the order of
            // insertion.
            await new RoleFacade().Add(b);
            await new RoleFacade().Add(a);
            string linq = Database.Unique("linq"), sql = Database.Unique("sql");
            await Database.Save(new Predicate { Code = linq, Type = "Linq", Expression = "Name.StartsWith(\"" + prefix + "\")" });
            // The SQL returns only an Id column, yet the result holds b as a role. Combined with a
            // predicate for a's name, it yields nothing.
            await Database.Save(new Predicate { Code = sql, Type = "SQL", Expression = "select Id from Role where Name = '" + b.Name + "'" });

            List<RoleDTO> byLinq = await new RoleFacade().GetAllBySelectionPredicate(linq, "Name", 1);
            List<RoleDTO> bySql = await new RoleFacade().GetAllBySelectionPredicate(sql, "Name", 1);
            List<RoleDTO> bySqlAndPredicate = await new RoleFacade().GetAllBySelectionPredicate(sql, "Name", 1, 10, r => r.Name == a.Name);

            Assert.Equal(new[] { a.Id, b.Id }, byLinq.Select(r => r.Id));
            Assert.Equal(b.Id, Assert.Single(bySql).Id);
            Assert.Empty(bySqlAndPredicate);
            // An unknown selection code gives null, not an empty list.
            Assert.Null(await new RoleFacade().GetAllBySelectionPredicate(Database.Unique("unknown"), "Name", 1));
        }
    }
}
