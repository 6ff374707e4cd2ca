namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    /// <summary>
    /// A facade that serves DTOs of the given type.
    /// </summary>
    public interface IFacade<TDTO>
    {
    }
}
