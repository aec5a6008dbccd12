/*
 * Small request and loader types plus the event names that the download code uses. A URLRequest
 * holds the URL, method, content type, body and headers. URLLoader.load stores the request and
 * hands the loader to URLRequestManager.Inst, and callers register one callback per event name,
 * which getEventListener later returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Port {
	public class URLVariables : GenericObject
	{

	};

	public class URLRequestHeader 
	{
		public URLRequestHeader(string key, string value)
		{
			KVP = new KeyValuePair<string, string>(key, value);
		}

		public KeyValuePair<string, string> KVP{get; private set;}
	}


	public class URLRequest
	{
		public class Headers
		{
	        public Hashtable _Table;

		    /// <summary>
		    /// The header table is created on first access.
		    /// </summary>
		    public Hashtable Table
		    {
                get
                {
                    if(_Table == null)
                        _Table = new Hashtable();

			        return _Table;
                }
		    }

			public void push(URLRequestHeader request)
			{
				// Hashtable.Add throws on a duplicate key, so each header name can be pushed only
				// once.
				Table.Add(request.KVP.Key, request.KVP.Value);
			}
		}


		public URLRequest(string sUrl)
		{
			URL = sUrl;
			requestHeaders = new Headers();
		}

		public string URL{get;set;}
		public string contentType{get;set;}
		public string method {get;set;}
		public Headers requestHeaders{get; private set;}
		public object data {get;set;}
	}


	public class URLLoader
	{

		private Dictionary<string, Event.EventCallback> Callbacks = new Dictionary<string, Event.EventCallback>();

		public URLRequest Request{get;private set;}
		public float Progress {get; set;}


		/// <summary>
		/// Returns the coroutine from LoadURLLoader. Progress is a plain settable value that the
		/// download code polls.
		/// </summary>
		public UnityEngine.Coroutine load(URLRequest pRequest, bool sendImmediately = false)
		{
			Request = pRequest;
			return URLRequestManager.Inst.LoadURLLoader(this, sendImmediately);
		}

		public void addEventListener(string eventName,Event.EventCallback callback)
		{
			// Assigning through the indexer replaces any earlier callback under the same name, so
			// each event name holds one listener.
			Callbacks[eventName] = callback;
		}

		public Event.EventCallback getEventListener(string eventName)
		{
			Event.EventCallback callback = null;
			var bFound = Callbacks.TryGetValue(eventName, out callback);

			// Returns null when no listener is registered under that name.
			return bFound ? callback : null;
		}
	}

	public static class JSON
	{
		public static string stringify(GenericObject pData)
		{
			var data = GWJson.SerializeObject(pData.Fields, false);
			// Throws when the output does not end with "}", so the serialized fields must form a
			// JSON object.
			if (!data.EndsWith("}"))
			{
				throw new Exception("Malformed JSON: " + data);
			}

			return data;
		}
	}

	public class Event : GenericObject
	{
		public delegate void EventCallback(Event evt);
		public const string COMPLETE = "complete";
	}

	public class IOErrorEvent : Event
	{
		/// <summary>
		/// IO_ERROR, SECURITY_ERROR and both HTTP names share one value, so in a loader's
		/// dictionary they share a single listener and the last one registered replaces the others.
		/// </summary>
		public const string IO_ERROR = "?";
	}

	public class SecurityErrorEvent : Event
	{
		public const string SECURITY_ERROR = "?";
	}

	public class HTTPStatusEvent : Event
	{
		public const string HTTP_RESPONSE_STATUS = "?";
		public const string HTTP_STATUS = "?";
	}

	public class ErrorEvent : Event
	{}
}
