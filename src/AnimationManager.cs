/*
 * Spawns and removes named animation prefabs under one parent transform: playAnimation
 * instantiates the prefab whose name matches, at most one live copy per name, and stopAnimation
 * destroys the first child with that name.
 */
using UnityEngine;

public class AnimationManager : MonoBehaviour
{
	private static AnimationManager _sharedManager;
	
	
    public Transform animationParrent;
	
	public GameObject[] animationsGO;

	void Awake () 
	{
		// Only the first instance becomes shared; later instances stay alive but are not reachable
		// through sharedManager.
		if(!_sharedManager)
			_sharedManager = this;
	}
	
	void Start () 
	{
	}
	
	
	void Update () 
	{
	}

	public static AnimationManager sharedManager
	{
		get {return _sharedManager;}
	}
	
	public void playAnimation(string name)
	{
        foreach (GameObject go in animationsGO)
        {
            if (name == go.name)
            {
                if (animationParrent.Find(name) == null)
                {
                    GameObject gm = Instantiate(go);
                    gm.name = name;
                    gm.transform.parent = animationParrent;
                }
            }
        }
	}
	
	public void stopAnimation(string name)
	{
	    foreach(Transform item in animationParrent)
	    {
	        if(name == item.name)
	        {
	            Destroy(item.gameObject);
	            break;
	        }
	        
	    }
	}
}
