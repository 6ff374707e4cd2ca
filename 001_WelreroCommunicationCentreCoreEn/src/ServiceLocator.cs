/*
 * Holds one process-wide IServiceProvider in a static property. Configure must run before
 * ServiceProvider is read; until then it is null.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Welrero.CommunicationCentre.Core.EntityCore
{
    public static class ServiceLocator
    {
        public static IServiceProvider ServiceProvider { get; set; }

        public static void Configure(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }
    }
}
