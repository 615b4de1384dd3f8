/*
 * Passes typed text messages between processes over a local named pipe. A sender calls the static
 * SendMessage, which connects, writes one frame made of a type byte followed by UTF-8 text, and
 * closes. A receiver builds an instance with a pipe name and callback, and then calls StartServer.
 * StartServer runs a polling loop on its own thread that accepts one client at a time, decodes
 * each frame and hands its type and text to the callback. CloseServer sets the flag that the loop
 * checks, so the loop ends on its next pass.
 */
using System;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.IO.Pipes;
using System.Security.AccessControl;

namespace Dorleren.Cartography.MapUpdate.Client.Core {
	/// <summary>
	/// Class to simplify IPC servers and clients by managing all the code required to do the work.
	/// </summary>
	public class DorlerenIpc {
		/// <summary>
		/// Enumeration of the message types that the server can send back to the client
		/// </summary>
		public enum IpcMessageType {
			/// <summary>
			/// Values count up from zero and travel as a single byte, so ClientReady is 0,
			/// DoInstall 2, End 3 and MsiSuccess 7; reordering the members changes what the other
			/// process decodes.
			/// </summary>
			ClientReady, //Client has just started and made a connection to the server.
			ComputerInstallInfo,
			DoInstall,
			// End all connections
			End,
			MsiProgress,
			MsiLocationChange,
			MsiError,
			MsiSuccess
		}

		/// <summary>
		/// Callback delegate for the server.  Note there will be a single instance on another thread that can poll
		/// for new clients and it will invoke this callback when it recieves information.
		/// </summary>
		/// <param name="messageType">The type of the message that was recieved.</param>
		/// <param name="receivedData">The message that was recieved.</param>
		public delegate void IpcServerCallback(IpcMessageType messageType, string receivedData);
		/// <summary>
		/// Constant for the name that will be used to identify the Named Pipe that will be created when starting
		/// the LMU Client Core, and the Named Pipe that we need to attach to in order to perform IPC with the LMU Client Core
		/// </summary>
		public const string LmuClientPipeName = "DorlerenLmu";
		public const string ElevatedComputerInstallPipeName = "GLCI";
		private string m_PipeName;
		private IpcServerCallback m_Callback;
		/// <summary>
		/// Set by CloseServer on the caller's thread and read once per pass by the server loop.
		/// </summary>
		private bool m_CloseServer;

		/// <summary>
		/// Rejects a null or whitespace pipe name and a null callback, so the server thread can use
		/// both without checks.
		/// </summary>
		public DorlerenIpc(string pipeName, IpcServerCallback callback) {
			if (string.IsNullOrWhiteSpace(pipeName)) { throw new ArgumentNullException("pipeName"); }
			if (callback == null) { throw new ArgumentNullException("callback"); }
			m_PipeName = pipeName;
			m_Callback = callback;
		}

		/// <summary>
		/// Every call starts another thread with its own pipe instance. The thread is a foreground
		/// thread, so it keeps the process alive until its loop exits.
		/// </summary>
		public void StartServer() {
			m_CloseServer = false;
			var serverThread = new Thread(ServerThread);
			serverThread.Start();
		}

		public void CloseServer() { m_CloseServer = true; }

		/// <summary>
		/// Static, so no server instance is needed. Connect has no timeout and blocks until a
		/// server with this name is listening.
		/// </summary>
		public static void SendMessage(string pipeName, IpcMessageType messageType, string message) {
			using (var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous)) {
				// Connect to the pipe or wait until the pipe is available.
				pipeClient.Connect();
				var messageBytes = Encoding.UTF8.GetBytes(message);
				// For DoInstall with the text "abc", the frame is four bytes: 2 followed by the
				// UTF-8 bytes of "abc".
				var compositeInfo = new byte[messageBytes.Length + 1];
				compositeInfo[0] = (byte)messageType;
				Array.Copy(messageBytes, 0, compositeInfo, 1, messageBytes.Length);
				pipeClient.Write(compositeInfo, 0, compositeInfo.Length);
				pipeClient.Close();
			}
		}

		private void ServerThread() {
			var pipeSecurity = new PipeSecurity();
			var currentUser = WindowsIdentity.GetCurrent().User;
			var pipeAccessRule = new PipeAccessRule(currentUser, PipeAccessRights.ReadWrite, AccessControlType.Allow);
			// The ACL allows read and write for the current user and full control for the owner of
			// the process token.
			var ownerRule = new PipeAccessRule(WindowsIdentity.GetCurrent().Owner, PipeAccessRights.FullControl, AccessControlType.Allow);
			// Grant the owner full control over the pipe, so that you can connect to it from the same account

			pipeSecurity.AddAccessRule(pipeAccessRule);
			pipeSecurity.AddAccessRule(ownerRule);
			//Our server is asynchronous so that we can continually update the user on the progress of the installation as we get msi progress updates!
			using (var pipeServer = new NamedPipeServerStream(m_PipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 1, 1, pipeSecurity)) {
				// Records whether a connection wait is pending, so BeginWaitForConnection is
				// called once per client rather than on every 10 ms pass.
				bool waiting = false;
				var message = new byte[65535]; //64kb should be more than enough!
				while (!m_CloseServer) {
					try {
						if (!waiting) {
							// Any exception from ending the wait is discarded here, because
							// nothing could catch it on the callback's thread.
							pipeServer.BeginWaitForConnection((result) => { try { pipeServer.EndWaitForConnection(result); } catch { } }, null);
							waiting = true;
						}
						if (pipeServer.IsConnected) {
							// Reads only once per connection, so each connection carries one frame
							// of at most 65535 bytes.
							var readData = pipeServer.Read(message, 0, 65535);  //Read upto 64 KB per message
							if (readData > 0) {
								var messageType = (IpcMessageType)message[0];
								var text = string.Empty;
								// A frame of exactly one byte carries only a type, and the
								// callback gets an empty string.
								if (readData > 1) { //if we haven't received just a single message type
									text = Encoding.UTF8.GetString(message, 1, readData - 1);  // grab the rest of the message after the first byte
									// Trims whitespace and then trailing NUL characters.
									if (!string.IsNullOrWhiteSpace(text)) { text = text.Trim().TrimEnd(new char[] { '\0' }); }
								}
								// The callback runs on the server thread, and the client is not
								// disconnected until it returns.
								m_Callback.Invoke(messageType, text);
							}
							pipeServer.Disconnect();
							// Clearing the flag makes the next pass start a new wait for the next
							// client.
							waiting = false;
						}
					}
					catch { ; }
					Thread.Sleep(10);
				}
			}
		}
	}
}
