// Part of the stand-ins (not outside code): hands a server's or a service's answer back on a later
// frame of the engine loop, as the real services answer after a round trip.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class Later : MonoBehaviour
{
    static Later runner;
    static List<KeyValuePair<int, Action>> due = new List<KeyValuePair<int, Action>>();

    /// <summary>Runs the action in the Update of the next frame.</summary>
    public static void Run(Action action)
    {
        if (!runner)
        {
            due.Clear();
            GameObject go = new GameObject("Later");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<Later>();
        }
        due.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
    }

    void Update()
    {
        List<KeyValuePair<int, Action>> now = due.FindAll(a => a.Key < Time.frameCount);
        due.RemoveAll(a => a.Key < Time.frameCount);
        foreach (KeyValuePair<int, Action> a in now)
            a.Value();
    }
}
