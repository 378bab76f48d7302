/*
 * Text input drawn with a TextMeshPro on the same object, using TouchScreenKeyboard on mobile and
 * Input.inputString polled each frame elsewhere. A static field holds the one focused field.
 * Becoming first responder takes that slot, resigns the previous holder, opens the keyboard or
 * starts the desktop listener, and starts a blinking cursor. Every change to text or focus goes
 * through setVisibleText. It shows the placeholder in its colour when the text is empty and the
 * field is unfocused. Otherwise it shows the text, masked when secured, trimmed from the left to
 * fit m_maxTextWidth, and moves the cursor to the end.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshPro))]
[ExecuteInEditMode]
public class UITextField : HybridInput
{
    [SerializeField] private string m_text;
    [SerializeField] private TouchScreenKeyboardType m_keyboardType;
    [SerializeField] private bool m_autocorrection;
    [SerializeField] private bool m_secured;
    [SerializeField] private GameObject m_cursor;
    [SerializeField] private int m_maxTextWidth;

    private bool m_isFirstResponder;
    private TouchScreenKeyboard m_keyboard;
    private Coroutine m_cursorBlink;
    private const string kMaterialSuffix = "(Clone)";

    [SerializeField] private string m_placeholderText = "UITextField";
    [SerializeField] private Color m_placeholderTextColor = Color.gray;
    [SerializeField] private Color m_textColor = Color.white;
    [SerializeField] private bool m_allowSpaces = true;

    public TextMeshPro textMesh
    {
        get
        {
            return gameObject.GetComponent<TextMeshPro>();
        }
    }

    // MonoBehaviour

    private void Awake()
    {
        if (!textMesh)
        {
            return;
        }

        // With ExecuteInEditMode this also runs in the editor.
        textMesh.isOrthographic = true;
    }

    protected override void init()
    {
        base.init();

        // An empty placeholder setting takes whatever text the TextMeshPro was authored with.
        if (string.IsNullOrEmpty(m_placeholderText))
        {
            m_placeholderText = textMesh.text;
        }
        setVisibleText();

        isFocusable = false;

        if (null != m_cursor)
        {
            m_cursor.SetActive(false);
        }

        // Hides the platform's own input box above the touch keyboard, so this field is the only
        // place the text appears.
        TouchScreenKeyboard.hideInput = true;
    }

    protected override void update()
    {
        if (m_keyboard != null)
        {
            // The keyboard is polled each frame; while open, its text is copied in through text.
            // On done or cancel, focus is dropped and the last copied text is kept, even after a
            // cancel. The blink coroutine then ends on its own.
            if (m_keyboard.done || m_keyboard.wasCanceled)
            {
                m_keyboard = null;
                m_isFirstResponder = false;
                if (firstResponder == this) firstResponder = null;
                setVisibleText();
            }
            else
            {
                text = m_keyboard.text;
            }
        }
    }

    public override void onTouchEnded(Vector2 pos)
    {
        becomeFirstResponder();
    }

    public override bool isFirstResponder
    {
        get
        {
            // Requires both the instance flag and the static slot, so a field that lost the slot
            // without resigning reads false.
            return m_isFirstResponder && this == firstResponder;
        }
    }
    static UITextField firstResponder = null;
    public override void becomeFirstResponder()
    {
        if (isFirstResponder)
        {
            return;
        }

        // The slot is switched before the old field resigns, so its resign sees it is no longer
        // the holder and skips deactivating its keyboard and clearing the slot.
        HybridInput lastResponder = firstResponder;
        firstResponder = this;
        if (null != lastResponder)
        {
            lastResponder.resignFirstResponder();
        }
        
        m_isFirstResponder = true;
        // Redrawing after setting the flag hides the placeholder, because setVisibleText shows it
        // only when unfocused.
        setVisibleText();

        // A desktop has no touch screen keyboard; its typed keys are read by desktopKeyboardListen.
        if (Application.isMobilePlatform)
        {
            // The arguments are the current text, keyboard type, autocorrection, single-line input
            // and secure entry.
            m_keyboard = TouchScreenKeyboard.Open(m_text, m_keyboardType, m_autocorrection, false, m_secured);
        }
        else
        {
            StartCoroutine(desktopKeyboardListen());
        }

        if (null != m_cursor)
        {
            if (null != m_cursorBlink)
            {
                StopCoroutine(m_cursorBlink);
            }
            // Stopping any running blink first keeps a single blink coroutine.
            m_cursorBlink = StartCoroutine(animateCursorBlink());
        }
    }

    public override void resignFirstResponder()
    {
        if (!m_isFirstResponder)
        {
            return;
        }

        m_isFirstResponder = false;

        StopCoroutine(desktopKeyboardListen());

        if (null != m_cursor)
        {
            if (null != m_cursorBlink)
            {
                StopCoroutine(m_cursorBlink);
            }
            m_cursor.SetActive(false);
        }

        if (firstResponder == this)
        {
            if (m_keyboard != null)
            {
                m_keyboard.active = false;
            }
            firstResponder = null;
        }
        m_keyboard = null;

        setVisibleText();
    }

    public float textWidth
    {
        get
        {
            return textMesh.bounds.size.x;
        }
    }

    private void setVisibleText()
    {
        // placeholder
        if (string.IsNullOrEmpty(m_text) && !isFirstResponder)
        {
            textMesh.text = m_placeholderText;
            textMesh.color = m_placeholderTextColor;
        }
        else
        {
            string str = m_text;
            if (true == m_secured)
            {
                // Secured text shows one asterisk per character, so "abc" shows "***"; null text
                // shows an empty string.
                char[] foo = new char[null != m_text ? m_text.Length : 0];
                for (int i = 0; i < foo.Length; i++)
                {
                    foo[i] = '*';
                }
                str = new string(foo);
            }
            else
            {
                str = m_text;
            }

            textMesh.color = m_textColor;
            textMesh.text = str;
            textMesh.ForceMeshUpdate();
            formatTextForDisplay();
        }

        // cursor
        if (null != m_cursor)
        {
            Vector3 foo = m_cursor.transform.localPosition;
            // The cursor sits at x 0 for empty text, otherwise at 4 plus width times pivot x; a
            // width of 100 with pivot 0.5 gives 54.
            foo.x = string.IsNullOrEmpty(m_text) ? 0 : (4 + textWidth * textMesh.textContainer.pivot.x);
            m_cursor.transform.localPosition = foo;
        }
    }

    private void formatTextForDisplay()
    {
        // Drops leading characters one at a time so the end of long text stays visible;
        // ForceMeshUpdate refreshes the bounds each pass. Only the displayed string is trimmed,
        // and m_text is unchanged.
        if (m_maxTextWidth > 0 && textMesh.text.Length > 0)
        {
            while (textWidth > m_maxTextWidth)
            {
                textMesh.text = textMesh.text.Substring(1, textMesh.text.Length - 1);
                textMesh.ForceMeshUpdate();
            }
        }
    }

    private IEnumerator animateCursorBlink()
    {
        // Toggles every 0.25 s while focused, then leaves the cursor hidden.
        while (isFirstResponder)
        {
            yield return new WaitForSeconds(0.25f);
            m_cursor.SetActive(!m_cursor.activeSelf);
        }
        m_cursor.SetActive(false);
    }

    private IEnumerator desktopKeyboardListen()
    {
        while (isFirstResponder)
        {
            bool change = false;
            var newText = text;
            string inputStr = Input.inputString;
            // Backspace removes the last character, enter, return, tab and escape are ignored, and
            // any other character is appended. Assigning through text applies the whitespace
            // filtering and redraws.
            for (int i = 0; i < inputStr.Length; i++)
            {
                char c = inputStr[i];
                if (c == '\b') // backspace
                {
                    if (newText.Length != 0)
                    {
                        newText = newText.Substring(0, newText.Length - 1);
                        change = true;
                    }
                }
                else if ((c == '\n') || (c == '\r')) // enter/return
                {
                    continue;
                }
                else if((c == '\t') || (c == (char)27)) // tab or escape
                {
                    continue;
                }
                else
                {
                    newText += c;
                    change = true;
                }
            }

            if (change)
            {
                text = newText;
            }

            yield return null;
        }
    }

    public string text
    {
        get
        {
            return m_text;
        }
        set
        {
            // When spaces are not allowed, the value passes through
            // Helper.stringByEliminatingWhiteSpaces; null stays null.
            m_text = m_allowSpaces ? value : (value != null ? Helper.stringByEliminatingWhiteSpaces(value) : null);
            setVisibleText();
        }
    }

    public string placeholderText
    {
        get
        {
            return m_placeholderText;
        }
        set
        {
            m_placeholderText = value;
            setVisibleText();
        }
    }

} // class UITextField
