/*
 * Stores a health value on a game object for other scripts to read and change.
 */
using UnityEngine;

public class Bubble : MonoBehaviour {
	private int m_health;
	
	public int health {
		get {return m_health;} set {m_health = value;}
	}
}
