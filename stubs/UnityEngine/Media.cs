// Stand-in for Unity's assets and media (UnityEngine: WWW, AssetBundle, TextAsset, AudioClip,
// AudioSource, Texture2D, Sprite, Animation, ParticleEmitter, Light, Renderer, GUI): no renderer and
// no speaker, so what would be played is logged; WWW loads files, the APK's StreamingAssets and
// http (through http_proxy) in the background, each done by the end of the frame it began in; bundles are the placeholder XML format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => WWW.Decode(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public class Texture : Object
    {
        public virtual int width { get; }
        public virtual int height { get; }
    }

    public sealed class Texture2D : Texture
    {
        readonly int w, h;
        public Texture2D(int width, int height) { w = width; h = height; }
        public override int width => w;
        public override int height => h;
        /// <summary>No renderer: the screen reads back black.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        /// <summary>
        /// Apply stores nothing, and GetPixels32 always gives width × height opaque black pixels
        /// whatever was read or set, while Unity returns the texture's own pixel data.
        /// </summary>
        public Color32[] GetPixels32() => Enumerable.Repeat(new Color32(0, 0, 0, 255), w * h).ToArray();
    }

    public sealed class Sprite : Object { }
    public sealed class GUISkin : Object { }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }

        /// <summary>A clip from WAV data: its length comes from the header; null for anything else.</summary>
        internal static AudioClip FromWav(byte[] data, string name)
        {
            if (data == null || data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF") return null;
            int channels = 1, rate = 8000, bits = 8, pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                if (id == "fmt ") { channels = BitConverter.ToInt16(data, pos + 10); rate = BitConverter.ToInt32(data, pos + 12); bits = BitConverter.ToInt16(data, pos + 22); }
                // The clip keeps only a name and a length worked out from the fmt and data chunk
                // sizes, with no samples, unlike Unity, whose clip holds the decoded audio.
                if (id == "data") return new AudioClip { name = name, length = (float)size / (rate * channels * (bits / 8)) };
                pos += 8 + size + (size & 1);
            }
            return null;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public void Play() => Console.WriteLine("[audio] " + name + " plays " + (clip ? clip.name : "nothing"));
        public void Stop() => Console.WriteLine("[audio] " + name + " stops");
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) =>
            Console.WriteLine("[audio] play " + (clip ? clip.name + " (" + clip.length.ToString("F2", CultureInfo.InvariantCulture) + " s)" : "nothing") + " at " + position);
        internal override string Describe() => "audio " + (clip ? clip.name : "none");
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient direct = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        static readonly Dictionary<string, HttpClient> proxied = new Dictionary<string, HttpClient>();
        readonly Task task;
        byte[] data;
        string failure;
        AssetBundle bundle;
        public readonly string url;

        static readonly List<Task> loading = new List<Task>();

        public WWW(string url)
        {
            this.url = url;
            task = Task.Run(Load);
            lock (loading) loading.Add(task);
        }

        /// <summary>A load finishes within the frame it started in (game time runs faster than the network), so runs repeat.</summary>
        [ModuleInitializer]
        internal static void Hook() => Engine.Tick += () =>
        {
            Task[] all;
            lock (loading) { all = loading.ToArray(); loading.Clear(); }
            Task.WaitAll(all);
        };

        /// <summary>
        /// The version is ignored and nothing is cached, so every call starts a fresh load, while
        /// Unity keeps a cache keyed by version and reuses it.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public bool isDone => task.IsCompleted;
        public string error => isDone ? failure : null;
        public byte[] bytes => isDone ? data ?? new byte[0] : new byte[0];
        public string text => Decode(bytes);
        public AudioClip audioClip => AudioClip.FromWav(data, Path.GetFileNameWithoutExtension(new Uri(url.Replace("jar:", "")).AbsolutePath));
        public AssetBundle assetBundle => bundle ??= data == null ? null : AssetBundle.Parse(data);
        /// <summary>
        /// Does nothing, so a load already running still finishes, unlike Unity, whose Dispose
        /// aborts the request and frees it.
        /// </summary>
        public void Dispose() { }

        internal static string Decode(byte[] data)
        {
            string s = Encoding.UTF8.GetString(data);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        void Load()
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://")) LoadHttp();
                else data = File.ReadAllBytes(LocalPath(url));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                failure = "Couldn't open file " + url;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                failure = "Cannot connect to destination host";
            }
        }

        void LoadHttp()
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
            HttpClient client = direct;
            if (!string.IsNullOrEmpty(proxy))
                lock (proxied)
                    if (!proxied.TryGetValue(proxy, out client))
                        proxied[proxy] = client = new HttpClient(new HttpClientHandler { Proxy = new WebProxy(proxy), UseProxy = true }) { Timeout = TimeSpan.FromSeconds(15) };
            using var response = client.GetAsync(url).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode) { failure = (int)response.StatusCode + " " + response.ReasonPhrase; return; }
            data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }

        /// <summary>file:// paths, and jar:file://&lt;dataPath&gt;!/assets/... as the APK packs StreamingAssets.</summary>
        internal static string LocalPath(string url)
        {
            string path;
            int jar = url.IndexOf("!/assets/", StringComparison.Ordinal);
            if (url.StartsWith("jar:") && jar >= 0) path = Path.Combine(Application.streamingAssetsPath, url.Substring(jar + "!/assets/".Length));
            else if (url.StartsWith("file://")) path = "/" + url.Substring("file://".Length).TrimStart('/');
            else path = url;
            return File.Exists(path) ? path : MatchCase(path) ?? path;
        }

        /// <summary>A path that misses only by letter case finds the file, as the editor on a case-blind disk does.</summary>
        static string MatchCase(string path)
        {
            string current = "/";
            foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(current)) return null;
                current = Directory.EnumerateFileSystemEntries(current).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (current == null) return null;
            }
            return current;
        }
    }

    /// <summary>Placeholder bundles: an XML file holding a TextAsset or a GameObject tree.</summary>
    public sealed class AssetBundle : Object
    {
        public Object mainAsset { get; private set; }
        /// <summary>
        /// Does nothing whatever the argument, so mainAsset stays usable, while Unity frees the
        /// bundle and, with true, also destroys the objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }

        internal static AssetBundle Parse(byte[] data)
        {
            XElement root;
            try { root = XElement.Parse(WWW.Decode(data)); }
            catch (System.Xml.XmlException) { return null; }
            if (root.Name == "TextAsset") return new AssetBundle { mainAsset = new TextAsset(Encoding.UTF8.GetBytes(root.Value)) { name = "TextAsset" } };
            return new AssetBundle { mainAsset = Engine.Asset(() => Build(root, null)) };
        }

        /// <summary>Builds a GameObject tree from the placeholder format (also used by the player for its prefabs).</summary>
        public static GameObject Build(XElement e, Transform parent)
        {
            var go = new GameObject((string)e.Attribute("name") ?? "GameObject");
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.Attribute("scale") != null) go.transform.localScale = Vector3.Parse((string)e.Attribute("scale"));
            if (e.Attribute("position") != null) go.transform.localPosition = Vector3.Parse((string)e.Attribute("position"));
            foreach (var c in e.Elements())
                switch (c.Name.LocalName)
                {
                    case "GameObject": Build(c, go.transform); break;
                    case "BoxCollider":
                        var box = go.AddComponent<BoxCollider>();
                        if (c.Attribute("size") != null) box.size = Vector3.Parse((string)c.Attribute("size"));
                        break;
                    case "Animation":
                        var anim = go.AddComponent<Animation>();
                        foreach (var clip in c.Elements("clip"))
                            anim.AddClip(new AnimationClip { name = (string)clip.Attribute("name"), length = (float)clip.Attribute("length") }, (string)clip.Attribute("name"));
                        break;
                    case "AudioSource":
                        go.AddComponent<AudioSource>().clip = c.Attribute("clip") == null ? null : new AudioClip { name = (string)c.Attribute("clip") };
                        break;
                    case "ParticleEmitter": go.AddComponent<ParticleEmitter>(); break;
                    case "ParticleAnimator": go.AddComponent<ParticleAnimator>(); break;
                }
            return go;
        }
    }

    public enum QueueMode { CompleteOthers, PlayNow }

    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public sealed class AnimationClip : Object
    {
        public float length;
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public void AddEvent(AnimationEvent evt) => events.Add(evt);
    }

    public sealed class AnimationState
    {
        public AnimationClip clip;
        public string name => clip.name;
        public float time;
        internal bool playing;
        internal float fadeOutAt = float.MaxValue;
    }

    /// <summary>Plays clips over game time; events fire as play passes their time; queued clips follow.</summary>
    public sealed class Animation : Behaviour
    {
        internal List<AnimationState> states = new List<AnimationState>();
        internal List<string> queue = new List<string>();
        public AnimationClip clip;

        public void AddClip(AnimationClip c, string newName)
        {
            // newName is ignored: the state is named by the clip's own name, so a lookup by
            // newName fails when the two differ, unlike Unity, which names the state newName.
            states.Add(new AnimationState { clip = c });
            if (clip == null) clip = c;
        }
        public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public bool isPlaying => states.Any(s => s.playing);

        public bool Play(string name) => Start(name, 0);
        public void CrossFade(string name, float fadeLength = 0.3f) => Start(name, fadeLength);
        public AnimationState CrossFadeQueued(string name, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers)
        {
            if (queue == QueueMode.PlayNow || !isPlaying) Start(name, fadeLength);
            else this.queue.Add(name);
            return this[name];
        }
        public void Rewind() { foreach (var s in states) s.time = 0; }

        bool Start(string name, float fade)
        {
            var state = this[name];
            if (state == null) { Debug.LogError("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
            foreach (var s in states.Where(s => s.playing && s != state)) s.fadeOutAt = fade > 0 ? Time.time + fade : Time.time;
            foreach (var s in states.Where(s => s.fadeOutAt <= Time.time)) s.playing = false;
            state.playing = true; state.time = 0; state.fadeOutAt = float.MaxValue;
            queue.Clear();
            Console.WriteLine("[anim] " + name + " on " + base.name);
            return true;
        }

        void Advance()
        {
            foreach (var s in states.Where(s => s.playing).ToList())
            {
                float before = s.time;
                s.time += Time.deltaTime;
                foreach (var e in s.clip.events.Where(e => e.time >= before && e.time < s.time).ToList())
                    gameObject.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
                if (s.time >= s.clip.length || Time.time >= s.fadeOutAt) s.playing = false;
            }
            if (!isPlaying && queue.Count > 0) { string next = queue[0]; Start(next, 0); }
        }

        internal override void AfterClone(Component original)
        {
            var o = (Animation)original;
            states = o.states.Select(s => new AnimationState { clip = s.clip }).ToList();
            queue = new List<string>();
        }

        internal override string Describe() => "animation " + (states.LastOrDefault(s => s.playing && s.fadeOutAt == float.MaxValue)?.name ?? "stopped");

        [ModuleInitializer]
        internal static void Hook() => Engine.Tick += () =>
        {
            foreach (var a in Engine.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Animation>()).Where(a => a.enabled).ToList())
                a.Advance();
        };
    }

    public sealed class ParticleEmitter : Behaviour
    {
        public bool emit = true;
        public int particleCount;
        /// <summary>
        /// Only adds count to particleCount and spawns nothing, unlike Unity, which emits that many
        /// particles.
        /// </summary>
        public void Emit(int count) => particleCount += count;
        internal override string Describe() => "particles enabled " + enabled + " emit " + emit + " count " + particleCount;
    }

    public sealed class ParticleAnimator : Component
    {
        public Color[] colorAnimation = Enumerable.Repeat(Color.white, 5).ToArray();
        internal override string Describe() => "colour " + colorAnimation[0];
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1;
        internal override string Describe() => "intensity " + intensity.ToString("F2", CultureInfo.InvariantCulture);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public sealed class GUIText : Behaviour
    {
        public string text;
    }

    /// <summary>Immediate-mode GUI: a button is pressed in the frame the pointer is released inside it (y from the top).</summary>
    public static class GUI
    {
        public static GUISkin skin;
        /// <summary>
        /// Draws nothing, unlike Unity, which draws the texture inside the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Button(Rect position, Texture image) => Released(position);
        static bool Released(Rect r) => Input.GetMouseButtonUp(0) && r.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
    }
}
