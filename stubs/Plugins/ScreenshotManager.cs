// Stand-in for the ScreenshotManager plug-in: at the end of the frame it raises OnScreenshotTaken
// with a screen-sized texture, writes the picture (a blank screen-sized binary PGM, as there is
// no renderer) into the device's album folder, sets `saved` and raises OnScreenshotSaved.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public enum SaveStatus { NOTSAVED, SAVED, DENIED, TIMEOUT }

public static class ScreenshotManager
{
    public static event Action<Texture2D> OnScreenshotTaken;
    public static event Action<string> OnScreenshotSaved;
    public static SaveStatus saved = SaveStatus.NOTSAVED;
    static (string file, string album)? pending;

    public static void SaveScreenshot(string fileName, string albumName = "MyScreenshots", string fileType = "jpg", Rect screenArea = default) =>
        pending = (fileName, albumName);

    [ModuleInitializer]
    internal static void Hook() => Engine.EndOfFrame += () =>
    {
        if (pending == null) return;
        var (file, album) = pending.Value;
        pending = null;
        OnScreenshotTaken?.Invoke(new Texture2D(Screen.width, Screen.height));
        string path = Path.Combine(Device.AlbumPath, album, file + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pgm");
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var header = Encoding.ASCII.GetBytes("P5\n" + Screen.width + " " + Screen.height + "\n255\n");
            using (var f = File.Create(path)) { f.Write(header); f.Write(new byte[Screen.width * Screen.height]); }
            saved = SaveStatus.SAVED;
            Console.WriteLine("[screenshot] saved " + path);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            saved = SaveStatus.DENIED;
            Console.WriteLine("[screenshot] could not save " + path);
        }
        OnScreenshotSaved?.Invoke(path);
    };
}
