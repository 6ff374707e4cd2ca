namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    /// <summary>
    /// A DTO that belongs to an administration.
    /// </summary>
    public interface IAdministrationDTOHolder
    {
    }
}
