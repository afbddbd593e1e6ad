/*
 * Talks to a VideoXpert system through VxSdk. Login, or the retrying LoginForever, creates and
 * authenticates a VXSystem and then makes sure every Almelor situation type exists. After that,
 * each public operation first passes TestConnection and then issues SDK calls through Run, which
 * moves every blocking call to a pool thread and serializes it on a one-slot semaphore. SDK
 * internal events keep _isOnline current and are re-raised as ConnectionChanged. Subscribed events
 * are filtered to Almelor types and re-raised as VxEventSent. JSON payloads are stored in private
 * data objects owned by the current user.
 */
using NLog;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MassCommon.Extensions;
using MassCommon.Services.VxApi.Types;
using VxSdkNet;
using VxSdkNet.Results;

namespace MassCommon.Services.VxApi
{
    internal class VxApiSvc : IVxApiSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private const string VxSdkKey = "VX_SDK_KEY_PLACEHOLDER";

        #region IVxApiSvc

        public event EventHandler<bool> ConnectionChanged;
        public event EventHandler<VxEvent> VxEventSent;

        public VxInfo Info { get; private set; }
        public string LoginResult { get; private set; }
        /// <summary>
        /// Login sets both fields together only after a completed login, and Logout clears them
        /// together, so a half-finished login never reads as logged in.
        /// </summary>
        public bool IsLoggedIn => _system != null && Info != null;

        #endregion

        /// <summary>
        /// Null whenever not logged in. Non-forced Run calls check IsLoggedIn under the semaphore
        /// before touching it, and Logout clears it under that same semaphore.
        /// </summary>
        private VXSystem _system;

        /// <summary>
        /// Provides thread-safety to the VxSdk
        /// </summary>
        private readonly SemaphoreSlim _vxSdkSem;

        /// <summary>
        /// When the API tells us it went offline, this is set to false until the API reports it is back online
        /// </summary>
        private bool _isOnline;

        /// <summary>
        /// The background retry loop started by LoginForever. A non-null _loginForeverCts marks the
        /// loop as running, and the loop clears that field when it exits.
        /// </summary>
        private Task _loginForeverTask;
        private CancellationTokenSource _loginForeverCts;

        public VxApiSvc()
        {
            _vxSdkSem = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Login with info
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task Login(VxInfo info)
        {
            // Returns without touching LoginResult when already logged in or when info fails
            // VxInfo.IsValid.
            if (IsLoggedIn)
            {
                Log.Debug("Unable to Login, already logged in");
                return;
            }

            if (info == null || !info.IsValid)
            {
                Log.Warn("Unable to Login, info is not valid");
                return;
            }

            VXSystem system = null;

            try
            {
                system = new VXSystem(info.Host, (int) info.Port, true, VxSdkKey);
                Value result;
                // A valid AuthToken wins over username and password even when both are set. Both
                // calls are forced because IsLoggedIn is still false here and an unforced Run
                // would skip them.
                if (info.AuthToken.IsValid())
                {
                    result = await Run(() => system.Login(info.AuthToken), true);
                }
                else
                {
                    result = await Run(() => system.Login(info.Username, info.Password), true);
                }

                switch (result)
                {
                    case Value.VALUE_SUCCESS:
                    // An expired password is still accepted as a login. Success clears LoginResult
                    // to empty. Any other code stores its name in LoginResult and nulls both the
                    // system and info, so the assignments below leave the service logged out.
                    case Value.VALUE_USER_PASSWORD_EXPIRED:
                        Log.Debug($"{result}: Successfully logged in to VX");
                        LoginResult = string.Empty;
                        _isOnline = true;
                        // The handler is attached only on success; Logout detaches it before
                        // disposing.
                        system.InternalEvent += SystemInternalEvent;
                        break;

                    default:
                        Log.Error($"{result}: Unable to Login to VideoXpert");
                        LoginResult = result.ToString();

                        // dispose
                        system.Dispose();
                        system = null;
                        info = null;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while Login");
                LoginResult = e.Message;

                // dispose
                system?.Dispose();
                system = null;
                info = null;
            }

            // Every failure path has nulled both locals by now, so IsLoggedIn becomes true only
            // for a completed login.
            Info = info;
            _system = system;

            // Called to add any missing situation types; the returned list is not used here.
            if (IsLoggedIn)
            {
                // validate the custom almelor situation Types
                await GetAlmelorSituations();
            }
        }

        /// <summary>
        /// Returns a completed task at once, while the retries run on a pool thread. With VX
        /// unreachable, it tries Login, waits 10 seconds and tries again, until a login succeeds or
        /// Logout cancels. Info is validated once here, and Login checks it again on each pass.
        /// </summary>
        public Task LoginForever(VxInfo info)
        {
            if (IsLoggedIn)
            {
                Log.Debug("Unable to LoginForever, already logged in");
                return Task.CompletedTask;
            }

            if (info == null || !info.IsValid)
            {
                Log.Warn("Unable to LoginForever, info is not valid");
                return Task.CompletedTask;
            }

            if (_loginForeverCts != null)
            {
                Log.Warn("Unable to LoginForever, already trying");
                return Task.CompletedTask;
            }

            _loginForeverCts = new CancellationTokenSource();
            _loginForeverTask = Task.Run(async () =>
            {
                // Also exits when some other Login call succeeds meanwhile, since the check reads
                // the shared IsLoggedIn.
                while (!IsLoggedIn && !_loginForeverCts.IsCancellationRequested)
                {
                    await Login(info);

                    if (!IsLoggedIn && !_loginForeverCts.IsCancellationRequested)
                    {
                        // The delay is not given the cancellation token, so a cancel made during
                        // it takes effect only once the delay ends.
                        await Task.Delay(TimeSpan.FromSeconds(10));
                    }
                }

                // Clearing the field lets a later LoginForever start a new loop.
                _loginForeverCts = null;
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Logout
        /// </summary>
        /// <returns></returns>
        public async Task Logout()
        {
            // copied first, since the retry task clears the field when it ends
            var loginForeverCts = _loginForeverCts;
            if (loginForeverCts != null)
            {
                loginForeverCts.Cancel();
                // The loop is awaited before teardown so it cannot log in again after this logout.
                // The wait can last the rest of a 10-second delay plus one Login attempt.
                await _loginForeverTask;
            }

            if (!IsLoggedIn)
            {
                Log.Debug("Unable to Logout, not logged in");
                return;
            }

            // Not forced, so the teardown runs only if the service is still logged in once the
            // semaphore is acquired. The handler is detached before Dispose so no internal event
            // reaches this service after teardown.
            await Run(() =>
            {
                _isOnline = false;
                _system.InternalEvent -= SystemInternalEvent;
                _system.Dispose();
                _system = null;
                Info = null;
            });
        }

        /// <summary>
        /// Subscribe to the Vx events that we want to display in our EventsView
        /// </summary>
        /// <returns></returns>
        public async Task SubscribeToAlmelorVxEvents()
        {
            // Situations are fetched again, adding any still missing, so the subscription uses the
            // server's current Situation objects. Types that could not be obtained are left out of
            // the subscription.
            if (!await TestConnection())
            {
                Log.Warn("Attempt to SubscribeToAlmelorVxEvents failed, unable to TestConnection");
                return;
            }

            // get our situations
            var serAlmelorSituations = await GetAlmelorSituations();

            // create subscription
            var result = await Run(() =>
                _system.SubscribeToEventsByType(ProcessSerEvent, serAlmelorSituations, false));

            if (result != Value.VALUE_SUCCESS)
            {
                Log.Warn($"{result}: Unable to subscribe to the Situations required by Almelor.");
            }
        }

        // ReSharper disable once UnusedMember.Global
        public async Task UnsubscribeFromAlmelorVxEvents()
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to UnsubscribeFromAlmelorVxEvents failed, unable to TestConnection");
                return;
            }

            _system.SystemEvent -= ProcessSerEvent;
        }

        /// <summary>
        /// The subscription is by type, and this check still drops any event whose situation type
        /// is not exactly one of Const.AlmelorSituationTypes.
        /// </summary>
        private void ProcessSerEvent(Event evt)
        {
            var vxEvt = new VxEvent(evt);
            var isAlmelor = Const.AlmelorSituationTypes.Any(sit => sit == vxEvt.EventType);
            if (isAlmelor)
            {
                VxEventSent?.Invoke(this, vxEvt);
            }
        }

        /// <summary>
        /// For each of the eight Almelor types, it queries VX filtered by that type and takes the
        /// first match. If there is none, it adds a new situation and queries once more. Types
        /// still missing after that are logged and skipped, so the list holds zero to eight
        /// entries. Each SDK call is a separate Run, so other calls can interleave between them.
        /// </summary>
        private async Task<List<Situation>> GetAlmelorSituations()
        {
            var situations = new List<Situation>();

            // get our custom situations
            foreach (var situationType in Const.AlmelorSituationTypes)
            {
                var filters = new Dictionary<VxSdkNet.Filters.Value, string>
                {
                    // only get situations of this type
                    {VxSdkNet.Filters.Value.FILTER_SITUATIONS_SITUATION_TYPE, situationType},
                };

                // get a list of all situations of type x
                var serSituations = await Run(() => _system.GetSituations(filters));
                // A skipped Run returns a null list, and a query can return an empty one; both end
                // up as a null serSituation here.
                var serSituation = serSituations?.FirstOrDefault();

                // we didn't get a result
                if (serSituation == null)
                {
                    // The situation simply doesnt exist and we have to ask Vx to create a new one
                    var newSituation = new NewSituation
                    {
                        Type = situationType,
                        IsAckNeeded = false, // no ack button in vx
                        AudibleLoopDelay = 0,
                        ShouldAudiblyNotify = false,
                        AudiblePlayCount = 1,
                        AutoAcknowledge = -1,
                        ShouldExpandBanner = true,
                        ShouldLog = true,
                        Name = situationType,
                        ShouldNotify = false,
                        ShouldPopupBanner = true,
                        Severity = 5,
                        SnoozeIntervals = new List<int> {60, 300, 600},
                        SourceDeviceId = null // do not set this to a string.Empty because vx will not like it
                    };

                    // The new situation is named after its type, pops up and logs its banner, does
                    // not notify or play sound, and has a fixed severity of 5.
                    var result = await Run(() => _system.AddSituation(newSituation));
                    // Any other result leaves serSituation null, so the type falls through to the
                    // error log below.
                    if (result == Value.VALUE_SUCCESS)
                    {
                        // retry
                        serSituations = await Run(() => _system.GetSituations(filters));
                        serSituation = serSituations?.FirstOrDefault();
                    }
                    else
                    {
                        Log.Error($"{result}: Failed to AddSituation ({situationType}) that could not be found in the Vx system.");
                    }
                }

                if (serSituation != null)
                {
                    situations.Add(serSituation);
                }
                else
                {
                    Log.Error($"Unable to get '{situationType}' from VX, even after attempting to add it as a new Situation");
                }
            }

            return situations;
        }
        
        /// <summary>
        /// The connection test runs before newEvent is validated, so even an invalid event costs
        /// one SDK round trip on a live connection.
        /// </summary>
        public async Task InjectEvent(VxNewEvent newEvent)
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to InjectEvent failed, unable to TestConnection");
                return;
            }

            if (newEvent == null || !newEvent.IsValid)
            {
                Log.Warn("Attempt to InjectEvent failed, newEvent is invalid");
                return;
            }

            var serNewEvent = new NewEvent
            {
                SituationType = newEvent.SituationType,
                GeneratorDeviceId = newEvent.GeneratorDeviceId,
                SourceDeviceId = newEvent.SourceDeviceId,
                Properties = newEvent.Properties,
                Time = newEvent.Time
            };
            var result = await Run(() => _system.InjectEvent(serNewEvent));

            if (result == Value.VALUE_SUCCESS)
            {
                Log.Debug($"{result}: Successfully injected a new event into VideoXpert");
            }
            else
            {
                Log.Error($"{result}: Failed to inject a new event into VideoXpert");
            }
        }

        /// <summary>
        /// Stores data as JSON in a private data object whose ClientType is id and whose owner is
        /// the current user, creating the object on the first save. For example, SaveData("layout",
        /// x) with no prior object adds one with ClientType "layout"; a later call finds that
        /// object and replaces its Data string.
        /// </summary>
        public async Task SaveData<T>(string id, T data)
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to SaveData failed, unable to TestConnection");
                return;
            }

            // check params
            if (!id.IsValid() || data == null)
            {
                Log.Warn("Attempt to SaveData failed, data is invalid");
                return;
            }

            // serialize
            var json = Utils.SerializeJson(data);
            if (!json.IsValid())
            {
                Log.Warn("Attempt to SaveData failed, unable to serialize");
                return;
            }

            // get data object
            var dataObj = await GetDataObject(id);
            if (dataObj == null)
            {
                var newDataObject = new NewDataObject
                {
                    IsPrivate = true,
                    ClientType = id,
                    Data = json
                };

                await Run(() => _system.AddDataObject(newDataObject));
            }
            else
            {
                dataObj.Data = json;
            }
        }

        /// <summary>
        /// Returns default(T) when the connection test fails, id is invalid, no matching object
        /// exists, or the stored JSON cannot be deserialized, since DeserializeJson logs and
        /// returns default.
        /// </summary>
        public async Task<T> GetData<T>(string id)
        {
            T data = default;
            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetData failed, unable to TestConnection");
                return data;
            }

            // check params
            if (!id.IsValid())
            {
                Log.Warn("Attempt to GetData failed, id is invalid");
                return data;
            }

            // get data object
            var dataObj = await GetDataObject(id);
            if (dataObj != null)
            {
                // get data
                data = Utils.DeserializeJson<T>(dataObj.Data);
            }

            return data;
        }
        
        /// <summary>
        /// Currentuser is read inside Run, so null also comes back if the service logs out between
        /// the test and the read.
        /// </summary>
        public async Task<User> GetUser()
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetUser failed, unable to TestConnection");
                return null;
            }

            return await Run(() => _system.Currentuser);
        }

        /// <summary>
        /// Reads the data objects with a null filter argument and keeps the first one whose
        /// ClientType equals id and whose OwnerName equals the current user's name. Objects with
        /// the same ClientType owned by other users are ignored. GetUser runs its own
        /// TestConnection, so this adds another Currentuser call.
        /// </summary>
        private async Task<DataObject> GetDataObject(string id)
        {
            var currentUser = await GetUser();

            // find the private data object created by our user
            var dataObjDict = await Run(() => _system.GetDataObjects(null));
            return dataObjDict?.FirstOrDefault(obj =>
                obj.ClientType == id && obj.OwnerName.IsValid() && obj.OwnerName == currentUser?.Name);
        }
        
        /// <summary>
        /// Checks three gates in order: logged in, not reported offline by an SDK event, and a live
        /// Currentuser read that returns non-null. The last gate makes every public operation cost
        /// one extra serialized SDK call.
        /// </summary>
        private async Task<bool> TestConnection()
        {
            // not ready
            if (!IsLoggedIn)
            {
                Log.Info("Attempted to TestConnection before logging in");
                return false;
            }

            // if the API tells us it went offline, expect our results to be fake
            if (!_isOnline)
            {
                Log.Warn("Attempted to TestConnection although the connection to VX appears down or your license expired");
                return false;
            }

            // if we get null, dont trust it even if _isOnline is true
            var user = await Run(() => _system.Currentuser);
            return user != null;
        }

        // queue VxSdk calls on a separate thread since VxSdk calls will block the calling thread
        private async Task Run(Action action, bool force = false)
        {
            // Wraps the action as a function returning true so both overloads share the same
            // semaphore and force handling.
            await Run<bool>(() =>
            {
                action.Invoke();
                return true;
            }, force);
        }

        // queue VxSdk calls on a separate thread since VxSdk calls will block the calling thread
        private async Task<T> Run<T>(Func<T> func, bool force = false)
        {
            // Stays default, such as null or false, when the call is skipped because the service
            // is not logged in, or when a non-forced call throws. Callers treat that default as
            // failure.
            T value = default;

            // Task.Run keeps the blocking SDK call off the caller's thread. The semaphore has one
            // slot, so only one SDK call runs at a time across all methods.
            await Task.Run(async () =>
            {
                try
                {
                    // thread-safety
                    await _vxSdkSem.WaitAsync();

                    // execute
                    if (force || IsLoggedIn)
                    {
                        // IsLoggedIn is checked after the semaphore is acquired, so a Logout that
                        // finished while this call waited makes it skip instead of using a
                        // disposed system.
                        value = func();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while executing a VXSDK call");

                    // a login call's failure goes on to Login, so that it never reads as a result
                    if (force)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Released on every path, including the forced rethrow, so one failing call
                    // cannot block the calls queued behind it.
                    _vxSdkSem.Release();
                }
            });
            return value;
        }

        /// <summary>
        /// API_ONLINE sets _isOnline to true, and the three offline types set it to false, which
        /// makes TestConnection refuse work. Any other type leaves it unchanged but still raises
        /// ConnectionChanged with the current value, so subscribers can receive the same value
        /// twice in a row.
        /// </summary>
        private void SystemInternalEvent(InternalEvent sdkEvent)
        {
            Log.Debug($"Received {sdkEvent.Type} SDK event");
            switch (sdkEvent.Type)
            {
                case InternalEvent.EventType.API_ONLINE:
                    _isOnline = true;
                    break;
                case InternalEvent.EventType.API_OFFLINE_ERROR:
                case InternalEvent.EventType.API_OFFLINE_MAINTENANCE:
                case InternalEvent.EventType.API_OFFLINE_PLANNED:
                    _isOnline = false;
                    break;
                default:
                    Log.Info($"{sdkEvent.Type}: Received unknown SDK event");
                    break;
            }

            ConnectionChanged?.Invoke(this, _isOnline);
        }
    }
}
