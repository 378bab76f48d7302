using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class URLRequest : MonoBehaviour
{
    public delegate void COMPLETION(URLRequest request, Error error);

    /// <summary>
    /// Domain and code given to every Error this class creates.
    /// </summary>
    public static string kErrorDomain = "com.pelbetia.URLRequest";
    public static int kErrorCode = 0;
    protected string m_URL;
    private COMPLETION m_completionBlock;
    private WWW m_www;
    private bool m_isCancelled;
    private Dictionary<string, string> m_headers = new Dictionary<string, string>();

    public static URLRequest requestWithURL(string URL)
    {
        // The URL becomes part of the GameObject's name in the hierarchy.
        GameObject go = new GameObject("URLRequest:" + URL);
        URLRequest request = go.AddComponent<URLRequest>();
        request.m_URL = URL;
        return request;
    }

    public void start(COMPLETION completionBlock)
    {
        m_completionBlock = completionBlock;
        StartCoroutine(execute(null));
    }

    public void post(Dictionary<string, string> headers, Dictionary<string, string> fields, Dictionary<string, byte[]> binaryData, COMPLETION completionBlock)
    {
        m_completionBlock = completionBlock;
        WWWForm form = new WWWForm();
        if (headers != null)
        {
            foreach (var header in headers)
            {
                // Headers are kept for execute, where they are laid over the form's own headers; a
                // repeated key keeps the last value.
                m_headers[header.Key] = header.Value;
            }
        }
        if (fields != null)
        {
            foreach (var field in fields)
            {
                form.AddField(field.Key, field.Value);
            }
        }
        if (binaryData != null)
        {
            foreach (var data in binaryData)
            {
                form.AddBinaryData(data.Key, data.Value);
            }
        }
        StartCoroutine(execute(form));
    }

    public void cancel()
    {
        // Does nothing before execute has created the WWW; afterwards it suppresses the completion
        // and disposes the transfer.
        if (gameObject && m_www != null)
        {
            m_isCancelled = true;
            m_www.Dispose();
        }
    }

    public void debugPrint()
    {
    }

    public string URL
    {
        get
        {
            return m_URL;
        }
        set { }
    }

    public byte[] responseData
    {
        get
        {
            if (m_www != null)
            {
                return m_www.bytes;
            }
            else
            {
                return null;
            }
        }
        set { }
    }

    public string responseText
    {
        get
        {
            if (m_www != null)
            {
                return m_www.text;
            }
            else
            {
                return null;
            }
        }
        set { }
    }

    public Dictionary responseJson
    {
        get
        {
            Dictionary json = null;
            if (responseText != null)
            {
                // Null response text gives null; JSON whose top level does not deserialize to this
                // Dictionary type makes the cast throw.
                json = (Dictionary)MiniJSON.Json.Deserialize(responseText);
            }
            return json;
        }
        set { }
    }

    public Texture2D responseImage
    {
        get
        {
            if (m_www != null)
            {
                return m_www.texture;
            }
            else
            {
                return null;
            }
        }
        set { }
    }

    private IEnumerator execute(WWWForm form)
    {
        if (form != null)
        {
            // WWWForm.headers is a new copy holding the form's content type; the caller's headers
            // go over it.
            Dictionary<string, string> headers = form.headers;
            foreach (var header in m_headers)
            {
                headers[header.Key] = header.Value;
            }
            m_www = new WWW(m_URL, form.data, headers);
        }
        else
        {
            m_www = new WWW(m_URL);
        }

        // Yielding a WWW suspends the coroutine until the download finishes or fails.
        yield return m_www;

        if (!m_isCancelled && m_completionBlock != null)
        {
            Error error = null;
            if (m_www.error != null)
            {
                error = new Error(kErrorDomain, kErrorCode, m_www.error, null);
            }
            if (m_completionBlock != null)
            {
                m_completionBlock(this, error);
            }
        }
        // Runs whether the request succeeded, failed or was cancelled, so each instance serves a
        // single request.
        Destroy(gameObject);
    }

} // class URLRequest
