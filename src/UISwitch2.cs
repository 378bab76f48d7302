/*
 * Two-button on/off switch. Awake replaces the button and text references with children named
 * OnButton and OffButton, each with Ellipse and Text children, and makes clicking either button
 * set isOn. Setting isOn swaps the active and inactive sprites and text colours between the two
 * halves, then calls switchAction. Code that assigns isOn therefore also triggers the callback.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// UI Switch for boolean value
/// </summary>
public class UISwitch2:MonoBehaviour {

    #region Inner Types

    public delegate void ACTION(UISwitch2 sender);

    #endregion

    #region Fields

    public Button onButton;
	public Button offButton;
	public Text onText;
	public Text offText;

	public Color activeTextColor;
	public Color inactiveTextColor;


	public Sprite activeSprite;
	public Sprite inactiveSprite;

	/// <summary>
	/// Starts false, but no visuals are applied until isOn is first assigned.
	/// </summary>
	private bool _isOn;


    private ACTION m_switchAction;

	#endregion

	#region Methods

	// Use this for initialization
	void Awake () {
		// These lookups overwrite any references set in the Inspector. A missing named child makes
		// the chained Find throw.
		onButton = transform.Find("OnButton").Find("Ellipse").GetComponent<Button>();
		offButton = transform.Find("OffButton").Find("Ellipse").GetComponent<Button>();
		onText = transform.Find("OnButton").Find("Text").GetComponent<Text>();
		offText = transform.Find("OffButton").Find("Text").GetComponent<Text>();
		
		
		onButton.onClick.AddListener(()=>{
			isOn = true;
		});
		offButton.onClick.AddListener(()=>{
			isOn = false;
		});

	}
	
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	#endregion
	
	#region Properties

	public bool isOn {
		get { return _isOn; }
		set {
			_isOn = value;
			if (value) {
				onButton.image.sprite = activeSprite;
				offButton.image.sprite = inactiveSprite;
				onText.color = activeTextColor;
				offText.color = inactiveTextColor;
			} else {
				onButton.image.sprite = inactiveSprite;
				offButton.image.sprite = activeSprite;
				onText.color = inactiveTextColor;
				offText.color = activeTextColor;
			}

            // The callback runs after the visuals update, on every assignment, including one that
            // repeats the current value.
            if (m_switchAction != null) {
                m_switchAction(this);
            }
		}
	}

    public ACTION switchAction {
        get { return m_switchAction;  }
        set { m_switchAction = value; }
    }

    #endregion
}
