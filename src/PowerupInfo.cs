/*
 * Shows a floating text label that fades in, holds, fades out and then destroys its own
 * GameObject, rising one local unit per second the whole time. Update runs a state machine on
 * m_state: 0 fades in, 1 waits for a delayed callback, 2 fades out. m_color starts fully
 * transparent and is copied to the label's text mesh.
 */
using UnityEngine;

public class PowerupInfo : MonoBehaviour
{
    private UILabel m_textLabel;
    private int m_state = 0;
    private Color m_color = new Color(1, 1, 1, 0);

	private UILabel textLabel
	{
		set {
		}
		get {
            // Fetches the UILabel once and caches it. Unity's overloaded null check also makes it
            // fetch again if the cached component was destroyed.
            if (!m_textLabel)
            {
                m_textLabel = GetComponent<UILabel>();
            }
            return m_textLabel;
		}
	}

    public string text
    {
        set
        {
            textLabel.text = value;
        }
        get
        {
            return textLabel.text;
        }
    }

    void Start()
    {
        textLabel.textMesh.color = m_color;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_state == 0)
        {
            m_color.a = Helper.stepValue(m_color.a, 1, 8.0f * TimeManager.deltaTime);
            if (m_color.a >= 1)
            {
                m_state = 1;
                GameObject weakSelf = gameObject;
                // State 1 does no per-frame work. After 0.3 seconds the callback starts the
                // fade-out, but only if the GameObject still exists, because a destroyed Unity
                // object tests false.
                Engine.sharedEngine.dispatchAfter(0.3f, delegate {
                    if (weakSelf)
                    {
                        m_state = 2;
                    }
                });
            }
            textLabel.textMesh.color = m_color;
        }
        else if (m_state == 2)
        {
            m_color.a = Helper.stepValue(m_color.a, 0, 4.0f * TimeManager.deltaTime);
            if (m_color.a <= 0)
            {
                Destroy(gameObject);
            }
            else
            {
                textLabel.textMesh.color = m_color;
            }
        }
        Vector3 temp = transform.localPosition;
        temp.y += TimeManager.deltaTime;
        transform.localPosition = temp;
    }
}
