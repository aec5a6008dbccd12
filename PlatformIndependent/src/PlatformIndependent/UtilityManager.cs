/*
 * Base class for platform utility services: rich presence, controller vibration, rate/link/alert
 * prompt checks, screenshots and file sharing. Coroutine work runs on PlatformManager.Inst, and
 * Init stores AppId before starting InitCoroutine, which records the rich presence tags and marks
 * the manager initialised. The screenshot methods wait for the end of the frame before capturing;
 * the file variant then polls until the written file appears or PlatformManager.TimeOutTime runs
 * out. TakeAndShareScreenshot chains the file capture into UploadFileToExternalLocation, which
 * checks a ShareObject before handing it to the subclass coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PlatformIndependent
{
	public abstract class UtilityManager
	{
		public static UtilityManager Inst
		{
			get
			{
				return ( PlatformManager.Inst == null ) ? null : PlatformManager.Inst.UtilityManager;
			}
		}

		public bool IsInitialised { get; protected set; }

		public virtual Coroutine Init( RichPresenceObject[] richPresence, string appId = "" )
		{
			// AppId is set before the coroutine starts, so it is readable even while an overriding
			// InitCoroutine is still running.
			this.AppId = appId;
			return PlatformManager.Inst.StartCoroutine( InitCoroutine( richPresence ) );
		}

		protected virtual IEnumerator InitCoroutine( RichPresenceObject[] richPresence )
		{
			this.RichPresenceTags = richPresence;

			IsInitialised = true;
			yield break;
		}

		public string AppId { get; protected set; }

		public RichPresenceObject[] RichPresenceTags { get; protected set; }

		public virtual void SetRichPresence( string presenceID, string[] parameters = null )
		{
			// An unknown id passes null to the abstract overload, which has to handle it.
			RichPresenceObject presenceObject = GetRichPresenceObjectById( presenceID );
			SetRichPresence( presenceObject, parameters );
		}

		public abstract void SetRichPresence( RichPresenceObject presenceObject, string[] parameters = null );

		public virtual Coroutine SetControllerVibration( float intensity, float delay = 0.0f, int controllerIndex = 0 )
		{
			return PlatformManager.Inst.StartCoroutine( SetControllerVibrationCoroutine( intensity, delay, controllerIndex ) );
		}

		protected abstract IEnumerator SetControllerVibrationCoroutine( float intensity, float delay, int controllerIndex );


		public virtual RichPresenceObject GetRichPresenceObjectById( string presenceId )
		{
			if ( RichPresenceTags == null )
			{
				return null;
			}

			// Compares with ordinal string equality and returns the first hit; a null presenceId
			// matches only an entry whose PresenceId is null.
			for ( int i = 0; i < RichPresenceTags.Length; i++ )
			{
				RichPresenceObject presence = RichPresenceTags[i];
				if ( presenceId == presence.PresenceId )
				{
					return presence;
				}
			}

			return null;
		}

		public virtual void ShowRateUsPopup( bool useNewPrompt = false )
		{
		}

		public virtual bool CanShowRatePopup()
		{
			return false;
		}

		public virtual bool CanShowLinkPromptPopup()
		{
			return false;
		}

		public virtual bool CanShowAlertPromptPopup()
		{
			// Each step of the chain is null-checked, so the result stays false until the game
			// state and its features exist.
			return GWGameState.Inst != null && GWGameState.Inst.Features != null && GWGameState.Inst.Features.NotificaitonsWebEnabled;
		}

		// SCREENSHOT FUNCTIONS

		public virtual Coroutine SaveScreenshotToTexture( Action<Texture2D> onCompleteCallback, int resolutionMultiplier = 1 )
		{
			// Without a callback the capture would have nowhere to go, so no coroutine is started
			// and null is returned.
			if ( onCompleteCallback == null )
			{
				return null;
			}

			return PlatformManager.Inst.StartCoroutine( SaveScreenshotToTextureAsync( onCompleteCallback, resolutionMultiplier ) );
		}

		protected IEnumerator SaveScreenshotToTextureAsync( Action<Texture2D> onCompleteCallback, int resolutionMultiplier )
		{
			// CaptureScreenshotAsTexture needs the frame fully rendered, hence the wait for the
			// end of the frame.
			yield return PlatformHelperFunctions.waitForEndOfFrame;
			Texture2D screenshot = SaveScreenshotToTextureImmediate( resolutionMultiplier );

			if ( onCompleteCallback != null )
			{
				onCompleteCallback( screenshot );
			}
		}

		public virtual Texture2D SaveScreenshotToTextureImmediate( int resolutionMultiplier = 1 )
		{
			return ScreenCapture.CaptureScreenshotAsTexture( resolutionMultiplier );
		}

		public virtual Coroutine SaveScreenshotToFile( Action<string> onCompleteCallback, string targetFileName = null, int resolutionMultiplier = 1, bool useUniqueFileName = false )
		{
			if ( onCompleteCallback == null )
			{
				return null;
			}

			return PlatformManager.Inst.StartCoroutine( SaveScreenshotToFileAsync( onCompleteCallback, targetFileName, resolutionMultiplier, useUniqueFileName ) );
		}

		protected virtual IEnumerator SaveScreenshotToFileAsync( Action<string> onCompleteCallback, string targetFileName, int resolutionMultiplier, bool useUniqueFileName )
		{
			yield return PlatformHelperFunctions.waitForEndOfFrame;
			string screenshotFilePath = SaveScreenshotToFileImmediate( targetFileName, resolutionMultiplier, useUniqueFileName );
			
			float outTimer = PlatformManager.TimeOutTime;
			// ScreenCapture.CaptureScreenshot writes the file later, so the loop checks once per
			// frame until the file exists or the timeout runs out. The callback receives the path
			// even after a timeout. A null path from a failed capture skips the wait.
			while ( !String.IsNullOrEmpty( screenshotFilePath ) && !FileSystem.Exists( screenshotFilePath ) )
			{
				yield return null;
				outTimer -= Time.deltaTime;
				if ( outTimer < 0.0f )
				{
					break;
				}
			}

			if ( onCompleteCallback != null )
			{
				onCompleteCallback( screenshotFilePath );
			}
		}

		public virtual string SaveScreenshotToFileImmediate( string filepath = null, int resolutionMultiplier = 1, bool useUniqueFileName = true )
		{
			string result = null;
			try
			{
				if ( string.IsNullOrEmpty( filepath ) )
				{
					// The default name is a timestamp or "screenshot", then a dash and the product
					// name. For example, with useUniqueFileName false and product "Game" the file
					// is screenshot-Game.png under ASSET_DATA_PATH.
					filepath = StorageManager.ASSET_DATA_PATH + String.Format( "{0}-{1}.png", useUniqueFileName ? PlatformHelperFunctions.GetCurrentFormattedTimeString() : "screenshot", Application.productName );
				}

				// Deleting the old file first stops the polling loop in SaveScreenshotToFileAsync
				// from taking an earlier capture for the new one.
				if ( FileSystem.Exists( filepath ) )
				{
					FileSystem.Delete( filepath );
				}

				// Subclasses can redirect where the capture is written, but the unmapped path is
				// the one returned and polled.
				string targetFilepath = GetFilePathForSavingPhoto( filepath );
				ScreenCapture.CaptureScreenshot( targetFilepath, resolutionMultiplier );

				result = filepath;
			}
			catch ( Exception )
			{
				result = null;
			}

			return result;
		}

		protected virtual string GetFilePathForSavingPhoto( string filePath )
		{
			return filePath;
		}

		// Same as take screenshot - hook up functions on all platforms
		public virtual Coroutine TakeAndShareScreenshot( Action<bool> onCompleteCallback, string title = null, string body = null, string subject = null, int resolutionMultiplier = 1 )
		{
			return PlatformManager.Inst.StartCoroutine( TakeAndShareScreenshotAsync( onCompleteCallback, title, body, subject, resolutionMultiplier ) );
		}

		protected virtual IEnumerator TakeAndShareScreenshotAsync( Action<bool> onCompleteCallback, string title, string body, string subject, int resolutionMultiplier )
		{
			string savedFileName = null;
			// Yielding the returned Coroutine waits until the save finishes. This call leaves the
			// unique-name flag at its default of false, so each share overwrites the previous
			// screenshot.
			yield return SaveScreenshotToFile(
				delegate( string resultName )
				{
					savedFileName = resultName;
				}, null, resolutionMultiplier );

			bool succeeded = !string.IsNullOrEmpty( savedFileName );
			if ( succeeded )
			{
				ShareObject uploadScreenshot = new ShareObject( subject, title, body, savedFileName );
				// If the share object is invalid, the callback has already set succeeded to false,
				// and yielding the null Coroutine only waits one frame.
				yield return UploadFileToExternalLocation( uploadScreenshot, delegate( bool didSucceed )
				{
					succeeded = didSucceed;
				} );
			}

			if ( onCompleteCallback != null )
			{
				onCompleteCallback( succeeded );
			}
		}

		public virtual Coroutine UploadFileToExternalLocation( ShareObject shareObject, Action<bool> onCompleteCallback )
		{
			// An invalid or null object is reported at once through the callback, and no coroutine
			// is started.
			if ( shareObject == null || !shareObject.IsValid() )
			{
				if ( onCompleteCallback != null )
				{
					onCompleteCallback( false );
				}
				return null;
			}

			return PlatformManager.Inst.StartCoroutine( UploadFileToExternalLocationAsync( shareObject, onCompleteCallback ) );
		}

		protected abstract IEnumerator UploadFileToExternalLocationAsync( ShareObject shareObject, Action<bool> onCompleteCallback );
	}


	// AD HOC CLASSES TO HANDLE SHARING STATE

	public class RichPresenceObject
	{
		public string PresenceId;
		private string _LocalizedText;

		private string TextTag;

		public RichPresenceObject( string presenceId, string textTag )
		{
			PresenceId = presenceId;
			TextTag = textTag;
		}

		public string LocalisedText
		{
			get
			{
				// The looked-up text is cached after the first non-empty result; an empty lookup
				// is retried on each read.
				if ( string.IsNullOrEmpty( _LocalizedText ) )
				{
					_LocalizedText = LocalizationMgr.GetText( TextTag );
				}
				return _LocalizedText;
			}
		}
	}

	public class ShareObject
	{
		public const string DEFAULT_TITLE = "[SHARE]";

		public string Subject;
		public string Title;
		public string Body;
		public string[] FilesToUpload;
		public string TargetPackageName;
		public string TargetClassName;

		public ShareObject( string subject, string title, string body, string fileToUploadPath, string targetPackageName = null, string targetClassName = null )
		{
			Init( subject, title, body, fileToUploadPath, targetPackageName, targetClassName );
		}

		public ShareObject( string subject, string title, string body, string[] filesToUploadPath, string targetPackageName = null, string targetClassName = null )
		{
			Init( subject, title, body, filesToUploadPath, targetPackageName, targetClassName );
		}

		public void Init( string subject, string title, string body, string fileToUploadPath, string targetPackageName = null, string targetClassName = null )
		{
			// A single path, even a null one, becomes a one-element array; a null element then
			// fails the file check in IsValid.
			Init( subject, title, body, new[] {fileToUploadPath}, targetPackageName, targetClassName );
		}

		public void Init( string subject, string title, string body, string[] filesToUploadPath, string targetPackageName = null, string targetClassName = null )
		{
			Subject = subject;
			Title = title;
			Body = body;
			// A null array becomes empty, so IsValid fails the file check instead of throwing.
			FilesToUpload = filesToUploadPath != null ? filesToUploadPath : new string[0];
			TargetPackageName = targetPackageName;
			TargetClassName = targetClassName;
		}

		public bool IsValid( bool requiresFile = true )
		{
			if ( requiresFile )
			{
				// if we don't have any files, then this is an invalid share object
				if ( FilesToUpload == null || FilesToUpload.Length <= 0 )
				{
					return false;
				}

				// Can we find at least one of the files - if no? return false
				bool canFindAllFiles = false;
				// The check passes as soon as one non-empty path exists on disk; the other files
				// are not checked.
				for ( int i = 0; i < FilesToUpload.Length; i++ )
				{
					if ( !string.IsNullOrEmpty( FilesToUpload[i] ) && FileSystem.Exists( FilesToUpload[i] ) )
					{
						canFindAllFiles = true;
						break;
					}
				}

				if ( !canFindAllFiles )
				{
					return false;
				}
			}

			// Besides the file check, at least one of Subject, Title or Body must be non-empty.
			return ( !string.IsNullOrEmpty( Subject ) || !string.IsNullOrEmpty( Title ) || !string.IsNullOrEmpty( Body ) );
		}
	}
}
