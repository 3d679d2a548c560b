/*
 * Abstract base for map effects. Each implementation exposes a colony-colour texture and named
 * modes, reads its parameters (optionally as a live update) and provides FixedUpdate and Render
 * steps.
 */
using Sce.PlayStation.Core.Graphics;

public abstract class MapEffect : System.IDisposable
{
    public abstract void Dispose();
    public abstract Texture2D TextureColonyColour
    {
        get;
    }
    public abstract void Generate();
    public abstract string[] GetModes();
    public abstract void Initialise();
    public abstract int Mode
    {
        get;
    }
    public abstract void ReadParams(bool liveUpdate = false);
    public abstract void FixedUpdate(float time);
    public abstract void Render();
    public abstract void SetMode(int mode);
    public abstract string SettingName
    {
        get;
    }
}
