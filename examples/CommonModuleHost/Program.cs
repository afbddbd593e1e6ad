// Does the host's part for CommonModule, as a Prism application would: makes the container,
// registers and initializes the module, resolves its two services and uses them.
using System;
using MassCommon;
using MassCommon.Services.AlmelorApiMgr;
using MassCommon.Services.VxApi;
using MassCommon.Services.VxApi.Types;
using Prism.Ioc;

namespace CommonModuleHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // All eight arguments are read by index below, so with fewer the program only prints
            // the usage line and exits.
            if (args.Length < 8)
            {
                Console.WriteLine("usage: CommonModuleHost ADDRESS PORT USER PASSWORD VX_HOST VX_PORT VX_USER VX_PASSWORD");
                return;
            }

            // RegisterTypes runs before OnInitialized, and both run before Resolve, because the
            // two services must be registered before the container can hand them out.
            var container = new UnityContainerRegistry();
            var module = new CommonModule();
            module.RegisterTypes(container);
            module.OnInitialized(container);
            var almelor = container.Resolve<IAlmelorApiMgrSvc>();
            var vx = container.Resolve<IVxApiSvc>();

            // Handlers are attached before Start and Login so that events raised while connecting
            // are printed too.
            almelor.StatusChanged += (sender, code) => Console.WriteLine("status: " + code);
            almelor.ReceivedAlarm += (sender, alarm) => Console.WriteLine("alarm: " + alarm.Name + " alarmed " + alarm.IsAlarmed + " class " + alarm.AlarmClass);
            almelor.SensorChanged += (sender, sensor) => Console.WriteLine("sensor: " + sensor.Name + " connected " + sensor.Connected);
            vx.ConnectionChanged += (sender, online) => Console.WriteLine("VX online: " + online);
            vx.VxEventSent += (sender, evt) => Console.WriteLine("VX event: " + evt.EventType + " " + evt.NameValue);

            // uint.Parse throws on a non-numeric or negative port. VX_PORT must fit a ushort, 0 to
            // 65535; otherwise the VX line throws after Start has already run.
            almelor.Start(args[0], uint.Parse(args[1]), args[2], args[3]);
            // Wait blocks the main thread until login finishes, and a faulted login surfaces here
            // as an AggregateException.
            vx.Login(new VxInfo { Host = args[4], Port = ushort.Parse(args[5]), Username = args[6], Password = args[7] }).Wait();
            Console.WriteLine("VX logged in: " + vx.IsLoggedIn + ", login result: " + vx.LoginResult);

            Console.WriteLine("press Enter to stop");
            // ReadLine keeps the process alive while events print. After Enter, Stop runs, and the
            // last line prints IsConnected to show its effect.
            Console.ReadLine();
            almelor.Stop();
            Console.WriteLine("stopped, connected: " + almelor.IsConnected);
        }
    }
}
