// Stand-in for the Intel.PubSub library: an in-process publish/subscribe hub whose topics are any
// enum (or other value) the publisher defines.
using System;
using System.Collections.Generic;

namespace Intel.PubSub.concrete
{
    public class NotificationPubsub
    {
        private readonly Dictionary<object, List<Delegate>> _handlers = new Dictionary<object, List<Delegate>>();

        public void Subscribe<TTopic>(TTopic topic, Action<TTopic, object> handler)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(topic, out var list))
                {
                    list = new List<Delegate>();
                    _handlers.Add(topic, list);
                }

                list.Add(handler);
            }
        }

        /// <summary>Calls each handler of the topic, in subscription order, on the caller's thread.</summary>
        public void Publish<TTopic>(TTopic topic, object data)
        {
            Delegate[] handlers;
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(topic, out var list))
                {
                    return;
                }

                handlers = list.ToArray();
            }

            foreach (var handler in handlers)
            {
                if (handler is Action<TTopic, object> action)
                {
                    action(topic, data);
                }
            }
        }
    }
}
