namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// An object known to outside systems by an alphanumeric id.
    /// </summary>
    public interface IAlphanumericIdentifiers
    {
        string ExternalId { get; set; }
    }
}
