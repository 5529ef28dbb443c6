// Stand-in for the Everyplay recording plug-in: recording is supported; StopRecording leaves the
// clip as screen-0.mp4 (a placeholder file) in <persistentDataPath with files -> cache>/sessions/<n>/,
// where VideoControll looks for it.
using System;
using System.IO;
using UnityEngine;

public static class Everyplay
{
    public delegate void ReadyForRecordingDelegate(bool enabled);
    public static event ReadyForRecordingDelegate ReadyForRecording;
    static float startedAt = -1;
    static int session;

    public static bool IsRecordingSupported() => true;

    public static void StartRecording()
    {
        startedAt = Time.time;
        Console.WriteLine("[everyplay] recording");
    }

    public static void StopRecording()
    {
        if (startedAt < 0) return;
        string dir = Path.Combine(Application.persistentDataPath.Replace("files", "cache"), "sessions", (++session).ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "screen-0.mp4"), "stand-in recording of " + (Time.time - startedAt).ToString("F1") + " s\n");
        Console.WriteLine("[everyplay] recorded " + (Time.time - startedAt).ToString("F1") + " s into " + dir);
        startedAt = -1;
    }

    public static void SetMetadata(string key, object value) { }
}
