using System;
using System.Collections.Generic;

namespace CoreFramework
{
	/// <summary>Message IDs that the game listens for.</summary>
	public static class Messages
	{
		public const string GAME_RESTART = "GAME_RESTART";
	}

	/// <summary>Message IDs that the framework posts.</summary>
	public static class FrameworkMessage
	{
		public const string LocalWipe = "LocalWipe";
	}

	/// <summary>What a posted message carries.</summary>
	public class MessageData
	{
	}

	/// <summary>Posts messages by ID to their listeners, at once.</summary>
	public class MessageService : Service
	{
		readonly Dictionary<string, Action<MessageData>> m_listeners = new Dictionary<string, Action<MessageData>>();

		public void AddListener(string messageID, Action<MessageData> listener)
		{
			m_listeners.TryGetValue(messageID, out Action<MessageData> listeners);
			m_listeners[messageID] = listeners + listener;
		}

		public void PostMessage(string messageID, MessageData data = null)
		{
			if (m_listeners.TryGetValue(messageID, out Action<MessageData> listeners))
			{
				listeners.SafeInvoke(data ?? new MessageData());
			}
		}
	}

	public static class UserMessageIdentifiers
	{
		public const string k_typeInvite = "Invite";
		public const string k_typeNews = "News";
	}

	/// <summary>A message for the player: a friend's invite or the title's news.</summary>
	public sealed class UserMessage
	{
		public string m_type;
		public string m_header;
		public string m_body;
	}

	/// <summary>Shows one user message in an info popup; done once the player closes it.</summary>
	public class UserMessageHandler
	{
		public virtual void Display(UserMessage message, Action onDone)
		{
			PopupView popup = GlobalDirector.Service<PopupService>().QueuePopup(PopupIdentifiers.k_popupInfo);
			popup.SetHeaderText(message.m_header);
			popup.SetBodyText(message.m_body);
			popup.OnPopupDismissed += (PopupView view) => onDone.SafeInvoke();
		}
	}

	public sealed class InviteHandler : UserMessageHandler
	{
	}

	public sealed class TitleNewsHandler : UserMessageHandler
	{
	}

	public sealed class UserMessageFactory : Factory
	{
	}

	/// <summary>Pending user messages, each shown by the handler registered for its type.</summary>
	public class UserMessageService : Service
	{
		readonly Dictionary<string, Type> m_handlers = new Dictionary<string, Type>();
		readonly List<UserMessage> m_messages = new List<UserMessage>();

		public void RegisterHandler(string messageType, Type handlerType)
		{
			m_handlers[messageType] = handlerType;
		}

		public bool HasNews()
		{
			return m_messages.Count > 0;
		}

		/// <summary>Shows the first message; the callback gets the number still pending.</summary>
		public void DisplayFirstMessage(Action<int> callback)
		{
			UserMessage message = m_messages[0];
			m_messages.RemoveAt(0);
			m_handlers.TryGetValue(message.m_type, out Type handlerType);
			var handler = (UserMessageHandler)Activator.CreateInstance(handlerType ?? typeof(UserMessageHandler));
			handler.Display(message, () => callback.SafeInvoke(m_messages.Count));
		}
	}
}
