// Stand-in for Microsoft.IdentityModel.Claims (Windows Identity Foundation 3.5, not served):
// an identity that carries claims, the claim, and the claim type names used.
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Microsoft.IdentityModel.Claims
{
    public class Claim
    {
        public Claim(string claimType, string value)
        {
            ClaimType = claimType;
            Value = value;
        }

        public string ClaimType { get; }

        public string Value { get; }
    }

    public static class ClaimTypes
    {
        public const string Upn = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn";

        public const string Name = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
    }

    /// <summary>
    /// An identity whose name is the value of its Name claim.
    /// </summary>
    public class ClaimsIdentity : IIdentity
    {
        public ClaimsIdentity(IEnumerable<Claim> claims, string authenticationType)
        {
            Claims = new List<Claim>(claims);
            AuthenticationType = authenticationType;
        }

        public IList<Claim> Claims { get; }

        public string AuthenticationType { get; }

        public bool IsAuthenticated => !string.IsNullOrEmpty(AuthenticationType);

        public string Name => Claims.FirstOrDefault(c => c.ClaimType == ClaimTypes.Name)?.Value;
    }
}
