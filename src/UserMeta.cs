/*
 * Holds a user's profile as read from a dictionary: id, names, email, username, a social id, a
 * nested status and a base level. deserialize fills the fields and the properties expose them,
 * most of them with setters that ignore the value. fullName and fullNameEx build a display name.
 * userStatus_set_NULL_ifPossible gives a missing status the shared empty UserStatusMeta.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UserMeta : ISerializable {
	public const string kId = "id";
	public const string kFirstName = "fname";
	public const string kLastName = "lname";
	public const string kEmail = "email";
	public const string kPassword = "password";
	public const string kUsername = "username";
	public const string kSocial = "social";
	public const string kFacebook = "facebook";
	public const string kTwitter = "twitter";
	public const string kGoogle = "google";
	public const string kStatus = "status";
	public const string kBaseLevel = "level";
	
	private int m_id;
	
	private string m_facebookId;
	private string m_firstName = string.Empty;
	private string m_lastName = string.Empty;
	private string m_email = string.Empty;
	private string m_username = string.Empty;
	
	private UserStatusMeta m_userStatusMeta;
	
	private LevelMeta m_userBaseLevelMeta;
	
	public UserMeta() {}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		// A missing id reads as 0.
		m_id = dict.intValueForKey(kId, 0);
		
		// Main.
		m_firstName = dict.stringValueForKey(kFirstName, null);
		m_lastName = dict.stringValueForKey(kLastName, null);
		m_email = dict.stringValueForKey(kEmail, null);
		m_username = dict.stringValueForKey(kUsername, null);
		
		// Social.
		Dictionary social = dict.dictionaryForKey(kSocial, null);
		// Reads the id from a nested social dictionary when one is present, and otherwise from a
		// top-level facebook key.
		if(null != social) {
			m_facebookId = social.stringValueForKey(kFacebook, null);
		}
		else {
			m_facebookId = dict.stringValueForKey(kFacebook, null);
		}
		
		// Status.
		Dictionary status = dict.dictionaryForKey(kStatus, null);
		// Status and base level are replaced only when present; otherwise the earlier value stays,
		// which is null on a new instance.
		if(null != status) {
			m_userStatusMeta = new UserStatusMeta();
			m_userStatusMeta.deserialize(status);
		}
		
		// Base level.
		Dictionary baseLevel = dict.dictionaryForKey(kBaseLevel, null);
		if(null != baseLevel) {
			m_userBaseLevelMeta = new LevelMeta();
			m_userBaseLevelMeta.deserialize(baseLevel);
		}
	}
	
	public int id {
		get {return m_id;}
	}
	
	public string username {
		get {return m_username;} set {m_username = value;}
	}
	
	public string email {
		// Remember readonly.
		get {return m_email;} set {}
	}
	
	public string facebookId {
		get {return m_facebookId;} set {}
	}
	
	public string firstName {
		// Remember readonly.
		get {return m_firstName;} set {}
	}
	
	public string lastName {
		// Remember readonly.
		get {return m_lastName;} set {}
	}
	
	public string fullName {
		// Remember readonly.
		get {
			bool hasFirstName = !string.IsNullOrEmpty(m_firstName);
			bool hasLastName = !string.IsNullOrEmpty(m_lastName);
			
			// Example: a first name alone gives that name, both names are joined by one space, and
			// neither gives null.
			if(hasFirstName && hasLastName) {
				return string.Format("{0} {1}", m_firstName, m_lastName);
			}
			else if(hasFirstName) {
				return m_firstName;
			}
			else if(hasLastName) {
				return m_lastName;
			}
			
			return null;
		}
		
		set {}
	}
	
	public string fullNameEx(string otherName) {
		// If either name begins with guest_, ignoring case, otherName is returned when it is
		// non-empty. Example: first name Guest_7 with an empty otherName gives fullName, here
		// Guest_7.
		if(!string.IsNullOrEmpty(m_firstName) && m_firstName.ToLower().StartsWith("guest_")) {
			return !string.IsNullOrEmpty(otherName) ? otherName : fullName;
		}
		
		if(!string.IsNullOrEmpty(m_lastName) && m_lastName.ToLower().StartsWith("guest_")) {
			return !string.IsNullOrEmpty(otherName) ? otherName : fullName;
		}
		
		return fullName;
	}
	
	public UserStatusMeta status {
		// Remember readonly.
		get {return m_userStatusMeta;} set {}
	}
	
	public LevelMeta baseLevelMeta {
		get {return m_userBaseLevelMeta;} set {}
	}
	
	public void userStatus_set_NULL_ifPossible() {
		if(null == m_userStatusMeta) {
			// The NULL instance is shared, so values written through it are seen by every holder.
			m_userStatusMeta = UserStatusMeta.NULL;
		}
	}
}
