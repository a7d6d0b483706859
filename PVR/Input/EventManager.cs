using System;
using System.Collections.Generic;
using Tobii.StreamEngine;

namespace PVR.Input
{
    public enum InputKey
    {
        A,
        B,
    }

    public class InputButtonArgs : EventArgs
    {
        public InputKey key;
    }

    public class TobiiWearableSubscribeArgs : EventArgs
    {
        public tobii_wearable_consumer_data_t data;
    }

    public class TobiiGazePointArgs : EventArgs
    {
        public tobii_wearable_foveated_gaze_t data;
    }

    public class TobiiAdvanceDataArgs : EventArgs
    {
        public tobii_wearable_advanced_data_t data;
    }

    /// <summary>
    /// Named events between the input, the eye tracker and the panels. The eye tracker's callbacks
    /// raise from its background thread, so the table is locked, and each raise runs over a copy
    /// so a listener may add or remove listeners while it runs.
    /// </summary>
    public class EventManager
    {
        private static readonly EventManager m_Instance = new EventManager();

        private readonly object m_Lock = new object();
        private readonly Dictionary<string, List<EventHandler>> m_Listeners = new Dictionary<string, List<EventHandler>>();

        public static EventManager GetInstance()
        {
            return m_Instance;
        }

        public void AddListener(string name, EventHandler handler)
        {
            lock (m_Lock)
            {
                if (!m_Listeners.TryGetValue(name, out var list))
                {
                    list = new List<EventHandler>();
                    m_Listeners.Add(name, list);
                }
                list.Add(handler);
            }
        }

        public void RemoveListener(string name, EventHandler handler)
        {
            lock (m_Lock)
            {
                if (m_Listeners.TryGetValue(name, out var list))
                {
                    list.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Raises the event to every listener of that name, in the order they were added.
        /// </summary>
        public void EventListener(string name, object sender, EventArgs args)
        {
            EventHandler[] handlers;
            lock (m_Lock)
            {
                if (!m_Listeners.TryGetValue(name, out var list) || list.Count == 0)
                {
                    return;
                }
                handlers = list.ToArray();
            }

            foreach (EventHandler handler in handlers)
            {
                handler(sender, args);
            }
        }
    }
}
