using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// An object that collects its changes until the MutationLogger writes them.
    /// </summary>
    public interface IMutationHolder
    {
        List<MutationLogger.PropertyMutation> PropertyMutations { get; }

        List<MutationLogger.CollectionMutation> CollectionMutations { get; }
    }
}
