// Stand-in for the Vuforia AR plug-in (namespace Vuforia): a camera device whose frames come from a
// binary PGM file that the player sets (the same Image refreshed each frame while the camera
// runs), an object tracker, and trackables that tell their handlers the status at registration
// and on the player's found/lost while the tracker runs. Written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND, UNKNOWN, UNDEFINED, DETECTED, TRACKED, EXTENDED_TRACKED }

        public string mTrackableName;
        Status status = Status.NOT_FOUND;
        readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public string TrackableName => mTrackableName;

        /// <summary>The handler hears the current status at once, as Vuforia does.</summary>
        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
            handler.OnTrackableStateChanged(status, status);
        }

        /// <summary>Not a Vuforia API: the camera finds or loses the card; heard only while the object tracker runs.</summary>
        public static void Track(string trackableName, bool found)
        {
            var cards = Engine.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<TrackableBehaviour>()).Where(t => t.TrackableName == trackableName).ToList();
            if (cards.Count == 0) { Console.WriteLine("[vuforia] no trackable " + trackableName); return; }
            if (!ObjectTracker.Running) { Console.WriteLine("[vuforia] tracker stopped: " + trackableName + " not seen"); return; }
            Console.WriteLine("[vuforia] " + trackableName + (found ? " found" : " lost"));
            foreach (var card in cards)
            {
                Status before = card.status;
                card.status = found ? Status.TRACKED : Status.NOT_FOUND;
                foreach (var h in card.handlers.ToList()) h.OnTrackableStateChanged(before, card.status);
            }
        }
    }

    /// <summary>The AR camera: starts the camera and the tracker when it starts, stops them when it goes.</summary>
    public class QCARBehaviour : MonoBehaviour
    {
        void Start()
        {
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
            CameraDevice.Instance.Start();
            TrackerManager.Instance.GetTracker<ObjectTracker>().Start();
        }

        void OnDestroy()
        {
            TrackerManager.Instance.GetTracker<ObjectTracker>().Stop();
            CameraDevice.Instance.Stop();
            CameraDevice.Instance.Deinit();
        }
    }

    public static class QCARRuntimeUtilities
    {
        public static bool IsQCAREnabled() => true;
    }

    public class Image
    {
        public enum PIXEL_FORMAT { UNKNOWN_FORMAT, RGB565, RGB888, GRAYSCALE, RGBA8888 }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int BufferWidth => Width;
        public int BufferHeight => Height;
        public byte[] Pixels { get; internal set; } = new byte[0];
        public PIXEL_FORMAT PixelFormat { get; internal set; }
        internal byte[] source;   // the frame the pixels were made from
    }

    public class CameraDevice
    {
        public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO, FOCUS_MODE_INFINITY, FOCUS_MODE_MACRO }
        public enum CameraDeviceMode { MODE_DEFAULT, MODE_OPTIMIZE_SPEED, MODE_OPTIMIZE_QUALITY }
        public struct VideoModeData { public int width, height; }

        public static CameraDevice Instance { get; private set; } = new CameraDevice();

        /// <summary>Not a Vuforia API: the binary PGM file the camera sees (null: a blank 640x480 view).</summary>
        public static string FrameFile;

        bool initialized, started;
        readonly Dictionary<Image.PIXEL_FORMAT, Image> images = new Dictionary<Image.PIXEL_FORMAT, Image>();
        (int w, int h, byte[] gray) frame = (640, 480, new byte[640 * 480]);
        (string path, DateTime stamp) loaded;

        public bool Init(CameraDirection direction)
        {
            initialized = true;
            Console.WriteLine("[camera] init " + direction);
            return true;
        }
        public bool Deinit() { initialized = started = false; Console.WriteLine("[camera] deinit"); return true; }
        public bool Start()
        {
            if (!initialized) return false;
            started = true;
            Console.WriteLine("[camera] start");
            Refresh();
            return true;
        }
        public bool Stop() { if (started) Console.WriteLine("[camera] stop"); started = false; return true; }

        public bool SetFocusMode(FocusMode mode)
        {
            if (initialized) Console.WriteLine("[camera] focus " + mode);
            return initialized;
        }

        public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
        {
            if (enabled && !images.ContainsKey(format)) images[format] = new Image { PixelFormat = format };
            if (!enabled) images.Remove(format);
            Refresh();
            return true;
        }

        /// <summary>
        /// The mode argument is ignored here, and every mode gets the current frame's size (640x480
        /// until a frame file is read), whereas Vuforia reports the video mode that goes with the
        /// requested mode.
        /// </summary>
        public VideoModeData GetVideoMode(CameraDeviceMode mode) => new VideoModeData { width = frame.w, height = frame.h };

        /// <summary>The same Image every call; its pixels follow the frame while the camera runs.</summary>
        public Image GetCameraImage(Image.PIXEL_FORMAT format) => images.TryGetValue(format, out var img) ? img : null;

        void Refresh()
        {
            if (!started) return;
            if (FrameFile != null && File.Exists(FrameFile) && (FrameFile, File.GetLastWriteTimeUtc(FrameFile)) is var stamp && stamp != loaded)
            {
                loaded = stamp;
                frame = ReadPgm(File.ReadAllBytes(FrameFile));
            }
            // An image is converted again only when the frame has changed since.
            foreach (var img in images.Values.Where(i => i.source != frame.gray))
            {
                img.source = frame.gray;
                img.Width = frame.w; img.Height = frame.h;
                // GRAYSCALE images share the frame's own gray array. Every other format repeats
                // each gray byte: three times for RGB888 and twice for all the rest. So an
                // RGBA8888 image holds two bytes per pixel in this stub, where Vuforia gives four.
                // RGB565 bytes here are two copies of the gray value, not packed colour.
                img.Pixels = img.PixelFormat == Image.PIXEL_FORMAT.GRAYSCALE ? frame.gray
                    : frame.gray.SelectMany(g => Enumerable.Repeat(g, img.PixelFormat == Image.PIXEL_FORMAT.RGB888 ? 3 : 2)).ToArray();
            }
        }

        /// <summary>Binary PGM (P5, 8 bits).</summary>
        static (int, int, byte[]) ReadPgm(byte[] data)
        {
            int pos = 0;
            string Token()
            {
                while (pos < data.Length && (char.IsWhiteSpace((char)data[pos]) || data[pos] == '#'))
                    if (data[pos] == '#') while (pos < data.Length && data[pos] != '\n') pos++; else pos++;
                int start = pos;
                while (pos < data.Length && !char.IsWhiteSpace((char)data[pos])) pos++;
                return Encoding.ASCII.GetString(data, start, pos - start);
            }
            if (Token() != "P5") throw new InvalidDataException("not a binary PGM file");
            int w = int.Parse(Token()), h = int.Parse(Token());
            Token();
            pos++;
            return (w, h, data.Skip(pos).Take(w * h).ToArray());
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.Tick += () => Instance.Refresh();
            Engine.Resetting += () => { Instance = new CameraDevice(); FrameFile = null; ObjectTracker.Running = false; };
        }
    }

    public abstract class Tracker
    {
        public abstract bool Start();
        public abstract void Stop();
    }

    public class ObjectTracker : Tracker
    {
        internal static bool Running;
        public override bool Start() { if (!Running) Console.WriteLine("[vuforia] tracker start"); Running = true; return true; }
        public override void Stop() { if (Running) Console.WriteLine("[vuforia] tracker stop"); Running = false; }
        public bool ResetExtendedTracking() => true;
    }

    public class TrackerManager
    {
        public static TrackerManager Instance { get; } = new TrackerManager();
        readonly ObjectTracker tracker = new ObjectTracker();
        public T GetTracker<T>() where T : Tracker => tracker as T;
    }
}
