/*
 * Serves plugin service administration. The web method handler routes three method names by HTTP
 * verb. GET lists the visible services or reads one service's settings. PUT saves settings, which
 * needs usergroup administration, or starts and stops a service, which needs super administrator.
 * Each per-service path looks the service up in the installation details from
 * EnterpriseCacheManager and requires it to have an admin part and be visible to the caller's
 * security type. On the page side, a base handler emits plugin details as a JavaScript variable
 * and allows caching only after that succeeded, while the plugins page supplies the detail types,
 * phrases and title text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Configuration.Plugins.JSON;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.Administration.WebMethods.Plugins;
using PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON;
using PellaLor.Enterprise.Data;

using IPluginAdminInteraction = PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Plugins
{
	public sealed class EnterprisePluginsWebMethodHandler : EnterpriseWebMethodRequestHandler
	{
		private const String METHOD_PLUGIN_SERVICE_SETTINGS = "pluginservicesettings";
		private const String METHOD_PLUGIN_SERVICES = "pluginservices";
		private const String METHOD_PLUGIN_TOGGLESERVICESTATE = "pluginservicetoggle";

		public override String[] SupportedWebMethodNames
		{
			get { return new String[] { METHOD_PLUGIN_SERVICE_SETTINGS, METHOD_PLUGIN_SERVICES, METHOD_PLUGIN_TOGGLESERVICESTATE }; }
		}

		/// <summary>
		/// Each route has a fixed outcome on failure. An unknown context name falls through to
		/// Not_Found, a wrong verb throws Method_Not_Allowed, and a missing right throws Forbidden
		/// before any request body is read.
		/// </summary>
		protected override HttpErrorCodeEnum ProcessRequestCallback( EnterpriseWebMethodContext handlerContext )
		{
			switch( handlerContext.ContextName )
			{
                    case METHOD_PLUGIN_SERVICE_SETTINGS:
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.GET:
                                return GetPluginServiceSettings(handlerContext);

                            case HttpVerbEnum.PUT:
                                if (handlerContext.UsergroupAdministrationAllowed)
                                    return SetPluginServiceSettings(handlerContext);
                                else
                                    throw new Common.IO.Serialization.JSON.JSONException("Access denied", HttpErrorCodeEnum.Forbidden);
                    
                            default:
                                throw new Common.IO.Serialization.JSON.JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed);
                        }

                    case METHOD_PLUGIN_SERVICES:

                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.GET:
                                return GetPluginServices(handlerContext);
                            default:
                                throw new Common.IO.Serialization.JSON.JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed);
                        }

                    case METHOD_PLUGIN_TOGGLESERVICESTATE:
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.PUT:

                                // Changing a service's run state needs super administrator, which
                                // is stricter than the usergroup right that saving settings needs.
                                if (handlerContext.UserSecurityType == SecurityTypeEnum.SuperAdministrator)
                                {
                                    return TogglePluginServiceState(handlerContext);
                                }
                                else
                                {
                                    throw new Common.IO.Serialization.JSON.JSONException("Access denied", HttpErrorCodeEnum.Forbidden);
                                }

                            default:
                                throw new Common.IO.Serialization.JSON.JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed);
                        }
			}

			return HttpErrorCodeEnum.Not_Found;
		}

        	private static HttpErrorCodeEnum GetPluginServices( EnterpriseWebMethodContext handlerContext )
		{
			InstallationDetails i = EnterpriseCacheManager.GetInstallationDetails( false );
			List<InstallationDetails.PluginServiceInformation> pluginServiceInformationList = i.PluginServices.FindAll
			(
				delegate( InstallationDetails.PluginServiceInformation p )
				{
					PluginServiceInformationProviderBase pi = p.InformationProvider;
					// The AND keeps only the caller's bits that VisibleTo also has, so the service
					// is shown only if VisibleTo covers every bit of the caller's type. For
					// example, when VisibleTo covers two types and the caller has one of them, the
					// AND returns the caller's bit unchanged and the test passes.
					return pi.HasAdmin && (SecurityTypeEnum)( pi.VisibleTo & handlerContext.UserSecurityType ) == handlerContext.UserSecurityType;
				}
			);

			// The caller's two rights travel with the filtered list, so the client can decide
			// which edit and start or stop controls to offer.
			return JSONHelper.OutputJSON
			(
				handlerContext,
				new PluginServiceInfoResponseData( handlerContext.UsergroupAdministrationAllowed, handlerContext.UserSecurityType == SecurityTypeEnum.SuperAdministrator, pluginServiceInformationList )
			);
		}

           	private static HttpErrorCodeEnum GetPluginServiceSettings(EnterpriseWebMethodContext handlerContext)
		{
			// A missing pluginServiceGuid yields Guid.Empty and ends in the Not_Found thrown
			// below.
			Guid pluginServiceGuid = handlerContext.GetRequestValue( "pluginServiceGuid", Guid.Empty );
			if( pluginServiceGuid != Guid.Empty )
			{
				InstallationDetails i = EnterpriseCacheManager.GetInstallationDetails( true );
				InstallationDetails.PluginServiceInformation pluginServiceInformation = i.GetPluginService( pluginServiceGuid );
				if( pluginServiceInformation != null )
				{
					PluginServiceInformationProviderBase psip = pluginServiceInformation.InformationProvider;

					if( psip.HasAdmin && (SecurityTypeEnum)( psip.VisibleTo & handlerContext.UserSecurityType ) == handlerContext.UserSecurityType )
					{
						// The as cast gives null when the returned settings are not
						// IPluginServiceSettings, and that case also falls through to Not_Found.
						IPluginServiceSettings settings = ClientAdministrationFactory<IPluginAdminInteraction>.Current.GetPluginServiceSettings( pluginServiceGuid ) as IPluginServiceSettings;
						if( settings != null )
						{
							// The flags set on the datum mirror the dispatch checks: CanEdit
							// follows the usergroup right and ServiceStateChangeAllowed follows
							// super administrator.
							IPluginServiceSettingsData psDatum = PluginSettingsSerializationHelper.GetGlobalPluginServiceSettingsData( pluginServiceGuid );
							psDatum.Settings = settings;
							psDatum.CanEdit = handlerContext.UsergroupAdministrationAllowed;
							psDatum.ServiceRunning = pluginServiceInformation.IsStarted;
							psDatum.ServiceStateChangeAllowed = handlerContext.UserSecurityType == SecurityTypeEnum.SuperAdministrator;

							return JSONHelper.OutputJSON( handlerContext, psDatum );
						}
					}
				}
			}

			// An empty guid, an unknown service, a hidden service or missing settings all end here
			// with the same Not_Found, so the caller cannot tell which step failed.
			throw new Common.IO.Serialization.JSON.JSONException( "PluginService not found", HttpErrorCodeEnum.Not_Found );
		}

		private static HttpErrorCodeEnum SetPluginServiceSettings( EnterpriseWebMethodContext handlerContext )
		{
			// The body is deserialized into the datum and validated before the service is looked
			// up and its visibility checked. A validation failure, an unknown service and a hidden
			// service all lead to Not_Acceptable, while success returns No_Content.
			Guid pluginServiceGuid = handlerContext.GetRequestValue( "pluginServiceGuid", Guid.Empty );
			if( pluginServiceGuid != Guid.Empty )
			{
				// Let the serialization data know its root
				IPluginServiceSettingsData psDatum = PluginSettingsSerializationHelper.GetGlobalPluginServiceSettingsData( pluginServiceGuid );

				// Deserialize the settings
				JSONHelper.FromJSON( handlerContext, psDatum );

				// Validate and update the settings
				if( psDatum.Settings.Validate() )
				{
					InstallationDetails i = EnterpriseCacheManager.GetInstallationDetails( true );
					InstallationDetails.PluginServiceInformation pluginServiceInformation = i.GetPluginService( pluginServiceGuid );
					if( pluginServiceInformation != null )
					{
						PluginServiceInformationProviderBase psip = pluginServiceInformation.InformationProvider;

						if( psip.HasAdmin && (SecurityTypeEnum)( psip.VisibleTo & handlerContext.UserSecurityType ) == handlerContext.UserSecurityType )
						{
							// The settings written are the ones FromJSON filled into the datum
							// above.
							ClientAdministrationFactory<IPluginAdminInteraction>.Current.SetPluginServiceSettings( pluginServiceGuid, psDatum.Settings );
                            return HttpErrorCodeEnum.No_Content;
						}
					}
				}
			}

			throw new Common.IO.Serialization.JSON.JSONException( "Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable );
		}

        private static HttpErrorCodeEnum TogglePluginServiceState(EnterpriseWebMethodContext handlerContext)
        {
            // The body names the service guid and the desired Started state. Validate must pass
            // before any lookup.
            PluginServiceSettingsInfo settings = JSONHelper.FromJSON<PluginServiceSettingsInfo>(handlerContext);

            if (settings.Validate())
            {
                InstallationDetails i = EnterpriseCacheManager.GetInstallationDetails(false);
                InstallationDetails.PluginServiceInformation pluginServiceInformation = i.GetPluginService(settings.PluginServiceGuid);

                if (pluginServiceInformation != null)
                {
                    PluginServiceInformationProviderBase psip = pluginServiceInformation.InformationProvider;

                    if (psip.HasAdmin && (SecurityTypeEnum)(psip.VisibleTo & handlerContext.UserSecurityType) == handlerContext.UserSecurityType)
                    {
                        // Asking for the state the service is already in does nothing and still
                        // returns No_Content.
                        if (pluginServiceInformation.IsStarted != settings.Started)
                        {
                            if (settings.Started)
                            {
                                ClientAdministrationFactory<IPluginAdminInteraction>.Current.StartPluginService(settings.PluginServiceGuid);
                            }
                            else
                            {
                                ClientAdministrationFactory<IPluginAdminInteraction>.Current.StopPluginService(settings.PluginServiceGuid);
                            }

                            // Installation details are cleared only after a start or stop, so
                            // later lookups rebuild them and see the new IsStarted value.
                            EnterpriseCacheManager.ClearInstallationDetails();
                        }

                        return HttpErrorCodeEnum.No_Content;
                    }
                }
            }
            throw new Common.IO.Serialization.JSON.JSONException("Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable);
        }
	}

	public abstract class EnterprisePluginInfoEmitterPageHandler : EnterprisePageHandler
	{
		/// <summary>
		/// Starts false and is set by InitializeCustomJavaScriptVariables. SupportsCaching returns
		/// it, so a page is cacheable only once plugin details were emitted.
		/// </summary>
		private bool _hasEmittedPluginDetailsData;

		protected EnterprisePluginInfoEmitterPageHandler( String pageName )
			: base( pageName )
		{
		}

		protected override bool SupportsCaching
		{
			get
			{
				return _hasEmittedPluginDetailsData;
			}
		}

		protected override void InitializeCustomJavaScriptVariables( int languageID, CustomJavaScriptEmitter emitter )
		{
			_hasEmittedPluginDetailsData = EmitPluginDetailsData( languageID, emitter, PluginDetailsTypes );
		}

		/// <summary>
		/// Any exception while reading installation details or emitting is swallowed and reported
		/// as false. The page then renders without pluginDetailsData and is not marked cacheable.
		/// </summary>
		protected static bool EmitPluginDetailsData( int languageID, CustomJavaScriptEmitter emitter, PluginDetailsData.PluginDetailsTypeEnum pluginDetailsTypes )
		{
			try
			{
				InstallationDetails i = EnterpriseCacheManager.GetInstallationDetails( true );
				PluginDetailsData t = new PluginDetailsData( i, languageID, pluginDetailsTypes );
				emitter.EmitJavaScriptVariable( "pluginDetailsData", t );
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Each subclass chooses which kinds of plugin details go into the emitted variable.
		/// </summary>
		protected abstract PluginDetailsData.PluginDetailsTypeEnum PluginDetailsTypes
		{
			get;
		}
	}

	internal sealed class EnterprisePluginsPageHandler : EnterprisePluginInfoEmitterPageHandler
	{
		internal EnterprisePluginsPageHandler()
			: base( "plugins" )
		{
		}

		public override bool RequiresAuthentication
		{
			get { return true; }
		}

		protected override HttpErrorCodeEnum ProcessRequestCallback( EnterprisePageHandlerContext handlerContext )
		{
			EmitDefaultTemplate( handlerContext );
			return HttpErrorCodeEnum.OK;
		}

		/// <summary>
		/// The keys are the names the client script looks up. The values come from the repeater
		/// plugin services texts and the common phrases for the given language.
		/// </summary>
		protected override NameValueCollection InitializeI18( int languageID )
		{
			NameValueCollection phrases = new NameValueCollection();

			phrases.Add( "ServiceStateStart", EnterpriseRepeaterPluginServicesTextResources.GetText( languageID, 2 ) );
			phrases.Add( "ServiceStateStop", EnterpriseRepeaterPluginServicesTextResources.GetText( languageID, 3 ) );
			phrases.Add( "ServiceConfigure", EnterpriseRepeaterPluginServicesTextResources.GetText( languageID, 0 ) );
			phrases.Add( "ServiceState", EnterpriseRepeaterPluginServicesTextResources.GetText( languageID, 1 ) );
			phrases.Add( "ServiceStateRunning", CommonPhrases.GetText( languageID, 18 ) );
			phrases.Add( "ServiceStateStopped", CommonPhrases.GetText( languageID, 19 ) );

			return phrases;
		}


		protected override PluginDetailsData.PluginDetailsTypeEnum PluginDetailsTypes
		{
			get
			{
				return PluginDetailsData.PluginDetailsTypeEnum.PluginServices;
			}
		}

		protected override string PostProcessContentTemplate( string dialogTemplate, int languageID )
		{
			// The dialog template is filled with two page texts as placeholders {0} and {1} before
			// base processing. A template whose placeholder index is above 1 makes String.Format
			// throw FormatException.
			dialogTemplate = String.Format( dialogTemplate, EnterprisePluginsTextResources.GetText( languageID, 0 ), EnterprisePluginsTextResources.GetText( languageID, -2147483647 ) );
			return base.PostProcessContentTemplate( dialogTemplate, languageID );
		}
	}
}
