using System.Deployment.Application;
using System.Runtime.CompilerServices;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// The ClickOnce deployment of the application, asked for its data folder when a file is not
    /// found elsewhere. Mono has no ApplicationDeployment: there only asking fails, not every
    /// method that looks for a file.
    /// </summary>
    internal static class ClickOnceDeployment
    {
        internal static bool IsNetworkDeployed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ApplicationDeployment.IsNetworkDeployed; }
        }

        internal static string DataDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ApplicationDeployment.CurrentDeployment.DataDirectory; }
        }
    }
}
