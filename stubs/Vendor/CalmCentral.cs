// Stand-in for the in-process message bus (namespace CalmCentral): users register with a listener, listen to
// named channels, and a message sent on a channel (by id or by name, with arguments) reaches every listener of
// that channel except its sender. Devices and tests send with a null sender, e.g.
// Communicator.Send(null, "NFC", "ReadersChanged"). Channels of an earlier engine run are dropped when the
// engine restarts (EngineHost.Generation).
using System.Collections.Generic;
using UnityEngine;

namespace CalmCentral
{
	public interface IComChannelListener
	{
		void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args);

		void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args);
	}

	public class ComUser
	{
		internal ComUser(string name, IComChannelListener listener)
		{
			Name = name;
			Listener = listener;
		}

		public string Name { get; private set; }
		internal IComChannelListener Listener { get; private set; }
	}

	public class ComChannel
	{
		internal readonly List<ComUser> users = new List<ComUser>();

		internal ComChannel(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public static class Communicator
	{
		static readonly Dictionary<string, ComChannel> channels = new Dictionary<string, ComChannel>();
		static int generation;

		static void Fresh()
		{
			if (generation != EngineHost.Generation)
			{
				generation = EngineHost.Generation;
				channels.Clear();
			}
		}

		// A new user for every call (names need not be unique); null when there is no name or listener.
		public static ComUser RegisterUser(string name, IComChannelListener listener)
		{
			if (string.IsNullOrEmpty(name) || listener == null)
			{
				return null;
			}
			return new ComUser(name, listener);
		}

		public static void ListenToChannel(ComUser user, string channelName)
		{
			Fresh();
			if (user == null || channelName == null)
			{
				return;
			}

			ComChannel channel = GetChannel(channelName);
			if (!channel.users.Contains(user))
			{
				channel.users.Add(user);
			}
		}

		// Stops the user listening to every channel.
		public static void UnregisterUser(ComUser user)
		{
			Fresh();
			foreach (ComChannel channel in channels.Values)
			{
				channel.users.Remove(user);
			}
		}

		public static void Send(ComUser sender, string channelName, int messageID, params object[] args)
		{
			Fresh();
			ComChannel channel;
			if (channelName != null && channels.TryGetValue(channelName, out channel))
			{
				foreach (ComUser user in channel.users.ToArray())
				{
					if (user != sender && channel.users.Contains(user))
					{
						user.Listener.OnComMessageReceived(channel, sender, messageID, args);
					}
				}
			}
		}

		public static void Send(ComUser sender, string channelName, string messageName, params object[] args)
		{
			Fresh();
			ComChannel channel;
			if (channelName != null && channels.TryGetValue(channelName, out channel))
			{
				foreach (ComUser user in channel.users.ToArray())
				{
					if (user != sender && channel.users.Contains(user))
					{
						user.Listener.OnComMessageReceived(channel, sender, messageName, args);
					}
				}
			}
		}

		static ComChannel GetChannel(string name)
		{
			ComChannel channel;
			if (!channels.TryGetValue(name, out channel))
			{
				channel = new ComChannel(name);
				channels.Add(name, channel);
			}
			return channel;
		}
	}
}
