using System;
using System.Security.Claims;
using System.Security.Principal;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Reads the party, external supplier and administration of the signed-in user from the claims
    /// "PartyId", "ExternalSupplierId" and "AdministrationId" of the identity.
    /// </summary>
    public static class IdentityExtensions
    {
        /// <summary>The party of the user, or Guid.Empty.</summary>
        public static Guid GetPartyId(this IIdentity identity)
        {
            return Guid.TryParse(GetClaimValue(identity, "PartyId"), out Guid partyId) ? partyId : Guid.Empty;
        }

        /// <summary>The external supplier the user works for, or -1.</summary>
        public static int GetExternalSupplierId(this IIdentity identity)
        {
            return int.TryParse(GetClaimValue(identity, "ExternalSupplierId"), out int externalSupplierId) ? externalSupplierId : -1;
        }

        /// <summary>The administration the user works in, or null.</summary>
        public static Guid? GetAdministrationId(this IIdentity identity)
        {
            return Guid.TryParse(GetClaimValue(identity, "AdministrationId"), out Guid administrationId) ? administrationId : (Guid?)null;
        }

        private static string GetClaimValue(IIdentity identity, string claimType)
        {
            return (identity as ClaimsIdentity)?.FindFirst(claimType)?.Value;
        }
    }
}
