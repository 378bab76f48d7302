/*
 * Holds one cell of a brick grid: its grid coordinates, a size, and an optional attached Brick.
 * The GameObject's active state doubles as a lock flag, and the SpriteRenderer's sprite doubles as
 * a filled flag, so both are read back from Unity state rather than from fields.
 */
using UnityEngine;

public class GridChunk : MonoBehaviour {
	
	[SerializeField]
	private Sprite m_unfilledSprite;
		
	[SerializeField]
	private Sprite m_filledSprite;
	
	private int m_x;
	private int m_y;
	private Brick m_attachedBrick;
	private Vector2 m_size = Vector2.zero;
	private bool m_isEmpty = true;

	// Use this for initialization
	void Start() {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public int x {
        get {
            return m_x;
        }
        set {
            m_x = value;
        }
    }
	
	public int y {
        get {
            return m_y;
        }
        set {
            m_y = value;
        }
    }		
	
	public Brick attachedBrick {
		get {
            return m_attachedBrick;
        }
        set {
            m_attachedBrick = value;
        }
	}
	
	/// <summary>
	/// Locking deactivates the whole GameObject, so a locked chunk is hidden and stops receiving
	/// Update calls.
	/// </summary>
	public bool isLocked {
		get {
            return !gameObject.activeSelf;
        }
        set {
            gameObject.SetActive(!value);
        }
	}		
	
	public bool isEmpty {
		get {
			// A locked chunk never reports empty. Otherwise it is empty only while the flag is set
			// and no brick is attached.
			if (isLocked) {
				return false;
			}
            return m_isEmpty && null == m_attachedBrick ;
        }
        set {
            m_isEmpty = value;
        }
	}
	
	public Vector2 size {
		get {
            return m_size;
        }
        set {
            m_size = value;
        }
	}
	
	public Color color {
		get {
            return GetComponent<SpriteRenderer>().color;
        }
        set {
            GetComponent<SpriteRenderer>().color = value;
        }
	}
	
	public bool isFilled {
        get {
        	// An inactive chunk, which is a locked one, always counts as filled.
        	if (!gameObject.activeSelf) {
        		return true;
        	}
            // Compares sprite references, so the chunk counts as filled only while it shows the
            // filled sprite.
            return GetComponent<SpriteRenderer>().sprite == m_filledSprite;
        } set {
            GetComponent<SpriteRenderer>().sprite = value ? m_filledSprite : m_unfilledSprite ;
        }
    }
}
