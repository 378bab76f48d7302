/*
 * An ApiError subtype with the same code, message and user-info constructor, marked as requiring
 * four Api components alongside it.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ApiSocial))]
[RequireComponent(typeof(ApiAuth))]
[RequireComponent(typeof(ApiMetaData))]
[RequireComponent(typeof(ApiUser))]
public class SessionError : ApiError
{
	public SessionError (Code _code, string _message = null, Dictionary _userInfo = null) : base(_code, _message, _userInfo) {}
}
