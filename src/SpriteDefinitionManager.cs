/// <summary>
/// Names for the textures the level map draws its cell markers with. Each index is a
/// ResourceManager.Textures value, for Drawing.Sprite's texture_index.
/// </summary>
public class SpriteDefinitionManager
{
    public enum SpriteDefinitionIndices
    {
        /// <summary>
        /// The soft round dot the GUI uses for its markers; always loaded with the UI textures.
        /// </summary>
        FXCircle = (int)ResourceManager.Textures.UISoftCircle,
    }
}
