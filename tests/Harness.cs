// Runs the player in this process, as its commands would, and gives back what it printed. The
// engine is one per process, so no two tests run at once. Every run's http_proxy points at this
// machine: the stand-in server on a free loopback port, or a closed port.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    static StandInServer.StandInServer server;

    static Harness() => UseNoServer();

    public static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "Server", "data"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    public static void UseServer()
    {
        server ??= StandInServer.StandInServer.Start(0, Path.Combine(Root, "stubs", "Server", "data"));
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
    }

    public static void UseNoServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port);
        probe.Stop();
    }

    /// <summary>Starts the player with its options (a new process would start the scripts' statics afresh) and runs the commands.</summary>
    public static string Play(string options, params string[] commands)
    {
        GlobalVal.SetCurLang(string.Empty);
        GlobalVal.btry = true;
        GlobalVal.audiolang = Langue.none;
        GlobalVal.mode = Mode.normal;
        NetTool.IP = string.Empty;
        Buy.CurrentLanSetting = default;
        return Capture(() =>
        {
            Player.Start(options.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Execute(commands);
        });
    }

    /// <summary>A run that goes from the homepage's Start AR into the Ar scene, before the Ar scene's first frame.</summary>
    public static string ToAr(string lang, params string[] commands) =>
        Play("--lang " + lang, new[] { "frames 2", "click btn_start", "frames 2" }.Concat(commands).ToArray());

    /// <summary>More commands in the same run.
    public static string More(params string[] commands) => Capture(() => Execute(commands));

    static void Execute(string[] commands)
    {
        foreach (var c in commands) if (!Player.Execute(c)) break;
    }

    public static string Show(string name) => Player.Show(name);

    public static string Capture(Action act)
    {
        var old = Console.Out;
        var sw = new StringWriter();
        Console.SetOut(sw);
        try { act(); }
        finally { Console.SetOut(old); }
        return sw.ToString();
    }

    public static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    /// <summary>A 640x480 camera frame (binary PGM) with the QR code of the text in its centre, or blank.</summary>
    public static string Frame(string text)
    {
        int w = 640, h = 480;
        var px = new byte[w * h];
        Array.Fill(px, (byte)255);
        if (text != null)
        {
            var m = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 200, 200);
            for (int y = 0; y < m.Height; y++)
                for (int x = 0; x < m.Width; x++)
                    if (m[x, y]) px[(y + (h - m.Height) / 2) * w + x + (w - m.Width) / 2] = 0;
        }
        string file = Path.Combine(Path.GetTempPath(), "frame-" + Guid.NewGuid().ToString("N") + ".pgm");
        using (var f = File.Create(file)) { f.Write(Encoding.ASCII.GetBytes("P5\n" + w + " " + h + "\n255\n")); f.Write(px); }
        return file;
    }
}
