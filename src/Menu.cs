/*
 * Forwards Unity's Start, Update and OnDestroy to virtual init, update and destroy hooks that
 * subclasses override.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{	
	private void Start()
    {
		init();
    }
	
	private void Update()
    {
		update();
	}
	
	private void OnDestroy()
    {
		destroy();
	}

	protected virtual void init()
	{
		
	}

	protected virtual void update()
	{
		
	}

	protected virtual void destroy()
	{

	}
}
