namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    /// <summary>
    /// A DTO that holds classifications.
    /// </summary>
    public interface IClassificationDTOHolder
    {
    }
}
