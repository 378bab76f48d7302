/*
 * Shows the player's profile photo as a marker next to a map level. Start hides the photo
 * renderer, subscribes to the login notification, wires the button and then downloads the picture;
 * a successful download swaps the default photo for the downloaded one. Taps are rebroadcast as
 * kTappedNotification with this MapUser as the object. setPosition places the marker at an offset
 * from a level and records that level.
 */
using UnityEngine;

public class MapUser : MonoBehaviour
{
    public const string kTappedNotification = "MapUser.kTappedNotification";

    
	[SerializeField]
	private SpriteRenderer m_playerProfilePhotoRenderer;
    [SerializeField]
    private GameObject m_defaultPlayerProfilePhoto;
    [SerializeField]
    private UIButton m_button;
    MapLevel m_indicatedLevel;

    [SerializeField]
    Vector2 m_positionOffset = new Vector2(58, 90);

	void Start()
	{
		m_playerProfilePhotoRenderer.gameObject.SetActive(false);
        // The callbacks test this GameObject reference, which Unity treats as false once
        // destroyed, so they do nothing after the marker is gone.
        GameObject weakSelf = this.gameObject;
        
        NotificationCenter.defaultCenter.addObserver(this, "kSessionUserDidLoginNotification",
            delegate(Notification aNotification)
            {
                if(weakSelf)
                {
                    downloadMyProfilePicture();
                }
            }
        );        

        m_button.trigger =
        delegate(UIButton sender)
        {
            if(weakSelf)
            {
                NotificationCenter.defaultCenter.postNotification(kTappedNotification, 
                    weakSelf.GetComponent<MapUser>(), null 
                    );
            }
        };
        
        downloadMyProfilePicture();
	}
	
	void Update()
	{
	}
    
    void OnDestroy()
    {
        // Removes the login observer added in Start.
        NotificationCenter.defaultCenter.removeObserver(this);
    }
    
    private void downloadMyProfilePicture()
    {
        GameObject weakSelf = this.gameObject;

        Session.sharedSession.downloadMyProfilePicture(
            delegate(Session session, Texture2D texture, Error error)
            {
                if(weakSelf && null != texture)
                {
                    m_playerProfilePhotoRenderer.sprite = Helper.textureToSprite(texture);
					// Each axis scale is the target size divided by the texture size; for example,
					// a target width of 50 and a 100-pixel-wide texture give an x scale of 0.5.
					m_playerProfilePhotoRenderer.transform.localScale = new Vector3(
					                                                                IxraNiaConstants.kPlayerPhotoTinyestSize.x/texture.width, 
					                                                                IxraNiaConstants.kPlayerPhotoTinyestSize.y/texture.height, 1);

                    m_defaultPlayerProfilePhoto.gameObject.SetActive(false);
					m_playerProfilePhotoRenderer.gameObject.SetActive(true);
                }                
            }
            );
    }

    public void setPosition(Vector3 pos, MapLevel level)
    {
        // The offset, 58 by 90 unless changed in the inspector, is added to x and y, and z is
        // kept.
        this.transform.localPosition = new Vector3(pos.x + m_positionOffset.x,
                                                   pos.y + m_positionOffset.y,
                                                   pos.z); 

        m_indicatedLevel = level;
    }


    /// <summary>
    /// The setter ignores its value; only setPosition changes the level.
    /// </summary>
    public MapLevel indicatedLevel { get { return m_indicatedLevel; } set { } }

    
}
