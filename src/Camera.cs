/*
 * Tracks a 2D camera position and zoom, and derives from them an orthographic projection, the
 * visible world rectangle in two box forms, and conversions between world, screen-fraction and
 * pixel coordinates. In Player mode FixedUpdate follows the player ship; in Editor mode Update
 * pans and zooms from the gamepad. Every view calculation takes the width as 512 times mZoom world
 * units and the height from the aspect ratio that InitialiseLevel sets.
 */
using System;
using System.Diagnostics;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

using Tuna;

/// <summary>
/// Rectangle kept as min and max corners. Top is the smaller y, and Radius and Radius2 are half the
/// width and height.
/// </summary>
public class ColAABBMinMax
{
	public ZalsaLix.Vector2 mMin;
	public ZalsaLix.Vector2 mMax;

	public ZalsaLix.Vector2 Center
	{
		get
		{
			return new ZalsaLix.Vector2(Left + Radius, Top + Radius2);
		}
	}

	public float Left
	{ 
		get
		{
			return mMin.x;
		}
	}

	public float Right
	{
		get
		{
			return mMax.x;
		}
	}

	public float Top
	{
		get
		{
			return mMin.y;
		}
	}

	public float Bottom
	{
		get
		{
			return mMax.y;
		}
	}

	public float Width
	{
		get
		{
			return mMax.x - mMin.x;
		}
	}

	public float Height
	{
		get
		{
			return mMax.y - mMin.y;
		}
	}

	public float Radius
	{
		get
		{
			return Width / 2;
		}
	}

	public float Radius2
	{
		get
		{
			return Height / 2;
		}
	}

	public void SetMinMax(float left, float right, float top, float bottom)
	{
		mMin.x = left;
		mMin.y = top;
		mMax.x = right;
		mMax.y = bottom;
	}

	public void Expand( float amount )
	{
		mMin.x -= amount;
		mMin.y -= amount;
		mMax.x += amount;
		mMax.y += amount;
	}

	public ColAABBMinMax CloneConfiguration()
	{
		return (ColAABBMinMax)MemberwiseClone();
	}
}

/// <summary>
/// Rectangle kept as a centre plus half-extents. Every setter recomputes mRadiusSquared from the
/// larger half-extent, so half-extents of (3, 5) give 25.
/// </summary>
public class ColAABBRadial
{
	public ZalsaLix.Vector2 mCenter;
	public ZalsaLix.Vector2 mRadius;
	public float mRadiusSquared;
	
	public ZalsaLix.Vector2 Center
	{
		get
		{
			return mCenter;
		}
	}
	
	public float Left
	{ 
		get
		{
			return mCenter.x - mRadius.x;
		}
	}
	
	public float Right
	{
		get
		{
			return mCenter.x + mRadius.x;
		}
	}
	
	public float Top
	{
		get
		{
			return mCenter.y - mRadius.y;
		}
	}
	
	public float Bottom
	{
		get
		{
			return mCenter.y + mRadius.y;
		}
	}
	
	public float Width
	{
		get
		{
			return mRadius.x * 2.0f;
		}
	}
	
	public float Height
	{
		get
		{
			return mRadius.y * 2.0f;
		}
	}
	
	public float Radius
	{
		get
		{
			return mRadius.x;
		}
	}
	
	public float Radius2
	{
		get
		{
			return mRadius.y;
		}
	}
	
	public void SetMinMax(float left, float right, float top, float bottom)
	{
		mRadius.x = (right - left) / 2;
		mRadius.y = (bottom - top) / 2;

		mCenter.x = left + mRadius.x;
		mCenter.y = top + mRadius.y;

		float maxRadius = TTMathf.Max(mRadius.x, mRadius.y);
		
		mRadiusSquared = (maxRadius) * (maxRadius);
	}

	public void SetRadius(ZalsaLix.Vector2 radius)
	{
		mRadius = radius;
		
		float maxRadius = TTMathf.Max(mRadius.x, mRadius.y);
		
		mRadiusSquared = (maxRadius) * (maxRadius);
	}

	public void SetCenter(ZalsaLix.Vector2 center)
	{
		mCenter = center;
		
		float maxRadius = TTMathf.Max(mRadius.x, mRadius.y);
		
		mRadiusSquared = (maxRadius) * (maxRadius);
	}

	public void SetCenterRadius(ZalsaLix.Vector2 center, ZalsaLix.Vector2 radius)
	{
		mCenter = center;
		mRadius = radius;

		float maxRadius = TTMathf.Max(mRadius.x, mRadius.y);
		
		mRadiusSquared = (maxRadius) * (maxRadius);
	}
}

/// <summary>
/// These overloads set both half-extents equal, which makes mRadiusSquared the exact squared
/// radius.
/// </summary>
public class ColAABBCircle : ColAABBRadial
{
	public void SetRadius(float radius)
	{
		mRadius.x = radius;
		mRadius.y = radius;
		mRadiusSquared = radius * radius;
	}

	public void SetCenterRadius(ZalsaLix.Vector2 center, float radius)
	{
		mCenter = center;
		mRadius.x = radius;
		mRadius.y = radius;
		mRadiusSquared = radius * radius;
	}
}

public class Camera
{
	public enum Modes : int
	{
		Player = 0,
		Editor,
	}

	public Matrix4 mProjectionMatrix;

	/// <summary>
	/// The view is 512 * mZoom world units wide, so 0.3 shows 153.6 units.
	/// </summary>
	public float mZoom = 0.3f;
	public ZalsaLix.Vector2 mPosition = ZalsaLix.Vector2.zero;

	Modes mMode;

	float mInverseAspectRatio;
	ZalsaLix.Vector2 mScreenSize;

	public ColAABBMinMax mScreenRegionMinMax = new ColAABBMinMax();
	public ColAABBRadial mScreenRegionRadial = new ColAABBRadial();

	public static void InitialiseApp()
	{
		TTScript.AddKeywordDelegate("CameraMode", CameraModeCB);
	}

	public void InitialiseLevel()
	{
		mScreenSize = new ZalsaLix.Vector2(App.sScreenRect.Width, App.sScreenRect.Height);
		
		mInverseAspectRatio = mScreenSize.y / mScreenSize.x;

		mMode = Modes.Player;

		TTSetting setting;

		TTSetting levelSetting = TTScript.Get("Level.Camera");
		
		if (levelSetting.GetFast("Zoom", out setting))
		{
			mZoom = setting.Real;
		}

		TTSetting debugSetting;

		if (TTScript.GetIfExists("Debug.Camera", out debugSetting))
		{
			if (debugSetting.GetFast("StartMode", out setting))
			{
				// A Debug.Camera StartMode, parsed case-insensitively, overrides the default
				// Player mode.
				mMode = (Modes)Enum.Parse(typeof(Modes), setting.String, true);
			}
		}
	}

	/// <summary>
	/// Editor mode returns here because Update handles its movement and projection.
	/// </summary>
	public void FixedUpdate(float time)
	{
		switch (mMode)
		{
			case Modes.Player:
				mPosition = App.sGame.mPlayerShip.mPosition;
				break;
				
			case Modes.Editor:
				// done in Update
				return;
		}
		
		UpdatePosition();
	}

	public void Update(float time)
	{
		switch (mMode)
		{
			case Modes.Player:
				// done in FixedUpdate
				return;
				
			case Modes.Editor:
			{
				// R lowers mZoom and L raises it. Pan speed scales with mZoom, so the view crosses
				// the same share of its width per unit of time at any zoom.
				if (!App.sGame.GameInputBlocked)
				{
					if ((App.sGamePadData.Buttons & GamePadButtons.R) != 0)
						mZoom -= 0.15f * time;
					
					if ((App.sGamePadData.Buttons & GamePadButtons.L) != 0)
						mZoom += 0.15f * time;
					
					if ((App.sGamePadData.Buttons & GamePadButtons.Left) != 0)
						mPosition.x -= 128.0f * mZoom * time;
					
					if ((App.sGamePadData.Buttons & GamePadButtons.Right) != 0)
						mPosition.x += 128.0f * mZoom * time;
					
					if ((App.sGamePadData.Buttons & GamePadButtons.Up) != 0)
						mPosition.y -= 128.0f * mZoom * time;
					
					if ((App.sGamePadData.Buttons & GamePadButtons.Down) != 0)
						mPosition.y += 128.0f * mZoom * time;
				
				}
				break;
			}
		}
		
		// screenTop holds the view's left x and screenLeft its upper y. With mPosition at (100,
		// 50) and mZoom 0.3, the width is 153.6 and screenTop is 23.2.
		float screenWidth = 512.0f * mZoom;
		float screenTop = mPosition.x - screenWidth * 0.5f;
		float screenHeight = screenWidth * mInverseAspectRatio;
		float screenLeft = mPosition.y - screenHeight * 0.5f;

		// Passing screenLeft + screenHeight as bottom and screenLeft as top puts larger y lower on
		// screen.
		mProjectionMatrix = Matrix4.Ortho(screenTop, screenTop + screenWidth, screenLeft + screenHeight, screenLeft, 0.0f, 32768.0f);

		mScreenRegionMinMax.SetMinMax(screenTop, screenTop + screenWidth, screenLeft, screenLeft + screenHeight);

		mScreenRegionRadial.SetMinMax(screenTop, screenTop + screenWidth, screenLeft, screenLeft + screenHeight);
	}
	/// <summary>
	/// Same view computation as the end of Update, used by FixedUpdate in Player mode.
	/// </summary>
	public void UpdatePosition()
	{
		float screenWidth = 512.0f * mZoom;
		float screenTop = mPosition.x - screenWidth * 0.5f;
		float screenHeight = screenWidth * mInverseAspectRatio;
		float screenLeft = mPosition.y - screenHeight * 0.5f;
		
		mProjectionMatrix = Matrix4.Ortho(screenTop, screenTop + screenWidth, screenLeft + screenHeight, screenLeft, 0.0f, 32768.0f);

		mScreenRegionMinMax.SetMinMax(screenTop, screenTop + screenWidth, screenLeft, screenLeft + screenHeight);

		mScreenRegionRadial.SetMinMax(screenTop, screenTop + screenWidth, screenLeft, screenLeft + screenHeight);
	}

	/// <summary>
	/// Input is a fraction of the view centred on 0, running from -0.5 to 0.5; (0.5, 0) maps to
	/// half a view width right of mPosition.
	/// </summary>
	public ZalsaLix.Vector2 ScreenToWorld(ZalsaLix.Vector2 pos)
	{
		float screenWidth = 512.0f * mZoom;
		float screenHeight = screenWidth * mInverseAspectRatio;
		
		pos.x *= screenWidth;
		pos.x += mPosition.x;
		
		pos.y *= screenHeight;
		pos.y += mPosition.y;

		return pos;
	}

	public ZalsaLix.Vector2 WorldToScreen(ZalsaLix.Vector2 pos)
	{
		float screenWidth = 512.0f * mZoom;
		float screenHeight = screenWidth * mInverseAspectRatio;

		pos.x -= mPosition.x;
		pos.x /= screenWidth;

		pos.y -= mPosition.y;
		pos.y /= screenHeight;

		return pos;
	}

	/// <summary>
	/// Adding 0.5 shifts the fraction to 0..1 before scaling by screen pixels, so a point at
	/// mPosition lands at the screen centre.
	/// </summary>
	public ZalsaLix.Vector2 WorldToScreenPixels(ZalsaLix.Vector2 pos)
	{
		pos = WorldToScreen(pos);

		pos.x += 0.5f;
		pos.y += 0.5f;

		pos.x *= mScreenSize.x;
		pos.y *= mScreenSize.y;

		return pos;
	}

	/// <summary>
	/// The range is half-open, so the left and upper edges count as on screen and the right and
	/// lower edges do not. y is only worked out if x passes.
	/// </summary>
	public bool WorldIsOnScreen(ZalsaLix.Vector2 pos)
	{
		float screenWidth = 512.0f * mZoom;

		pos.x -= mPosition.x;
		pos.x /= screenWidth;

		if (pos.x < -0.5f || pos.x >= 0.5f)
			return false;
		
		float screenHeight = screenWidth * mInverseAspectRatio;
		
		pos.y -= mPosition.y;
		pos.y /= screenHeight;

		if (pos.y < -0.5f || pos.y >= 0.5f)
			return false;

		return true;
	}

	/// <summary>
	/// Scales by world units per pixel, which is the view width over the screen width in pixels.
	/// </summary>
	public float PixelToWorld(float p)
	{
		float screenWidth = 512.0f * mZoom;

		float scale = screenWidth / mScreenSize.x;

		return p * scale;
	}
	
	/// <summary>
	/// Calls made before a game and camera exist are ignored. Enum.Parse matches case-insensitively
	/// and throws on an unknown name. Returning to Player reloads the level zoom, which drops any
	/// editor zoom changes.
	/// </summary>
	static void CameraModeCB(string[] parameters)
	{
		if (App.sGame == null || App.sGame.mCamera == null)
		{
			return;
		}

		string x = parameters[0];

		App.sGame.mCamera.mMode = (Modes)Enum.Parse(typeof(Modes), x, true);
		
		if (App.sGame.mCamera.mMode == Modes.Player)
		{
			TTSetting setting;

			TTSetting levelSetting = TTScript.Get("Level.Camera");
			
			if (levelSetting.GetFast("Zoom", out setting))
			{
				App.sGame.mCamera.mZoom = setting.Real;
			}
		}
	}
}
