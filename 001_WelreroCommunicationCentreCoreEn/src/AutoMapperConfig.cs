/*
 * Configures AutoMapper's static mapper once, with EntityProfile as its only source of mapping
 * definitions.
 */
using AutoMapper;
using System.Diagnostics.CodeAnalysis;

namespace Welrero.CommunicationCentre.Core.EntityCore
{
   [ExcludeFromCodeCoverage]
    public class AutoMapperConfig
    {
        /// <summary>
        /// Call this before any use of the static Mapper.
        /// </summary>
        public static void Initialize()
        {
            
            Mapper.Initialize(cfg => 
            {
                cfg.AddProfile(new EntityProfile());
            });
            return;
        }
    }
}
