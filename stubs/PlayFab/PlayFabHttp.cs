// Stand-in for PlayFab's PlayFab.Internal transport (client SDK, not rebuilt): PlayFabHttp is the
// hidden runner object the SDK keeps across scenes. Here it holds the session key and delivers the
// queued call results on the engine's next frame, as the real SDK answers a frame or more later.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayFab.Internal
{
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        static T s_instance;

        /// <summary>Created on first use (again after it was destroyed), kept across scenes.</summary>
        public static T instance
        {
            get
            {
                if ((UnityEngine.Object)s_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    s_instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
                return s_instance;
            }
        }
    }

    public class PlayFabTransport
    {
        /// <summary>The session ticket of the signed-in player; null when signed out.</summary>
        public string AuthKey;
    }

    public class PlayFabHttp : SingletonMonoBehaviour<PlayFabHttp>
    {
        public static readonly PlayFabTransport _internalHttp = new PlayFabTransport();

        static readonly List<Action> s_pending = new List<Action>();

        internal static void Deliver(Action a_callback)
        {
            s_pending.Add(a_callback);
            _ = instance;
        }

        internal static void Clear()
        {
            s_pending.Clear();
            _internalHttp.AuthKey = null;
        }

        void OnDestroy()
        {
            // Results still on their way are lost with the transport object.
            s_pending.Clear();
        }

        void Update()
        {
            if (s_pending.Count == 0) return;
            // Results queued by these callbacks wait for the next frame.
            Action[] due = s_pending.ToArray();
            s_pending.Clear();
            foreach (Action callback in due)
            {
                try { callback(); }
                catch (Exception e) { Debug.LogError("PlayFab callback threw: " + e); }
            }
        }
    }
}
