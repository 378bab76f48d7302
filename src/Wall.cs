using UnityEngine;

/// <summary>
/// Marks a play-area boundary. Its side is set in the inspector and read only through wallType.
/// </summary>
public class Wall:MonoBehaviour {
    public enum WallType {
        Unknown = 0,
        Top = 1,
        Left = 2,
        Right = 3
    }

    #region Fields

    [SerializeField]
    private WallType m_wallType;
    #endregion

    #region Methods

    // Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    #endregion

    #region Properties

    public WallType wallType {
        get { return m_wallType; }
    }

    #endregion
}
