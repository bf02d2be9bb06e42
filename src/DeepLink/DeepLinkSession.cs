/*
 * Connects the application to a peer over two pipe connections and exchanges single-line JSON
 * messages with it. ConnectIpc opens the local pipe and sends the device registration; the reply
 * of type GetString136 sets connected, and most later local sends are skipped until it is true. A
 * successful reply to SendControlRequest carries a pipe name that ConnectAuth uses to open the
 * remote pipe, which then carries video, action, data and error-code traffic. Every message is a
 * JSON object whose GetString135 key holds its type and whose GetString137 key holds a payload
 * object. OnLocalPipeMessage and OnRemotePipeMessage match the type and raise one of twenty
 * delegate events, which callers register through the matching Add/Remove pairs.
 */
namespace DeepLink {
    using System;
    using System.Threading;
    using Common.pipe;
    using Common.log;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Strings;

    /// <summary>
    /// Send and Request methods return without sending and without an error when their pipe is
    /// absent or closed. Callers learn of failures only through logs or through the reply events.
    /// </summary>
    internal class DeepLinkSession {
        /// <summary>
        /// Each field holds a multicast delegate, or null while no handler is registered. The
        /// fields change only through the Add/Remove pairs below. The raisers use ?.Invoke, which
        /// reads the field once, so a handler removed between that read and the call still runs one
        /// last time.
        /// </summary>
        private DeepLink_LocalIPCConnected localIpcConnected;
        private DeepLink_LocalIPCDisconnected localIpcDisconnected;
        private DeepLink_RemoteIPCConnected remoteIpcConnected;
        private DeepLink_RemoteIPCDisconnected remoteIpcDisconnected;
        private DeepLink_LocalAuthCompleted localAuthCompleted;
        private DeepLink_RemoteConnected remoteConnected;
        private DeepLink_RemoteControlledStarted remoteControlledStarted;
        private DeepLink_RemoteControlledStoped remoteControlledStopped;
        private DeepLink_RemoteControlledSetPrompt remoteControlledSetPrompt;
        private DeepLink_RemoteControlledGetPrompt remoteControlledGetPrompt;
        private DeepLink_SendData sendDataRequested;
        private DeepLink_ReceiveData dataReceived;
        private DeepLink_DeviceInfoChanged deviceInfoChanged;
        private DeepLink_ServerConnectionState serverConnectionState;
        private DeepLink_ServerConnectionStateChanged serverConnectionStateChanged;
        private DeepLink_VersionInfo versionInfoReceived;
        private DeepLink_LocalDeviceInfo localDeviceInfoReceived;
        private DeepLink_VideoStatus_EventHandler videoStatusHandler;
        private DeepLink_VideoInfo_EventHandler videoInfoHandler;
        private DeepLink_ActionInfo_EventHandler actionInfoHandler;

        /// <summary>
        /// Created by the first ConnectIpc, with its three handlers attached once, and reused by
        /// later ConnectIpc calls. DisconnectIpc sets it to null, so the next ConnectIpc builds a
        /// new pipe and attaches the handlers again.
        /// </summary>
        private PipeConnection localPipe;
        /// <summary>
        /// Replaced by each ConnectAuth. It is set to null by DisconnectIpc and by the session-stop
        /// reply.
        /// </summary>
        private PipeConnection remotePipe;
        /// <summary>
        /// Set true only in OnLocalPipeMessage, on a reply of type GetString136 with error code 0.
        /// OnLocalPipeConnected, OnLocalPipeDisconnected and DisconnectIpc set it false. Every
        /// local-pipe sender except SendDeviceInfo checks it; the remote-pipe senders SendErrorCode
        /// and SendDataToServer do not.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Holds the privateKey of the last SendControlRequest. SendSessionStop uses it by default,
        /// SendDataToServer sends it, and OnRemotePipeConnected reports it.
        /// </summary>
        private string sessionId = string.Empty;
        /// <summary>
        /// Filled from the payload of a successful control reply and passed to ConnectAuth. It is
        /// reported to the remote IPC connect and disconnect handlers.
        /// </summary>
        private string remotePipeName = string.Empty;
        /// <summary>
        /// Set when a message of type GetString177 arrives and set to null when GetString178
        /// arrives. SendDataToPeer sends it as the target session id.
        /// </summary>
        private string remoteSessionId = string.Empty;

        /// <summary>
        /// Adds a handler without locking. The loop takes a snapshot of the field, builds a new
        /// combined delegate from it, and CompareExchange stores that delegate only if the field
        /// still holds the snapshot. If another thread changed the field in between, the loop
        /// retries from the newer value, so no concurrent add or remove is lost. Combining with a
        /// null field yields just the handler, and adding one handler twice makes it run twice.
        /// OnLocalPipeConnected raises this event with no arguments.
        /// </summary>
        public void AddLocalIpcConnected(DeepLink_LocalIPCConnected handler) {
            DeepLink_LocalIPCConnected current = this.localIpcConnected;
            DeepLink_LocalIPCConnected previous;
            do {
                previous = current;
                DeepLink_LocalIPCConnected combined = (DeepLink_LocalIPCConnected)Delegate.Combine(previous, handler);
                // CompareExchange returns the value it found, and the loop ends when that value is
                // the snapshot itself. The casts to object in the condition force a reference
                // comparison; the delegate == operator compares invocation lists instead.
                current = Interlocked.CompareExchange(ref this.localIpcConnected, combined, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Runs the same retry loop with Delegate.Remove, which drops the last matching occurrence
        /// of the handler. Removing a handler that was never added leaves the list unchanged.
        /// Removing the only handler sets the field to null, so the raiser's ?.Invoke calls
        /// nothing.
        /// </summary>
        public void RemoveLocalIpcConnected(DeepLink_LocalIPCConnected handler) {
            DeepLink_LocalIPCConnected current = this.localIpcConnected;
            DeepLink_LocalIPCConnected previous;
            do {
                previous = current;
                DeepLink_LocalIPCConnected removed = (DeepLink_LocalIPCConnected)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.localIpcConnected, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// OnLocalPipeDisconnected raises this event after it has cleared connected, remotePipeName
        /// and sessionId.
        /// </summary>
        public void AddLocalIpcDisconnected(DeepLink_LocalIPCDisconnected handler) {
            DeepLink_LocalIPCDisconnected current = this.localIpcDisconnected;
            DeepLink_LocalIPCDisconnected previous;
            do {
                previous = current;
                DeepLink_LocalIPCDisconnected combined = (DeepLink_LocalIPCDisconnected)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.localIpcDisconnected, combined, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Removal takes effect only for dispatches that read the field after it. A disconnect
        /// already being raised may still call the removed handler once.
        /// </summary>
        public void RemoveLocalIpcDisconnected(DeepLink_LocalIPCDisconnected handler) {
            DeepLink_LocalIPCDisconnected current = this.localIpcDisconnected;
            DeepLink_LocalIPCDisconnected previous;
            do {
                previous = current;
                DeepLink_LocalIPCDisconnected removed = (DeepLink_LocalIPCDisconnected)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.localIpcDisconnected, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// OnRemotePipeConnected raises this event with remotePipeName and sessionId as they stand
        /// at that moment.
        /// </summary>
        public void AddRemoteIpcConnected(DeepLink_RemoteIPCConnected handler) {
            DeepLink_RemoteIPCConnected current = this.remoteIpcConnected;
            DeepLink_RemoteIPCConnected previous;
            do {
                previous = current;
                DeepLink_RemoteIPCConnected combined = (DeepLink_RemoteIPCConnected)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteIpcConnected, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveRemoteIpcConnected(DeepLink_RemoteIPCConnected handler) {
            DeepLink_RemoteIPCConnected current = this.remoteIpcConnected;
            DeepLink_RemoteIPCConnected previous;
            do {
                previous = current;
                DeepLink_RemoteIPCConnected removed = (DeepLink_RemoteIPCConnected)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteIpcConnected, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// OnRemotePipeDisconnected raises this event with the pipe name and session id before it
        /// clears them to empty strings.
        /// </summary>
        public void AddRemoteIpcDisconnected(DeepLink_RemoteIPCDisconnected handler) {
            DeepLink_RemoteIPCDisconnected current = this.remoteIpcDisconnected;
            DeepLink_RemoteIPCDisconnected previous;
            do {
                previous = current;
                DeepLink_RemoteIPCDisconnected combined = (DeepLink_RemoteIPCDisconnected)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteIpcDisconnected, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveRemoteIpcDisconnected(DeepLink_RemoteIPCDisconnected handler) {
            DeepLink_RemoteIPCDisconnected current = this.remoteIpcDisconnected;
            DeepLink_RemoteIPCDisconnected previous;
            do {
                previous = current;
                DeepLink_RemoteIPCDisconnected removed = (DeepLink_RemoteIPCDisconnected)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteIpcDisconnected, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// OnLocalPipeMessage raises this event on every reply of type GetString136 and passes the
        /// connected flag, not the result of that one reply.
        /// </summary>
        public void AddLocalAuthCompleted(DeepLink_LocalAuthCompleted handler) {
            DeepLink_LocalAuthCompleted current = this.localAuthCompleted;
            DeepLink_LocalAuthCompleted previous;
            do {
                previous = current;
                DeepLink_LocalAuthCompleted combined = (DeepLink_LocalAuthCompleted)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.localAuthCompleted, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveLocalAuthCompleted(DeepLink_LocalAuthCompleted handler) {
            DeepLink_LocalAuthCompleted current = this.localAuthCompleted;
            DeepLink_LocalAuthCompleted previous;
            do {
                previous = current;
                DeepLink_LocalAuthCompleted removed = (DeepLink_LocalAuthCompleted)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.localAuthCompleted, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised on a reply of type GetString144 with its error code and message. It is not raised
        /// when the reply succeeded but the following ConnectAuth failed.
        /// </summary>
        public void AddRemoteConnected(DeepLink_RemoteConnected handler) {
            DeepLink_RemoteConnected current = this.remoteConnected;
            DeepLink_RemoteConnected previous;
            do {
                previous = current;
                DeepLink_RemoteConnected combined = (DeepLink_RemoteConnected)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteConnected, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveRemoteConnected(DeepLink_RemoteConnected handler) {
            DeepLink_RemoteConnected current = this.remoteConnected;
            DeepLink_RemoteConnected previous;
            do {
                previous = current;
                DeepLink_RemoteConnected removed = (DeepLink_RemoteConnected)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteConnected, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised when a message of type GetString177 arrives, with the id read from the payload's
        /// GetString140 key. That id is stored as remoteSessionId before the handlers run.
        /// </summary>
        public void AddRemoteControlledStarted(DeepLink_RemoteControlledStarted handler) {
            DeepLink_RemoteControlledStarted current = this.remoteControlledStarted;
            DeepLink_RemoteControlledStarted previous;
            do {
                previous = current;
                DeepLink_RemoteControlledStarted combined = (DeepLink_RemoteControlledStarted)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledStarted, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveRemoteControlledStarted(DeepLink_RemoteControlledStarted handler) {
            DeepLink_RemoteControlledStarted current = this.remoteControlledStarted;
            DeepLink_RemoteControlledStarted previous;
            do {
                previous = current;
                DeepLink_RemoteControlledStarted removed = (DeepLink_RemoteControlledStarted)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledStarted, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised when a message of type GetString178 arrives, after remoteSessionId has been set
        /// to null. The handlers still receive the id from the payload.
        /// </summary>
        public void AddRemoteControlledStopped(DeepLink_RemoteControlledStoped handler) {
            DeepLink_RemoteControlledStoped current = this.remoteControlledStopped;
            DeepLink_RemoteControlledStoped previous;
            do {
                previous = current;
                DeepLink_RemoteControlledStoped combined = (DeepLink_RemoteControlledStoped)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledStopped, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveRemoteControlledStopped(DeepLink_RemoteControlledStoped handler) {
            DeepLink_RemoteControlledStoped current = this.remoteControlledStopped;
            DeepLink_RemoteControlledStoped previous;
            do {
                previous = current;
                DeepLink_RemoteControlledStoped removed = (DeepLink_RemoteControlledStoped)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledStopped, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised on the reply to SendRemoteControlled, of type GetString152, with its error code
        /// and message.
        /// </summary>
        public void AddRemoteControlledSetPrompt(DeepLink_RemoteControlledSetPrompt handler) {
            DeepLink_RemoteControlledSetPrompt current = this.remoteControlledSetPrompt;
            DeepLink_RemoteControlledSetPrompt previous;
            do {
                previous = current;
                DeepLink_RemoteControlledSetPrompt combined = (DeepLink_RemoteControlledSetPrompt)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledSetPrompt, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveRemoteControlledSetPrompt(DeepLink_RemoteControlledSetPrompt handler) {
            DeepLink_RemoteControlledSetPrompt current = this.remoteControlledSetPrompt;
            DeepLink_RemoteControlledSetPrompt previous;
            do {
                previous = current;
                DeepLink_RemoteControlledSetPrompt removed = (DeepLink_RemoteControlledSetPrompt)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledSetPrompt, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised on the reply to RequestPromptState only when the error code is 0 and a payload is
        /// present; any other reply raises nothing.
        /// </summary>
        public void AddRemoteControlledGetPrompt(DeepLink_RemoteControlledGetPrompt handler) {
            DeepLink_RemoteControlledGetPrompt current = this.remoteControlledGetPrompt;
            DeepLink_RemoteControlledGetPrompt previous;
            do {
                previous = current;
                DeepLink_RemoteControlledGetPrompt combined = (DeepLink_RemoteControlledGetPrompt)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledGetPrompt, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveRemoteControlledGetPrompt(DeepLink_RemoteControlledGetPrompt handler) {
            DeepLink_RemoteControlledGetPrompt current = this.remoteControlledGetPrompt;
            DeepLink_RemoteControlledGetPrompt previous;
            do {
                previous = current;
                DeepLink_RemoteControlledGetPrompt removed = (DeepLink_RemoteControlledGetPrompt)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.remoteControlledGetPrompt, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Both dispatchers raise this event on type GetString163. When the reply has no message
        /// key, the local pipe passes a null message and the remote pipe passes an empty string.
        /// </summary>
        public void AddSendDataRequested(DeepLink_SendData handler) {
            DeepLink_SendData current = this.sendDataRequested;
            DeepLink_SendData previous;
            do {
                previous = current;
                DeepLink_SendData combined = (DeepLink_SendData)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.sendDataRequested, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveSendDataRequested(DeepLink_SendData handler) {
            DeepLink_SendData current = this.sendDataRequested;
            DeepLink_SendData previous;
            do {
                previous = current;
                DeepLink_SendData removed = (DeepLink_SendData)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.sendDataRequested, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Both dispatchers raise this event on type GetString176, with the sender id read from the
        /// top-level GetString182 key and the four payload values copied into a SEND_DATA.
        /// </summary>
        public void AddDataReceived(DeepLink_ReceiveData handler) {
            DeepLink_ReceiveData current = this.dataReceived;
            DeepLink_ReceiveData previous;
            do {
                previous = current;
                DeepLink_ReceiveData combined = (DeepLink_ReceiveData)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.dataReceived, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveDataReceived(DeepLink_ReceiveData handler) {
            DeepLink_ReceiveData current = this.dataReceived;
            DeepLink_ReceiveData previous;
            do {
                previous = current;
                DeepLink_ReceiveData removed = (DeepLink_ReceiveData)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.dataReceived, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised when a message of type GetString179 arrives, with the name from payload key
        /// GetString56 and the id from payload key GetString141.
        /// </summary>
        public void AddDeviceInfoChanged(DeepLink_DeviceInfoChanged handler) {
            DeepLink_DeviceInfoChanged current = this.deviceInfoChanged;
            DeepLink_DeviceInfoChanged previous;
            do {
                previous = current;
                DeepLink_DeviceInfoChanged combined = (DeepLink_DeviceInfoChanged)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.deviceInfoChanged, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveDeviceInfoChanged(DeepLink_DeviceInfoChanged handler) {
            DeepLink_DeviceInfoChanged current = this.deviceInfoChanged;
            DeepLink_DeviceInfoChanged previous;
            do {
                previous = current;
                DeepLink_DeviceInfoChanged removed = (DeepLink_DeviceInfoChanged)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.deviceInfoChanged, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised on the reply to RequestServerState with its error code, its message and the
        /// integer under payload key GetString74.
        /// </summary>
        public void AddServerConnectionState(DeepLink_ServerConnectionState handler) {
            DeepLink_ServerConnectionState current = this.serverConnectionState;
            DeepLink_ServerConnectionState previous;
            do {
                previous = current;
                DeepLink_ServerConnectionState combined = (DeepLink_ServerConnectionState)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.serverConnectionState, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveServerConnectionState(DeepLink_ServerConnectionState handler) {
            DeepLink_ServerConnectionState current = this.serverConnectionState;
            DeepLink_ServerConnectionState previous;
            do {
                previous = current;
                DeepLink_ServerConnectionState removed = (DeepLink_ServerConnectionState)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.serverConnectionState, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised on messages of type GetString180, which carry the same payload integer but no
        /// error fields.
        /// </summary>
        public void AddServerConnectionStateChanged(DeepLink_ServerConnectionStateChanged handler) {
            DeepLink_ServerConnectionStateChanged current = this.serverConnectionStateChanged;
            DeepLink_ServerConnectionStateChanged previous;
            do {
                previous = current;
                DeepLink_ServerConnectionStateChanged combined = (DeepLink_ServerConnectionStateChanged)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.serverConnectionStateChanged, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveServerConnectionStateChanged(DeepLink_ServerConnectionStateChanged handler) {
            DeepLink_ServerConnectionStateChanged current = this.serverConnectionStateChanged;
            DeepLink_ServerConnectionStateChanged previous;
            do {
                previous = current;
                DeepLink_ServerConnectionStateChanged removed = (DeepLink_ServerConnectionStateChanged)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.serverConnectionStateChanged, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised on the reply to RequestVideoStatus, of type GetString167, with the string under
        /// payload key GetString68.
        /// </summary>
        public void AddVersionInfoReceived(DeepLink_VersionInfo handler) {
            DeepLink_VersionInfo current = this.versionInfoReceived;
            DeepLink_VersionInfo previous;
            do {
                previous = current;
                DeepLink_VersionInfo combined = (DeepLink_VersionInfo)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.versionInfoReceived, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveVersionInfoReceived(DeepLink_VersionInfo handler) {
            DeepLink_VersionInfo current = this.versionInfoReceived;
            DeepLink_VersionInfo previous;
            do {
                previous = current;
                DeepLink_VersionInfo removed = (DeepLink_VersionInfo)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.versionInfoReceived, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised on every reply to RequestLocalDeviceInfo. Name and id are empty strings unless
        /// the error code is 0 and a payload is present.
        /// </summary>
        public void AddLocalDeviceInfoReceived(DeepLink_LocalDeviceInfo handler) {
            DeepLink_LocalDeviceInfo current = this.localDeviceInfoReceived;
            DeepLink_LocalDeviceInfo previous;
            do {
                previous = current;
                DeepLink_LocalDeviceInfo combined = (DeepLink_LocalDeviceInfo)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.localDeviceInfoReceived, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveLocalDeviceInfoReceived(DeepLink_LocalDeviceInfo handler) {
            DeepLink_LocalDeviceInfo current = this.localDeviceInfoReceived;
            DeepLink_LocalDeviceInfo previous;
            do {
                previous = current;
                DeepLink_LocalDeviceInfo removed = (DeepLink_LocalDeviceInfo)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.localDeviceInfoReceived, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised by OnRemotePipeMessage on type GetString188 with the integer under payload key
        /// GetString54 and the string under GetString191.
        /// </summary>
        public void AddVideoStatusHandler(DeepLink_VideoStatus_EventHandler handler) {
            DeepLink_VideoStatus_EventHandler current = this.videoStatusHandler;
            DeepLink_VideoStatus_EventHandler previous;
            do {
                previous = current;
                DeepLink_VideoStatus_EventHandler combined = (DeepLink_VideoStatus_EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.videoStatusHandler, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveVideoStatusHandler(DeepLink_VideoStatus_EventHandler handler) {
            DeepLink_VideoStatus_EventHandler current = this.videoStatusHandler;
            DeepLink_VideoStatus_EventHandler previous;
            do {
                previous = current;
                DeepLink_VideoStatus_EventHandler removed = (DeepLink_VideoStatus_EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.videoStatusHandler, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised by OnRemotePipeMessage on type GetString189 with a VIDEO_INFO filled through
        /// ReadDoubleOrDefault.
        /// </summary>
        public void AddVideoInfoHandler(DeepLink_VideoInfo_EventHandler handler) {
            DeepLink_VideoInfo_EventHandler current = this.videoInfoHandler;
            DeepLink_VideoInfo_EventHandler previous;
            do {
                previous = current;
                DeepLink_VideoInfo_EventHandler combined = (DeepLink_VideoInfo_EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.videoInfoHandler, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveVideoInfoHandler(DeepLink_VideoInfo_EventHandler handler) {
            DeepLink_VideoInfo_EventHandler current = this.videoInfoHandler;
            DeepLink_VideoInfo_EventHandler previous;
            do {
                previous = current;
                DeepLink_VideoInfo_EventHandler removed = (DeepLink_VideoInfo_EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.videoInfoHandler, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Raised by OnRemotePipeMessage on type GetString190 with two payload integers and the
        /// payload's own message text.
        /// </summary>
        public void AddActionInfoHandler(DeepLink_ActionInfo_EventHandler handler) {
            DeepLink_ActionInfo_EventHandler current = this.actionInfoHandler;
            DeepLink_ActionInfo_EventHandler previous;
            do {
                previous = current;
                DeepLink_ActionInfo_EventHandler combined = (DeepLink_ActionInfo_EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.actionInfoHandler, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveActionInfoHandler(DeepLink_ActionInfo_EventHandler handler) {
            DeepLink_ActionInfo_EventHandler current = this.actionInfoHandler;
            DeepLink_ActionInfo_EventHandler previous;
            do {
                previous = current;
                DeepLink_ActionInfo_EventHandler removed = (DeepLink_ActionInfo_EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.actionInfoHandler, removed, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Reads the flag without sending anything, so it reflects only the last registration reply
        /// and the last connect or disconnect seen on the local pipe.
        /// </summary>
        public bool IsConnected() {
            return this.connected;
        }

        /// <summary>
        /// Starts as an empty string and becomes the privateKey of the last SendControlRequest. It
        /// is null after a local pipe connect or disconnect, and empty after a remote pipe
        /// disconnect.
        /// </summary>
        public string SessionId() {
            return this.sessionId;
        }

        /// <summary>
        /// Starts as an empty string, takes the id from a GetString177 message, and is null after a
        /// GetString178 message.
        /// </summary>
        public string RemoteSessionId() {
            return this.remoteSessionId;
        }

        /// <summary>
        /// A true result means only that the pipe opened and the registration message was written.
        /// The connected flag becomes true later, when OnLocalPipeMessage handles the GetString136
        /// reply.
        /// </summary>
        public bool ConnectIpc(string pipeName, string deviceName, string deviceId) {
            // The handlers are attached only when the pipe is created, so calling ConnectIpc again
            // on an existing pipe does not register them twice.
            if (this.localPipe == null) {
                this.localPipe = new PipeConnection();
                this.localPipe.AddConnected(new PIPE_Connection_EventHandler(this.OnLocalPipeConnected));
                this.localPipe.AddDisconnected(new PIPE_Connection_EventHandler(this.OnLocalPipeDisconnected));
                this.localPipe.AddReceived(new PIPE_Message_EventHandler(this.OnLocalPipeMessage));
            }
            // Connect receives the pipe name and the value 3000. On failure the pipe object is
            // kept, so a retry reuses it with its handlers.
            if (!this.localPipe.Connect(pipeName, 3000)) {
                Log.WARN(ResourceKeyTable.GetString127());
                return false;
            }
            // Null or empty device values, or a pipe that is not connected, make this false even
            // though the pipe itself opened.
            if (!this.SendDeviceInfo(deviceName, deviceId)) {
                Log.WARN(ResourceKeyTable.GetString128());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the remote pipe before the local pipe. Both references are set to null whether or
        /// not the pipes were open, and connected is set false directly rather than waiting for a
        /// disconnect event.
        /// </summary>
        public void DisconnectIpc() {
            if ((this.remotePipe != null) && (this.remotePipe.IsConnected())) {
                this.remotePipe.Close();
            }
            this.remotePipe = null;
            if ((this.localPipe != null) && (this.localPipe.IsConnected())) {
                this.localPipe.Close();
            }
            this.connected = false;
            this.localPipe = null;
        }

        /// <summary>
        /// Called by OnLocalPipeMessage with the pipe name from a successful control reply; it is
        /// also public. Any open remote pipe is closed first and a new PipeConnection replaces it,
        /// with fresh handlers each time.
        /// </summary>
        public bool ConnectAuth(string pipeName) {
            if (string.IsNullOrEmpty(pipeName)) {
                Log.WARN(ResourceKeyTable.GetString129());
                return false;
            } else {
                if ((this.remotePipe != null) && (this.remotePipe.IsConnected())) {
                    this.remotePipe.Close();
                }
                this.remotePipe = new PipeConnection();
                this.remotePipe.AddConnected(new PIPE_Connection_EventHandler(this.OnRemotePipeConnected));
                this.remotePipe.AddDisconnected(new PIPE_Connection_EventHandler(this.OnRemotePipeDisconnected));
                this.remotePipe.AddReceived(new PIPE_Message_EventHandler(this.OnRemotePipeMessage));
                // Connect receives the name and the same value 3000 used by ConnectIpc.
                if (this.remotePipe.Connect(pipeName, 3000)) {
                    return true;
                }
                // After a failed connect the closed pipe stays in remotePipe. The remote senders
                // check IsConnected, so they skip it until a later ConnectAuth replaces it.
                Log.ERROR(ResourceKeyTable.GetString130());
                this.remotePipe.Close();
                return false;
            }
        }

        /// <summary>
        /// Requires both values to be nonempty and localPipe.IsConnected() to be true. The reply to
        /// this message is what sets connected.
        /// </summary>
        private bool SendDeviceInfo(string deviceName, string deviceId) {
            // Checks the arguments before the pipe state, so empty values log a warning even when
            // no pipe exists.
            if (string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(deviceId)) {
                Log.WARN(ResourceKeyTable.GetString131());
                return false;
            }
            if ((this.localPipe == null) || (!this.localPipe.IsConnected())) {
                Log.ERROR(ResourceKeyTable.GetString132());
                return false;
            }
            // The payload carries the name under GetString133 and the id under GetString134. It is
            // wrapped with type GetString136 under GetString135 and the payload under
            // GetString137.
            var payload = new JObject();
            payload.Add(ResourceKeyTable.GetString133(), deviceName);
            payload.Add(ResourceKeyTable.GetString134(), deviceId);
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString136());
            obj.Add(ResourceKeyTable.GetString137(), payload);
            // Formatting.None writes the JSON on one line with no indentation.
            var str = obj.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(ResourceKeyTable.GetString138());
            return true;
        }

        /// <summary>
        /// Only the empty-argument case logs. When the local pipe is not ready or connected is
        /// false, the method returns silently and sessionId keeps its old value.
        /// </summary>
        public void SendControlRequest(string privateKey, string remoteId, bool useRelay = false, bool useTcp = false) {
            if (string.IsNullOrEmpty(privateKey) || string.IsNullOrEmpty(remoteId)) {
                Log.ERROR(ResourceKeyTable.GetString139());
            } else {
                if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
                var obj = new JObject();
                // The payload keys are GetString140 for the key, GetString141 for the remote id,
                // and GetString142 and GetString143 for the two flags, sent as JSON booleans.
                obj.Add(ResourceKeyTable.GetString140(), privateKey);
                obj.Add(ResourceKeyTable.GetString141(), remoteId);
                obj.Add(ResourceKeyTable.GetString142(), useRelay);
                obj.Add(ResourceKeyTable.GetString143(), useTcp);
                var jo = new JObject();
                jo.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString144());
                jo.Add(ResourceKeyTable.GetString137(), obj);
                var str = jo.ToString(Formatting.None);
                this.localPipe.Send(str);
                // sessionId is recorded only after the send. SendSessionStop, SendDataToServer and
                // the remote pipe events later use it.
                this.sessionId = privateKey;
                Log.VERBOSE(string.Format(ResourceKeyTable.GetString145(), str));
            }
        }

        /// <summary>
        /// A nonempty key overrides sessionId. For example, with sessionId "a" and key null it
        /// stops "a", and with key "b" it stops "b". If both are empty nothing is sent.
        /// </summary>
        public void SendSessionStop(string key = null) {
            string privateKey = this.sessionId;
            if (!string.IsNullOrEmpty(key)) { privateKey = key; }
            if (string.IsNullOrEmpty(privateKey)) { return; }
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            // sessionId is not cleared here. The reply of type GetString146 only closes the remote
            // pipe, so SessionId() keeps the stopped key until a pipe event resets it.
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString140(), privateKey);
            var jo = new JObject();
            jo.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString146());
            jo.Add(ResourceKeyTable.GetString137(), obj);
            var str = jo.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString147(), str));
        }

        /// <summary>
        /// Sends the key under GetString140 with type GetString148. OnLocalPipeMessage has no
        /// branch for that type, so any reply with it is only logged by the final else.
        /// </summary>
        public void SendRemoteStatus(string key) {
            if (string.IsNullOrEmpty(key)) { return; }
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            var jo = new JObject();
            jo.Add(ResourceKeyTable.GetString140(), key);
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString148());
            obj.Add(ResourceKeyTable.GetString137(), jo);
            var str = obj.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString149(), str));
        }

        /// <summary>
        /// Writes GetString151 for accept and GetString150 otherwise under key GetString36. The
        /// prompt-state reply is compared with the same GetString151 token to decide whether
        /// control is accepted.
        /// </summary>
        public void SendRemoteControlled(bool accept) {
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            var jo = new JObject();
            jo.Add(ResourceKeyTable.GetString36(), accept ? ResourceKeyTable.GetString151() : ResourceKeyTable.GetString150());
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString152());
            obj.Add(ResourceKeyTable.GetString137(), jo);
            var str = obj.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString153(), str));
        }

        /// <summary>
        /// Sends an empty payload object; the GetString137 key is present but has no fields. The
        /// reply comes back with type GetString154.
        /// </summary>
        public void RequestPromptState() {
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            var jo = new JObject();
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString154());
            obj.Add(ResourceKeyTable.GetString137(), jo);
            var str = obj.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString155(), str));
        }

        /// <summary>
        /// Only codes 257 through 261 inclusive are sent. For example, 256 and 262 return at once,
        /// while 257 and 261 go out when value is nonempty.
        /// </summary>
        public void SendErrorCode(int code, string value) {
            if (code < 257 || code > 261 || string.IsNullOrEmpty(value)) { return; }
            // Uses the remote pipe and ignores connected. A reply of type GetString157 is only
            // logged by OnRemotePipeMessage.
            if ((this.remotePipe == null) || (!this.remotePipe.IsConnected())) { return; }
            var jo = new JObject();
            jo.Add(ResourceKeyTable.GetString156(), code);
            jo.Add(ResourceKeyTable.GetString36(), value);
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString157());
            obj.Add(ResourceKeyTable.GetString137(), jo);
            var str = obj.ToString(Formatting.None);
            this.remotePipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString158(), str));
        }

        /// <summary>
        /// Goes over the remote pipe and addresses the message with this side's own SessionId().
        /// The connected flag is not checked.
        /// </summary>
        public void SendDataToServer(ref SEND_DATA data) {
            if ((this.remotePipe == null) || (!this.remotePipe.IsConnected())) { return; }
            var obj = new JObject();
            // The four SEND_DATA values go under GetString159 through GetString162. These are the
            // same keys the GetString176 branches read when data arrives.
            obj.Add(ResourceKeyTable.GetString159(), data._int_value);
            obj.Add(ResourceKeyTable.GetString160(), data._double_value);
            obj.Add(ResourceKeyTable.GetString161(), data._bool_value);
            obj.Add(ResourceKeyTable.GetString162(), data._string_value);
            var message = new JObject();
            message.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString163());
            message.Add(ResourceKeyTable.GetString164(), this.SessionId());
            message.Add(ResourceKeyTable.GetString137(), obj);
            var str = message.ToString(Formatting.None);
            this.remotePipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString165(), str));
        }

        /// <summary>
        /// Goes over the local pipe with the same message type GetString163, but addresses it with
        /// RemoteSessionId(), so the target is the peer recorded from a GetString177 message.
        /// </summary>
        public void SendDataToPeer(ref SEND_DATA data) {
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString159(), data._int_value);
            obj.Add(ResourceKeyTable.GetString160(), data._double_value);
            obj.Add(ResourceKeyTable.GetString161(), data._bool_value);
            obj.Add(ResourceKeyTable.GetString162(), data._string_value);
            var message = new JObject();
            message.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString163());
            message.Add(ResourceKeyTable.GetString164(), this.RemoteSessionId());
            message.Add(ResourceKeyTable.GetString137(), obj);
            var str = message.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString166(), str));
        }

        /// <summary>
        /// Sends type GetString167 with an empty payload. The reply of that type raises
        /// versionInfoReceived with the string under payload key GetString68.
        /// </summary>
        public void RequestVideoStatus() {
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            var jo = new JObject();
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString167());
            obj.Add(ResourceKeyTable.GetString137(), jo);
            var str = obj.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString168(), str));
        }

        /// <summary>
        /// Sends type GetString169. Its reply raises serverConnectionState, while later state
        /// changes arrive separately as type GetString180.
        /// </summary>
        public void RequestServerState() {
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            var jo = new JObject();
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString169());
            obj.Add(ResourceKeyTable.GetString137(), jo);
            var str = obj.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString170(), str));
        }

        /// <summary>
        /// Sends type GetString171. Its reply always raises localDeviceInfoReceived, with empty
        /// strings when it carries an error.
        /// </summary>
        public void RequestLocalDeviceInfo() {
            if ((this.localPipe == null) || !this.localPipe.IsConnected() || !this.connected) { return; }
            var jo = new JObject();
            var obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), ResourceKeyTable.GetString171());
            obj.Add(ResourceKeyTable.GetString137(), jo);
            var str = obj.ToString(Formatting.None);
            this.localPipe.Send(str);
            Log.VERBOSE(string.Format(ResourceKeyTable.GetString172(), str));
        }

        /// <summary>
        /// A new local connection starts unregistered. connected stays false until the GetString136
        /// reply, and the previous session values are dropped as null.
        /// </summary>
        private void OnLocalPipeConnected() {
            this.connected = false;
            this.remotePipeName = null;
            this.sessionId = null;
            this.localIpcConnected?.Invoke();
        }

        /// <summary>
        /// The remote pipe is left as it is here; only DisconnectIpc or a session-stop reply closes
        /// it.
        /// </summary>
        private void OnLocalPipeDisconnected() {
            this.connected = false;
            this.remotePipeName = null;
            this.sessionId = null;
            this.localIpcDisconnected?.Invoke();
        }

        /// <summary>
        /// Runs for each message on the local pipe. Only JsonReaderException, which JObject.Parse
        /// raises for text that is not valid JSON, is caught. A missing key makes the JObject
        /// indexer return null, and the ToString or ToObject call on that null then throws out of
        /// this method.
        /// </summary>
        private void OnLocalPipeMessage(string message) {
            try {
                var obj = JObject.Parse(message);
                if (!obj.ContainsKey(ResourceKeyTable.GetString135())) {
                    Log.ERROR(ResourceKeyTable.GetString173());
                    return;
                }
                // A missing error key leaves the code at -1, so every branch that tests errorCode
                // == 0 treats such a reply as failed.
                int errorCode = -1;
                if (obj.ContainsKey(ResourceKeyTable.GetString174())) {
                    errorCode = obj[ResourceKeyTable.GetString174()].ToObject<int>();
                }
                string errorMessage = null;
                if (obj.ContainsKey(ResourceKeyTable.GetString175())) {
                    errorMessage = obj[ResourceKeyTable.GetString175()].ToString();
                }
                string msgType = obj[ResourceKeyTable.GetString135()].ToString();

                // For example, a reply with code 0 sets connected and reports true. A reply with
                // code 5 or no code leaves connected unchanged and reports whatever value it
                // already had.
                if (msgType == ResourceKeyTable.GetString136()) {
                    if (errorCode == 0) {
                        this.connected = true;
                    }
                    this.localAuthCompleted?.Invoke(this.connected);
                } else if (msgType == ResourceKeyTable.GetString144()) {
                    // On success the pipe name from payload key GetString181 opens the remote pipe
                    // before the handlers run. If ConnectAuth fails, the method returns and
                    // remoteConnected is not raised. A nonzero code skips ConnectAuth and reports
                    // the error.
                    if (errorCode == 0 && obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        this.remotePipeName = data[ResourceKeyTable.GetString181()].ToString();
                        if (!this.ConnectAuth(this.remotePipeName)) { return; }
                    }
                    this.remoteConnected?.Invoke(errorCode, errorMessage);
                } else if (msgType == ResourceKeyTable.GetString146()) {
                    // The session-stop reply drops the remote pipe built by ConnectAuth when
                    // remotePipe.IsConnected() is true. The field stays null until the next
                    // successful control reply.
                    if ((this.remotePipe != null) && this.remotePipe.IsConnected()) {
                        this.remotePipe.Close();
                        this.remotePipe = null;
                    }
                } else if (msgType == ResourceKeyTable.GetString177()) {
                    // Reads payload key GetString140 without a ContainsKey check, so the payload
                    // must be present.
                    string remoteId = obj[ResourceKeyTable.GetString137()].ToObject<JObject>()[ResourceKeyTable.GetString140()].ToString();
                    this.remoteSessionId = remoteId;
                    this.remoteControlledStarted?.Invoke(remoteId);
                } else if (msgType == ResourceKeyTable.GetString178()) {
                    string remoteId = obj[ResourceKeyTable.GetString137()].ToObject<JObject>()[ResourceKeyTable.GetString140()].ToString();
                    this.remoteSessionId = null;
                    this.remoteControlledStopped?.Invoke(remoteId);
                } else if (msgType == ResourceKeyTable.GetString152()) {
                    this.remoteControlledSetPrompt?.Invoke(errorCode, errorMessage);
                } else if (msgType == ResourceKeyTable.GetString154()) {
                    if (errorCode == 0 && obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        // The value is lowercased before the comparison. For example, if the peer
                        // sends GetString151 in upper case it still counts as accepted.
                        bool accepted = data[ResourceKeyTable.GetString36()].ToString().ToLower() == ResourceKeyTable.GetString151();
                        this.remoteControlledGetPrompt?.Invoke(errorCode, accepted, errorMessage);
                    }
                } else if (msgType == ResourceKeyTable.GetString163()) {
                    this.sendDataRequested?.Invoke(errorCode, errorMessage);
                } else if (msgType == ResourceKeyTable.GetString176()) {
                    // The sender id comes from the top-level GetString182 key and is read before
                    // the payload check, so it must be present even when no payload follows.
                    string deviceId = obj[ResourceKeyTable.GetString182()].ToString();
                    if (obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        SEND_DATA sData;
                        // Each of the four payload keys must be present; the keys match those
                        // written by SendDataToServer and SendDataToPeer.
                        sData._int_value = data[ResourceKeyTable.GetString159()].ToObject<int>();
                        sData._bool_value = data[ResourceKeyTable.GetString161()].ToObject<bool>();
                        sData._double_value = data[ResourceKeyTable.GetString160()].ToObject<double>();
                        sData._string_value = data[ResourceKeyTable.GetString162()].ToString();
                        this.dataReceived?.Invoke(deviceId, ref sData);
                    }
                } else if (msgType == ResourceKeyTable.GetString179()) {
                    if (!obj.ContainsKey(ResourceKeyTable.GetString137())) { return; }
                    JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                    // Key GetString141 is also the key SendControlRequest uses for the remote id.
                    string deviceName = data[ResourceKeyTable.GetString56()].ToString();
                    string deviceId = data[ResourceKeyTable.GetString141()].ToString();
                    this.deviceInfoChanged?.Invoke(deviceName, deviceId);
                } else if (msgType == ResourceKeyTable.GetString169()) {
                    if (!obj.ContainsKey(ResourceKeyTable.GetString137())) { return; }
                    // The payload integer under GetString74 is passed through without range
                    // checks.
                    int state = obj[ResourceKeyTable.GetString137()].ToObject<JObject>()[ResourceKeyTable.GetString74()].ToObject<int>();
                    this.serverConnectionState?.Invoke(errorCode, errorMessage, state);
                } else if (msgType == ResourceKeyTable.GetString180()) {
                    if (!obj.ContainsKey(ResourceKeyTable.GetString137())) { return; }
                    int state = obj[ResourceKeyTable.GetString137()].ToObject<JObject>()[ResourceKeyTable.GetString74()].ToObject<int>();
                    this.serverConnectionStateChanged?.Invoke(state);
                } else if (msgType == ResourceKeyTable.GetString167()) {
                    if (!obj.ContainsKey(ResourceKeyTable.GetString137())) { return; }
                    string version = obj[ResourceKeyTable.GetString137()].ToObject<JObject>()[ResourceKeyTable.GetString68()].ToString();
                    this.versionInfoReceived?.Invoke(version);
                } else if (msgType == ResourceKeyTable.GetString171()) {
                    string deviceName = string.Empty;
                    string deviceId = string.Empty;
                    // Name and id stay empty strings unless the error code is 0 and a payload is
                    // present, so handlers always receive non-null strings.
                    if (errorCode == 0 && obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        deviceName = data[ResourceKeyTable.GetString56()].ToString();
                        deviceId = data[ResourceKeyTable.GetString141()].ToString();
                    }
                    this.localDeviceInfoReceived?.Invoke(errorCode, deviceName, deviceId);
                } else {
                    // Messages of unknown type are logged in full and no event is raised.
                    Log.VERBOSE(string.Format(ResourceKeyTable.GetString183(), message));
                }
            } catch (JsonReaderException exception) {
                Log.ERROR(ResourceKeyTable.GetString184() + exception.ToString());
            }
        }

        /// <summary>
        /// Reports remotePipeName, set by the control reply just before ConnectAuth, and sessionId,
        /// set by SendControlRequest.
        /// </summary>
        private void OnRemotePipeConnected() {
            Log.DEBUG(ResourceKeyTable.GetString185());
            this.remoteIpcConnected?.Invoke(this.remotePipeName, this.sessionId);
        }

        private void OnRemotePipeDisconnected() {
            Log.DEBUG(ResourceKeyTable.GetString186());
            // The handlers are invoked before the fields are cleared so that they receive the
            // names of the pipe that closed. After this, both fields are empty strings, not null.
            this.remoteIpcDisconnected?.Invoke(this.remotePipeName, this.sessionId);
            this.remotePipeName = string.Empty;
            this.sessionId = string.Empty;
        }

        /// <summary>
        /// Returns -1 when the key is absent, so a missing statistic reads as -1 rather than 0. For
        /// example, a payload without the GetString196 key gives _encode_bitrate = -1, while a
        /// present value 0 stays 0.
        /// </summary>
        private static double ReadDoubleOrDefault(JObject data, string key) {
            if (data.ContainsKey(key)) {
                return data[key].ToObject<double>();
            }
            return -1d;
        }

        /// <summary>
        /// Received Data from Pipe
        /// </summary>
        /// <param name="message"></param>
        private void OnRemotePipeMessage(string message) {
            // Runs for each message on the remote pipe and uses the same parse and exception
            // handling as OnLocalPipeMessage. The error fields are read before the type check, and
            // the message defaults to an empty string rather than null.
            try {
                var obj = JObject.Parse(message);
                int errorCode = -1;
                if (obj.ContainsKey(ResourceKeyTable.GetString174())) {
                    errorCode = obj[ResourceKeyTable.GetString174()].ToObject<int>();
                }
                string errorMessage = string.Empty;
                if (obj.ContainsKey(ResourceKeyTable.GetString175())) {
                    errorMessage = obj[ResourceKeyTable.GetString175()].ToString();
                }
                if (!obj.ContainsKey(ResourceKeyTable.GetString135())) {
                    Log.ERROR(ResourceKeyTable.GetString187());
                    return;
                }
                string msgType = obj[ResourceKeyTable.GetString135()].ToString();

                if (msgType == ResourceKeyTable.GetString188()) {
                    if (obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        // The payload must have both GetString54 and GetString191 keys.
                        JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        int status = data[ResourceKeyTable.GetString54()].ToObject<int>();
                        string path = data[ResourceKeyTable.GetString191()].ToString();
                        this.videoStatusHandler?.Invoke(status, path);
                    }
                } else if (msgType == ResourceKeyTable.GetString189()) {
                    if (obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        JObject info = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        Log.DEBUG(obj.ToString());
                        // Fields not assigned below keep their default zero values. Each assigned
                        // double falls back to -1 when its key is absent.
                        VIDEO_INFO videoInfo = default(VIDEO_INFO);
                        videoInfo._encode_fps = ReadDoubleOrDefault(info, ResourceKeyTable.GetString192());
                        videoInfo._capture_fps = ReadDoubleOrDefault(info, ResourceKeyTable.GetString193());
                        videoInfo._receive_fps = ReadDoubleOrDefault(info, ResourceKeyTable.GetString194());
                        videoInfo._present_fps = ReadDoubleOrDefault(info, ResourceKeyTable.GetString195());
                        videoInfo._encode_bitrate = ReadDoubleOrDefault(info, ResourceKeyTable.GetString196());
                        videoInfo._est_bw = ReadDoubleOrDefault(info, ResourceKeyTable.GetString197());
                        videoInfo._lost_rate = ReadDoubleOrDefault(info, ResourceKeyTable.GetString198());
                        videoInfo._rtt = ReadDoubleOrDefault(info, ResourceKeyTable.GetString199());
                        videoInfo._codec = ReadDoubleOrDefault(info, ResourceKeyTable.GetString200());
                        videoInfo._width = ReadDoubleOrDefault(info, ResourceKeyTable.GetString201());
                        videoInfo._height = ReadDoubleOrDefault(info, ResourceKeyTable.GetString202());
                        videoInfo._is_lan = ReadDoubleOrDefault(info, ResourceKeyTable.GetString203());
                        videoInfo._is_relay = ReadDoubleOrDefault(info, ResourceKeyTable.GetString204());
                        videoInfo._fir_count = ReadDoubleOrDefault(info, ResourceKeyTable.GetString205());
                        videoInfo._pli_count = ReadDoubleOrDefault(info, ResourceKeyTable.GetString206());
                        videoInfo._nack_count = ReadDoubleOrDefault(info, ResourceKeyTable.GetString207());
                        videoInfo._packets_lost = ReadDoubleOrDefault(info, ResourceKeyTable.GetString208());
                        videoInfo._packets_sent = ReadDoubleOrDefault(info, ResourceKeyTable.GetString209());
                        // Unlike the fields above, the timestamp is read without
                        // ReadDoubleOrDefault, so its key must be present.
                        videoInfo._time_stamp = info[ResourceKeyTable.GetString210()].ToObject<double>();
                        this.videoInfoHandler?.Invoke(videoInfo);
                    }
                } else if (msgType == ResourceKeyTable.GetString157()) {
                    // Messages of the type SendErrorCode sends are only logged, with no event.
                    Log.VERBOSE(ResourceKeyTable.GetString211() + obj.ToString(Formatting.None));
                } else if (msgType == ResourceKeyTable.GetString163()) {
                    this.sendDataRequested?.Invoke(errorCode, errorMessage);
                } else if (msgType == ResourceKeyTable.GetString176()) {
                    // Mirrors the GetString176 branch of OnLocalPipeMessage. Both pipes deliver
                    // incoming data to the same dataReceived handlers.
                    string deviceId = obj[ResourceKeyTable.GetString182()].ToString();
                    if (obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        SEND_DATA sData;
                        sData._int_value = data[ResourceKeyTable.GetString159()].ToObject<int>();
                        sData._bool_value = data[ResourceKeyTable.GetString161()].ToObject<bool>();
                        sData._double_value = data[ResourceKeyTable.GetString160()].ToObject<double>();
                        sData._string_value = data[ResourceKeyTable.GetString162()].ToString();
                        this.dataReceived?.Invoke(deviceId, ref sData);
                    }
                } else if (msgType == ResourceKeyTable.GetString190()) {
                    if (obj.ContainsKey(ResourceKeyTable.GetString137())) {
                        JObject data = obj[ResourceKeyTable.GetString137()].ToObject<JObject>();
                        int actionValue = data[ResourceKeyTable.GetString212()].ToObject<int>();
                        int actionType = data[ResourceKeyTable.GetString213()].ToObject<int>();
                        // The payload's own GetString175 text replaces any top-level message, and
                        // it must be present in the payload.
                        errorMessage = data[ResourceKeyTable.GetString175()].ToString();
                        this.actionInfoHandler?.Invoke(actionValue, actionType, errorMessage);
                    }
                } else {
                    // Unknown types are logged as compact JSON and no event is raised.
                    Log.VERBOSE(string.Format(ResourceKeyTable.GetString214(), obj.ToString(Formatting.None)));
                }
            } catch (JsonReaderException exception) {
                Log.ERROR(ResourceKeyTable.GetString215() + exception.ToString());
            }
        }
    }
}
