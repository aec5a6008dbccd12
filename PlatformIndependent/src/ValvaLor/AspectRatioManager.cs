using System.Collections.Generic;
using UnityEngine;

namespace ValvaLor
{
	/// <summary>
	/// Plain singleton, not a component. Cameras are cropped only when SetCameras runs, so a
	/// resolution change needs another call.
	/// </summary>
	public class AspectRatioManager
	{
		/// <summary>
		/// The singleton instance of the aspect manager
		/// </summary>
		private static AspectRatioManager _inst;

		/// <summary>
		/// The wanted aspect ratio. 16:9
		/// </summary>
		public static float WantedAspectRatio = 1.77777777777778f;

		/// <summary>
		/// Keeps track of the left over space
		/// </summary>
		private Camera BackgroundCam;

		/// <summary>
		/// A list of cameras that need to be cropped to the screen resolution
		/// </summary>
		private List<Camera> Cams;

		private Rect CamRect;
		private Rect _screenRect;

		public AspectRatioManager()
		{
			this.Cams = new List<Camera>();
			this.CamRect = new Rect();
			this._screenRect = new Rect();
		}

		/// <summary>
		/// Retrieves the singleton instance of the aspect manager
		/// </summary>
		public static AspectRatioManager Inst
		{
			get
			{
				if (_inst == null)
				{
					_inst = new AspectRatioManager();
				}

				return _inst;
			}
		}

		/// <summary>
		/// Retrieves the screen rect.
		/// </summary>
		/// <value>The screen rect.</value>
		public Rect ScreenRect
		{
			get
			{
				return this._screenRect;
			}
		}

		/// <summary>
		/// Retrieves the ScreenRect height truncated to an int
		/// </summary>
		/// <value>The height.</value>
		public int ScreenHeight
		{
			get
			{
				return ( int ) this.ScreenRect.height;
			}
		}

		/// <summary>
		/// Retrieves the ScreenRect width truncated to an int
		/// </summary>
		/// <value>The width.</value>
		public int ScreenWidth
		{
			get
			{
				return ( int ) this.ScreenRect.width;
			}
		}

		/// <summary>
		/// Sets all the cameras to the correct aspect ratio
		/// It is calculated as so:
		/// 1). Calculate the width/height of the screen (sw)
		/// 2). See if it matches the wanted aspect ratio and use the full screen if so
		/// 3). If we are here, we know we arent on the wanted ratio, so it must be wider or taller.
		/// 4). Set the camera cropping bound, then create a solid color background camera.
		/// </summary>
		public void SetCameras()
		{
			float w = Screen.width;
			float h = Screen.height;
			// The ratio compares only to two decimals: 1920x1080 gives 177 and so does 16:9, so it
			// counts as a match.
			float sw = w / h;
            
			// Test if the given screen ratio matches the wanted ratio
			if ((int)(sw * 100) == (int)(AspectRatioManager.WantedAspectRatio * 100))
			{
				// Screen is at the wanted aspect: no changes
				this.CamRect.Set(0.0f, 0.0f, 1.0f, 1.0f);                  
			}
			else
			{
				// otherwise, we need to add the boarders

				// Determine if the screen aspect is greater than that wanted
				if (sw > AspectRatioManager.WantedAspectRatio)
				{
					// wider than wanted. Make vertical viewport (black bars on the side)
					float x = 1.0f - (AspectRatioManager.WantedAspectRatio / sw);
                    // For a wider screen, the viewport width is the wanted ratio divided by the
                    // screen ratio, centred. For example, 21:9 (2.333) keeps about 0.762 of the
                    // width, with about 0.119 on each side.
                    this.CamRect.Set(x / 2, 0, 1.0f - x, 1.0f); // Left
				}
				else
				{
					float x = 1.0f - (sw / AspectRatioManager.WantedAspectRatio);
                    this.CamRect.Set(0, x / 2, 1.0f, 1.0f - x); // top
				}

				// create the background color camera if need be
				if (this.BackgroundCam == null)
				{
                    // Created once and kept. It draws nothing but black at the lowest depth, so
                    // the bars outside the viewports are cleared.
                    this.BackgroundCam = new GameObject("BackgroundCam", new System.Type[] { typeof(Camera) }).GetComponent<Camera>();
					this.BackgroundCam.depth = int.MinValue;
					this.BackgroundCam.clearFlags = CameraClearFlags.SolidColor;
					this.BackgroundCam.backgroundColor = Color.black;
					this.BackgroundCam.cullingMask = 0;
				}
			}

            // This is the letterboxed area in pixels, used by ScreenWidth and ScreenHeight.
            this._screenRect.Set(this.CamRect.x * w, this.CamRect.y * h, this.CamRect.width * w, this.CamRect.height * h);


            foreach (Camera cam in this.Cams)
            {
				cam.rect = this.CamRect;
            }
        }

		/// <summary>
		/// Adds a camera to the list of cameras the aspect ratio manager keeps track off.
		/// Use to auto-crop a camera based on the aspect ratio
		/// </summary>
		/// <param name="cam"></param>
		public void AddCamera(Camera cam)
		{
			this.Cams.Add(cam);
			this.SetCameras();
		}

		/// <summary>
		/// Removes the camera from the list of cropped cameras
		/// </summary>
		/// <param name="cam"></param>
		public void RemoveCamera(Camera cam)
		{
			// The removed camera keeps its current viewport rect; it is not restored.
			this.Cams.Remove(cam);
		}
	}
}
