namespace Welrero.CommunicationCentre.WebClients.DistributionServiceWS {
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="DistributionListType", Namespace="http://schemas.datacontract.org/2004/07/Welrero.CommunicationCentre.Core.Int" +
        "egration")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum DistributionListType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Common = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="PersonalPermanent")]
        Persistent = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="PersonalTemporary")]
        Temporary = 2,
    }
}
