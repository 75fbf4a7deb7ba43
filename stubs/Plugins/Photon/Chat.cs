// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): the types that src names. The game's chat runs on
// socket.io (src/SocketIOChat.cs calls the listener itself), so there is no chat client here.
namespace ExitGames.Client.Photon.Chat
{
	public enum ChatState
	{
		Uninitialized, ConnectingToNameServer, ConnectedToNameServer, Authenticating, Authenticated,
		DisconnectingFromNameServer, ConnectingToFrontEnd, ConnectedToFrontEnd, DisconnectingFromFrontEnd,
		QueuedComingFromFrontEnd, Disconnecting, Disconnected
	}

	public class ChatChannel
	{
		public readonly string Name;
		public ChatChannel(string name) { Name = name; }
	}

	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}
}
