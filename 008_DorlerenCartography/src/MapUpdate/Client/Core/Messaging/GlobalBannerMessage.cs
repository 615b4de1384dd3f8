/*
 * Carries a banner text, its message type and an optional link through the MvvmLight default
 * Messenger. Senders call Send, which builds the message through the private constructor, and
 * recipients subscribe with Register and stop with Unregister.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.Messaging
{
    using System;
    using GalaSoft.MvvmLight.Messaging;

    public class GlobalBannerMessage
    {
        /// <summary>
        /// Register, Unregister and Send all pass this token, so only handlers registered through
        /// Register receive messages sent through Send.
        /// </summary>
        private const string MessageToken = "BannerMessageToken";

        public string Message { get; private set; }

        public GlobalMessageType Type { get; private set; }

        /// <summary>
        /// Null when Send was called without a link.
        /// </summary>
        public GlobalBannerLink Link { get; private set; }

        public static void Register(object recipient, Action<GlobalBannerMessage> action)
        {
            Messenger.Default.Register(recipient, MessageToken, action);
        }

        public static void Unregister(object recipient)
        {
            Messenger.Default.Unregister<GlobalBannerMessage>(recipient, MessageToken);
        }

        public static void Send(string message, GlobalMessageType type, GlobalBannerLink link = null)
        {
            Messenger.Default.Send(new GlobalBannerMessage(message, type, link), MessageToken);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalBannerMessage"/> class.
        /// </summary>
        private GlobalBannerMessage(string message, GlobalMessageType type, GlobalBannerLink link = null)
        {
            Message = message;
            Type = type;
            Link = link;
        }
    }
}
