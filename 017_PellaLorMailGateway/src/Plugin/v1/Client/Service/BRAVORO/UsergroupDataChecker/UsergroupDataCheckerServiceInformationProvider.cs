using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker
{
  /// <summary>
  /// PellaLor Email Filter &amp; Server: BRAVORO Service for UsergroupDataChecker
  /// </summary>
  [Serializable]
  public sealed class UsergroupDataCheckerServiceInformationProvider : PluginServiceInformationProviderBase
  {
    /// <summary>
    /// Kept public and parameterless alongside the serialization constructors. It passes no GUID to
    /// the base class.
    /// </summary>
    public UsergroupDataCheckerServiceInformationProvider()
    {
    }

    /// <summary>
    /// Used by UsergroupDataCheckerService with its MODULE_GUID. It is internal, so only this
    /// assembly supplies the GUID.
    /// </summary>
    internal UsergroupDataCheckerServiceInformationProvider(Guid pluginServiceGuid)
      : base(pluginServiceGuid)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsergroupDataCheckerServiceInformationProvider"/> class.
    /// </summary>
    /// <param name="reader">A reader for deserialization.</param>
    public UsergroupDataCheckerServiceInformationProvider(SerializationReader reader)
      : base(reader)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsergroupDataCheckerServiceInformationProvider"/> class.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    /// <remarks>
    /// Required by the runtime  serializer
    /// </remarks>
    private UsergroupDataCheckerServiceInformationProvider(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Gets a value indicating whether [has admin].
    /// </summary>
    /// <value><c>true</c> if [has admin]; otherwise, <c>false</c>.</value>
    public override bool HasAdmin
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Create the default values for plugin settings
    /// </summary>
    /// <returns></returns>
    public override IPluginServiceSettings CreateDefaultSettings()
    {
      // Same defaults as UsergroupDataCheckerService.CreateDefaultSettings, so keep the two in
      // step.
      return new UsergroupDataCheckerSettings();
    }

    /// <summary>
    ///  Returns the title for the plugin
    /// </summary>
    /// <param name="languageID"></param>
    /// <returns></returns>
    public override string GetPluginServiceTitle(int languageID)
    {
      // Title and description use the same text keys as the service's GetModuleFullName and
      // GetModuleDescription, so both show identical strings for each language.
      return UsergroupDataCheckerTextSection.GetText(languageID, UsergroupDataCheckerTextSection.TextType.ModuleFullname);
    }

    /// <summary>
    /// Returns the description for the plugin
    /// </summary>
    /// <param name="languageID"></param>
    /// <returns></returns>
    public override string GetPluginServiceDescription(int languageID)
    {
      return UsergroupDataCheckerTextSection.GetText(languageID, UsergroupDataCheckerTextSection.TextType.ModuleDescription);
    }
  }
}
