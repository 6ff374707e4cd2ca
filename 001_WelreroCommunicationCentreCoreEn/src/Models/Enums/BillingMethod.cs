namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Enums
{
    /// <summary>
    /// How a tariff table bills.
    /// </summary>
    public enum BillingMethod
    {
        Fixed
    }
}
