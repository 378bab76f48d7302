/*
 * Serializable description of one tutorial: its type, entry transition, message briefs with marker
 * placement, and an offset for the brief bubble. Alternate iX_ values are used only while
 * iPhoneXSupport.isActive and only when they differ from their zero defaults. Progress lives in
 * m_state and is saved to PlayerPrefs under a key built from the type name. Only Completed is ever
 * written, so other states exist only in memory and read back as Pending after a reload.
 */
using UnityEngine;

[System.Serializable]
public class Tutorial 
{
    public enum State
    {
        Unknown =   0,
        Pending,
        Running,
        Completed
    }

    public enum Transition
    {
        MiddleBottom =  0,
        MiddleTop,
    }

    public enum Type
    {
        WelcomeLevel1 = 0,
        WelcomeLevel1_Paddle,
        WelcomeLevel1_CoreAndPickBall,
        WonFirstMatchInSp,
        UnlockMap,
        UnlockMyBase,
        UnlockSkill,
        UpgradePaddle,
        UpgradePaddleNow,
        UpgradePaddleCongrats,
        WelcomeToMyBase,
        EditBricks,
        BrickControl,
        UnlockShop,
        SlowMoBall,
    }
    [SerializeField]
    Tutorial.Type m_tutorialType;
    [SerializeField]
    Tutorial.Transition m_tutorialTransition;
    [SerializeField]
    Vector3 m_briefsOffset = Vector3.zero;
    [SerializeField]
    Vector3 m_iX_briefsOffset = Vector3.zero;
    [SerializeField]
    Tutorial.Brief[] m_briefs = new Tutorial.Brief[0];

    /// <summary>
    /// PlayerPrefs key. For example, type UnlockShop gives "tutorial_UnlockShop", so renaming an
    /// enum member loses its saved completion.
    /// </summary>
    string identifier
    {
        set {}
        get {
            return string.Format("tutorial_{0}", m_tutorialType.ToString());
        }
    }

    [System.Serializable]
    public class Brief
    {
        [SerializeField]
        string message;
        [SerializeField]
        string iX_message;
        [SerializeField]
        protected Vector3 markerPos = new Vector3(0, 0, -5);
        [SerializeField]
        protected Vector3 markerScale = Vector3.one;
        [SerializeField]
        protected Vector3 iX_markerPos = new Vector3(0, 0, -5);
        [SerializeField]
        protected Vector3 iX_markerScale = Vector3.zero;

        public string messageFormatted {
            set {}
            get {
                string msg = null;
                // An empty or null iX_message falls back to message.
                if(iPhoneXSupport.isActive && !string.IsNullOrEmpty(iX_message)) {
                    msg = iX_message;
                } else {
                    msg = message;
                }
                // Turns the two characters backslash and n, as typed in the inspector, into a real
                // line break.
                return msg.Replace("\\n", "\n");
            }
        }
        public Vector3 markerPosSafe {
            set {}
            get {
                if(iPhoneXSupport.isActive) {
                    // Only x and y decide whether the alternate position is set, so an
                    // iX_markerPos of (0, 0, z) falls back to markerPos for any z.
                    if(iX_markerPos.x == 0 && iX_markerPos.y == 0) {
                        return markerPos;
                    } else {
                        return iX_markerPos;
                    }
                } else {
                    return markerPos;
                }
            }
        }
        public Vector3 markerScaleSafe {
            set {}
            get {
                if(iPhoneXSupport.isActive) {
                    // Unlike the position check, either x or y being zero counts as unset. For
                    // example, (2, 0, 1) falls back to markerScale, and the zero default always
                    // does.
                    if(iX_markerScale.x == 0 || iX_markerScale.y == 0) {
                        return markerScale;
                    } else {
                        return iX_markerScale;
                    }
                } else {
                    return markerScale;
                }
            }
        }
    }

    [HideInInspector] 
    Tutorial.State m_state;

    /// <summary>
    /// Unknown and Pending both count as showable. Reading state here also loads the saved value
    /// and turns Unknown into Pending.
    /// </summary>
    public bool canBeShown() {
        return state <= State.Pending;
    }

    /// <summary>
    /// Deletes the saved key and returns to Unknown, so the next read of state reloads, finds no
    /// key and yields Pending.
    /// </summary>
    public void reset() {
        PlayerPrefs.DeleteKey(identifier);
        m_state = Tutorial.State.Unknown;
    }

    public Tutorial.State state {
        set {
            // Only a change to Completed is saved, flushed at once with PlayerPrefs.Save. Moving
            // back to Pending or Running changes memory only, and a saved Completed returns on the
            // next load.
            if(m_state != value) {
                m_state = value;
                if(value == State.Completed) {
                    PlayerPrefs.SetInt(identifier, (int)value);
                    PlayerPrefs.Save();
                }
            }
        }
        get {
            // Unknown means not yet loaded. A missing key reads as 0, which is Unknown again, so
            // the second check turns it into Pending.
            if(m_state == State.Unknown) {
                m_state = (Tutorial.State)PlayerPrefs.GetInt(identifier);
            }

            if(m_state == State.Unknown) {
                m_state = State.Pending;
            }
            return m_state;
        }
    }

    public Tutorial.Type tutorialType {
        set {}
        get {
            return m_tutorialType;
        }
    }
    public Tutorial.Transition tutorialTransition {
        set {}
        get {
            return m_tutorialTransition;
        }
    }
    public Tutorial.Brief[] briefs {
        set {}
        get {
            return m_briefs;
        }
    }
    public Vector3 briefsOffset {
        set {}
        get {
            if(iPhoneXSupport.isActive) {
                // Because of the int casts, any component strictly between -1 and 1 counts as
                // zero. For example, (0.5, 0.9, 3) falls back to m_briefsOffset.
                if((int)m_iX_briefsOffset.x == 0 && (int)m_iX_briefsOffset.y == 0) {
                    return m_briefsOffset;
                } else {
                    return m_iX_briefsOffset;
                }
            } else {
                return m_briefsOffset;
            }
        }
    }
}
