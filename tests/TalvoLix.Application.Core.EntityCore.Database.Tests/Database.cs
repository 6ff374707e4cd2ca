using System;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Welrero.CommunicationCentre.Core.EntityCore;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// Starts the back end as its host does, once per run, and stores the rows a test needs
    /// through the part's repository. The database is the one App.config names (scripts/start-db.sh);
    /// rows are not removed, so each test makes its own names unique.
    /// </summary>
    internal static class Database
    {
        private static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            Mapper.Reset();
            AutoMapperConfig.Initialize();
            var services = new ServiceCollection();
            EntityCoreDependencyInjectionConfig.RegisterServices(services);
            ServiceLocator.Configure(services.BuildServiceProvider());
            return true;
        });

        public static void Start()
        {
            _ = started.Value;
        }

        public static string Unique(string name)
        {
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static async Task<T> Save<T>(T entity) where T : class
        {
            return await new Repository<T>().Add(entity);
        }

        public static async Task<Administration> SaveAdministration(bool isDefault = false)
        {
            return await Save(new Administration { Id = Guid.NewGuid(), Name = Unique("Administratie"), IsDefault = isDefault });
        }
    }
}
