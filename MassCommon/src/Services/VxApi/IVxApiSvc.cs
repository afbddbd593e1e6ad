/*
 * Declares an asynchronous service over the video management system's SDK: two forms of login,
 * logout, subscribing to and injecting events, storing and fetching typed data by id, and reading
 * the current user, with events for connection changes and incoming VxEvents.
 */
using System;
using System.Threading.Tasks;
using MassCommon.Services.VxApi.Types;
using VxSdkNet;

namespace MassCommon.Services.VxApi
{
    public interface IVxApiSvc
    {
        event EventHandler<bool> ConnectionChanged;
        event EventHandler<VxEvent> VxEventSent;

        VxInfo Info { get; }
        string LoginResult { get; }
        bool IsLoggedIn { get; }

        Task Login(VxInfo info);
        Task LoginForever(VxInfo info);
        Task Logout();
        Task SubscribeToAlmelorVxEvents();
        Task UnsubscribeFromAlmelorVxEvents();
        Task InjectEvent(VxNewEvent newEvent);
        Task SaveData<T>(string id, T data);
        Task<T> GetData<T>(string id);
        Task<User> GetUser();
    }
}
