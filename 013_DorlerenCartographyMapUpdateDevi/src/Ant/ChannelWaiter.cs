using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using ANT_Managed_Library;
using ANT_Managed_Library.ANTFS;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    internal class ChannelWaiter
    {
        const byte CommandPipeResponse = 0x02;
        const int MaxStackSize = 250;
        const int CancelResponseWaitTime = 8000;
        readonly ISet<ANTFS_HostChannel.Response> m_accepted;
        readonly bool m_isCommandPipe;
        readonly byte m_cmdID;
        readonly Stack<AntResponse> m_responseStack;
        readonly ANTFS_HostChannel m_hostChannel;

        public ChannelWaiter(ANTFS_HostChannel hostChannel, ISet<ANTFS_HostChannel.Response> acceptedResponses, byte cmdID = 0)
        {
            if (hostChannel == null) { throw new ArgumentNullException("hostChannel"); }
            if (acceptedResponses == null) { throw new ArgumentNullException("acceptedResponses"); }

            m_accepted = acceptedResponses;
            m_cmdID = cmdID;
            m_hostChannel = hostChannel;
            // A cmdID of 0 means no command pipe, so 0 cannot be waited on as a command ID.
            m_isCommandPipe = (cmdID != 0);

            m_responseStack = new Stack<AntResponse>();
            // Subscribed from construction until Wait returns, so responses that arrive before
            // Wait is called are buffered and can still be accepted.
            hostChannel.OnResponse += HandleResponse;
        }


        /// <summary>
        /// Block until we receive an accepted response, reaches a timeout (in ms), or the token is canceled.
        /// </summary>
        /// <param name="timeout">Time to wait.</param>
        /// <param name="cts">To cancel, use this. This function will then throw an OperationCanceledException.</param>
        /// <returns>The accepted response.</returns>
        /// <remarks>Returns an empty, unsucessful AntResponse if unsuccesful. Throws an exception if the cancel token is cancelled early.</remarks>
        public AntResponse Wait(uint timeout, CancellationTokenSource cts = null)
        {
            // Create a cancellation token on a timer with our desired timeout.
            CancellationTokenSource innerCts;
            if (cts == null)
            {
                innerCts = new CancellationTokenSource();
                // A timeout above int.MaxValue wraps to a negative int. uint.MaxValue becomes -1,
                // which means no timeout; other wrapped values make CancelAfter throw.
                innerCts.CancelAfter((int)timeout);
            }
            else
            {
                var timeoutCts = new CancellationTokenSource();
                timeoutCts.CancelAfter((int)timeout);
                // Cancels when either the caller cancels or the timeout elapses, whichever comes
                // first.
                innerCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, timeoutCts.Token);
            }

            // Wait for an accepted response.
            AntResponse response;
            if (TryGetResponse(innerCts, IsValid, out response))
            {
                m_hostChannel.OnResponse -= HandleResponse;
                GLog.Debug("Accepted ANTFS_HostChannel response: {0}", ANT_Managed_Library.ANTFS.Print.AsEnum(response.Code));

                return response;
            }

            // Since we failed on the timeout, lets cancel our request
            var cancelCts = new CancellationTokenSource();
            // Waits up to 8 s for COMMAND_CANCELED. Older unaccepted responses still on the stack
            // are popped and discarded along the way.
            cancelCts.CancelAfter(CancelResponseWaitTime);
            m_hostChannel.Cancel();
            if (!TryGetResponse(cancelCts, r => r.Code == ANTFS_HostChannel.Response.COMMAND_CANCELED, out response)) { GLog.Warning("Channel did not respond to a cancel command."); }

            m_hostChannel.OnResponse -= HandleResponse;

            // In the event we did not receive a response, lets see if we were canceled. If we were, throw an exception.
            if (cts != null) { cts.Token.ThrowIfCancellationRequested(); }

            // Otherwise, just return an empty response.
            GLog.Debug("ANTFS_HostChannel did not receive an accepted response.");
            // Code OK serves as the empty result here, so callers cannot tell it from an accepted
            // OK by the code alone.
            return new AntResponse { Code = ANTFS_HostChannel.Response.OK };
        }


        /// <summary>
        /// Waits for a valid reponse to either craete, return true, and populate the response variable, or to
        /// receive a cancellation token and return false.
        /// </summary>
        /// <param name="cts">A cancellation token to signal when to stop waiting for a response.</param>
        /// <param name="response">The value populated when a valid response is found.</param>
        /// <returns>True if a valid response is found. False if we reach the cancel token first.</returns>
        private bool TryGetResponse(CancellationTokenSource cts, Func<AntResponse, bool> validator, out AntResponse response)
        {
            while (!cts.IsCancellationRequested)
            {
                lock (m_responseStack)
                {
                    // The 100 ms limit makes cancellation get rechecked at least that often, even
                    // when no response arrives. Monitor.Wait releases the lock so HandleResponse
                    // can push.
                    if (!m_responseStack.Any()) { Monitor.Wait(m_responseStack, 100); }

                    while (m_responseStack.Any())
                    {
                        // Stack order means the newest response is checked first. Responses the
                        // validator rejects are dropped, not kept for a later call.
                        var adapterResponse = m_responseStack.Pop();
                        if (m_isCommandPipe && adapterResponse.TransferData != null) { GLog.Verbose("ANT Command Pipe: {0}", BitConverter.ToString(adapterResponse.TransferData)); }

                        if (validator(adapterResponse))
                        {
                            response = adapterResponse;
                            return true;
                        }
                    }
                }
            }

            response = new AntResponse { Code = ANTFS_HostChannel.Response.OK };
            return false;
        }


        /// <summary>
        /// Checks whether our response is in our accepted reponse list, and whether it's an application message with an
        /// acceptable command ID. Returns false if the response is not considered acceptable. True if it is.
        /// </summary>
        /// <param name="r">Response to check</param>
        /// <returns>true if response is acceptable.</returns>
        private bool IsValid(AntResponse r)
        {
            if (!m_accepted.Contains(r.Code)) { return false; }
            if (!m_isCommandPipe) { return true; }

            // A command pipe reply needs at least 5 bytes, byte 0 equal to 0x02, and byte 4 equal
            // to the command ID. For cmdID 0x0A, a reply of 02 .. .. .. 0A is accepted.
            return (r.TransferData != null && r.TransferData.Length >= 5 && r.TransferData[0] == CommandPipeResponse && r.TransferData[4] == m_cmdID);
        }


        /// <summary>
        /// Handles responses sent from the underlying ANT channel.
        /// </summary>
        /// <param name="response">ANT response code.</param>
        private void HandleResponse(ANTFS_HostChannel.Response response)
        {
            var responsePacket = new AntResponse
            {
                Code = response,
                TransferData = m_hostChannel.GetTransferData(),
                AuthData = m_hostChannel.GetAuthResponse()
            };

            lock (m_responseStack)
            {
                // Clears when a push would make 252 entries, so the stack never holds more than
                // 251. This keeps the stack bounded when no Wait is consuming it.
                if (m_responseStack.Count > MaxStackSize)
                {
                    GLog.Warning("Ant response stack size has exceeded maximum capacity. Most likely, nothing is consuming the contents of this response stack. Clearing stack.");
                    m_responseStack.Clear();
                }

                m_responseStack.Push(responsePacket);
                Monitor.PulseAll(m_responseStack);
            }
        }
    }
}
