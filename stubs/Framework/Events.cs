// Stand-in for the host framework's event bus: one event manager that hands each published event,
// at once and in subscription order, to the subscribers whose filter accepts it; plus message events.
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;

namespace Melmedex.Core.Events
{
    public interface IEvent
    {
        string Name { get; }
        object GetData(string key);
    }

    public interface IEventFilter
    {
        bool IsMatch(IEvent e);
    }

    public interface IEventObserver
    {
        void Receive(IEvent e);
    }

    public class StandardEvent : IEvent
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public StandardEvent(string name, string topic, string source)
        {
            Name = name;
            Topic = topic;
            Source = source;
        }

        public string Name { get; }
        public string Topic { get; }
        public string Source { get; }

        public void AddData(string key, object value)
        {
            _data[key] = value;
        }

        public object GetData(string key)
        {
            return _data.TryGetValue(key, out var value) ? value : null;
        }

        public override string ToString()
        {
            return $"{Name} ({Topic}, {Source})";
        }
    }

    public class EventManager
    {
        private readonly List<(IEventFilter Filter, IEventObserver Observer)> _subscribers = new List<(IEventFilter, IEventObserver)>();

        public static EventManager FrameworkInstance { get; } = new EventManager();

        // Raised for every event published, before the subscribers get it (the start prints them).
        public event Action<IEvent> Published;

        public void Subscribe(IEventFilter filter, IEventObserver observer)
        {
            _subscribers.Add((filter, observer));
        }

        public void Unsubscribe(IEventObserver observer)
        {
            _subscribers.RemoveAll(subscriber => subscriber.Observer == observer);
        }

        internal void UnsubscribeAll()
        {
            _subscribers.Clear();
        }

        public void PublishAndWait(IEvent e)
        {
            Published?.Invoke(e);
            // A copy, so a subscriber may subscribe or unsubscribe while the event is handed out.
            foreach (var subscriber in _subscribers.ToArray())
            {
                if (subscriber.Filter.IsMatch(e))
                {
                    subscriber.Observer.Receive(e);
                }
            }
        }

        public void FireScopeChanged(Type type, string methodName)
        {
            PublishAndWait(new StandardEvent("ScopeChanged", type.FullName, methodName));
        }
    }
}

namespace Melmedex.Core.Messaging
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    public class StandardMessageEvent : Melmedex.Core.Events.StandardEvent
    {
        public StandardMessageEvent(MessageType type, string topic, string source, string message, object data, string details, string helpTopic)
            : base("StandardMessage", topic, source)
        {
            MessageType = type;
            Message = message;
        }

        public MessageType MessageType { get; }
        public string Message { get; }

        public override string ToString()
        {
            return $"{MessageType}: {Message}";
        }
    }
}

namespace Melmedex.Addins.Infrastructure.Events
{
    public class FrameworkEventArgs : EventArgs
    {
        public FrameworkEventArgs(IProtectedContext context)
        {
            Context = context;
        }

        public IProtectedContext Context { get; }
    }

    public class FrameworkEvents
    {
        public static FrameworkEvents Instance { get; } = new FrameworkEvents();

        public event EventHandler<FrameworkEventArgs> ProjectUnitSystemChanged;

        internal void RaiseProjectUnitSystemChanged(IProtectedContext context)
        {
            ProjectUnitSystemChanged?.Invoke(this, new FrameworkEventArgs(context));
        }
    }
}
