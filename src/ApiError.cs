/*
 * Error type for API failures: wraps an ApiError.Code as the integer error code under a fixed
 * domain, and supplies a default message when none is given.
 */
using UnityEngine;

public class ApiError : Error
{
    /// <summary>
    /// These integer values become error.code, which refreshTokenIfNeededForError compares with
    /// (int)InvalidToken.
    /// </summary>
    public enum Code
    {
        UserEmailAlreadyExists          = 0,
        UserAccountNeedsReactivation    = 1,
        InvalidToken                    = 2,
        InvalidCredentials              = 3,
        FacebookOperationError          = 4,
        FacebookOperationCanceled       = 5,
        EmailLoginOperationCanceled     = 6,
        Generic                         = 7,

        Unknown                         = 8,
    };
    
    public const string kDomain = "com.aob.Api";

    public ApiError(Code _code, string _message = null, Dictionary _userInfo = null)
		: base(kDomain, (int)_code, _message, _userInfo)
	{
		// Codes without a case here, such as the Facebook and email-cancel ones, get the "Unknown
		// error." text.
		if (string.IsNullOrEmpty(message))
		{
			switch (_code)
			{
			case Code.UserEmailAlreadyExists:
				m_message = "Email already registered.";
				break;
			case Code.UserAccountNeedsReactivation:
				m_message = "This account has been deactivated.\nDo you want to reactivate it?";
				break;
			case Code.InvalidToken:
				m_message = "Invalid token, session expired.";
				break;
            case Code.InvalidCredentials:
                m_message = "Invalid Email or Password.";
                break;
			case Code.Generic:
				m_message = "Generic error.";
				break;
			default:
				m_message = "Unknown error.";
				break;
			}
		}
	}
}
