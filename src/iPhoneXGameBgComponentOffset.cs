/*
 * On devices where iPhoneXSupport.isActive is true, moves the object's local position by the
 * serialized m_offset once in Start. On other devices the position is left unchanged.
 */
using UnityEngine;

public class iPhoneXGameBgComponentOffset : MonoBehaviour
{
    [SerializeField]
    private Vector3         m_offset            = Vector3.zero;
    [SerializeField]
    private bool            m_hidesSpriteRenderer  = true;

    // Use this for initialization
    void Start()
    {
        if (iPhoneXSupport.isActive)
        {
            this.transform.localPosition += m_offset;
        }
    }
}
