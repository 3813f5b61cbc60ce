/*
 * Service type binding UserSessionService to IUserSessionManager through IWService's generic
 * parameters.
 */
using UnityEngine;

public class UserSessionService : IWService<UserSessionService, IUserSessionManager>
{

}
