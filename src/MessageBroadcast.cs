/*
 * Fans a named message out to two listener lists. GameObjects receive it through Unity's
 * SendMessage, and IMessageReceiver objects receive it through OnMessage. The + and - operators
 * and the Subscribe/Unsubscribe methods edit the same lists and ignore duplicates. Every
 * SendMessage overload funnels into the four-argument version.
 */
using UnityEngine;
using System.Collections.Generic;


public class MessageBroadcast {

	private List<GameObject>		listeners		= new List<GameObject>();
	private List<IMessageReceiver>	listenersTwo		= new List<IMessageReceiver>();




	/// <summary>
	/// Counts entries as stored, including GameObjects that have been destroyed but are still in
	/// the list.
	/// </summary>
	public int ListenerCount {
		get { return this.listeners.Count + this.listenersTwo.Count; }
	}




	/// <summary>
	/// Changes left in place and returns it, so b += go keeps the same instance rather than
	/// building a new one.
	/// </summary>
	public static MessageBroadcast operator + (MessageBroadcast left, GameObject right) {
		if (!left.listeners.Contains( right )) {
			left.listeners.Add( right );
		}

		return left;
	}



	/// <summary>
	/// Stores the component's GameObject, so two components on one object share a single entry and
	/// each receives the message through Unity's SendMessage.
	/// </summary>
	public static MessageBroadcast operator + (MessageBroadcast left, MonoBehaviour right) {
		if (!left.listeners.Contains( right.gameObject )) {
			left.listeners.Add( right.gameObject );
		}

		return left;
	}


	public static MessageBroadcast operator + (MessageBroadcast left, IMessageReceiver right) {
		if (!left.listenersTwo.Contains( right )) {
			left.listenersTwo.Add( right );
		}

		return left;
	}




	public static MessageBroadcast operator - (MessageBroadcast left, GameObject right) {
		left.listeners.Remove( right );
		return left;
	}


	public static MessageBroadcast operator - (MessageBroadcast left, MonoBehaviour right) {
		left.listeners.Remove( right.gameObject );
		return left;
	}


	public static MessageBroadcast operator - (MessageBroadcast left, IMessageReceiver right) {
		left.listenersTwo.Remove( right );
		return left;
	}




	/// <summary>
	/// Drops every listener of both kinds.
	/// </summary>
	public void Clean () {
		this.listeners.Clear();
		this.listenersTwo.Clear();
	}




	public void Subscribe (GameObject gameObj) {
		if (!this.listeners.Contains( gameObj )) {
			this.listeners.Add( gameObj );
		}
	}


	public void Subscribe (MonoBehaviour component) {
		if (!this.listeners.Contains( component.gameObject )) {
			this.listeners.Add( component.gameObject );
		}
	}


	public void Subscribe (IMessageReceiver receiver) {
		if (!this.listenersTwo.Contains( receiver )) {
			this.listenersTwo.Add( receiver );
		}
	}




	public void Unsubscribe (GameObject gameObj) {
		this.listeners.Remove( gameObj );
	}


	public void Unsubscribe (MonoBehaviour component) {
		this.listeners.Remove( component.gameObject );
	}


	public void Unsubscribe (IMessageReceiver receiver) {
		this.listenersTwo.Remove( receiver );
	}




	/// <summary>
	/// RequireReceiver makes Unity log an error for each GameObject that has no method with this
	/// name.
	/// </summary>
	public void SendMessage (string methodName) {
		this.SendMessage( methodName, null, SendMessageOptions.RequireReceiver );
	}


	public void SendMessage (string methodName, object val) {
		this.SendMessage( methodName, val, SendMessageOptions.RequireReceiver );
	}


	public void SendMessage (string methodName, SendMessageOptions options) {
		this.SendMessage( methodName, null, options );
	}


	/// <summary>
	/// All GameObject listeners are messaged first, then all IMessageReceiver listeners, each list
	/// in subscription order.
	/// </summary>
	public void SendMessage (string methodName, object val, SendMessageOptions options) {
		// Iterates over a copy, so a listener may subscribe or unsubscribe while the message is
		// being delivered.
		GameObject[] go   = this.listeners.ToArray();
		foreach (GameObject gameObj in go) {
			// Unity's overloaded null check also skips GameObjects that were destroyed while still
			// subscribed.
			if (gameObj != null) {
				gameObj.SendMessage( methodName, val, options );
			}
		}


		IMessageReceiver[] msgr   = this.listenersTwo.ToArray();
		foreach (IMessageReceiver receiver in msgr) {
			if (receiver != null) {
				receiver.OnMessage( methodName, val );
			}
		}
	}
}
