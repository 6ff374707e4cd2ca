namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// An entity that belongs to an administration.
    /// </summary>
    public interface IAdministrationHolder
    {
    }
}
