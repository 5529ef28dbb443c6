/*
 * Paged help screen. The next and previous buttons and a horizontal swipe detected in Update all
 * go through MoveNext or MovePrev. These share index, keep the buttons' interactable states in
 * step, slide panelParent to the page's precomputed X in targetpostion and move the marker cirle
 * onto that page's dot in crileList with DOTween. Start sizes targetpostion from the count set in
 * Awake and sets the labels for the current language.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Panel_Help : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Awake by a fixed list of seven colours, so values set in the inspector are
    /// lost; MoveBg picks from it by index.
    /// </summary>
    public Color[] colorList;

    /// <summary>
    /// One dot per page; Awake takes count from its length, and the marker is moved onto the dot of
    /// the current page.
    /// </summary>
    public Image[] crileList;
    public Image cirle;

    [SerializeField]
    private float time = 0.2f;

    public Button btn_back;
    public Button btn_next;
    public Button btn_prev;
    public Image panelParent;
    private float startX;
    private float endPosX;
    private bool isDrag = true;
    public int index = 0;
    private int count = 0;
    public Image firstImg;
    public Image secondImg;
    [SerializeField]
    private float width = 0;
    public float[] targetpostion;

    public Text label1;
    public Text label2;
    public Text label3;
    public Text label4;
    public Text label5;
    public Text label6;
    public Text label7;
    public Text label8;
    private void Awake()
    {
        // On iPhone X the three buttons are moved to fixed anchored positions.
        if (GetSetting.GetInstance.IsIPhoneX())
        {
            btn_back.GetComponent<RectTransform>().anchoredPosition = new Vector2(117.6f, -66f);
            btn_next.GetComponent<RectTransform>().anchoredPosition = new Vector2(-113f, 0f);
            btn_prev.GetComponent<RectTransform>().anchoredPosition = new Vector2(113f, 0f);
        }

        colorList = new Color[] { Color.red, Color.grey, Color.green, Color.yellow, Color.cyan, Color.black, Color.blue };


        if (crileList != null)
        {
            count = crileList.Length;
        }
    }
    private float x;
    private float grid_height;
    private float grid_width;

    private void Start()
    {
        InitLabel();
        // Page i sits at 1041.5 - width * i; e.g. a width of 1000 with three dots gives 1041.5,
        // 41.5 and -958.5, so later pages slide the parent further left.
        targetpostion = new float[count];
        x = 1041.5f;
        for (int i = 0; i < count; i++)
        {
            targetpostion[i] = x - width * i;
        }
    }

    private void MoveNext()
    {
        // Leaving a page always allows going back, and reaching the last page (index count - 1)
        // disables the next button to stop further forward clicks.
        if (!btn_prev.interactable)
        {
            btn_prev.interactable = true;
        }

        index++;
        if (index >= count - 1)
        {
            btn_next.interactable = false;
        }
        MoveIcon(crileList[index].rectTransform.localPosition);
        MoveImage(targetpostion[index]);
    }

    private void MovePrev()
    {
        if (!btn_next.interactable)
        {
            btn_next.interactable = true;
        }
        index--;
        if (index <= 0)
        {
            btn_prev.interactable = false;
        }
        MoveIcon(crileList[index].rectTransform.localPosition);
        MoveImage(targetpostion[index]);

    }
    private void OnEnable()
    {
        // Added on every enable and all removed in OnDisable, so showing the panel again does not
        // stack duplicate handlers.
        btn_next.onClick.AddListener(MoveNext);
        btn_prev.onClick.AddListener(MovePrev);
        btn_back.onClick.AddListener(() =>
        {
            Application.LoadLevel("Homepage");
        });
    }


    private void OnDisable()
    {
        btn_next.onClick.RemoveAllListeners();
        btn_prev.onClick.RemoveAllListeners();
        btn_back.onClick.RemoveAllListeners();
    }


    private float beginPos;
    private float endPos;
    private void MoveIcon(Vector3 targetPos)
    {
        cirle.rectTransform.DOLocalMove(targetPos, time);
    }

    private void MoveImage(float posx)
    {
        panelParent.rectTransform.DOLocalMoveX(posx, time);
    }
    /// <summary>
    /// Tints secondImg with the current page colour and slides firstImg to posx. When that finishes
    /// it brings secondImg to the front, resets firstImg and swaps the two references, so the next
    /// call animates the other image.
    /// </summary>
    private void MoveBg(int posx)
    {
        secondImg.color = colorList[index];
        firstImg.rectTransform.DOLocalMoveX(posx, time).OnComplete(() =>
         {
             secondImg.rectTransform.SetAsLastSibling();
             firstImg.rectTransform.anchoredPosition = Vector3.zero;
             Image oldFirst = firstImg;
             firstImg = secondImg;
             secondImg = oldFirst;
         });
    }

    public void InitLabel()
    {
        // Chooses label texts by Buy.CurrentLanSetting; any language without its own case falls
        // back to English.
        switch (Buy.CurrentLanSetting)
        {
            case Langue.zh:
                label1.text = "放  大";
                label2.text = "缩  小";
                label3.text = "拍  照";
                label4.text = "录  像";
                label5.text = "重  置";
                label6.text = "打  印";
                label7.text = "开  始";
                label8.text = "打  印";
                break;

            case Langue.ko:
                label1.text = "확대";
                label2.text = "축소";
                label3.text = "촬영";
                label4.text = "녹화";
                label5.text = "다시 설정";
                label6.text = "프린트";
                label7.text = "시작";
                label8.text = "프린트";
                break;

            case Langue.es:
                label1.text = "Maximizar";
                label2.text = "Minimizar";
                label3.text = "Fotografiar";
                label4.text = "Grabación";
                label5.text = "Restablecer";
                label6.text = "Imprimir";
                label7.text = "Iniciar";
                label8.text = "Imprimir";
                break;

            default:
                label1.text = "Zoom in";
                label2.text = "Zoom out";
                label3.text = "Screenshot";
                label4.text = "Video";
                label5.text = "Reset";
                label6.text = "Print";
                label7.text = "Start";
                label8.text = "Print";
                break;
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            startX = Input.mousePosition.x;
        }
        if (Input.GetMouseButtonUp(0))
        {
            isDrag = false;
            endPosX = Input.mousePosition.x;
            print(startX + " " + endPosX);
            // Moves shorter than 100 pixels count as taps and change nothing; e.g. a press at 500
            // and release at 350 is a 150-pixel leftward swipe and calls MoveNext.
            if (Mathf.Abs(endPosX - startX) < 100)
            {
                Debug.Log("error ");
                return;
            }

            // Right swipes go back and left swipes go forward, each ignored at the first or last
            // page.
            if (endPosX > startX)
            {
                if (index == 0)
                {
                    return;
                }
                MovePrev();
            }
            else
            {
                if (index == count - 1)
                {
                    return;
                }
                MoveNext();
            }
        }
    }
}
