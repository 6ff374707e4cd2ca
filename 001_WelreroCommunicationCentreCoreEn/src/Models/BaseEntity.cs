namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Extensions;

    [ExcludeFromCodeCoverage]
    public class BaseEntity : IMutationHolder

    {
        private List<MutationLogger.PropertyMutation> _propertyMutations = new List<MutationLogger.PropertyMutation>();

        public List<MutationLogger.PropertyMutation> PropertyMutations { get { return _propertyMutations; } }

        private List<MutationLogger.CollectionMutation> _collectionMutations = new List<MutationLogger.CollectionMutation>();

        public List<MutationLogger.CollectionMutation> CollectionMutations { get { return _collectionMutations; } }

        /// <summary>
        /// Determines if the date interval of the record contains the date
        /// dictated by the current date time or the given reference date.
        /// </summary>
        /// <param name="referenceDate"></param>
        /// <returns></returns>
        public bool IsCurrent(DateTime? referenceDate = null)
        {
            var result = true;

            if (!referenceDate.HasValue)
            {
                referenceDate = DateTime.Now;
            }

            // check for any transient business object
            var entity = this as ITransientBusinessObject;
            if (entity != null)
            {
                if (entity.StartDate?.Date > referenceDate?.Date)
                {
                    result = false;
                }
                else if (entity.EndDate?.Date < referenceDate?.Date)
                {
                    result = false;
                }

            }

            return result;
        }

    }
}
