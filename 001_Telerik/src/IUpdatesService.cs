/// <summary>
/// Declares the client-side contract for an updates web service, called through
/// System.ServiceModel. Each operation takes the caller's version string. Two operations answer
/// with a flag and two return arrays of tool versions. The "OrInternal" variants add a switch for
/// including internal builds. The last operation exchanges user credentials, the version and an
/// Amazon reachability flag for a VersionInfo.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="IUpdatesService")]
public interface IUpdatesService {
    
    /// <summary>
    /// The reply carries only a flag; what true means is decided by the service.
    /// </summary>
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdatesService/CheckForLatestVersion", ReplyAction="http://tempuri.org/IUpdatesService/CheckForLatestVersionResponse")]
    bool CheckForLatestVersion(string version);

    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdatesService/CheckForLatestOrInternalVersion", ReplyAction="http://tempuri.org/IUpdatesService/CheckForLatestOrInternalVersionResponse")]
    bool CheckForLatestOrInternalVersion(string version, bool includeInternalBuilds);

    /// <summary>
    /// The result is an array, so callers that need the newest entry must order it themselves.
    /// </summary>
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdatesService/GetLatestToolVersions", ReplyAction="http://tempuri.org/IUpdatesService/GetLatestToolVersionsResponse")]
    global::Entities.ToolVersion[] GetLatestToolVersions(string version);

    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdatesService/GetLatestOrInternalToolVersions", ReplyAction="http://tempuri.org/IUpdatesService/GetLatestOrInternalToolVersionsResponse")]
    global::Entities.ToolVersion[] GetLatestOrInternalToolVersions(string version, bool includeInternalBuilds);

    /// <summary>
    /// canAccessAmazon is passed through unchanged; UpdateWindow fills it from its own reachability
    /// probe.
    /// </summary>
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdatesService/GetLatestVersionUrl", ReplyAction="http://tempuri.org/IUpdatesService/GetLatestVersionUrlResponse")]
    global::VersionInfo GetLatestVersionUrl(global::UserCredentials credentials, string version, bool canAccessAmazon);
}
