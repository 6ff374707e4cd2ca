/*
 * Registers MutationLogger as a singleton, so every consumer resolved from this container receives
 * the same shared instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore
{
    public static class EntityCoreDependencyInjectionConfig
    {
        public static void RegisterServices(IServiceCollection services)
        {
            services.AddSingleton<MutationLogger>();
        }
    }
}
