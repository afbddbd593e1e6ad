/*
 * Loads the module as the host does and checks what it leaves behind: a certificate callback, both
 * services as singletons, and the Utils JSON and severity helpers.
 */
using System;
using System.Net;
using System.Net.Security;
using MassCommon;
using MassCommon.Services.AlmelorApiMgr;
using MassCommon.Services.VxApi;
using Prism.Ioc;
using Xunit;

namespace Tests
{
    public class CommonModuleTests
    {
        internal static UnityContainerRegistry LoadModule()
        {
            var container = new UnityContainerRegistry();
            var module = new CommonModule();
            module.RegisterTypes(container);
            module.OnInitialized(container);
            return container;
        }

        [Fact]
        public void RegisterTypesMakesBothServicesSingletons()
        {
            var container = LoadModule();
            // The test passes a null sender, certificate and chain, so the callback installed by
            // loading the module must return true for a chain error without reading them.
            Assert.True(ServicePointManager.ServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.Same(container.Resolve<IVxApiSvc>(), container.Resolve<IVxApiSvc>());
            Assert.Same(container.Resolve<IAlmelorApiMgrSvc>(), container.Resolve<IAlmelorApiMgrSvc>());
        }

        [Fact]
        public void UtilsRoundTripJsonAndMapSeverity()
        {
            var json = Utils.SerializeJson(new Tuple<string, int>("zone", 3));
            Assert.Equal(new Tuple<string, int>("zone", 3), Utils.DeserializeJson<Tuple<string, int>>(json));
            // Malformed JSON yields default(T) rather than an exception: null for the tuple and 0
            // for int.
            Assert.Null(Utils.DeserializeJson<Tuple<string, int>>("{not json"));
            Assert.Equal(0, Utils.DeserializeJson<int>("[1,"));

            // The scale runs backwards: Almelor 0 maps to VX 10 and 100 maps to 1. The values 50
            // and 57, which give 6 and 5, pin the mapping between the ends.
            Assert.Equal(10, Utils.AlmelorSeverityToVx(0));
            Assert.Equal(1, Utils.AlmelorSeverityToVx(100));
            Assert.Equal(6, Utils.AlmelorSeverityToVx(50));
            Assert.Equal(5, Utils.AlmelorSeverityToVx(57));
        }
    }
}
