/*
 * Relays chat text between networked clients through the server. SendChatMessage calls a server
 * RPC, which adds the sender's client id and a UTC timestamp and then broadcasts a client RPC.
 * Each receiving client appends the message to its local history and raises OnChatMessageReceived.
 * Messages sent this way carry User authority and use the client id as both id and alias.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Assertions;
using Unity.Netcode;

/// <summary>
/// Generic chat service that supports directed as well as multicast chat.
/// </summary>
public class ChatService : NetworkBehaviour
{
	public enum SenderAuthority
	{
		User,
		Administrator,
		System
	}

	public readonly struct ChatMessageInfo
	{
		// Body of the chat message
		public readonly string message;
		// Chat message sender
		public readonly string senderID;
		// a.k.a. alias
		public readonly string senderAlias;
		public readonly SenderAuthority senderAuthority;
		public readonly string timestamp;

		public ChatMessageInfo(string message, string senderID, string senderAlias, SenderAuthority senderAuthority, string timestamp)
		{
			this.message = message;
			this.senderID = senderID;
			this.senderAlias = senderAlias;
			this.senderAuthority = senderAuthority;
			this.timestamp = timestamp;
		}
	}

	public delegate void ChatMessageReceivedHandler(ChatMessageInfo messageInfo);
	public ChatMessageReceivedHandler OnChatMessageReceived;

	private readonly List<ChatMessageInfo> messages = new();

	public IEnumerable<ChatMessageInfo> Messages() { return messages.AsEnumerable<ChatMessageInfo>(); }

	public void SendChatMessage(string message)
	{
		SendChatMessageServerRpc(message);
	}

	[Rpc(SendTo.Server)]
	protected void SendChatMessageServerRpc(string message, RpcParams rpcParams = default)
	{
		// The sender id is read from the RPC receive parameters that Netcode fills in, not passed
		// by the caller.
		string sender = rpcParams.Receive.SenderClientId.ToString();
		// The "o" format gives a round-trip ISO 8601 string.
		ChatMessageClientRpc(message, sender, sender, SenderAuthority.User, System.DateTime.UtcNow.ToString("o"));
	}

	[ClientRpc]
	protected void ChatMessageClientRpc(string message, string senderID, string senderAlias, SenderAuthority senderAuthority, string timestamp)
	{
		ChatMessageInfo info = new ChatMessageInfo(message, senderID, senderAlias, senderAuthority, timestamp);
		// The message is appended before handlers run, so a handler that reads Messages() already
		// sees it.
		messages.Add(info);
		OnChatMessageReceived?.Invoke(info);
	}
}
