/*
 * Subscribes to every event of an object and funnels each raise into one callback,
 * EventExecuteAction, together with the EventInfo, sender and args. For each event, Register
 * creates an EventExecuteEventObject whose EventExecuteEvent method becomes the actual handler
 * delegate. EventExecuteEvent calls back into the owning trigger. DynamicInvoke works the other
 * way: it raises an event on a target by reading the delegate field that shares the event's name,
 * caching that FieldInfo by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ERPC.ERPC.Helper
{
    public class EventTriggerObject
    {
        private Dictionary<string, FieldInfo> _eventFieldDic =
            new Dictionary<string, FieldInfo>();

        /// <summary>
        /// Calls the callback for every event. Only events backed by a same-named field end up
        /// cached, which is the case for field-like events.
        /// </summary>
        public void Bind(object target, Action<EventInfo> action)
        {
            var eventInfos = target.GetType().GetEvents();
            var type = target.GetType();
            foreach (var eventInfo in eventInfos)
            {
                if (action != null) action(eventInfo);
                var fieldInfo = type.GetField(eventInfo.Name,
                BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.Public | BindingFlags.NonPublic);
                if (fieldInfo != null)
                {
                    _eventFieldDic[eventInfo.Name] = fieldInfo;
                }
            }
        }

        /// <summary>
        /// Called for every raised event of a registered target. While it is null, raises are
        /// ignored.
        /// </summary>
        public Action<EventInfo, object, EventArgs> EventExecuteAction { get; set; }

        public void Register(object target)
        {
            var eventInfos = target.GetType().GetEvents();

            foreach (var eventInfo in eventInfos)
            {

                var eventExecuteEventObject = new EventExecuteEventObject();
                eventExecuteEventObject.EventInfo = eventInfo;
                eventExecuteEventObject.EventTrigger = this;
                // Binding works when the event's delegate takes (object, X) and X is assignable to
                // EventArgs. Any other delegate shape makes CreateDelegate throw, which aborts the
                // remaining registrations.
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, eventExecuteEventObject, eventExecuteEventObject.GetType().GetMethod("EventExecuteEvent"));
                eventInfo.AddEventHandler(target, handler);
            }
        }

        public void DynamicInvoke(object target, EventInfo eventInfo, object sender, object obj)
        {
            DynamicInvoke(target, eventInfo.Name, sender, obj);
        }

        /// <summary>
        /// Returns without doing anything when no field is found or the field holds no delegate,
        /// for example when the event has no subscribers.
        /// </summary>
        public void DynamicInvoke(object target, string eventName, object sender, object obj)
        {
            if (!_eventFieldDic.ContainsKey(eventName))
            {
                var fieldInfo = target.GetType().GetField(eventName,
                    BindingFlags.Instance | BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic);
                if (fieldInfo != null)
                {
                    _eventFieldDic[eventName] = fieldInfo;
                }
            }

            if (!_eventFieldDic.ContainsKey(eventName))
            {
                return;
            }

            if ((_eventFieldDic[eventName].GetValue(target) is Delegate
                dlg) == false)
            {
                return;
            }

            // Always passes exactly two arguments, so the delegate must accept (sender, args).
            dlg.DynamicInvoke(sender, obj);
        }

    }

    public class EventExecuteEventObject
    {

        public EventTriggerObject EventTrigger { get; set; }

        public EventInfo EventInfo { get; set; }

        /// <summary>
        /// EventTrigger must be set before the event fires, or this throws.
        /// </summary>
        public void EventExecuteEvent(object sender, EventArgs e)
        {
            EventTrigger.EventExecuteAction?.Invoke(EventInfo, sender, e);
        }
    }

}
