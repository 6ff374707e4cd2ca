namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// An entity that holds characteristic values.
    /// </summary>
    public interface ICharacteristicValueHolder
    {
    }
}
