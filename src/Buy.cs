/*
 * Drives the settings screen, where the user picks the interface language and the video-share
 * option. Awake loads the saved language, or the device language when none is saved, into the
 * static CurrentLanSetting, which other screens also read. OnEnable attaches listeners to the
 * language toggles. Each change saves the choice to PlayerPrefs, pushes it to GlobalVal and the
 * homepage, and relabels this screen. Start refreshes the labels, restores the share toggles from
 * GetSetting, and saves the share option whenever one changes. The share option is saved again on
 * destroy and on Close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using System;
using System.Text;

public class Buy : MonoBehaviour {
    public Toggle[] togList;
    public Toggle tog_share_en;
    public Toggle tog_share_zh;
    public Toggle tog_no;
    public Text txt_share_setting;
    public Text txt_setting;
    public Text disableTip;
    public Text videoshareTip;
    public Sprite disableSprite;
    public Image tog_img_en;
    public Image tog_img_zh;
    /// <summary>
    /// Shared current interface language. The Dialog screen reads it to choose its texts and
    /// layout.
    /// </summary>
    public static Langue CurrentLanSetting;
    public Homepage_UGUI homepageUGUI;


    public Sprite[] countrySprList;
    public Image showLanImage;
    public GameObject shareTip;
    public GameObject maskObj;
    void Awake()
    {
        GlobalVal.ReadXml();
        // When no choice has been saved yet, the device language is used. It is not written to
        // PlayerPrefs until a toggle changes.
        if (!PlayerPrefs.HasKey("CurrentLanSetting"))
        {
            CurrentLanSetting = Homepage_UGUI.GetLocalLang();

        }
        else
        {
            string langname_setting = PlayerPrefs.GetString("CurrentLanSetting");
            CurrentLanSetting = EnumTool.StringtoEnum(langname_setting);
        }
    }
    void OnEnable()
    {
        foreach (var item in togList)
        {
            var tog = item;
            // The listener runs both when a toggle turns on and when it turns off. Only turning on
            // changes the language, but the save and the UI refresh run in both cases, re-saving
            // the current value.
            tog.onValueChanged.AddListener(f => {
                if(f)
                {
                    // Toggle names pick the language: Button9 is zh, Button5 is es and Button2 is
                    // ko. Any other name, including an unexpected one, becomes en.
                    switch(tog.name)
                    {
                        case "Button9":

                            CurrentLanSetting = Langue.zh;
                            break;
                        case "Button5":
                            CurrentLanSetting = Langue.es;
                            break;
                        case "Button2":
                            CurrentLanSetting = Langue.ko;
                            break;
                        default:
                            CurrentLanSetting = Langue.en;
                            break;
                    }
                    GlobalVal.audiolang = CurrentLanSetting;

                }

                PlayerPrefs.SetString("CurrentLanSetting", CurrentLanSetting.ToString());
                GlobalVal.SetCurLang(CurrentLanSetting);
                homepageUGUI.SetLangUI();

                SetLocalLan();
                shareTip.SetActive(false);
                SetLangUI();
                maskObj.SetActive(false);
            });
        }
    }
    void OnDisable()
    {
        // Removes every listener on these toggles, including any added by the scene, so that
        // OnEnable does not stack duplicates.
        foreach (var item in togList)
        {
            item.onValueChanged.RemoveAllListeners();
        }
    }
    void InitLan()
    {
        // Slot order of togList used here and in SetLocalLan: 0 en, 1 zh, 2 es, 3 ko.
        switch(CurrentLanSetting)
        {
            case Langue.zh:
                   togList[1].isOn = true;
                break;
            case Langue.ko:
                    togList[3].isOn = true;
                break;
            case Langue.es:
                    togList[2].isOn = true;
                break;
            default:
                    togList[0].isOn = true;
                break;
        }
    }

    void SaveLan()
    {
        // Stores one 1/0 flag per language under lan_en, lan_zh, lan_es and lan_ko, following the
        // same slot order.
        if(togList[0].isOn)
        {
            PlayerPrefs.SetInt("lan_en", 1);
        }
        else
        {
            PlayerPrefs.SetInt("lan_en", 0);
        }
        if(togList[1].isOn)
        {
            PlayerPrefs.SetInt("lan_zh", 1);
        }
        else
        {
            PlayerPrefs.SetInt("lan_zh", 0);
        }
        if(togList[2].isOn)
        {
            PlayerPrefs.SetInt("lan_es", 1);
        }
        else
        {
            PlayerPrefs.SetInt("lan_es", 0);
        }
        if(togList[3].isOn)
        {
            PlayerPrefs.SetInt("lan_ko", 1);
        }
        else
        {
            PlayerPrefs.SetInt("lan_ko", 0);
        }
    }

    void SetLocalLan()
    {
        // Relabels all four toggles in the current language and shows the matching flag sprite.
        // countrySprList follows the same en, zh, es, ko order, so it needs four entries.
        switch (CurrentLanSetting)
        {
            case Langue.zh:
                CurrentLanSetting = Langue.zh;
                togList[2].transform.Find("Button0/Text").GetComponent<Text>().text = "西班牙文";
                togList[0].transform.Find("Button0/Text").GetComponent<Text>().text = "英  文";
                togList[1].transform.Find("Button0/Text").GetComponent<Text>().text = "中  文";
                togList[3].transform.Find("Button0/Text").GetComponent<Text>().text = "韩  文";

                showLanImage.sprite = countrySprList[1];
                break;
            case Langue.es:
                CurrentLanSetting = Langue.es;
                togList[2].transform.Find("Button0/Text").GetComponent<Text>().text = "Español";
                togList[0].transform.Find("Button0/Text").GetComponent<Text>().text = "Inglés";
                togList[1].transform.Find("Button0/Text").GetComponent<Text>().text = "El Chino";
                togList[3].transform.Find("Button0/Text").GetComponent<Text>().text = "Coresano";

                showLanImage.sprite = countrySprList[2];
                break;
            case Langue.ko:
                CurrentLanSetting = Langue.ko;
                togList[2].transform.Find("Button0/Text").GetComponent<Text>().text = "스페인어";
                togList[0].transform.Find("Button0/Text").GetComponent<Text>().text = "영어";
                togList[1].transform.Find("Button0/Text").GetComponent<Text>().text = "중국어";
                togList[3].transform.Find("Button0/Text").GetComponent<Text>().text = "한국어";

                showLanImage.sprite = countrySprList[3];
                break;
            default:
                CurrentLanSetting = Langue.en;
                togList[2].transform.Find("Button0/Text").GetComponent<Text>().text = "Spanish";
                togList[0].transform.Find("Button0/Text").GetComponent<Text>().text = "English";
                togList[1].transform.Find("Button0/Text").GetComponent<Text>().text = "Chinese";
                togList[3].transform.Find("Button0/Text").GetComponent<Text>().text = "Korean";

                showLanImage.sprite = countrySprList[0];
                break;
        }
    }

    void Start()
    {         
        SetLangUI(); 
       
        SetLocalLan();
        // Stores the device language in lan. SetLangUI uses its own local copy taken from
        // CurrentLanSetting.
        lan = Homepage_UGUI.GetLocalLang();
        InitSetting();
        tog_share_en.onValueChanged.AddListener(f =>
        {
            SaveSetting();
        });
        tog_share_zh.onValueChanged.AddListener(f =>
        {
            SaveSetting();
        });
        tog_no.onValueChanged.AddListener(f =>
        {
            SaveSetting();
        });
    }

    void OnSelBuyedLang(Button arg0)
    {
        string name = arg0.name;
        // Parses the number after the "Button" prefix and uses it directly as a Langue value. For
        // example, "Button2" gives index 2.
        int skip = "Button".Length;
        string s1 = name.Substring(skip);
        int index = System.Convert.ToInt32(s1);
        print(index);
        Langue lang = (Langue)index;
        string langname = System.Enum.GetName(typeof(Langue), lang);
        print("sel lang: " + langname);
        SelectCurLang(lang);
    }

    void OnChoseLang(Toggle arg0)
    {
        string name = arg0.name;
        int skip = "Button".Length;
        string s1 = name.Substring(skip);
        print(s1);
        int index = System.Convert.ToInt32(s1);
        print(index);
        // The toggle's number is used as an index into GlobalVal.newlangueSelected, so it must be
        // within that array's length.
        GlobalVal.newlangueSelected[index] = arg0.isOn;
    }
    int CountNewLanueSelected()
    {
        int n = 0;
        // Counts the languages currently marked as selected. An empty array gives 0.
        for(int i=0;i< GlobalVal.newlangueSelected.Length;i++)
        {
            if (GlobalVal.newlangueSelected[i])
                n++;
        }
        return n;
    }

    Langue lan;

    void OnDestroy()
    {
        // Saving again on destroy keeps the share choice even when the scene is left without
        // Close.
        SaveSetting();
    }
    void OnApplicationQuit()
    {
       
    }
    public void Close()
    {
		SaveSetting();
		print("close!");
		Application.LoadLevel("Homepage");
	}

    void InitSetting()
    {
        // Restores the share toggle from the stored setting string. An unknown value is logged and
        // falls back to "no".
        switch(GetSetting.GetInstance.setting)
        {
            case "zh":
                tog_share_zh.isOn = true;
                break;
            case "en":
                tog_share_en.isOn = true;
                break;
            case "no":
                tog_no.isOn = true;
                break;
            default:
                Debug.LogError("tog setting error");
                tog_no.isOn = true;
                break;
        }
    }

    void SaveSetting()
    {
        // Saving uses this order: "no" first, then "en", then "zh". If none of the three is on,
        // nothing is written and an error is logged.
        if (tog_no.isOn)
        {
            PlayerPrefs.SetString("videosetting", "no");
        }
        else if (tog_share_en.isOn)
        {
            PlayerPrefs.SetString("videosetting", "en");
        }
        else if (tog_share_zh.isOn)
        {
            PlayerPrefs.SetString("videosetting", "zh");
        }
        else
        {
            Debug.LogError("videosetting error");
        }
    }

    void SaveChoseAudioLang()
    {
        List<string> newselectedlist = new List<string>();
        // Turns each selected index back into its Langue name, keeping index order, and hands the
        // resulting array to GlobalVal.
        for (int i = 0; i < GlobalVal.newlangueSelected.Length; i++)
        {
            if (GlobalVal.newlangueSelected[i])
            {
                Langue langname = (Langue)i;
                string langnamestring = EnumTool.EnumtoString(langname);
                newselectedlist.Add(langnamestring);
            }
        }
        string[] newselectedliststring = new string[newselectedlist.Count];
        newselectedlist.CopyTo(newselectedliststring);
        GlobalVal.SetAudioLang(newselectedliststring);
    }
    void SelectCurLang(Langue _lang)
    {
        GlobalVal.SetCurLang(_lang);
        SetLangUI();
    }

    void SetLangUI()
    {
        // Each text is looked up in dicuitext by a numeric key and the language name. Those
        // entries must exist for every language, or the lookup throws.
        Langue lan = CurrentLanSetting;


        string langnamestring = lan.ToString();

        txt_share_setting.text = GlobalVal.dicuitext["26"][langnamestring];

        txt_setting.text = GlobalVal.dicuitext["5"][langnamestring];

        disableTip.text = GlobalVal.dicuitext["27"][langnamestring];
        videoshareTip.text = GlobalVal.dicuitext["28"][langnamestring];
    }
}
