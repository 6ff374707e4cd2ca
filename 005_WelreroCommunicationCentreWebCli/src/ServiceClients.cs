// The WCF clients that WebClient creates, one per service contract.
namespace Welrero.CommunicationCentre.WebClients.CoreServiceWS {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class CoreServiceClient : ClientBase<ICoreService> {

        /// <summary>
        /// Takes the binding and the address from the caller, so no endpoint section is needed.
        /// WebClient passes the ones its CreateBinding and CreateAddress build. The five clients
        /// below follow the same pattern.
        /// </summary>
        public CoreServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }

        /// <summary>
        /// ClientBase creates Channel on the first read and returns that same channel afterwards.
        /// Because this property is internal, only this assembly reaches it, where WebClient hands
        /// it out; its lifetime and closing stay with this client object.
        /// </summary>
        internal ICoreService Service => Channel;
    }
}
namespace Welrero.CommunicationCentre.WebClients.DistributionServiceWS {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class DistributionServiceClient : ClientBase<IDistributionService> {

        public DistributionServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }

        internal IDistributionService Service => Channel;
    }
}
namespace Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class DocumentManagementServiceClient : ClientBase<IDocumentManagementService> {

        public DocumentManagementServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }

        internal IDocumentManagementService Service => Channel;
    }
}
namespace Welrero.CommunicationCentre.WebClients.ExportServiceWS {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class ExportServiceClient : ClientBase<IExportService> {

        public ExportServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }

        internal IExportService Service => Channel;
    }
}
namespace Welrero.CommunicationCentre.WebClients.MeetingServiceWS {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class MeetingServiceClient : ClientBase<IMeetingService> {

        public MeetingServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }

        internal IMeetingService Service => Channel;
    }
}
namespace Welrero.CommunicationCentre.WebClients.AuthenticationServiceWS {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class AuthenticationServiceClient : ClientBase<AuthenticationService> {

        public AuthenticationServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }

        /// <summary>
        /// As with the other clients, calls on this channel fail once the client is closed or
        /// aborted, which WebClient.Dispose does.
        /// </summary>
        internal AuthenticationService Service => Channel;
    }
}
