/*
 * Tracks whether the backend is reachable by pinging it through BackendAPI, and tells registered
 * listeners when the up or down state flips. Initialize builds a private Pinger from the inspector
 * period and must run before any other method, since they use the objects it creates. While
 * pinging is enabled, each Unity frame forwards to Pinger.Update, which starts a ping once a full
 * period has passed and no ping is outstanding. Replies refresh the status and backend info. Only
 * state transitions reach OnBackendUp and OnBackendDown, which broadcast to the listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackendService : MonoBehaviour
{
    [Header("Pinging")]
    [Space]
    [SerializeField]
    private bool pinging;
    [SerializeField, Tooltip("Time between pings, in seconds")]
    private long period;

    private bool initialized;
    private BackendAPI api;
    private Pinger pinger;

    private List<BackendStateListener> listeners;

    public void Initialize(BackendAPI api)
    {
        // Calling Initialize again replaces the pinger and starts a new, empty listener list, so
        // earlier registrations are lost.
        initialized = false;
        this.api = api;
        this.pinger = new Pinger(
            api,
            period,
            OnBackendUp,
            OnBackendDown,
            OnBackendPing);
        this.listeners = new List<BackendStateListener>();
        initialized = true;
    }

    public void Ping()
    {
        // A manual ping sets the pinger's busy flag, so timed pings wait until it is answered.
        pinger.Ping();
    }

    public bool IsUp()
    {
        return pinger.IsBackendUp();
    }

    public string GetStatus()
    {
        return pinger.GetStatus();
    }

    public BackendAPI.Contract.BackendInfo GetBackendInfo()
    {
        return pinger.GetBackendInfo();
    }

    public void Update()
    {
        if (initialized)
        {
            if (pinging)
            {
                pinger.Update();
            }
        }
    }

    public void AddBackendListener(BackendStateListener listener)
    {
        listeners.Add(listener);
    }

    public void RemoveBackendListener(BackendStateListener listener)
    {
        listeners.Remove(listener);
    }

    protected void OnBackendUp()
    {
        FireBackendStateChange(true);
    }

    protected void OnBackendDown()
    {
        FireBackendStateChange(false);
    }

    protected void OnBackendPing()
    {
        
    }

    protected void FireBackendStateChange(bool isBackendUp)
    {
        // Listeners must not add or remove listeners from inside the callback, because changing a
        // List during foreach throws.
        foreach (BackendStateListener listener in listeners)
        {
            listener.OnBackendStateChange(isBackendUp);
        }
    }

    public interface BackendStateListener
    {
        void OnBackendStateChange(bool isBackendUp);
    }

    private class Pinger
    {
        private readonly BackendAPI api;
        private readonly long period;

        private readonly Action onBackendUp;
        private readonly Action onBackendDown;
        private readonly Action onBackendPing;

        /// <summary>
        /// True while a ping is outstanding; it blocks timed pings until a reply or failure clears
        /// it.
        /// </summary>
        private bool busy;
        private bool isBackendUp;
        /// <summary>
        /// DateTime ticks of the last timed ping. It is set at construction, so the first timed
        /// ping waits a full period.
        /// </summary>
        private long then;
        private string status;
        private BackendAPI.Contract.BackendInfo backendInfo;

        public static long MIN_PERIOD = 1;
        /// <summary>
        /// One tick is 100 ns, so there are 10,000,000 ticks in a second.
        /// </summary>
        private static long TICKS_IN_SECOND = 10000000;

        public Pinger(
            BackendAPI api,
            long period,
            Action onBackendUp,
            Action onBackendDown,
            Action onBackendPing = null)
        {
            this.api = api;
            this.period = period;
            this.onBackendUp = onBackendUp;
            this.onBackendDown = onBackendDown;
            this.onBackendPing = onBackendPing;
            this.busy = false;
            this.isBackendUp = false;
            this.then = System.DateTime.Now.Ticks;
            status = null;
            backendInfo = null;
        }

        public bool IsBackendUp()
        {
            return isBackendUp;
        }

        public string GetStatus()
        {
            return status;
        }

        public BackendAPI.Contract.BackendInfo GetBackendInfo()
        {
            return backendInfo;
        }

        public void Ping()
        {
            busy = true;
            api.Ping(OnPingSuccess, OnPingFailure);
        }

        public void Update()
        {
            if (busy)
            {
                return;
            }

            // Busy is set before the check and cleared at the end if no ping went out.
            busy = true;
            if (period >= MIN_PERIOD)
            {
                long now = System.DateTime.Now.Ticks;
                // With period 5, a ping is sent once more than 50,000,000 ticks (5 s) have passed
                // since then.
                if (now - then > period * TICKS_IN_SECOND)
                {
                    api.Ping(OnPingSuccess, OnPingFailure);
                    // The interval is measured from when a ping is sent, not from when its reply
                    // arrives.
                    then = now;
                    return;
                }
            }

            busy = false;
        }

        protected void OnPingSuccess(long code, BackendAPI.Contract.PingResponse response)
        {
            status = response.message;
            backendInfo = response.data;

            if (onBackendPing != null)
            {
                onBackendPing();
            }

            // The state starts as down, so the first success fires onBackendUp, and later
            // successes fire nothing.
            if (!isBackendUp)
            {
                isBackendUp = true;
                onBackendUp();
            }

            busy = false;
        }

        protected void OnPingFailure(long code, string message, string error)
        {
            status = message;
            backendInfo = null;
            
            // A failure before any success fires nothing, since the state already starts as down.
            if (isBackendUp)
            {
                isBackendUp = false;
                onBackendDown();
            }

            busy = false;
        }
    }
}
