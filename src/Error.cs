/// <summary>
/// What the callbacks report on failure: a domain (URLRequest.kErrorDomain, IAP.kDomain,
/// ApiError.kDomain), a code within it, a readable message and optional extra data.
/// </summary>
public class Error
{
	private string m_domain;
	private int m_code;
	/// <summary>
	/// Written by subclasses that fill in a default text for their code.
	/// </summary>
	protected string m_message;
	private Dictionary m_userInfo;

	public Error(string domain, int code, string message = null, Dictionary userInfo = null)
	{
		m_domain = domain;
		m_code = code;
		m_message = message;
		m_userInfo = userInfo;
	}

	public string domain
	{
		get { return m_domain; }
	}

	public int code
	{
		get { return m_code; }
	}

	public string message
	{
		get { return m_message; }
	}

	public Dictionary userInfo
	{
		get { return m_userInfo; }
	}
}
