// One test a job, through the scripts as the player joins them.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// Drives the player end to end: each test starts a run with Play, adds script steps with More, and
/// checks the log text these return, the text Show prints for a named object, PlayerPrefs and the
/// current scene name. A second Play that is given the same --device folder sees what the first run
/// saved there. The settings and ad tests point --device at a new temp folder so they start with
/// nothing saved. Tests that talk to the licence or update host call UseServer or UseNoServer
/// before Play.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Spanish has its own start text, but French falls back to English, both on screen and in the
    /// lastLan pref.
    /// </summary>
    [Theory]
    [InlineData("es", "Iniciar RA")]
    [InlineData("fr", "Start AR")]
    public void HomepageStartsInTheDeviceLanguageAndItsButtonsWork(string lang, string start)
    {
        // Three frames let the homepage finish starting up before anything is read.
        Play("--lang " + lang, "frames 3");
        Assert.Contains("text \"" + start + "\"", Show("tstart"));
        Assert.Equal(lang == "es" ? "es" : "en", PlayerPrefs.GetString("lastLan"));
        // The default of -1 means a missing key fails this check instead of passing as 0.
        Assert.Equal(0, PlayerPrefs.GetInt("LanguageFlag", -1));

        More("click btn_selectLan");
        Assert.Contains("active True", Show("panel_Lan"));
        // A tap at 900,50, outside the language panel, closes it without choosing a language.
        More("tap 900 50");
        Assert.Contains("active False", Show("panel_Lan"));
        Assert.Contains("[movie] play neobear.mp4", More("click btn_anim"));
        // Exactly one PDF must ship in streaming assets; sending copies it by file name into
        // persistent data and passes that copy to the share call.
        var pdf = Path.Combine(Application.persistentDataPath, Path.GetFileName(Assert.Single(Directory.GetFiles(Application.streamingAssetsPath, "*.pdf"))));
        Assert.Contains("ShareFile(com.unity3d.player.UnityPlayer.currentActivity, " + pdf + ")", More("click btn_send", "frames 3"));
        Assert.True(File.Exists(pdf));
        More("click btn_start", "frames 3");
        Assert.Equal("Ar", Engine.SceneName);
        // On the homepage, Escape quits the app instead of going back.
        Assert.Contains("[app] quit", More("key Escape"));
    }

    [Fact]
    public void SettingsSwitchTheLanguageAndTheVideoSharingAndKeepThem()
    {
        // A unique temp device folder makes the first run start with no saved settings, and the
        // second Play reuses it to prove they were kept.
        string device = Path.Combine(Path.GetTempPath(), "settings-" + System.Guid.NewGuid().ToString("N"));
        Play("--lang en --device " + device, "frames 3", "click btn_selectLan", "click Button9");
        Assert.Contains("text \"设置\"", Show("txt_setting"));
        Assert.Contains("text \"开始AR\"", Show("tstart"));
        Assert.Contains("text \"中  文\"", Show("Button9/Button0/Text"));
        Assert.Contains("sprite flag_zh", Show("showLanImage"));
        // tog_no turns video sharing off, and the GetSetting singleton then holds "no".
        More("click btn_setting", "click tog_no");
        Assert.Equal("no", GetSetting.GetInstance.setting);
        More("click btn_close", "frames 1");
        Assert.Equal("Homepage", Engine.SceneName);

        // This run again asks for English yet shows Chinese, so the saved choice outranks the
        // language passed on the command line.
        Play("--lang en --device " + device, "frames 3");
        Assert.Contains("text \"开始AR\"", Show("tstart"));
        More("click btn_start", "wait 3", "track Bear found", "wait 1");
        // With sharing off, the record button stays disabled once a card is found, and neither
        // cancelling nor sharing a photo enables it.
        Assert.Contains("interactable True", Show("btn_photo"));
        Assert.Contains("interactable False", Show("btn_record"));
        More("click btn_photo", "frames 12", "click btn_cancel", "frames 1");
        Assert.Contains("interactable False", Show("btn_record"));
        More("click btn_photo", "frames 12", "click btn_share", "frames 12");
        Assert.Contains("interactable False", Show("btn_record"));
    }

    [Fact]
    public void HelpPagesTurnByButtonsAndLongDrags()
    {
        // The first help page has nothing before it, so btn_prev is disabled.
        Play("--lang ko --scene Homepage", "frames 2", "click btn_help", "frames 2");
        Assert.Contains("text \"확대\"", Show("label1"));
        Assert.Contains("interactable False", Show("btn_prev"));
        More("click btn_next", "frames 10");
        // After one Next, the strip sits at 41.5 and the circle marker has moved to its second
        // place.
        Assert.Contains("anchored (41.50, 0.00, 0.00)", Show("pages"));
        Assert.Contains("anchored (-50.00, -330.00, 0.00)", Show("circle"));
        // A 50-pixel drag is too short to turn the page, so the strip does not move.
        More("drag 600 300 550 300", "frames 10");
        Assert.Contains("anchored (41.50, 0.00, 0.00)", Show("pages"));
        // A 200-pixel drag turns one page and two clicks turn two more; three turns of 1000 each
        // take the strip from 41.5 to -2958.5, the last page, where Next is disabled.
        More("drag 600 300 400 300", "frames 10", "click btn_next", "click btn_next", "frames 10");
        Assert.Contains("interactable False", Show("btn_next"));
        Assert.Contains("anchored (-2958.50, 0.00, 0.00)", Show("pages"));
        More("click btn_back", "frames 1");
        Assert.Equal("Homepage", Engine.SceneName);
    }

    [Fact]
    public void BrowseStepsThroughFiveAnimalsAndAnswersGestures()
    {
        // Browse starts on the bear, and 1.1 seconds later its sparkle has stopped emitting.
        Play("--scene Browse", "frames 2", "wait 1.1");
        Assert.Contains("emit False", Show("Bear(Clone)/Sparkle"));
        More("click btn_left", "frames 1");
        Assert.Contains("active True", Show("Panda(Clone)"));
        More("click btn_right", "click btn_right", "frames 1");
        Assert.Contains("active True", Show("Tiger(Clone)"));
        // Only the current animal exists, so once the tiger shows, Show finds no bear and throws.
        Assert.Throws<System.ArgumentException>(() => Show("Bear(Clone)"));

        var tiger = GameObject.Find("Tiger(Clone)").transform;
        float yaw = tiger.eulerAngles.y;
        // A 100-pixel horizontal drag turns the animal by 8 to 10 degrees of yaw.
        More("drag 300 300 400 300");
        Assert.InRange(tiger.eulerAngles.y - yaw, 8, 10);
        var cam = Camera.main.transform;
        // Very long vertical drags test the pitch clamp: the camera stops at 5 degrees one way and
        // 85 the other.
        More("drag 300 300 300 -3000");
        Assert.Equal(5, cam.eulerAngles.x, 1);
        More("drag 300 300 300 3000");
        Assert.Equal(85, cam.eulerAngles.x, 1);
        // Pinches clamp the camera's distance from the point (0,1,0) to between 7 and 20.
        More("pinch 500");
        Assert.Equal(7, (cam.position - new Vector3(0, 1, 0)).magnitude, 2);
        More("pinch -500");
        Assert.Equal(20, (cam.position - new Vector3(0, 1, 0)).magnitude, 2);
        // A tap at 512,384 lands on the tiger, which plays its take and its roar.
        string tap = More("tap 512 384");
        Assert.Contains("[anim] Take 001 on Tiger(Clone)", tap);
        Assert.Contains("[audio] Tiger plays tiger_roar", tap);
        More("click btn_return", "frames 1");
        Assert.Equal("Homepage", Engine.SceneName);
    }

    [Fact]
    public void ArCardsShowTheirAnimalSpeakAndReact()
    {
        string run = Play("--lang en", "frames 3", "click btn_start", "wait 3");
        Assert.Contains("0.0000", run);
        Assert.Equal("Ar", Engine.SceneName);
        // The first sighting loads the bear's bundle and speaks its English line, and its effect
        // is red.
        string found = More("track Bear found", "wait 1");
        Assert.Contains("Item_Bundles/bear.unity3d", found);
        Assert.Contains("[audio] play bear_en", found);
        Assert.Contains("active True", Show("Cards/Bear/Bear/Bear"));
        Assert.Contains("colour RGBA(1.000, 0.000, 0.000, 0.600)", Show("Effect0(Clone)"));
        Assert.Contains("interactable True", Show("btn_photo"));

        // Each tap plays Take 001, and the listener plays the bear sound; two seconds later the
        // model is back on Take 000.
        string tap = More("tap Cards/Bear/Bear/Bear", "tap Cards/Bear/Bear/Bear", "wait 2");
        Assert.Contains("[audio] audiolistener plays bear", tap);
        Assert.Equal(2, tap.Split("[anim] Take 001 on Bear").Length - 1);
        Assert.Contains("[anim] Take 000 on Bear", tap);

        // Losing the card hides the model and destroys the effect.
        More("track Bear lost", "frames 2");
        Assert.Contains("active False", Show("Cards/Bear/Bear/Bear"));
        Assert.Throws<System.ArgumentException>(() => Show("Effect0(Clone)"));
        // Finding the card again reuses the loaded model, so no bundle is fetched, and the new
        // effect is green.
        string again = More("track Bear found", "wait 1");
        Assert.DoesNotContain("Item_Bundles", again);
        Assert.Contains("colour RGBA(0.000, 1.000, 0.000, 0.600)", Show("Effect0(Clone)"));

        // The language list slides in to (110,-80); Button5 is Spanish, and choosing it speaks the
        // bear's Spanish line at once.
        More("click btn_language", "frames 12");
        Assert.Contains("anchored (110.00, -80.00, 0.00)", Show("LangList"));
        string es = More("click Button5", "frames 10");
        Assert.Contains("[audio] play bear_es", es);
        Assert.Contains("sprite flag_es", Show("btn_language"));

        // Focus asks for continuous autofocus, and a pause followed by resume initialises the back
        // camera again.
        Assert.Contains("[camera] focus FOCUS_MODE_CONTINUOUSAUTO", More("click btn_focus", "wait 1.1"));
        Assert.Contains("[camera] init CAMERA_BACK", More("pause", "frames 20"));
        // Finding the lion, which CheckifTry rejects, opens a dialog instead of showing its model.
        More("track Lion found", "frames 2");
        Assert.Contains("active True", Show("Dialog(Clone)"));
        More("click btn_back", "frames 1");
        Assert.Equal("Homepage", Engine.SceneName);
    }

    [Fact]
    public void ArPhotoAndVideoAreTakenSharedAndSaved()
    {
        // ToAr enters the AR scene in Chinese and runs these steps; one zoom-in scales the tiger
        // to 0.062.
        ToAr("zh", "wait 2", "track Tiger found", "wait 1", "click btn_zoomin");
        Assert.Contains("scale (0.062, 0.062, 0.062)", Show("Cards/Tiger/Tiger"));
        // Turning VideoControll off and on keeps the zoom, so the next zoom-in grows the model
        // from 0.062 to 0.075.
        var vc = Find<VideoControll>("VideoControll");
        vc.enabled = false;
        vc.enabled = true;
        More("click btn_zoomin");
        Assert.Contains("scale (0.075, 0.075, 0.075)", Show("Cards/Tiger/Tiger"));

        // While the photo is taken, the UI is hidden and the watermark shown; twelve frames later
        // the UI is back and share is offered.
        More("click btn_photo");
        Assert.Contains("alpha 0", Show("ui"));
        Assert.Contains("alpha 1", Show("watermark"));
        More("frames 12");
        Assert.Contains("alpha 1", Show("ui"));
        Assert.Contains("active True", Show("btn_share"));
        string share = More("click btn_share", "wait 3");
        Assert.Contains("[url] open http://weixin.qq.com/", share);

        // Recording is capped: 15.5 seconds after the first wait, the log reports exactly 15.0 s
        // recorded, and the share button now reads as save.
        More("click btn_record", "wait 3.1");
        Assert.Contains("[everyplay] recorded 15.0 s", More("wait 15.5"));
        Assert.Contains("text \"保存\"", Show("btn_share/Text"));
        string saved = More("click btn_share", "wait 1");
        // The saved video's path is cut from the Refresh(...) log line; it must be under the DCIM
        // folder and exist.
        string video = saved.Split("Refresh(")[1].Split(')')[0];
        Assert.StartsWith("/mnt/sdcard/DCIM/", video);
        Assert.True(File.Exists(video));

        // Saving slides the tip down to 0 and disables the button; 4.5 seconds later the tip is
        // back at 550 and the button is enabled.
        More("click btn_save", "frames 12");
        Assert.Contains("anchored (0.00, 0.00, 0.00)", Show("saveTip"));
        Assert.Contains("(disabled)", Show("btn_save"));
        More("wait 4.5");
        Assert.Contains("anchored (0.00, 550.00, 0.00)", Show("saveTip"));
        Assert.DoesNotContain("(disabled)", Show("btn_save"));
    }

    [Fact]
    public void ActivationScansAKeyAndTheLicenceServerRefusesIt()
    {
        // UseServer makes the licence host answer, and here it refuses the key.
        UseServer();
        Play("--lang en --scene Homepage", "frames 2", "click btn_activate", "frames 1");
        Assert.Contains("<color=#0000ffff><i>www.sample-maker.example</i></color>", Show("txt_title"));
        More("click btn_ok", "frames 5");
        Assert.Equal("CheckQRCode", Engine.SceneName);
        Assert.Contains("Put the QR code", Show("scantip"));

        // Frame builds a camera frame holding a QR code; the 18-character key starting with us is
        // sent to the us licence host with pid 001, the device id and the local IP.
        string scan = More("camera " + Frame("us1234567890ABCDEF"), "wait 1");
        Assert.Contains("Activation failed", Show("wait_label"));
        Assert.Contains("us.license.example:8888/activation_device.do?key=us1234567890ABCDEF&pid=001&did=" + SystemInfo.deviceUniqueIdentifier + "&ip=" + NetTool.IP, scan);
        // A refused key leaves Activated at 0 and keeps the trial flag on; the status label hides
        // about three seconds later.
        Assert.Equal(0, PlayerPrefs.GetInt("Activated"));
        Assert.True(GlobalVal.btry);
        More("wait 3.1");
        Assert.Contains("active False", Show("wait_label"));

        // A key of the wrong length gets the Invalid key text.
        More("camera " + Frame("SHORT-KEY"), "wait 0.5");
        Assert.Contains("Invalid key", Show("wait_label"));
        More("click btn_return", "wait 1.2");
        Assert.Equal("Homepage", Engine.SceneName);
    }

    [Fact]
    public void ActivationWithoutANetworkSaysSo()
    {
        // With no server, the same scan reports a network error instead of a refusal.
        UseNoServer();
        Play("--lang en --scene Homepage", "frames 2", "click btn_activate", "click btn_ok", "frames 5", "camera " + Frame("123456789012345678"), "wait 1.5");
        Assert.Contains("Network error", Show("wait_label"));
    }

    [Fact]
    public void AdUpdateDownloadsOnceAndReportsMissingFiles()
    {
        UseServer();
        // A new device folder starts with no ad version saved.
        string device = Path.Combine(Path.GetTempPath(), "ad-" + System.Guid.NewGuid().ToString("N"));
        Play("--lang zh --device " + device, "wait 4");
        // The first Chinese run downloads version 1 from the Chinese update path and stores it
        // under key_version; the second run sees the server still at 1 and stops.
        Assert.Contains("Downloaded completed, version = 1, path = http://cn.update.example/update/ad_new/android_ad_zh.unity3d", Show("Downloader"));
        Assert.Equal(1, PlayerPrefs.GetInt(AdUtils.key_version));
        Play("--lang zh --device " + device, "wait 4");
        Assert.Contains("Server version = 1, cur = 1, quit", Show("Downloader"));

        // This Spanish run has no matching file on the server, so a 404 is reported and no version
        // key is written.
        Play("--lang es", "wait 4");
        Assert.Contains("due to 404 Not Found", Show("Downloader"));
        Assert.False(PlayerPrefs.HasKey(AdUtils.key_version));
    }
}
