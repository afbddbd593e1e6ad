/*
 * Prism module that registers the VX API service and the Almelor manager with the container when
 * loaded; OnInitialized does nothing.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MassCommon.Services.AlmelorApiMgr;
using MassCommon.Services.VxApi;
using Prism.Ioc;
using Prism.Modularity;

namespace MassCommon
{
    public class CommonModule : IModule
    {
        public CommonModule()
        {
            // Allow SSL connection without validating certificates
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, cert, chain, sslPolicyErrors) => true;
        }

        #region Interface impl.

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Both are registered as singletons, so every consumer resolving either interface
            // shares one instance, and with it one VX login, one Almelor client connection and one
            // alarm-zone table.
            containerRegistry.RegisterSingleton<IVxApiSvc, VxApiSvc>();
            containerRegistry.RegisterSingleton<IAlmelorApiMgrSvc, AlmelorApiMgrSvc>();
        }

        #endregion
    }
}
