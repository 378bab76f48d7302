/*
 * Loads a Resources asset asynchronously through a temporary GameObject: load creates it with the
 * path and callback, then Update starts the request, polls until done, invokes the callback once
 * and destroys the object.
 */
using UnityEngine;

public class AsyncLoader : MonoBehaviour
{
	public delegate void COMPLETION(Object asset);

	internal string					m_path;
	internal COMPLETION				m_completion;

	ResourceRequest					m_request;
	
	
	public static void load(string path, COMPLETION completion)
	{
		GameObject go = new GameObject("AsyncLoader");
		go.transform.localScale    = Vector3.zero;
		go.transform.localPosition = Vector3.zero;
		go.transform.eulerAngles   = Vector3.zero;
		
		AsyncLoader loader = go.AddComponent<AsyncLoader>();
		loader.m_path			= path;
		loader.m_completion		= completion;
	}
	
	
	
	
	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		if (m_request == null && m_path != null && m_completion != null)
		{
			// The request starts only when both path and callback are set; with either null the
			// object stays without loading.
			m_request = Resources.LoadAsync(m_path);
		}
		else if (m_request != null && m_request.isDone && m_completion != null)
		{
			Object asset = m_request.asset;
			m_completion(asset);
			m_completion = null;
			Destroy(gameObject);
		}
	}
}
