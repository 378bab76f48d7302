/*
 * Request or response record holding an id, a silver amount read from "count", a status and one
 * user. deserialize prefers the "tUser" dictionary and looks at "fUser" only when that is absent,
 * so a record carrying both keeps the tUser one.
 */
using UnityEngine;

public class ReqResMeta : ISerializable {
	
	public const string kId = "id";
	public const string kCount = "count";	
	public const string kStatus = "status";
	
	public const string kToUser = "tUser";
	public const string kFromUser = "fUser";

	public enum Status{
		Pending = 0,
		/// <summary>
		/// Unhandle shares value 0 with Pending, so the two compare equal.
		/// </summary>
		Unhandle = Pending,
		Accepted = 1,
		Rejected = 2,
		Handled = 3
	}

	private int m_id;
	private float m_silver;
	private Status m_status;

	private UserMeta m_userMeta;
	
	public ReqResMeta(){}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		m_id = dict.intValueForKey(ReqResMeta.kId, 0);
		m_silver = dict.floatValueForKey(ReqResMeta.kCount, 0);
		// The cast does not check range: a stored 7 becomes a Status value with no named member.
		m_status = (Status)dict.intValueForKey(ReqResMeta.kStatus, 0);
		Dictionary userDict = dict.dictionaryForKey(ReqResMeta.kToUser, null);
		if(userDict != null) {
			m_userMeta = new UserMeta();
			m_userMeta.deserialize(userDict);
		} else {
			userDict = dict.dictionaryForKey(ReqResMeta.kFromUser, null);
			if(userDict != null) {
				m_userMeta = new UserMeta();
				m_userMeta.deserialize(userDict);
			}
		}
	}
	
	public int id { get { return m_id; } set { } }

	public Status status { get { return m_status; } set { m_status = value; } }
	
	public float silver { get { return m_silver; } set { } }
	
	public UserMeta user { get { return m_userMeta; } set { } }
}
