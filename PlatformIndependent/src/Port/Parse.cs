/*
 * Wraps a REST backend behind static methods that each build a JSON request, attach the
 * application id and key headers, and start a URLLoader whose completion and error events go to
 * shared handlers. All requests share one set of static fields, so the latest request, loader and
 * callback overwrite the earlier ones. If a new call starts before the last one completes, the
 * earlier reply is delivered through whichever callback was stored last. Credentials stored by
 * SetUserCredentials, SetPassword or CallFunction are read back by later calls such as UpdateUser,
 * GetUser and the function calls, so login state must be stored before those run.
 */
using UnityEngine;
using Port;

namespace Port {
	public class Parse {
		
		private const string PARSE_URL = "https://api.parse.com/1/";
		public const int UNRECOVERABLE_ERROR = 0;
		public const int RECOVERABLE_ERROR = 1;
		public const int WARNING = 2;



		/// <summary>
		/// Loader and request of the most recent call; each request method replaces them, so only
		/// the latest one can be reached through these fields.
		/// </summary>
		private static URLLoader pRequestor = null;
		private static URLRequestHeader pHeaderId = null;
		private static URLRequestHeader pHeaderKey = null;
		private static URLRequestHeader pSessionToken = null;
		private static string sUrl;
		private static URLRequest pRequest = null;

		/// <summary>
		/// Login state shared by every call: CallFunction copies the username and password from
		/// here into outgoing data when the caller left them out, and IsConnected reads sUsername.
		/// </summary>
		private static string sSessionToken = null;
		private static string sUserId = null;
		private static string sUsername = null;
		private static string sPassword = null;

		/// <summary>
		/// Callback for the pending request, invoked by OnComplete. CallFunction keeps the previous
		/// one when passed null, and Create, Get, Update and Delete never set it, so their replies
		/// go through whatever callback an earlier call left behind.
		/// </summary>
		private static Event.EventCallback m_fCallback = null;
		private static int m_nRetries = 0;
		/// <summary>
		/// Retry budget and error callback stored by SetErrorCallback; the branch of OnComplete
		/// that runs without a callback resets them to no callback and 5 retries.
		/// </summary>
		private static int m_nErrorRetries = 5;
		private static Event.EventCallback m_fErrorCallback = null;
		private static bool m_bLostConnection = false;
		/// <summary>
		/// m_nInProgress counts CallFunction requests started minus completions handled in the
		/// branch of OnComplete that runs without a callback; m_bResponseReceived is cleared by
		/// each CallFunction and set in that same branch.
		/// </summary>
		private static int m_nInProgress = 0;
		private static bool m_bResponseReceived = false;
		
		public Parse () {
		}
		
		public static void trace(string message) {
			Debug.Log(message);
		}


		/// <summary>
		/// Posts pData as JSON to the users endpoint. The reply goes to LoginComplete, network and
		/// security failures go to OnError, and fCallback becomes the shared callback.
		/// </summary>
		public static void CreateUser(GenericObject pData, Event.EventCallback fCallback) {
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/users";
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "POST";

			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);

			pRequest.data = JSON.stringify(pData);
			m_fCallback = fCallback;

			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, LoginComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.load(pRequest);
		}

		/// <summary>
		/// Builds the same request as CreateUser, but failures go to OnLinkedUserError, which
		/// passes the error event to the stored callback.
		/// </summary>
		public static void CreateLinkedUser(GenericObject pAuthData, Event.EventCallback fCallback) {
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/users";
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "POST";

			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);

			pRequest.data = JSON.stringify(pAuthData);
			m_fCallback = fCallback;
			
			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, LoginComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnLinkedUserError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnLinkedUserError);
			pRequestor.load(pRequest);
		}


		/// <summary>
		/// Stores identity for later calls: sUserId forms the path in UpdateUser and GetUser,
		/// sSessionToken fills the session header in UpdateUser, and a non-empty username makes
		/// IsConnected true.
		/// </summary>
		public static void SetUserCredentials(string userId, string username, string sessionToken) {
			sUserId = userId;
			sUsername = username;
			sSessionToken = sessionToken;
		}

		/// <summary>
		/// Sends username and password as URL variables instead of a JSON body, and stores
		/// fCallback for the reply.
		/// </summary>
		public static void LoginUser(GenericObject pData, Event.EventCallback fCallback) {
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/login";
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "GET";

			// Stored before the request is sent, so GetPassword returns this value even if the
			// login later fails.
			SetPassword(pData.Get("password") as string);

			URLVariables pVars = new URLVariables();
			pVars.Set("username", pData.Get ("username"));
			pVars.Set ("password", pData.Get ("password"));

			m_fCallback = fCallback;

			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);

			pRequest.data = pVars;

			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, LoginComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);
		}

		/// <summary>
		/// Clears the stored identity so IsConnected turns false; the stored password is kept.
		/// </summary>
		public static void LogoutUser(Event.EventCallback fCallback) {
			sUsername = null;
			sSessionToken = null;
			sUserId = null;
		}

		/// <summary>
		/// Connected here means only that a non-empty username is stored; no request is made.
		/// </summary>
		public static bool IsConnected() {
			if (!string.IsNullOrEmpty(sUsername)) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Sends pData as JSON with PUT to the current user's path and adds the session token
		/// header. SetUserCredentials must run first because sUserId and sSessionToken come from
		/// it; for a user id abc the path ends in users/abc.
		/// </summary>
		public static void UpdateUser(GenericObject pData, Event.EventCallback fCallback)
		{
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			pSessionToken = new URLRequestHeader("X-Parse-Session-Token", sSessionToken);
			sUrl = "https://api.parse.com/1/users/"+sUserId;
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "PUT";

			m_fCallback = fCallback;

			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);
			pRequest.requestHeaders.push(pSessionToken);
			pRequest.data = JSON.stringify(pData);

			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, OnComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);
		}

		/// <summary>
		/// Fetches the current user's record by sUserId without the session token header; the reply
		/// reaches fCallback through OnComplete.
		/// </summary>
		public static void GetUser(Event.EventCallback fCallback)
		{
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/users/"+sUserId;
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "GET";

			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);

			m_fCallback = fCallback;

			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, OnComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);
		}

		/// <summary>
		/// Calls a named server function at GoWApplication.PARSE_WEB_URL plus call_function,
		/// sending the function name and login in the JSON body instead of headers. It resets
		/// m_nRetries, clears m_bResponseReceived and increments m_nInProgress. The loader is
		/// returned so the caller can attach more listeners.
		/// </summary>
		public static URLLoader CallFunction(string sFunction, GenericObject pData, string sMethod = "POST", Event.EventCallback fCallback = null) {
			m_bResponseReceived = false;
			m_nInProgress++;

			m_nRetries = 0;

			sUrl = GoWApplication.PARSE_WEB_URL+"call_function";
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			// Any sMethod other than POST, such as PUT or GET, results in a GET request.
			pRequest.method = "GET";

			if (sMethod == "POST") {
				pRequest.method = "POST";
			}

			// pData is changed in place: the caller's object gains functionName and, where
			// missing, the stored username and password.
			pData.Set("functionName", sFunction);

			if (pData.Get("username") == null) {
				pData.Set("username", Port.Parse.GetUsername());
			}
			if (pData.Get("password") == null) {
				pData.Set("password", Port.Parse.GetPassword());
			}

			pRequest.data = JSON.stringify(pData);

				// The username actually sent becomes the stored one, so a call with an explicit
				// username changes what GetUsername and IsConnected report.
				sUsername = pData.GetString("username", string.Empty);

			// A null fCallback leaves the callback from the previous call in place.
			if (fCallback != null) {
				m_fCallback = fCallback;
			}

			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, OnComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);

			return pRequestor;
		}
		
		
		/// <summary>
		/// Builds the same request as CallFunction but with a local request and loader, so the
		/// shared request, loader, callback and counters are left as they are; only sUrl is
		/// overwritten. Results go to OnSilentComplete and OnSilentError.
		/// </summary>
		public static void CallSilentFunction(string sFunction, GenericObject pData, string sMethod = "POST") {
			sUrl = GoWApplication.PARSE_WEB_URL+"call_function";
			URLRequest pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "GET";
			
			if (sMethod == "POST") {
				pRequest.method = "POST";
			}

			pData.Set("functionName", sFunction);

			if (pData.Get("username") == null) {
				pData.Set("username", Port.Parse.GetUsername());
			}
			if (pData.Get("password") == null) {
				pData.Set("password", Port.Parse.GetPassword());
			}
			
			pRequest.data = JSON.stringify(pData);
			
			URLLoader pLoader = new URLLoader();
			pLoader.addEventListener(Event.COMPLETE, OnSilentComplete);
			pLoader.addEventListener (IOErrorEvent.IO_ERROR, OnSilentError);
			pLoader.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnSilentError);
			pLoader.load(pRequest);
		}
		
		
		
		/// <summary>
		/// Creates an object of class sClass from pData. No callback is set here, so OnComplete
		/// reports to whatever callback an earlier call stored.
		/// </summary>
		public static void Create(string sClass, GenericObject pData) {
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/classes/"+sClass;
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "POST";
			
			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);
			
			pRequest.data = JSON.stringify(pData);
			
			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, OnComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);
		}
		
		/// <summary>
		/// An empty sId targets the whole class; otherwise one object is fetched, so sClass Score
		/// with sId x1 gives classes/Score/x1. Any pData fields are sent as URL variables.
		/// </summary>
		public static void Get(string sClass, string sId = "", GenericObject pData = null) {
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/classes/"+sClass;
			
			if (sId != string.Empty) {
				sUrl = sUrl + "/" + sId;
			}
			
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "GET";

			if (pData != null) {
				URLVariables pVars = new URLVariables();
				foreach (var pField in pData.Fields) {
					pVars.Set(pField.Key, pField.Value);
				}
				pRequest.data = pVars;
			}
			
			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);
			
			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, OnComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);
		}
		
		/// <summary>
		/// Sends pData with PUT to object sId of class sClass, building the path the same way Get
		/// does when given an id.
		/// </summary>
		public static void Update(string sClass, GenericObject pData, string sId) {
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/classes/"+sClass;
			sUrl = sUrl+"/"+sId;
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "PUT";
			
			pRequest.data = JSON.stringify(pData);
			
			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);
			
			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, OnComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);
		}
		
		/// <summary>
		/// Deletes object sId of class sClass; no body is sent.
		/// </summary>
		public static void Delete(string sClass, string sId) {
			pHeaderId = new URLRequestHeader("X-Parse-Application-Id", GoWApplication.PARSE_APPID);
			pHeaderKey = new URLRequestHeader("X-Parse-REST-API-Key", GoWApplication.PARSE_APPKEY);
			sUrl = "https://api.parse.com/1/classes/"+sClass;
			sUrl = sUrl+"/"+sId;
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "DELETE";
			
			pRequest.requestHeaders.push(pHeaderId);
			pRequest.requestHeaders.push(pHeaderKey);

			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, OnComplete);
			pRequestor.addEventListener (IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener (SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener (HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.load(pRequest);
		}
		
		private static void OnResponseStatus(Event evt) {
		}

		/// <summary>
		/// When a callback is stored, the event is only forwarded and no bookkeeping happens. Only
		/// when none is stored does it mark the response received, decrement m_nInProgress, clear
		/// the lost-connection flag and reset the error callback with 5 retries.
		/// </summary>
		private static void OnComplete(Event evt) {
			if (m_fCallback != null) {
				m_fCallback(evt);
			} else {
				m_bResponseReceived = true;

				m_nInProgress--;
				m_bLostConnection = false;
				trace ("Parse OnComplete");
				if (m_fCallback != null) {
					m_fCallback = null;
				}
				SetErrorCallback(null, 5);
			}

		}

		private static void OnSilentComplete(Event evt) {
		}

		
		/// <summary>
		/// Both values are replaced together, so calling with no arguments clears the callback and
		/// sets zero retries.
		/// </summary>
		public static void SetErrorCallback(Event.EventCallback fErrorCallback = null, int nRetries = 0) {
			m_fErrorCallback = fErrorCallback;
			m_nErrorRetries = nRetries;
		}
		
		private static void OnInstallationComplete(Event evt) {
			trace ("Parse OnInstallationComplete");
		}
		
		private static void LoginComplete(Event evt) {
		}
		
		/// <summary>
		/// Relies on m_fCallback being set, which CreateLinkedUser does before loading; the error
		/// event is passed on unchanged.
		/// </summary>
		private static void OnLinkedUserError(Event error)
		{
			m_fCallback(error);
		}
		
		private static void OnError(Event error = null)
		{
		}
		
		private static void OnTimeout() {
		}

		private static void OnSilentError(Event error) {
		}

		public static string GetUsername() {
			return sUsername;
		}
		public static string GetPassword() {
			return sPassword;
		}
		
		public static void SetPassword(string password) {
			sPassword = password;
		}

		public static string GetSessionToken() {
			return sSessionToken;
		}
		
		
		public static bool HasLostConnection() {
			return m_bLostConnection;
		}

	}
}
