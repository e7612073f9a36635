namespace Telerik.JustTrace.AutoUpdates
{
  /// <summary>
  /// The client's endpoint comes from the host program's config, under the contract's
  /// configuration name "IUpdatesService".
  /// </summary>
  public static class UpdatesServiceClientFactory
  {
    public static IUpdatesService CreateNew()
    {
      return new UpdatesServiceClient();
    }
  }
}
