// Stands in for Prism.Core's event aggregator (Prism.Events): EventAggregator, PubSubEvent, PubSubEvent<TPayload>, SubscriptionToken.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
	public interface IEventAggregator
	{
		TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
	}

	public class EventAggregator : IEventAggregator
	{
		readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

		public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
		{
			lock (_events)
			{
				if (!_events.TryGetValue(typeof(TEventType), out var e))
					_events[typeof(TEventType)] = e = new TEventType();
				return (TEventType)e;
			}
		}
	}

	// the subscribers are held until unsubscribed (the token disposed, or Unsubscribe with the same delegate), and weakly, as Prism does
	// by default (keepSubscriberReferenceAlive false): a subscription whose object nothing else keeps ends when that object is collected
	public abstract class EventBase
	{
		readonly List<KeyValuePair<SubscriptionToken, DelegateReference>> _subscriptions = new List<KeyValuePair<SubscriptionToken, DelegateReference>>();

		sealed class DelegateReference
		{
			readonly Delegate _static;
			readonly WeakReference _target;
			readonly System.Reflection.MethodInfo _method;
			readonly Type _type;

			public DelegateReference(Delegate action)
			{
				if (action.Target == null) _static = action;
				else
				{
					_target = new WeakReference(action.Target);
					_method = action.Method;
					_type = action.GetType();
				}
			}

			// null once the subscriber's object is collected
			public Delegate Delegate
			{
				get
				{
					if (_static != null) return _static;
					var target = _target.Target;
					return target == null ? null : _method.CreateDelegate(_type, target);
				}
			}
		}

		protected SubscriptionToken InternalSubscribe(Delegate action)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			var token = new SubscriptionToken(Unsubscribe);
			lock (_subscriptions) _subscriptions.Add(new KeyValuePair<SubscriptionToken, DelegateReference>(token, new DelegateReference(action)));
			return token;
		}

		void Unsubscribe(SubscriptionToken token)
		{
			lock (_subscriptions) _subscriptions.RemoveAll(s => s.Key == token);
		}

		protected void InternalUnsubscribe(Delegate action)
		{
			lock (_subscriptions)
			{
				var i = _subscriptions.FindIndex(s => action.Equals(s.Value.Delegate));
				if (i >= 0) _subscriptions.RemoveAt(i);
			}
		}

		protected IEnumerable<T> Subscribers<T>() where T : class
		{
			lock (_subscriptions)
			{
				_subscriptions.RemoveAll(s => s.Value.Delegate == null);
				return _subscriptions.Select(s => s.Value.Delegate as T).Where(d => d != null).ToList();
			}
		}
	}

	/// <summary>
	/// This has no Unsubscribe(Action), which Prism's PubSubEvent has, so only disposing the token
	/// ends a subscription.
	/// </summary>
	public class PubSubEvent : EventBase
	{
		public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

		public void Publish()
		{
			foreach (var action in Subscribers<Action>()) action();
		}
	}

	public class PubSubEvent<TPayload> : EventBase
	{
		/// <summary>
		/// Only the weak, unfiltered subscription run on the publisher's thread exists here. Prism
		/// also takes a ThreadOption, keepSubscriberReferenceAlive and a filter.
		/// </summary>
		public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

		public void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

		public void Publish(TPayload payload)
		{
			foreach (var action in Subscribers<Action<TPayload>>()) action(payload);
		}
	}

	public class SubscriptionToken : IDisposable
	{
		Action<SubscriptionToken> _unsubscribe;

		public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
		{
			_unsubscribe = unsubscribeAction;
		}

		public void Dispose()
		{
			_unsubscribe?.Invoke(this);
			_unsubscribe = null;
		}
	}
}
