/*
 * Keeps a static registry mapping each event name to one combined multicast delegate, so a
 * broadcast reaches every listener for that name in a single invocation. A second table records,
 * per receiver object, which event and listener pairs it added, letting RemoveReceiver unsubscribe
 * all of them at once. Receiver bookkeeping stays accurate only when listeners are added and
 * removed with the same receiver argument.
 */
using System.Collections.Generic;
using Tuna;

////////////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>Event manager.</summary>
////////////////////////////////////////////////////////////////////////////////////////////////////

public class TTEventManager
{
    /// <summary>
    /// Set true to write each broadcast event name to the debug log.
    /// </summary>
    private static bool LogEvents = false;

    //------------------------------------------------------------------------------------------------
    /// <summary>Broadcast event.</summary>
    ///
    /// <param name="ev">  The event name.</param>
    /// <param name="sender">Who sent the event, this can be null.</param>
    /// <param name="data">  Any associated data with the event, this can be null.</param>
    //------------------------------------------------------------------------------------------------

    public static void BroadcastEvent(
        string ev,
        object sender = null,
        object[] data = null)
    {
        if (LogEvents) { TTDebug.LogLine("Event:" + ev); } 

        TTEventListener listeners = null;

        // Events with no listeners are ignored; listeners run in the order they were added.
        if (mEventListeners.TryGetValue(ev, out listeners))
        {
            listeners(ev, sender, data);
        }
    }

    //------------------------------------------------------------------------------------------------
    /// <summary>Registers the event listener.</summary>
    ///
    /// <param name="ev">        Name of the event.</param>
    /// <param name="listener">  The listener.</param>
    /// <param name="receiver">  The receiver of the event, this is useful if you need to remove all 
    ///                          the event listeners of a single class.</param>
    //------------------------------------------------------------------------------------------------

    public static void AddListener(
        string ev,
        TTEventListener listener,
        object receiver = null)
    {
        TTEventListener listeners = null;
    
        if (mEventListeners.TryGetValue(ev, out listeners))
        {
            // Delegates are immutable, so += builds a new combined delegate that must be stored
            // back into the dictionary.
            listeners += listener;
            mEventListeners[ev] = listeners;
        }
        else
        {
            mEventListeners.Add(ev, listener);
        }
        
        // Adding the same listener twice subscribes it twice and records two pairs; each
        // RemoveListener call undoes one.
        if (receiver != null)
        {
            List<ReceiverListenerPair> eventListeners = null;
            
            if (!mReceivers.TryGetValue(receiver, out eventListeners))
            {
                eventListeners = new List<ReceiverListenerPair>();
                mReceivers.Add(receiver, eventListeners);
            }
            
            eventListeners.Add(new ReceiverListenerPair(ev, listener));
        }
    }
    
    //------------------------------------------------------------------------------------------------
    /// <summary>Removes the event listener described by ev.</summary>
    ///
    /// <param name="ev">        The event.</param>
    /// <param name="listener">  The listener.</param>
    /// <param name="receiver">  The receiver of the event.</param>
    //------------------------------------------------------------------------------------------------

    public static void RemoveListener(
        string ev,
        TTEventListener listener,
        object receiver = null)
    {
        TTEventListener listeners = null;

        if (mEventListeners.TryGetValue(ev, out listeners))
        {
            // -= removes the last matching subscription and yields null once none remain, in which
            // case the event name is dropped.
            listeners -= listener;

            if (listeners != null)
            {
                mEventListeners[ev] = listeners;
            }
            else
            {
                mEventListeners.Remove(ev);
            }
        }

        List<ReceiverListenerPair> eventListeners = null;

        if (receiver != null && mReceivers.TryGetValue(receiver, out eventListeners))
        {
            foreach (ReceiverListenerPair pair in eventListeners)
            {
                // Delegate equality compares target and method, so a listener created again from
                // the same instance method still matches; the break is needed because the list is
                // changed while being enumerated.
                if (pair.mEvent == ev && pair.mListener == listener)
                {
                    eventListeners.Remove(pair);
                    break;
                }
            }
        
            // Dropping an empty list releases the receiver object from mReceivers.
            if (eventListeners.Count == 0)
            {
                mReceivers.Remove(receiver);
            }
        }
    }

    //------------------------------------------------------------------------------------------------
    /// <summary>Removes all events associated with this receiver.</summary>
    ///
    /// <param name="receiver">  The receiver of the events to be removed.</param>
    //------------------------------------------------------------------------------------------------

    public static void RemoveReceiver(object receiver)
    {
        List<ReceiverListenerPair> eventListeners = null;

        if (mReceivers.TryGetValue(receiver, out eventListeners))
        {
            // The receiver entry goes first; each recorded pair then unsubscribes one occurrence
            // from its event.
            mReceivers.Remove(receiver);

            foreach (ReceiverListenerPair pair in eventListeners)
            {
                TTEventListener listeners = null;

                if (mEventListeners.TryGetValue(pair.mEvent, out listeners))
                {
                    listeners -= pair.mListener;

                    if (listeners != null)
                    {
                        mEventListeners[pair.mEvent] = listeners;
                    }
                    else
                    {
                        mEventListeners.Remove(pair.mEvent);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Signature every listener shares: the event name plus the optional sender and data passed to
    /// BroadcastEvent.
    /// </summary>
    public delegate void TTEventListener(
        string ev,
        object sender,
        object[] data);

    /// <summary>
    /// Keyed by event name with the default ordinal comparer, so names are case-sensitive.
    /// </summary>
    private static Dictionary<string, TTEventListener> mEventListeners    = new Dictionary<string, TTEventListener>(32);
    /// <summary>
    /// Keyed by receiver through its Equals and GetHashCode; each list keeps pairs in the order
    /// they were added.
    /// </summary>
    private static Dictionary<object, List<ReceiverListenerPair>> mReceivers = new Dictionary<object, List<ReceiverListenerPair>>(128);

    /// <summary>
    /// Records one event name and listener delegate added for a receiver.
    /// </summary>
    private class ReceiverListenerPair
    {
        public string mEvent;
        public TTEventListener mListener;

        public ReceiverListenerPair(string ev, TTEventListener listener)
        {
            mEvent    = ev;
            mListener = listener;
        }
    }
}
