namespace Dorleren.Cartography.MapUpdate.Client.Core.Messaging
{
    using System;
    using System.Collections.Generic;
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Message used to trigger showing a particular screen.
    /// </summary>
    public class ChangeScreenMessage
    {
        /// <summary>
        /// The token used by the Messenger
        /// </summary>
        private const string MessageToken = "ChangeScreenMessageToken";

        /// <summary>
        /// Gets the screen to be shown
        /// </summary>
        public ScreenType Screen { get; private set; }

        /// <summary>
        /// Null when the message was sent through Send(screen) without arguments. When given, the
        /// sender's dictionary reference is stored as is, so later changes to it are visible to the
        /// receiver.
        /// </summary>
        public Dictionary<string, object> Arguments { get; private set; }

        /// <summary>
        /// Helper method to register to this message
        /// </summary>
        /// <param name="recipient">The recipient object</param>
        /// <param name="action">The message handler</param>
        public static void Register(object recipient, Action<ChangeScreenMessage> action)
        {
            // Handlers only receive messages sent with the same private token. In practice that
            // means messages sent through Send on this class; a plain Messenger send of this type
            // without the token does not reach them.
            Messenger.Default.Register(recipient, MessageToken, action);
        }

        /// <summary>
        /// Helper method to send the message
        /// </summary>
        /// <param name="screen">The new screen to show</param>
        public static void Send(ScreenType screen)
        {
            // Arguments stays null on this path, so handlers must check it before reading.
            Messenger.Default.Send(new ChangeScreenMessage(screen), MessageToken);
        }

        /// <summary>
        /// Helper method to send the message
        /// </summary>
        /// <param name="screen">The new screen to show</param>
        /// <param name="arguments">Additional data to be made available to the new screen </param>
        public static void Send(ScreenType screen, Dictionary<string, object> arguments)
        {
            Messenger.Default.Send(new ChangeScreenMessage(screen, arguments), MessageToken);
        }

        /// <summary>
        /// Initializes a new instance of the ChangeScreenMessage class
        /// </summary>
        /// <param name="screen">The screen to change to</param>
        private ChangeScreenMessage(ScreenType screen)
        {
            Screen = screen;
        }

        /// <summary>
        /// Initializes a new instance of the ChangeScreenMessage class
        /// </summary>
        /// <param name="screen">The screen to change to</param>
        /// <param name="arg">Additional data to be made available to the new screen</param>
        private ChangeScreenMessage(ScreenType screen, Dictionary<string, object> arg)
        {
            Screen = screen;
            Arguments = arg;
        }
    }
}
