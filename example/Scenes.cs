// The scenes, built in code as the editor would hold them: the objects, names, tags and
// references that the scripts look up, and the buttons wired to their handlers.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuforia;
using Image = UnityEngine.UI.Image;

public static class Scenes
{
    /// <summary>
    /// Pairs each scene name with the builder that Engine runs to fill that scene; several builders
    /// are inline lambdas that only add a camera and one object carrying a script.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("LoadMovie", LoadMovieScene);
        Engine.RegisterScene("Homepage", Homepage);
        Engine.RegisterScene("Help", Help);
        Engine.RegisterScene("Browse", BrowseScene);
        Engine.RegisterScene("LoadAr", () => { MainCamera(); Obj("LoadAr").AddComponent<LoadAr>(); });
        Engine.RegisterScene("Ar", Ar);
        Engine.RegisterScene("LoadQR", () => { MainCamera(); Obj("LoadQR").AddComponent<LoadQR>(); });
        Engine.RegisterScene("CheckQRCode", CheckQRCode);
        // Test receives ten prefabs named Person0 to Person9, built from XML through Prefab, in an
        // array indexed by that number.
        Engine.RegisterScene("Test", () => { MainCamera(); Obj("Test").AddComponent<Test>().pers = Enumerable.Range(0, 10).Select(i => Prefab("<GameObject name='Person" + i + "'/>")).ToArray(); });
        Engine.RegisterScene("testEffect", () => { MainCamera(); Obj("testEffect").AddComponent<testEffect>().effectobjprefab = Prefab("<GameObject name='Effect'><ParticleEmitter/></GameObject>"); });
        // testLoom and testxml build no camera, only the object that carries their script.
        Engine.RegisterScene("testLoom", () => Obj("LoomTester").AddComponent<testLoom>());
        Engine.RegisterScene("testxml", () => Obj("testxml").AddComponent<testxml>());
        Engine.RegisterScene("test", () => { MainCamera(); Obj("test").AddComponent<test>(); });
        Engine.RegisterScene("Manager", ManagerScene);
    }

    // ---- building blocks ----
    static GameObject Obj(string name, Transform parent = null, Vector3 position = default)
    {
        // Every helper below builds on Obj. SetParent runs with worldPositionStays false before
        // localPosition is set, so position is taken within the parent; with no parent it is the
        // world position at the scene root.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// Parses the XML text into an element tree inside a builder that Engine.Asset receives, with
    /// AssetBundle.Build making the object; malformed XML makes XElement.Parse throw inside that
    /// builder.
    /// </summary>
    static GameObject Prefab(string xml) => Engine.Asset(() => AssetBundle.Build(XElement.Parse(xml), null));

    static Camera MainCamera(Vector3 position = default)
    {
        // The "MainCamera" tag is what makes this camera the one that Camera.main returns to
        // scripts.
        var cam = Obj("Main Camera", null, position);
        cam.tag = "MainCamera";
        return cam.AddComponent<Camera>();
    }

    /// <summary>A screen canvas: its position is the screen's centre, in pixels.</summary>
    static Transform Canvas(string name = "Canvas")
    {
        var go = Obj(name);
        var rt = go.AddComponent<RectTransform>();
        // The canvas takes the screen centre as its position and the full screen as its size: on a
        // 1024×768 screen it sits at (512, 384, 0) and its rect covers pixels 0 to 1024 across and
        // 0 to 768 up.
        rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        go.AddComponent<Canvas>();
        go.AddComponent<GraphicRaycaster>();
        // Only one EventSystem is created, however many canvases a scene builds; without one,
        // Button and Toggle would get no clicks.
        if (EventSystem.current == null) Obj("EventSystem").AddComponent<EventSystem>();
        return go.transform;
    }

    /// <summary>
    /// Each element is placed by anchoredPosition relative to its parent's anchors, with a default
    /// size of 160×60; active is applied last, so an element built inactive still has its
    /// RectTransform set.
    /// </summary>
    static GameObject UI(string name, Transform parent, float x, float y, float w = 160, float h = 60, bool active = true)
    {
        var go = Obj(name, parent);
        var rt = go.AddComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent, float x = 0, float y = 0, string text = "")
    {
        // Label passes no width or height, so every label gets the 160×60 default from UI.
        var t = UI(name, parent, x, y).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Image Picture(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 100, bool active = true)
    {
        var img = UI(name, parent, x, y, w, h, active).AddComponent<Image>();
        // The sprite is a fresh Sprite that carries only the element's own name, so each picture
        // is known by that name.
        img.sprite = Sprite(name);
        return img;
    }

    /// <summary>A button with a Text child; `method` is wired on `target` as the inspector would.</summary>
    static Button Btn(string name, Transform parent, float x, float y, UnityEngine.Object target = null, string method = null, string label = "")
    {
        // The label child is always named "Text"; LabelOf depends on that name to find it again.
        var go = UI(name, parent, x, y);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        Label("Text", go.transform, 0, 0, label);
        // The handler is passed only as a method-name string, so renaming the handler on the
        // target is not caught when the code compiles; without a target the button gets no
        // listener at all.
        if (target != null) b.onClick.AddPersistentListener(target, method);
        return b;
    }

    static Toggle Tog(string name, Transform parent, float x, float y, ToggleGroup group, string labelPath = "Text")
    {
        var go = UI(name, parent, x, y);
        go.AddComponent<Image>();
        var t = go.AddComponent<Toggle>();
        t.group = group;
        var parts = labelPath.Split('/');
        Transform at = go.transform;
        // For a labelPath such as "Button0/Text" this loop adds an intermediate child Button0
        // under the toggle, and Label then puts Text beneath it; the default "Text" adds no
        // intermediate level.
        foreach (var p in parts.Take(parts.Length - 1)) at = UI(p, at, 0, 0).transform;
        Label(parts.Last(), at);
        return t;
    }

    static Sprite Sprite(string name) => new Sprite { name = name };
    /// <summary>
    /// Find returns null when no child is named "Text", and GetComponent on that throws, so LabelOf
    /// suits only objects built by Btn.
    /// </summary>
    static Text LabelOf(Component button) => button.transform.Find("Text").GetComponent<Text>();

    static T Set<T>(T target, string field, object value)
    {
        // Looks the field up on the compile-time type T, public or not, and writes it by
        // reflection. A misspelled name makes GetField return null and SetValue throw, and the
        // boxed value must match the field's type.
        typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        return target;
    }

    /// <summary>A camera that sees the canvas as the screen: pixel (x, y) lies on its ray through the screen's (x, y).</summary>
    static Camera ScreenCamera()
    {
        // With the camera's default 60 degree vertical field of view, half the view spans 30
        // degrees, so at distance z the visible half-height is z·tan 30° = Screen.height/2. For a
        // 1024×768 screen, z = 384 / 0.577 ≈ 665, which puts the camera at (512, 384, −665),
        // straight in front of the centre that Canvas uses.
        float z = Screen.height / 2f / (float)Math.Tan(30 * Mathf.Deg2Rad);
        return MainCamera(new Vector3(Screen.width / 2f, Screen.height / 2f, -z));
    }

    static GameObject ScreenCollider(GameObject go)
    {
        var rt = (RectTransform)go.transform;
        // The collider takes the rect's width and height with a depth of 1, so a physics ray from
        // ScreenCamera through a pixel inside the element hits it; the size is read from
        // sizeDelta, so UI must have built the element first.
        go.AddComponent<BoxCollider>().size = new Vector3(rt.sizeDelta.x, rt.sizeDelta.y, 1);
        return go;
    }

    static GameObject DialogPrefab() => Engine.Asset(() =>
    {
        // A 600×400 panel with no parent: OK and Cancel sit on one row 120 below the centre at x
        // −120 and +120, and btn_URL is at the centre.
        var go = UI("Dialog", null, 0, 0, 600, 400);
        go.AddComponent<Image>();
        var d = go.AddComponent<Dialog>();
        d.txt_title = Label("txt_title", go.transform, 0, 80);
        d.btn_ok = Btn("btn_ok", go.transform, -120, -120);
        d.btn_cancel = Btn("btn_cancel", go.transform, 120, -120);
        // txt_ok and txt_cancel are the buttons' own "Text" labels made by Btn, not separate Text
        // objects.
        d.txt_ok = LabelOf(d.btn_ok);
        d.txt_cancel = LabelOf(d.btn_cancel);
        d.btn_URL = Btn("btn_URL", go.transform, 0, 0);
        return go;
    });

    // ---- scenes ----
    static void LoadMovieScene()
    {
        MainCamera();
        Obj("LoadMovie").AddComponent<LoadMovie>();
        var text = Label("Downloader", Canvas("AdCanvas"));
        // The Downloader is given the Text that sits on its own GameObject.
        text.gameObject.AddComponent<Downloader>().text = text;
    }

    static void Homepage()
    {
        // ScreenCamera lines the camera up with the canvas's pixel coordinates, which the
        // colliders added by ScreenCollider rely on.
        ScreenCamera();
        var root = Canvas("UIRoot");
        var homeObj = Obj("homepageobj");
        homeObj.tag = "homepageobj";
        homeObj.AddComponent<AudioSource>().clip = new AudioClip { name = "homepage_music" };
        var home = homeObj.AddComponent<Homepage_UGUI>();
        home.uiroot = root.gameObject;
        home.showtext = Label("showtext", root, 0, 340);
        home.bu = new AudioClip { name = "button_click" };
        home.tstart = Label("tstart", root, -300, 200);
        home.tanim = Label("tanim", root, -100, 200);
        home.tinfo = Label("tinfo", root, 100, 200);
        home.tbrowse = Label("tbrowse", root, 300, 200);
        home.tselelang = Label("tselelang", root, -400, 300);
        home.txtprint = Label("txtprint", root, 400, 300);
        // These handlers are wired by name on Homepage_UGUI; btn_selectLan, btn_setting and the
        // cards get no listener here.
        Btn("btn_start", root, -300, 150, home, "StartAr");
        Btn("btn_anim", root, -100, 150, home, "PlayAnim");
        Btn("btn_browse", root, 300, 150, home, "Explore");
        Btn("btn_help", root, 100, 150, home, "SeleLang");
        Btn("btn_send", root, 400, 150, home, "SendFile");
        Btn("btn_activate", root, 400, -300, home, "ShowActivateDialog");
        home.btn_print = Btn("btn_print", root, 400, 250, home, "Discover");
        home.btn_selectLan = Btn("btn_selectLan", root, -400, 250);
        home.btn_setting = Btn("btn_setting", root, -400, -300);
        // btn_SelectLan is the Transform of btn_selectLan, not a second button.
        home.btn_SelectLan = home.btn_selectLan.transform;
        home.plane_bg = Picture("plane_bg", root, 0, 0, 1024, 768).transform;
        // plane_bg is created after the buttons, so as a later sibling it is drawn over them;
        // turning off its raycast target stops it from catching clicks meant for them.
        home.plane_bg.GetComponent<Image>().raycastTarget = false;
        // Cards run along y = −100 at x = −300 + 200·i, which gives −300, −100, 100 and 300 for i
        // = 0 to 3.
        home.cards = Enumerable.Range(0, 4).Select(i => Btn("card" + i, root, -300 + 200 * i, -100)).ToArray();
        home.blinklight = Obj("blinklight", null, new Vector3(0, 0, -50)).AddComponent<Light>();
        home.blinkspeed = 2; home.baseintense = 1; home.waveintense = 0.5f; home.shiftdelaytime = 2;
        home.dialog_prefab = DialogPrefab();
        // These panels start inactive, the full-screen ones at 1024×768; only printTip gets a
        // collider, sized 400×300, and it takes part in physics raycasts only while active.
        home.panel_collider = UI("panel_collider", root, 0, 0, 1024, 768, false);
        home.printTip = ScreenCollider(UI("printTip", root, 0, 0, 400, 300, false));
        Label("Text", home.printTip.transform);
        home.maskobj = UI("mask", root, 0, 0, 1024, 768, false);
        home.CameraPermision = UI("CameraPermision", root, 0, 0, 400, 100, false);
        Label("Text", home.CameraPermision.transform);

        // settings: the language panel and the settings panel, with Buy on an object active at start
        home.panel_Lan = UI("panel_Lan", root, 0, 0, 500, 500, false);
        home.panel_setting = UI("panel_setting", root, 0, 0, 500, 500, false);
        var buy = Obj("Settings", root).AddComponent<Buy>();
        buy.homepageUGUI = home;
        buy.maskObj = home.maskobj;
        var lanGroup = home.panel_Lan.AddComponent<ToggleGroup>();
        // The four language toggles share lanGroup and stand at y = 150, 50, −50 and −150, each
        // with its label at Button0/Text; countrySprList follows the same order, index for index.
        buy.togList = new[] { "Button8", "Button9", "Button5", "Button2" }.Select((n, i) => Tog(n, home.panel_Lan.transform, 0, 150 - 100 * i, lanGroup, "Button0/Text")).ToArray();
        buy.countrySprList = new[] { "flag_en", "flag_zh", "flag_es", "flag_ko" }.Select(Sprite).ToArray();
        buy.showLanImage = Picture("showLanImage", root, -470, 250, 50, 50);
        var p = home.panel_setting.transform;
        // shareGroup makes the three share toggles exclusive within the settings panel.
        var shareGroup = home.panel_setting.AddComponent<ToggleGroup>();
        buy.tog_share_zh = Tog("tog_share_zh", p, 0, 100, shareGroup);
        buy.tog_share_en = Tog("tog_share_en", p, 0, 0, shareGroup);
        buy.tog_no = Tog("tog_no", p, 0, -100, shareGroup);
        // These are the toggles' own background Images added by Tog, not separate objects.
        buy.tog_img_zh = buy.tog_share_zh.GetComponent<Image>();
        buy.tog_img_en = buy.tog_share_en.GetComponent<Image>();
        buy.disableSprite = Sprite("disabled");
        buy.txt_setting = Label("txt_setting", p, 0, 220);
        buy.txt_share_setting = Label("txt_share_setting", p, 0, 170);
        buy.disableTip = Label("disableTip", p, 0, -170);
        buy.videoshareTip = Label("videoshareTip", p, 0, -210);
        buy.shareTip = UI("shareTip", p, 0, 0, 300, 100, false);
        Btn("btn_close", p, 220, 220, buy, "Close");
    }

    static void Help()
    {
        MainCamera();
        var root = Canvas();
        var help = Obj("Panel_Help", root).AddComponent<Panel_Help>();
        help.colorList = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan };
        // Five 20×20 dots run along y = −330 at x = −100, −50, 0, 50 and 100, one for each of the
        // five colours; the slightly larger circle starts over the first dot.
        help.crileList = Enumerable.Range(0, 5).Select(i => Picture("dot" + i, root, -100 + 50 * i, -330, 20, 20)).ToArray();
        help.cirle = Picture("circle", root, -100, -330, 24, 24);
        // The 5000-wide strip is centred at x = 1041.5, so its left edge lies at 1041.5 − 2500 =
        // −1458.5.
        help.panelParent = Picture("pages", root, 1041.5f, 0, 5000, 600);
        help.firstImg = Picture("page_bg1", root, 0, 0, 1024, 768);
        help.secondImg = Picture("page_bg2", root, 0, 0, 1024, 768);
        help.btn_back = Btn("btn_back", root, -450, 330);
        help.btn_next = Btn("btn_next", root, 450, 0);
        help.btn_prev = Btn("btn_prev", root, -450, 0);
        help.btn_prev.interactable = false;
        // The literal must be 1000f, not 1000, because Set writes the boxed value as it is and an
        // int would not match a float field.
        Set(help, "width", 1000f);
        help.label1 = Label("label1", root); help.label2 = Label("label2", root); help.label3 = Label("label3", root); help.label4 = Label("label4", root);
        help.label5 = Label("label5", root); help.label6 = Label("label6", root); help.label7 = Label("label7", root); help.label8 = Label("label8", root);
    }

    /// <summary>
    /// The name is spliced into the XML unescaped, so it must not contain quotes, '&lt;' or
    /// '&amp;'. For "Bear" the root Bear gets a collider and two clips, a child also named Bear
    /// whose AudioSource clip is "bear_roar", and a Sparkle child.
    /// </summary>
    static GameObject Animal(string name) => Prefab(
        "<GameObject name='" + name + "'><BoxCollider size='2 2 2'/><Animation><clip name='Take 000' length='2'/><clip name='Take 001' length='1.5'/></Animation>"
        + "<GameObject name='" + name + "'><AudioSource clip='" + name.ToLower() + "_roar'/></GameObject>"
        + "<GameObject name='Sparkle'><ParticleEmitter/></GameObject></GameObject>");

    static void BrowseScene()
    {
        MainCamera(new Vector3(0, 4, 12));
        var root = Canvas();
        var browse = Obj("BrowseManager").AddComponent<Browse>();
        browse.lookatpoint = Obj("lookatpoint", null, new Vector3(0, 1, 0)).transform;
        // animals keeps the order Bear, Tiger, Lion, Elephant, Panda.
        browse.animals = new[] { "Bear", "Tiger", "Lion", "Elephant", "Panda" }.Select(Animal).ToArray();
        browse.returnBtn = Btn("btn_return", root, -450, 330, browse, "Return").transform;
        browse.leftBtn = Btn("btn_left", root, -450, 0, browse, "Prev").transform;
        browse.rightBtn = Btn("btn_right", root, 450, 0, browse, "Next").transform;
    }

    static void Ar()
    {
        // Built by hand instead of through MainCamera so that QCARBehaviour sits on the same
        // object; the tag still makes it Camera.main.
        var cam = Obj("ARCamera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<QCARBehaviour>();
        var listener = Obj("audiolistener");
        listener.tag = "audiolistener";
        listener.AddComponent<AudioSource>();
        listener.AddComponent<AudioListener>();
        var root = Canvas("UIRoot");

        var mgrObj = Obj("ArManagerObj");
        mgrObj.tag = "armanagerobj";
        var configs = mgrObj.AddComponent<Configs>();
        mgrObj.AddComponent<TapRecognizer>();
        var preload = mgrObj.AddComponent<PreLoadAll>();
        var armgr = mgrObj.GetComponent<ArManager_UGUI>();
        var cards = Obj("Cards");
        // Three tracked cards stand at x −2, 0 and 2, eight units ahead, each with mTrackableName
        // set to its own object name.
        foreach (var (name, x) in new[] { ("Bear", -2f), ("Tiger", 0f), ("Lion", 2f) })
            Obj(name, cards.transform, new Vector3(x, 0, 8)).AddComponent<TrackableBehaviour>().mTrackableName = name;
        // animal_root holds the single Cards parent, not the three cards.
        preload.animal_root = new[] { cards };
        preload.bg = UI("bg", root, 0, 0, 1024, 768);
        preload.bearsprite = UI("bearsprite", root, 0, 0, 200, 200);
        armgr.effectobj0 = Prefab("<GameObject name='Effect0'><ParticleEmitter/><ParticleAnimator/></GameObject>");
        armgr.effectobj1 = Prefab("<GameObject name='Effect1'><ParticleEmitter/><ParticleAnimator/></GameObject>");
        armgr.ChoosePSColor = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan };
        armgr.showtext = Label("showtext", root, 0, 360);
        armgr.showtext2 = Label("showtext2", root, 0, 330);
        armgr.uiroot = root.gameObject;
        armgr.dialog_prefab = DialogPrefab();
        armgr.panel_collider = UI("panel_collider", root, 0, 0, 1024, 768, false);
        armgr.changelanguagebtn = Btn("btn_language", root, 400, -330, armgr, "ChangeLanguage");
        armgr.changlanguagebtntext = LabelOf(armgr.changelanguagebtn);
        var list = UI("LangList", root, 110, -390, 200, 300);
        armgr.allcountrybtn = list;
        armgr.rectPanel = (RectTransform)list.transform;
        // Ten buttons share five slots: y = 120 − 60·(i % 5) gives 120, 60, 0, −60 and −120 for i
        // = 0 to 4, and buttons 5 to 9 land on the same five positions.
        armgr.country = Enumerable.Range(0, 10).Select(i => Btn("Button" + i, list.transform, 0, 120 - 60 * (i % 5)).gameObject).ToArray();
        // countryflag lines up with country by index: each i that is a defined Langue value gets
        // the sprite "flag_" plus that value's name, and every other index holds null.
        armgr.countryflag = Enumerable.Range(0, 10).Select(i => Enum.IsDefined(typeof(Langue), i) ? Sprite("flag_" + (Langue)i) : null).ToArray();
        // countrylogo is an empty array, not null.
        armgr.countrylogo = new Sprite[0];
        var select = Obj("LangSelect").AddComponent<UISelectList>();
        select.seletBtn = armgr.changelanguagebtn;
        select.tracPanel = armgr.rectPanel;
        // UISelectList gets the ARCamera's Camera, the only camera this scene builds.
        select.cam = cam.GetComponent<Camera>();
        // Both fields refer to the same UISelectList.
        armgr.uiselectScript = armgr.UISelectScript = select;
        Btn("btn_focus", root, 450, 0, configs, "ReSetFocusMode");
        Btn("btn_switch", root, 450, -60, armgr, "SwitchCamera");

        // ui and watermark are full-screen layers controlled through CanvasGroups that both
        // VideoControll and SaveImage hold; the watermark starts fully transparent.
        var ui = UI("ui", root, 0, 0, 1024, 768);
        var uiGroup = ui.AddComponent<CanvasGroup>();
        var water = UI("watermark", root, 0, 0, 1024, 768);
        var waterGroup = water.AddComponent<CanvasGroup>();
        waterGroup.alpha = 0;
        var vc = Obj("VideoControll", root).AddComponent<VideoControll>();
        vc.ui = uiGroup;
        vc.waterGroup = waterGroup;
        vc.photoWaterTxt = Label("photoWaterTxt", water.transform);
        vc.tran_contorll = UI("controllPanel", ui.transform, 400, 0, 120, 600).transform;
        var t = vc.tran_contorll;
        vc.btn_scalebig = Btn("btn_zoomin", t, 0, 240);
        vc.btn_scaleSmall = Btn("btn_zoomout", t, 0, 160);
        vc.btn_Reset = Btn("btn_reset", t, 0, 80);
        vc.btn_saveImag = Btn("btn_photo", t, 0, 0);
        vc.btn_start = Btn("btn_record", t, 0, -80);
        vc.btn_controll = Btn("btn_controll", ui.transform, 330, 0);
        vc.btn_back = Btn("btn_back", ui.transform, -450, 330, armgr, "Return");
        vc.txtshow = Label("txtshow", ui.transform, 0, 300);
        vc.cdsprite = new[] { Sprite("cd1"), Sprite("cd2"), Sprite("cd3") };
        vc.cdimage = Picture("countdown", root, 0, 0, 200, 200, false);
        vc.sroll = UI("progress", root, 0, -340, 600, 30, false).AddComponent<Scrollbar>();
        vc.shortTip = Picture("shortTip", root, 0, 0, 500, 200);
        // shortTip is scaled to zero instead of being deactivated, so it stays active but
        // invisible until something scales it up.
        vc.shortTip.transform.localScale = Vector3.zero;
        Label("Text", vc.shortTip.transform);
        vc.btnControllObj = UI("btnControll", root, 0, -150, 400, 100, false);
        vc.btn_share = Btn("btn_share", vc.btnControllObj.transform, -100, 0);
        vc.btn_cancel = Btn("btn_cancel", vc.btnControllObj.transform, 100, 0);
        vc.txtShare = LabelOf(vc.btn_share);
        vc.txtCancel = LabelOf(vc.btn_cancel);
        vc.wechatShareManager = Obj("WeChat").AddComponent<WeChatPluginScript>();
        // Resources.Load returns null when there is no VideoTips asset, and casting null leaves
        // file null; an asset of another type makes the cast throw.
        vc.file = (TextAsset)Resources.Load("VideoTips");

        var save = Obj("SaveImage", root).AddComponent<SaveImage>();
        save.ui = uiGroup;
        save.waterUI = waterGroup;
        save.saveTip = Picture("saveTip", root, 0, 550, 400, 100);
        save.errorTip = Picture("errorTip", root, 0, 550, 400, 100);
        save.btn_save = Btn("btn_save", ui.transform, 400, -300, save, "OnSaveScreenshotPress");
        // SaveImage gets the same record, zoom-in and reset Button objects that VideoControll
        // holds, not copies.
        save.btn_Rce = vc.btn_start;
        save.ScaleButton = vc.btn_scalebig;
        save.ReloadButton = vc.btn_Reset;
        save.ZoomInImage = Sprite("zoomin");
        save.ZoomOutImage = Sprite("zoomout");
    }

    static void CheckQRCode()
    {
        var cam = Obj("ARCamera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<QCARBehaviour>();
        // CheckQrCodeLogin sits on the camera object itself.
        var check = cam.AddComponent<CheckQrCodeLogin>();
        var root = Canvas();
        check.scantip = Label("scantip", root, 0, 330);
        check.returnbtn = Btn("btn_return", root, -450, 330);
        check.returnbtn1 = Btn("btn_return1", root, 0, -330);
        check.wait_loading = UI("wait_loading", root, 0, 0, 100, 100, false);
        check.wait_label = Label("wait_label", root, 0, -250);
        // Label has no active parameter, so the wait label is hidden after it is built.
        check.wait_label.gameObject.SetActive(false);
    }

    static void ManagerScene()
    {
        var go = Obj("Manager");
        // The Manager object also serves as the main camera.
        go.tag = "MainCamera";
        go.AddComponent<Camera>();
        var mgr = go.AddComponent<Manager>();
        mgr.iso = new Texture2D(2048, 1536);
        // All three fields share one 64×64 texture.
        mgr.change = mgr.english = mgr.motion = new Texture2D(64, 64);
        mgr.cards = new[] { "Card0", "Card1" }.Select((name, i) =>
        {
            // Each card is built straight with AssetBundle.Build and then given an
            // EffectController; x = 4·i − 2 places Card0 at −2 and Card1 at 2, both at z = 5.
            var card = AssetBundle.Build(XElement.Parse("<GameObject name='" + name + "' position='" + (4 * i - 2) + " 0 5'><Animation>"
                + "<clip name='Take 000' length='2'/><clip name='Take 001' length='1'/><clip name='Take 002' length='1'/></Animation>"
                + "<GameObject name='Emit1'><ParticleEmitter/></GameObject><GameObject name='Wav1'><AudioSource clip='" + name.ToLower() + "_sound'/></GameObject></GameObject>"), null);
            var fx = card.AddComponent<EffectController>();
            // Find relies on the Emit1 and Wav1 children named in the XML above; renaming either
            // would make Find return null and GetComponent throw.
            fx.emit1 = card.transform.Find("Emit1").GetComponent<ParticleEmitter>();
            fx.emit1Delay = 0.2f;
            fx.wav1 = card.transform.Find("Wav1").GetComponent<AudioSource>();
            fx.wav1Delay = 0.5f;
            return card;
        }).ToArray();
    }
}
