/*
 * Holds a friend from a social network together with an optional linked UserMeta.
 * initWithFacebookApiParams fills the social fields and sets the type to "facebook". setUserMeta
 * then links a UserMeta only when its facebookId matches the stored social id. deserialize and
 * serialize do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class FriendMeta : ISerializable
{
    string m_socialType = null;
    string m_socialId = null;
    string m_socialName = null;
    string m_socialPhotoURL = null;
    bool m_isInvitable;

    UserMeta m_userMeta = null;

    public FriendMeta() {}
    
    public void deserialize (Dictionary dict)
    {
    }

    public Dictionary serialize ()
    {
        return null;
    }

    internal void initWithFacebookApiParams(string id, string name, string photoUrl, bool invitable)
    {
        m_socialType = "facebook";
        m_socialId = id;
        m_socialName = name;
        m_socialPhotoURL = photoUrl;
        m_isInvitable = invitable;
    }
    
	public string socialType { get { return m_socialType; } }
	
	public string socialId { get { return m_socialId; } }
	
	public string socialName { get { return m_socialName; } }
	
	public string socialPhotoURL { get { return m_socialPhotoURL; } }
    
	public bool isInvitable { get { return m_isInvitable; } }

	/// <summary>
	/// The setter stores any value without the check that setUserMeta makes.
	/// </summary>
	public UserMeta userMeta
    {
        set { m_userMeta = value; }
        get { return m_userMeta; }
    }

    /// <summary>
    /// Null is accepted and clears the link. A non-null UserMeta is rejected with false, leaving
    /// the link unchanged, unless the type is facebook and its facebookId is non-empty and equal to
    /// socialId. On a match, userStatus_set_NULL_ifPossible is called before the UserMeta is
    /// stored.
    /// </summary>
    public bool setUserMeta(UserMeta um)
    {
        if(null != um)
        {
            if("facebook" == m_socialType)
            {
                if(String.IsNullOrEmpty(um.facebookId) || false == m_socialId.Equals(um.facebookId))
                {
                    return false;
                }                                
                um.userStatus_set_NULL_ifPossible();
            }
            else
            {
                return false;
            }
        }
        
        m_userMeta = um;
        return true;
    }
}
