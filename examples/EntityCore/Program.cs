using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Welrero.CommunicationCentre.Core.EntityCore;
using Welrero.CommunicationCentre.Core.EntityCore.Facade;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace EntityCoreExample
{
    /// <summary>
    /// Starts the back end as its host does (mappings, services, service locator), then saves a
    /// person through PersonFacade, reads it back, changes it and finds it by name; each step with a
    /// facade of its own, as the host has one for each request.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            AutoMapperConfig.Initialize();
            var services = new ServiceCollection();
            EntityCoreDependencyInjectionConfig.RegisterServices(services);
            ServiceLocator.Configure(services.BuildServiceProvider());

            Run().GetAwaiter().GetResult();
        }

        private static async Task Run()
        {
            var person = new PersonDTO { Id = Guid.NewGuid(), FirstName = "Anna", Initials = "A.", Surname = "Visser", BirthDate = new DateTime(1980, 4, 12) };
            await new PersonFacade().Add(person);
            Console.WriteLine("Saved:      " + person.Id);

            PersonDTO saved = await new PersonFacade().GetById(person.Id);
            Console.WriteLine("Read back:  " + Describe(saved));

            saved.SurnamePrefix = "de";
            saved.FirstName = "Anna Maria";
            await new PersonFacade().Update(saved);
            Console.WriteLine("Updated:    " + Describe(await new PersonFacade().GetById(person.Id)));

            var found = new PersonFacade().GetByName("Visser");
            Console.WriteLine("Found by name 'Visser': " + found.Count + ", among them " + Describe(found.Single(p => p.Id == person.Id)));
        }

        private static string Describe(PersonDTO person)
        {
            return string.Format("{0} {1} {2} {3} (type {4}, born {5:yyyy-MM-dd}, id {6})",
                person.FirstName, person.Initials, person.SurnamePrefix, person.Surname, person.Type, person.BirthDate, person.Id);
        }
    }
}
