namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Enums
{
    /// <summary>
    /// What a tariff group or table applies to.
    /// </summary>
    public enum TariffGroupTarget
    {
        Meeting
    }
}
