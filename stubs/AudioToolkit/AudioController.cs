// Stand-in for the audio toolkit's AudioController (outside code, not rebuilt): sounds nothing; every
// Play and Stop is noted in `requests`, in call order, for a host or test to read. Cleared on
// EngineHost.Reset.
using System.Collections.Generic;
using UnityEngine;

public class AudioController
{
    public class Request
    {
        public bool stop;
        public string audioID;
        public Vector3? position;
        public Transform parent;
    }

    public static readonly List<Request> requests = new List<Request>();
    static readonly Dictionary<string, AudioItem> items = new Dictionary<string, AudioItem>();

    static AudioController()
    {
        EngineHost.Resetting += () => { requests.Clear(); items.Clear(); };
    }

    public static void Play(string a_audioID)
    {
        requests.Add(new Request { audioID = a_audioID });
    }

    public static void Play(string a_audioID, Vector3 a_worldPosition)
    {
        requests.Add(new Request { audioID = a_audioID, position = a_worldPosition });
    }

    public static void Play(string a_audioID, Transform a_parent)
    {
        requests.Add(new Request { audioID = a_audioID, parent = a_parent });
    }

    public static void Play(string a_audioID, Vector3 a_worldPosition, Transform a_parent)
    {
        requests.Add(new Request { audioID = a_audioID, position = a_worldPosition, parent = a_parent });
    }

    public static void Stop(string a_audioID)
    {
        requests.Add(new Request { stop = true, audioID = a_audioID });
    }

    public static AudioItem GetAudioItem(string a_audioID)
    {
        AudioItem item;
        if (!items.TryGetValue(a_audioID, out item))
        {
            item = new AudioItem();
            items.Add(a_audioID, item);
        }
        return item;
    }
}
