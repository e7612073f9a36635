/*
 * Data contracts for the updates service and a WCF client proxy for IUpdatesService. ToolVersion
 * describes one build that the service reports as newer than a given version. VersionInfo carries
 * where to download a build, and UserCredentials carries the sign-in data sent with that request.
 * Each proxy method passes its arguments unchanged to the channel that ClientBase opens, so every
 * call is a synchronous round trip, and a service fault reaches the caller as a WCF exception.
 */
namespace Entities {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ToolVersion", Namespace="http://schemas.datacontract.org/2004/07/Entities")]
    public partial class ToolVersion : object {
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Version { get; set; }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime Date { get; set; }
        
        /// <summary>
        /// Null when the build has no notes element in the stub's builds.xml.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ReleaseNotes { get; set; }
    }
}

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[global::System.Runtime.Serialization.DataContractAttribute(Name="VersionInfo", Namespace="http://schemas.datacontract.org/2004/07/")]
public partial class VersionInfo : object {
    
    /// <summary>
    /// From the stub this is an absolute file: URI of the build's file in its data folder.
    /// </summary>
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public string DownloadUrl { get; set; }
    
    /// <summary>
    /// The stub never sets this, so it arrives as null.
    /// </summary>
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public global::System.Net.Cookie AuthenticationCookie { get; set; }
}

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[global::System.Runtime.Serialization.DataContractAttribute(Name="UserCredentials", Namespace="http://schemas.datacontract.org/2004/07/")]
public partial class UserCredentials : object {
    
    /// <summary>
    /// The stub returns no VersionInfo when this is null or empty.
    /// </summary>
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public string SenderMail { get; set; }
    
    /// <summary>
    /// The stub accepts either Password or UserKey, but at least one of them must be non-empty.
    /// </summary>
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public string Password { get; set; }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public bool UserTelerikAccount { get; set; }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public string UserKey { get; set; }
}

[global::System.Diagnostics.DebuggerStepThroughAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public partial class UpdatesServiceClient : global::System.ServiceModel.ClientBase<IUpdatesService>, IUpdatesService {
    
    /// <summary>
    /// The parameterless ClientBase constructor takes the endpoint for this contract from the
    /// application's configuration, and it throws when the endpoint cannot be resolved.
    /// </summary>
    public UpdatesServiceClient() {
    }
    
    public bool CheckForLatestVersion(string version) {
        return base.Channel.CheckForLatestVersion(version);
    }
    
    /// <summary>
    /// The call without includeInternalBuilds behaves, on the stub, like this one with false.
    /// </summary>
    public bool CheckForLatestOrInternalVersion(string version, bool includeInternalBuilds) {
        return base.Channel.CheckForLatestOrInternalVersion(version, includeInternalBuilds);
    }
    
    public global::Entities.ToolVersion[] GetLatestToolVersions(string version) {
        return base.Channel.GetLatestToolVersions(version);
    }
    
    public global::Entities.ToolVersion[] GetLatestOrInternalToolVersions(string version, bool includeInternalBuilds) {
        return base.Channel.GetLatestOrInternalToolVersions(version, includeInternalBuilds);
    }
    
    public global::VersionInfo GetLatestVersionUrl(global::UserCredentials credentials, string version, bool canAccessAmazon) {
        return base.Channel.GetLatestVersionUrl(credentials, version, canAccessAmazon);
    }
}
