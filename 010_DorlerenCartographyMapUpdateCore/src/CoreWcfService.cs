/*
 * A single shared instance runs as the WCF service, allowing concurrent calls, and broadcasts core
 * events to duplex callback clients. Start rebinds the configured endpoints to the service port,
 * opens the host and then starts the timers and monitors of the other core managers. Stop closes
 * the host, saves program state and shuts down downloads. Registered clients are held in a list
 * and a name map guarded by one lock. Channel Closed and Faulted events unregister a client. Each
 * event method converts its data once, then calls every client from a snapshot of the list,
 * dropping any client whose callback throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.CoreService.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.Sync;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
    [ServiceBehavior( ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single )]
    public sealed partial class CoreWcfService : ICoreServiceContract
    {
        /// <summary>
        /// Built once by the static constructor; ServiceHost(this) needs this one object because
        /// the service behaviour asks for a single instance context.
        /// </summary>
        private static readonly CoreWcfService s_instance;
        /// <summary>
        /// Guards m_clients, m_clientNames and m_nameCounts. The channel event handlers take it and
        /// then call UnregisterCoreEventListener, which takes it again; this works because Monitor
        /// locks are re-entrant on the same thread.
        /// </summary>
        private object m_clientLock;
        private ServiceHost m_serviceHost;
        private List<ICoreServiceCallbackContract> m_clients;
        private Dictionary<ICoreServiceCallbackContract, string> m_clientNames;
        /// <summary>
        /// Counts registrations per normalized name. Unregistering does not lower the count or
        /// remove the name, so a client that registers again gets the next number.
        /// </summary>
        private IntMap<string> m_nameCounts;

        public static CoreWcfService Instance
        {
            get { return s_instance; }
        }

        static CoreWcfService()
        {
            s_instance = new CoreWcfService();
        }

        private CoreWcfService()
        {
            using( new GLogScope() )
            {
                m_clientLock = new object();
                m_clients = new List<ICoreServiceCallbackContract>();
                // The name map, the Contains checks and RemoveAll all use ClientComparer.Instance,
                // so two proxies count as the same client whenever that comparer says so, not only
                // when they are the same reference.
                m_clientNames = new Dictionary<ICoreServiceCallbackContract, string>( ClientComparer.Instance );
                m_nameCounts = new IntMap<string>();
            }
        }

        internal void Start()
        {
            using( var scope = new GLogScope() )
            {
                m_serviceHost = new ServiceHost( this );
                // The endpoints come from the .config; the port from the setting clients use too
                // (environment DORLEREN_CORESERVICE_PORT, else appSettings CoreServicePort).
                foreach( var endpoint in m_serviceHost.Description.Endpoints )
                {
                    endpoint.ListenUri = new UriBuilder( endpoint.Address.Uri ) { Port = CoreLibrary.CoreService.ServiceAddress.Port }.Uri;
                    endpoint.Address = new EndpointAddress( endpoint.ListenUri );
                }
                // Under Mono a fault only reaches a duplex client with the reply action.
                if( Type.GetType( "Mono.Runtime" ) != null )
                {
                    m_serviceHost.Description.Behaviors.Add( new FaultReplyBehavior() );
                }
                // If Open throws, the exception leaves Start before any timer or monitor below is
                // started.
                m_serviceHost.Open();

                // A random whole number of minutes, converted to milliseconds for the download
                // schedule timer only; for example 5 minutes gives 300000.
                TimeSpan randomTimeSpan = TimeSpan.FromMinutes( GRandom.Next( 3, 7 ) );
                int intervalInMilliseconds = ( int )randomTimeSpan.TotalMilliseconds;

                CoreEventReportTransmitter.Instance.StartAutoTransmitTimer();
                CoreUpdateManager.Instance.StartAutoUpdateTimer();
                CoreDownloadManager.Instance.StartScheduleTimer( intervalInMilliseconds );
                CoreSyncManager.Instance.Initialize();
                GInternet.StartMonitoringConnection();

                scope.Log( "WCF Service is available. [{0}]", GetHashCode() );
            }
        }

        internal void Stop()
        {
            using( var scope = new GLogScope() )
            {
                // Calling Stop twice, or before Start, does nothing because the host is nulled
                // after closing.
                if( m_serviceHost != null )
                {
                    scope.Log( "Closing WCF Service. [{0}]", GetHashCode() );
                    m_serviceHost.Close();
                    m_serviceHost = null;
                    Program.Instance.Save();
                    CoreDownloadManager.Instance.Shutdown();
                }
            }
        }

        private ICoreServiceCallbackContract GetCurrentClient()
        {
            // OperationContext.Current exists only on a thread serving a service operation, so
            // this is usable only inside a contract method and not from the event broadcasts.
            return OperationContext.Current.GetCallbackChannel<ICoreServiceCallbackContract>();
        }

        private string GetClientName( ICoreServiceCallbackContract client )
        {
            string name;
            lock( m_clientLock )
            {
                // A client missing from the map, including one never registered, is logged as
                // UNKNOWN.
                name = m_clientNames.TryGetValue( client, out name ) ? name : "UNKNOWN";
            }

            return name;
        }

        private void LogClientName()
        {
            GLog.Info( GetClientName( GetCurrentClient() ), "client" );
        }

        private void RegisterCoreEventListener( ICoreServiceCallbackContract client, string clientName )
        {
            lock( m_clientLock )
            {
                using( var scope = new GLogScope() )
                {
                    // A second registration of the same client is ignored, keeping its first name
                    // and leaving the count unchanged.
                    if( !m_clients.Contains( client, ClientComparer.Instance ) )
                    {
                        m_clients.Add( client );
                        clientName = clientName.Replace( " ", "_" ).ToUpper();
                        m_nameCounts.Increment( clientName, 1 );
                        // Spaces become underscores, the name is upper-cased, and then the count
                        // is appended; two clients named "Map Viewer" become MAP_VIEWER_1 and
                        // MAP_VIEWER_2.
                        clientName = String.Format( "{0}_{1}", clientName, m_nameCounts[clientName] );
                        m_clientNames.Add( client, clientName );

                        var channel = ( IClientChannel )client;
                        // With these handlers, a client whose connection closes or faults is
                        // removed without any explicit unregister call.
                        channel.Closed += CoreWcfService_Closed;
                        channel.Faulted += CoreWcfService_Faulted;

                        scope.Log( "Added client {0} to core event listeners", clientName );
                    }
                }
            }
        }

        private void UnregisterCoreEventListener( ICoreServiceCallbackContract client )
        {
            lock( m_clientLock )
            {
                using( var scope = new GLogScope() )
                {
                    // The cast happens before the membership check, so the channel is closed and
                    // disposed even when the client is not in the list.
                    var channel = ( IClientChannel )client;
                    if( m_clients.Contains( client, ClientComparer.Instance ) )
                    {
                        scope.Log( "Removing client {0} from core event listeners", GetClientName( client ) );
                        m_clients.RemoveAll( x => ClientComparer.Instance.Equals( x, client ) );
                        // The handlers are detached before Close. Otherwise closing would raise
                        // Closed, and that would run this method again for the same client.
                        channel.Closed -= CoreWcfService_Closed;
                        channel.Faulted -= CoreWcfService_Faulted;
                    }
                    else
                    {
                        GLog.Warning( "Client is not registered with core service." );
                    }

                    try
                    {
                        scope.Log( "Closing client channel." );
                        // Closing a faulted channel can throw, so the code falls back to Abort. A
                        // failing Abort is swallowed so that removal still completes.
                        channel.Close();
                    }
                    catch
                    {
                        GLog.Warning( "Failed to close channel. Aborting it instead." );
                        try
                        {
                            channel.Abort();
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    // The channel is disposed even when the client was not registered, so a stray
                    // call still tears down the channel. Mono's callback channel throws from
                    // Dispose; that must not end the service from a Closed or Faulted handler.
                    try
                    {
                        channel.Dispose();
                    }
                    catch( Exception e )
                    {
                        GLog.Warning( "Failed to dispose client channel: {0}", e.Message );
                    }
                }
            }
        }

        private void CoreWcfService_Closed( object sender, EventArgs e )
        {
            lock( m_clientLock )
            {
                using( var scope = new GLogScope( GLogLevel.Info ) )
                {
                    // The sender of a callback channel event is the channel proxy itself, so it
                    // casts straight to the callback contract registered earlier.
                    var client = ( ICoreServiceCallbackContract )sender;
                    scope.Log( "Channel for client {0} has closed.", GetClientName( client ) );
                    UnregisterCoreEventListener( client );
                }
            }
        }

        private void CoreWcfService_Faulted( object sender, EventArgs e )
        {
            lock( m_clientLock )
            {
                using( var scope = new GLogScope( GLogLevel.Info ) )
                {
                    var client = ( ICoreServiceCallbackContract )sender;
                    scope.Log( "Channel for client {0} has faulted.", GetClientName( client ) );
                    UnregisterCoreEventListener( client );
                }
            }
        }

        private void ForEachClient( string description, Action<ICoreServiceCallbackContract> action )
        {
            List<ICoreServiceCallbackContract> clientSnapshot;
            lock( m_clientLock )
            {
                // The copy lets callbacks run without holding m_clientLock. A slow client then
                // cannot block registration, and removals during the loop do not change the list
                // being iterated.
                clientSnapshot = m_clients.ToList();
            }

            foreach( var client in clientSnapshot )
            {
                try
                {
                    // One call at a time per client: under Mono the callback channel opens on its
                    // first call, and a second call meanwhile fails and would drop the client.
                    lock( client )
                    {
                        action( client );
                    }
                }
                catch( Exception exception )
                {
                    GLog.Warning( "Failed to perform action \"{0}\" on client {1}:", description, GetClientName( client ) );
                    GLog.Warning( exception );
                    // A failing client is removed and its channel closed. The loop then goes on,
                    // so the remaining clients still get the event.
                    UnregisterCoreEventListener( client );
                }
            }
        }

        private static Task<TResult> TaskWithState<TResult>( Task<TResult> task, object state )
        {
            // Begin/End operations must return an IAsyncResult whose AsyncState is the caller's
            // state object. A task that already carries that state is returned unchanged.
            if( task.AsyncState == state )
            {
                return task;
            }

            // Otherwise a new task carrying the state mirrors the outcome of the original one.
            var tcs = new TaskCompletionSource<TResult>( state );
            task.ContinueWith(
                t =>
                {
                    if( t.IsFaulted && t.Exception != null )
                    {
                        // The AggregateException is unwrapped and only its first inner exception
                        // is passed on, so the End method throws the real error.
                        tcs.SetException( t.Exception.InnerException );
                    }
                    else if( t.IsCanceled )
                    {
                        tcs.TrySetCanceled();
                    }
                    else
                    {
                        tcs.TrySetResult( t.Result );
                    }
                },
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default );

            return tcs.Task;
        }

        internal void OnAttachedDevicesRefreshFinished( CoreException error )
        {
            using( var scope = new GLogScope() )
            {
                // When there is no error, a null message is logged under "error".
                scope.Log( error == null ? null : error.Message, "error" );
                ForEachClient( "OnAttachedDevicesRefreshFinished", client =>
                {
                    GLog.Debug( "Sending \"OnAttachedDevicesRefreshFinished\" event to client {0}.", GetClientName( client ) );
                    // The same error object, possibly null, goes to every client.
                    client.OnAttachedDevicesRefreshFinished( error );
                } );
            }
        }

        internal void OnDevicesAttached( List<CoreDevice> knownDevicesJustAttached, List<CoreDevice> newDevicesJustAttached )
        {
            using( var scope = new GLogScope() )
            {
                string knownDevices = knownDevicesJustAttached.StringJoin( x => x.UnitId );
                scope.Log( "Known Devices just attached: {0}", knownDevices );
                // The DTOs are built once, before the loop, and every client gets the same lists.
                // A conversion failure throws before any client is notified.
                var knownDeviceDtos = knownDevicesJustAttached.Select( x => new CoreDeviceDto( x ) ).ToList();

                string newDevices = newDevicesJustAttached.StringJoin( x => x.UnitId );
                scope.Log( "New Devices just attached: {0}", newDevices );
                var newDeviceDtos = newDevicesJustAttached.Select( x => new CoreDeviceDto( x ) ).ToList();

                ForEachClient( "OnDevicesAttached", client =>
                {
                    GLog.Debug( "Sending \"OnDevicesAttached\" event to client {0}.", GetClientName( client ) );
                    client.OnDevicesAttached( knownDeviceDtos, newDeviceDtos );
                    // Each client gets both the original and the V2 callback. If the first throws,
                    // the V2 call is skipped and the client is dropped.
                    client.OnDevicesAttachedV2( knownDeviceDtos, newDeviceDtos );
                } );
            }
        }

        internal void OnUnsupportedDevicesAttached( List<CoreDevice> unsupportedDevicesJustAttached )
        {
            using( var scope = new GLogScope() )
            {
                string unsupportedDevices = unsupportedDevicesJustAttached.StringJoin( x => x.UnitId );
                scope.Log( "Unsupported devices just attached: {0}", unsupportedDevices );
                var unsupportedDeviceDtos = unsupportedDevicesJustAttached.Select( x => new CoreDeviceDto( x ) ).ToList();

                ForEachClient( "OnUnsupportedDevicesAttached", client =>
                {
                    GLog.Debug( "Sending \"OnUnsupportedDevicesAttached\" event to client {0}.", GetClientName( client ) );
                    client.OnUnsupportedDevicesAttached( unsupportedDeviceDtos );
                } );
            }
        }

        internal void OnAuthenticationFail( CoreException error )
        {
            using( var scope = new GLogScope() )
            {
                scope.Log( error == null ? null : error.Message, "error" );
                ForEachClient( "OnAuthenticationFail", client =>
                {
                    GLog.Debug( "Sending \"OnAuthenticationFail\" event to client {0}.", GetClientName( client ) );
                    client.OnAuthenticationFail( error );
                } );
            }
        }

        internal void OnDeviceUpdated( CoreDevice deviceJustUpdated, CoreDeviceDetailRetrievalStatus status )
        {
            // The single device and its status go into one-element lists, so each status sits at
            // the same index as its device.
            var devices = new List<CoreDevice> { deviceJustUpdated };

            OnDevicesUpdated( devices, new List<CoreDeviceDetailRetrievalStatus> { status } );
        }

        internal void OnDevicesUpdated( List<CoreDevice> devicesJustUpdated, List<CoreDeviceDetailRetrievalStatus> statuses )
        {
            using( var scope = new GLogScope() )
            {
                string devices = devicesJustUpdated.StringJoin( x => x.UnitId );
                scope.Log( "Devices just updated: {0}", devices );
                var deviceDtos = devicesJustUpdated.Select( x => new CoreDeviceDto( x ) ).ToList();

                ForEachClient( "OnDevicesUpdated", client =>
                {
                    GLog.Debug( "Sending \"OnDevicesUpdated\" event to client {0}.", GetClientName( client ) );
                    // The statuses are passed through as given, without conversion, and the same
                    // list goes to every client.
                    client.OnDevicesUpdated( deviceDtos, statuses );
                } );
            }
        }
    }
}
