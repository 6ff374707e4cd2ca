namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
    using global::Welrero.CommunicationCentre.Core.EntityCore.Repository;

    using AutoMapper;

    using global::Welrero.CommunicationCentre.Core.EntityCore.Models;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Facade that handles the messages.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MessageFacade : BaseFacade<MessageDTO, Message>
    {
        #region fields

        private Repository<MessageType> messageTypeRepository;

        #endregion fields

        #region constructors

        /// <summary>
        /// Constructor for the MessageFacade.
        /// </summary>
        public MessageFacade()
        {
            messageTypeRepository = new Repository<MessageType>();
        }

        #endregion constructors

        #region functionality

        /// <summary>
        /// Gets the first 100 messages.
        /// </summary>
        /// <returns></returns>
        public async Task<List<MessageDTO>> GetFirstHundred()
        {
            return Mapper.Map<List<MessageDTO>>(repository.GetTop(100));
        }

        /// <summary>
        /// Gets the message types.
        /// </summary>
        /// <returns></returns>
        public async Task<List<MessageTypeDTO>> GetMessageTypes()
        {
            return Mapper.Map<List<MessageTypeDTO>>(await messageTypeRepository.GetAllNoTracking());
        }

        /// <summary>
        /// Gets the messages with the specific search term in their subjects.
        /// </summary>
        /// <param name="searchTerm">The search term that needs to be in the message subject.</param>
        /// <returns>The messages with the specific search term in their subjects.</returns>
        public List<MessagePagedDTO> GetBySubjectForTable(string searchTerm)
        {
            return Mapper.Map<List<MessagePagedDTO>>(repository.Search(x => x.Subject.Contains(searchTerm)));
        }
        #endregion functionality

        public MessageFacade(string overrideConnectionString) : base(overrideConnectionString)
        {
            messageTypeRepository = new Repository<MessageType>(overrideConnectionString);
        }
    }
}
