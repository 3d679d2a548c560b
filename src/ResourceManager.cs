/*
 * Builds and owns every texture the game draws. It generates textures procedurally or loads them
 * from PNG files, as described by script settings, packs them into texture pages and records where
 * each one sits in a flat TextureInfo array indexed by the Textures enum. InitialiseApp loads the
 * system configuration and UI, font and debug textures. LoadGameConfiguration clears the game
 * textures and reloads their settings. InitialiseLevel then uploads the game texture groups once,
 * guarded by a flag. Level images are loaded on demand and cached one per LevelTextureTypes slot,
 * and image resources are registered by name through the ImageResource script keyword.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Audio;
using ZalsaLix;
using Tuna;

/// <summary>
/// Also registers script keywords that rebuild textures or add image resources, so it must be
/// constructed before configuration files using those keywords are parsed.
/// </summary>
public class ResourceManager : IDisposable
{
    /// <summary>
    /// Each value indexes mTextureInfos, and the Start/End markers occupy real slots too. A packed
    /// group stores its page textures starting at its Start slot. Entry names must equal the
    /// TextureGroup name followed by the setting key (for example "Sprite" + "Standard"), because
    /// LoadTextureGroup finds slots with Enum.Parse.
    /// </summary>
    public enum Textures
    {
        SpriteTexturesStart = 0,
        SpriteStandard,
        SpriteGlow,
        SpriteOutline,
        SpriteTexture1,
        SpriteTexture2,
        SpriteTexture3,
        SpriteTexture4,
        SpriteTexture5,
        SpriteTexture6,
        SpriteTexture7,
        SpriteTexture8,
        SpriteTexture9,
        SpriteTexture10,
        SpriteTexture11,
        SpriteTexture12,
        SpriteTexture13,

        SpriteTexture2_1,
        SpriteTexture2_2,
        SpriteTexture2_3,
        SpriteTexture2_4,
        SpriteTexture2_5,
        SpriteTexture2_6,
        SpriteTexture2_7,
        SpriteTexture2_8,
        SpriteTexture2_9,
        SpriteTexture2_10,
        SpriteTexture2_11,
        SpriteTexture2_12,
        SpriteTexture2_13,
        SpriteTexture2_14,
        SpriteTexture2_15,
        SpriteTexture2_16,
        SpriteTexturesEnd,

        BranchTexturesStart,
        BranchStandard,
        BranchOutline,
        BranchTexture1,
        BranchTexture2,
        BranchTexture3,
        BranchTexture4,
        BranchTexture5,
        BranchTexture6,
        BranchTexturesEnd,

        ParticleTexturesStart,
        ParticleSoftCircle,
        ParticleCircle,
        ParticleSoftSidesSquare,
        ParticleGlow,
        ParticleTexture1,
        ParticleTexture2,
        ParticleTexture3,
        ParticleTexture4,
        ParticleTexturesEnd,

        GrassTexturesStart,
        GrassTexture1,
        GrassTexture2,
        GrassTexture3,
        GrassTexture4,
        GrassTexture5,
        GrassTexture6,
        GrassTexture7,
        GrassTexture8,
        GrassTexture9,
        GrassTexture10,
        GrassTexture11,
        GrassTexture12,
        GrassTexture13,
        GrassTexture14,
        GrassTexture15,
        GrassTexture16,
        GrassTexturesEnd,

        SystemTexturesStart,

        UITexturesStart,
        UISoftCircle,
        UIHardCircle,
        UIOutline,
        UIGlow,
        UIHardOutline,
        UIHardFatOutline,
        UITexturesEnd,

        FontTexturesStart,
        Font,
        FontTexturesEnd,

        DebugTexturesStart,
        DebugCircle,
        DebugWorkingTexture,
        DebugFont,
        DebugTexturesEnd,

        SystemTexturesEnd,

        ImageResourcesStart,
        ImageResource1,
        ImageResource2,
        ImageResource3,
        ImageResource4,
        ImageResource5,
        ImageResource6,
        ImageResource7,
        ImageResource8,
        ImageResource9,
        ImageResource10,
        ImageResource11,
        ImageResource12,
        ImageResource13,
        ImageResource14,
        ImageResource15,
        ImageResource16,
        ImageResourcesEnd,

        Max,

        /// <summary>
        /// Aliases that bound the range FreeGameTextures walks, Sprite through Grass inclusive.
        /// </summary>
        GameTexturesStart = SpriteTexturesStart,
        GameTexturesEnd = GrassTexturesEnd
    }

    /// <summary>
    /// The name of each value is used as the prefix when LoadTextureGroup parses setting keys into
    /// Textures values.
    /// </summary>
    enum TextureGroup
    {
        Sprite,
        Branch,
        Particle,
        Grass,
        UI,
        Debug
    }

    /// <summary>
    /// Indexes mLevelTextures; each type caches at most one decoded image at a time.
    /// </summary>
    public enum LevelTextureTypes
    {
        Perturbation,
        Background,
        Foreground,
        Stamp
    }

    /// <summary>
    /// Placement and shape data for one texture slot. Clip and solid bounds are fractions of the
    /// cell set by CalculateDimensions. UVs locate the cell inside the page texture held at slot
    /// mTexturePage.
    /// </summary>
    public class TextureInfo
    {
        public string mName = null;
        public Texture2D mTexture2D = null;
        public int mTexturePage;

        public float mLeftClip;
        public float mRightClip;
        public float mTopClip;
        public float mBottomClip;
        public float mRadiusClip;

        public float mLeftSolid;
        public float mRightSolid;
        public float mTopSolid;
        public float mBottomSolid;
        public float mRadiusSolid;

        public Vector2 mUVStart;
        public Vector2 mUVEnd;

        /// <summary>
        /// By default a slot is its own page and its UVs span the whole texture, which holds for
        /// textures that are not packed.
        /// </summary>
        public TextureInfo(int textureIndex)
        {
            mTexturePage = textureIndex;
            mUVStart = new Vector2(0, 0);
            mUVEnd = new Vector2(1, 1);
        }
    }

    /// <summary>
    /// A decoded level image kept with its raw pixel buffer; mName is compared on each request to
    /// decide whether to reload.
    /// </summary>
    public class LevelTexture
    {
        public string mName = null;
        public Sce.PlayStation.Core.Imaging.Image mImage = null;
        public byte[] mBuffer = null;

    }

    public TextureInfo[] mTextureInfos;
    LevelTexture[] mLevelTextures;
    Dictionary<string, ImageResource> mImageResources;
    /// <summary>
    /// Stops LoadGameTextures from regenerating and FreeGameTextures from disposing twice; only
    /// those two methods change it.
    /// </summary>
    bool mLoadedGameTextures = false;

    public ResourceManager()
    {
        TTScript.AddKeywordDelegate("RebuildTextures", RebuildTexturesCB);
        TTScript.AddKeywordDelegate("ImageResource", ImageResourceCB);

        // Every slot gets an object up front, so later code can write fields by index without null
        // checks.
        mTextureInfos = new TextureInfo[Enum.GetValues(typeof(Textures)).Length];
        for (int t = 0; t < mTextureInfos.Length; t++)
            mTextureInfos[t] = new TextureInfo(t);

        mLevelTextures = new LevelTexture[Enum.GetValues(typeof(LevelTextureTypes)).Length];
        for (int l = 0; l < mLevelTextures.Length; l++)
            mLevelTextures[l] = new LevelTexture();

        mImageResources = new Dictionary<string, ImageResource>(16);
    }

    /// <summary>
    /// The system configuration must be parsed first because LoadTextureGroup reads the
    /// "Textures.UI" and "System.Texture" settings from it. LoadSystemTextures must run before
    /// sFonts is read.
    /// </summary>
    public void InitialiseApp()
    {
        App.sGlobalParser.Load("/Application/Settings/SystemTextures.cfg" );

        LoadSystemTextures();

        BmFont.FontCommon fc = sFonts.Common;
        // Sizes the font so 17 lines fill the screen. For example, height 544 gives 32, and a font
        // LineHeight of 64 yields a scaler of 0.5.
        float desiredLineHeight = App.sScreenRect.Height / 17.0f;
        mFontToDisplayScaler = desiredLineHeight / fc.LineHeight;

        float desiredCharHeight = App.sScreenRect.Height / 8.0f;
        // With a 544-pixel screen, 544 / 8 = 68, so the scaler is exactly 1.0.
        mSpriteToDisplayScaler = desiredCharHeight / 68.0f;
    }

    /// <summary>
    /// Only prepares settings; textures are not regenerated until InitialiseLevel or Rebuild runs.
    /// </summary>
    public void LoadGameConfiguration()
    {
        CleanUpGame();

        // Removes the previous game texture settings before the file is parsed again.
        TTScript.Delete("Textures.Game");

        App.sGlobalParser.Load("/Application/Settings/GameTextures.cfg");
    }

    public void InitialiseUI()
    {
        InitialiseLevel();
    }

    public void InitialiseLevel()
    {
        LoadGameTextures();
    }

    public void CleanUpGame()
    {
        FreeGameTextures();
        FreeLevelTextures();
    }

    /// <summary>
    /// CleanUpGame clears mLoadedGameTextures, which is what lets InitialiseLevel regenerate the
    /// game groups instead of returning early.
    /// </summary>
    public void Rebuild()
    {
        CleanUpGame();
        InitialiseLevel();
    }

    public void LoadGameTextures()
    {
        if (!mLoadedGameTextures)
        {
            // Groups are packed one at a time, each into pages starting at its own Start slot.
            LoadTextureGroup( TextureGroup.Sprite );
            LoadTextureGroup( TextureGroup.Branch );
            LoadTextureGroup(TextureGroup.Particle);
            LoadTextureGroup( TextureGroup.Grass );

            mLoadedGameTextures = true;
        }
    }

    public void FreeGameTextures()
    {
        if (mLoadedGameTextures)
        {
            // The range is inclusive and includes the marker slots, which hold packed page
            // textures.
            for( int t = (int)Textures.GameTexturesStart; t <= (int)Textures.GameTexturesEnd; t++ )
                TTUtils.SafeDispose<Texture2D>(ref mTextureInfos[t].mTexture2D);
            mLoadedGameTextures = false;
        }
    }

    public void FreeSystemTextures()
    {
        // Covers the UI, font and debug slots and their markers; unlike game textures there is no
        // loaded flag.
        for (int t = (int)Textures.SystemTexturesStart; t <= (int)Textures.SystemTexturesEnd; t++)
            TTUtils.SafeDispose<Texture2D>(ref mTextureInfos[t].mTexture2D);
    }

    public void FreeLevelTextures()
    {
        foreach (LevelTexture lt in mLevelTextures)
        {
            TTUtils.SafeDispose<Sce.PlayStation.Core.Imaging.Image>(ref lt.mImage);
            lt.mBuffer = null;
            // Resetting the name means any later request with a non-empty name mismatches, so the
            // image is reloaded.
            lt.mName = "";
        }
    }

    /// <summary>
    /// Disposes the textures in the ImageResource slots and forgets every registered name.
    /// </summary>
    public void FreeImageResources()
    {
        for (int t = (int)Textures.ImageResourcesStart; t <= (int)Textures.ImageResourcesEnd; t++)
            TTUtils.SafeDispose<Texture2D>(ref mTextureInfos[t].mTexture2D);
        mImageResources.Clear();
    }

    public void Dispose()
    {
        FreeGameTextures();
        FreeLevelTextures();
        FreeSystemTextures();
        FreeImageResources();

    }

    public Texture2D GetTexture( int textureIndex )
    {
        return mTextureInfos[textureIndex].mTexture2D;
    }

    /// <summary>
    /// For packed groups the page texture lives at the slot named by mTexturePage, which is not
    /// necessarily the requested slot.
    /// </summary>
    public Texture2D GetTexture( Textures textureID )
    {
        return mTextureInfos[(int)textureID].mTexture2D;
    }

    public TextureInfo GetTextureInfo(int textureIndex)
    {
        return mTextureInfos[textureIndex];
    }

    public TextureInfo GetTextureInfo(Textures textureID)
    {
        return mTextureInfos[(int)textureID];
    }

    /// <summary>
    /// The manager takes the texture over; the Free methods or FreeTexture dispose it later.
    /// </summary>
    public void SetTexture(Textures id, Texture2D texture2D)
    {
        mTextureInfos[(int)id].mName = Enum.GetName(typeof(Textures), id);
        mTextureInfos[(int)id].mTexture2D = texture2D;
    }

    public void FreeTexture(Textures id)
    {
        TTUtils.SafeDispose<Texture2D>(ref mTextureInfos[(int)id].mTexture2D);
    }


    /// <summary>
    /// Decodes the file to an RGBA byte buffer, premultiplies alpha and uploads it as a
    /// single-level Rgba texture. The temporary image is disposed before the upload.
    /// </summary>
    public static Texture2D LoadTexture( string path, bool greyscale = false )
    {
        Sce.PlayStation.Core.Imaging.Image image = new Sce.PlayStation.Core.Imaging.Image(path);
        int textureWidth = image.Size.Width;
        int textureHeight = image.Size.Height;
        image.Decode();

        byte[] imageBuffer = image.ToBuffer();
        image.Dispose();

        PreMultiplyAlpha( imageBuffer, textureWidth, textureHeight );

        Texture2D texture2d = new Texture2D(textureWidth, textureHeight, false, PixelFormat.Rgba);
        texture2d.SetPixels(0, imageBuffer, PixelFormat.Rgba);

        return texture2d;
    }

    /// <summary>
    /// UI and debug textures get one page each. The font texture comes from the first page listed
    /// in the .fnt file only.
    /// </summary>
    public void LoadSystemTextures()
    {
        LoadTextureGroup( TextureGroup.UI );

        sFonts = BmFont.FontLoader.Load("/Application/Core/Myriad Pro Light.fnt");
        int index = (int)Textures.Font;
        mTextureInfos[index].mTexture2D = LoadTexture("/Application/Core/" + sFonts.Pages[0].File, true);
        mTextureInfos[index].mTexture2D.SetWrap(TextureWrapMode.ClampToEdge);
        mTextureInfos[index].mTexture2D.SetFilter(TextureFilterMode.Linear);

        LoadTextureGroup(TextureGroup.Debug);
        index = (int)Textures.DebugFont;
        mTextureInfos[index].mTexture2D = LoadTexture("/Application/Core/DebugFont.png", true);
        mTextureInfos[index].mTexture2D.SetWrap(TextureWrapMode.ClampToEdge);
        // Nearest filtering keeps the 8x8 debug glyphs crisp instead of blurred.
        mTextureInfos[index].mTexture2D.SetFilter(TextureFilterMode.Nearest);

        // Size of one glyph cell in UV units; for example, an 8-pixel cell on a 128-pixel-wide
        // texture gives 0.0625.
        mDebugFontCharTextureWidth = (float)DebugFontCharWidth / mTextureInfos[index].mTexture2D.Width;
        mDebugFontCharTextureHeight = (float)DebugFontCharHeight / mTextureInfos[index].mTexture2D.Height;
    }

    public Texture2D GetFontTexture()
    {
        return mTextureInfos[(int)Textures.Font].mTexture2D;
    }

    /// <summary>
    /// Width is the sum of each character's kerning entry plus one pixel of spacing, and each line
    /// is 9 units tall. For example, "A\n" ends with a newline, so its height is 9 + 9 − 9 = 9.
    /// </summary>
    public Vector2 DebugFontMeasureText( string text )
    {
        if (text == "")
            return new Vector2(0, 0);

        float charHeight = 9;
        Vector2 size = new Vector2(0, charHeight);

        float lineWidth = 0;
        int textureIndex = 0;

        for( int i = 0; i < text.Length; i++ )
        {
            int character = (int)text[i];

            // Characters 32 to 125 map directly onto the kerning table from index 0.
            if (32 <= character && character < 126)
            {
                textureIndex = (int)(character - 32);
            }
            else
            {
                // Everything from one '~' to the next is skipped and adds no width; an unmatched
                // '~' skips to the end.
                if (character == '~')
                {
                    i++;
                    while (i < text.Length && text[i] != '~')
                        i++;
                    continue;
                }
                else
                {
                    // A tab measures like a space. Other control characters use entry 31, except
                    // '\n', which is handled below.
                    if( character == '\t')
                        textureIndex = 0;
                    else
                        textureIndex = 31;
                }
            }

            if (character != '\n')
                lineWidth += DebugFontKerningData[textureIndex] + 1;
            else
            {
                size.x = TTMathf.Max(lineWidth, size.x);
                lineWidth = 0;
                size.y += charHeight;
            }
        }

        // A trailing newline has already closed its line, so the empty line it opened is taken
        // back. Otherwise the last line still has to count toward the width.
        if (text[text.Length - 1] == '\n')
            size.y -= charHeight;
        else
            size.x = TTMathf.Max(lineWidth, size.x);

        return size;
    }

    /// <summary>
    /// Reads a settings group, draws each entry into a cell of a square page buffer and uploads
    /// full pages as they fill. A final partial page is uploaded trimmed. Entries whose keys do not
    /// parse, or that fail to build, are logged and skipped without taking a cell.
    /// </summary>
    void LoadTextureGroup( TextureGroup textureGroup )
    {
        byte[] texturePageBuffer = null;

        TTSetting textures = TTScript.Get("Textures");
        TTSetting group = null;

        float scaler = TTScript.Get("System.Texture.Scaler").Real;
        int sizeMax = TTScript.Get("System.Texture.SizeMax").Integer;
        bool forceSystemTextures = false;
        bool forceBranchTextures = false;

        int texturePageWidth = 0;
        int startPage = 0;
        bool singlePage = false;
        switch(textureGroup)
        {

            case TextureGroup.Sprite:
                group = textures.Get("Game.Sprite");
                startPage = (int)Textures.SpriteTexturesStart;
                break;

            case TextureGroup.Branch:
                group = textures.Get("Game.Branch");
                startPage = (int)Textures.BranchTexturesStart;
                forceBranchTextures = true;
                break;

            case TextureGroup.Particle:
                group = textures.Get("Game.Particle");
                startPage = (int)Textures.ParticleTexturesStart;
                break;

            case TextureGroup.Grass:
                group = textures.Get("Game.Grass");
                startPage = (int)Textures.GrassTexturesStart;
                break;

            case TextureGroup.UI:
                group = textures.Get("UI");
                forceSystemTextures = true;
                break;

            case TextureGroup.Debug:
                group = textures.Get("Debug");
                forceSystemTextures = true;
                break;
        }

        string groupName = Enum.GetName(typeof(TextureGroup), textureGroup);

        // Cell size is Size × scaler, rounded up to a power of two and halved until it fits the
        // maximum. For example, Size 100 and scaler 1 give 128, which fits under a 1024 maximum.
        texturePageWidth = TTMathf.RoundToInt(group.Get("Size").Real * scaler);
        texturePageWidth = TTMathf.NextPowerOfTwo(texturePageWidth);

        while (texturePageWidth > sizeMax)
            texturePageWidth /= 2;

        // system and branch textures get a texture page each, the other groups share texture pages of the maximum size
        if (forceBranchTextures || forceSystemTextures)
        {
            // Shrinking the page to one cell makes a 1×1 grid, so each texture is uploaded at once
            // into its own slot and the partial-page code never runs.
            sizeMax = texturePageWidth;
        }
        else
            singlePage = true;

        // A packed group with 128-pixel cells on a 1024 page gets an 8×8 grid of 64 cells.
        int numColumns = sizeMax / texturePageWidth;
        int numRows = sizeMax / texturePageWidth;
        int numPerPage = numColumns * numRows;
        int numOnPage = 0;
        int x = 0;
        int y = 0;

        texturePageBuffer = new byte[sizeMax * sizeMax * 4];

        List<int> indicesOnPage = new List<int>();

        foreach (KeyValuePair<string, TTSetting> kvp in group.Settings)
        {
            try
            {
                string textureType = groupName + kvp.Key;

                int textureIndex = 0;
                try
                {
                    textureIndex = (int)Enum.Parse(typeof(Textures), textureType);
                }
                catch (Exception)
                {
                    // The group's own Size setting is not a texture, so it is passed over
                    // silently.
                    if (kvp.Key == "Size")
                        continue;
                    throw (new Exception("Unknown texture type: " + kvp.Key));
                }

                string t = kvp.Value.String;
                // A single value names a procedural texture; otherwise the second value is the
                // file name.
                mTextureInfos[textureIndex].mName = kvp.Value.Strings.Length == 1 ? kvp.Value.String : kvp.Value.Strings[1];

                // Packed entries point at the shared page in the group's current page slot;
                // unpacked entries are their own page.
                mTextureInfos[textureIndex].mTexturePage = singlePage ? startPage : textureIndex;

                // set default UV range for whole texture
                mTextureInfos[textureIndex].mUVStart = new Vector2((float)x / (float)numColumns, (float)y / (float)numRows);
                mTextureInfos[textureIndex].mUVEnd = new Vector2((float)(x + 1) / (float)numColumns, (float)(y + 1) / (float)numRows);

                byte[] textureBuffer = CreateSpriteTexture(kvp.Value, textures, texturePageBuffer, (int)(mTextureInfos[textureIndex].mUVStart.x * sizeMax), (int)(mTextureInfos[textureIndex].mUVStart.y * sizeMax), sizeMax, texturePageWidth, texturePageWidth, textureGroup, singlePage);

                // UI and debug textures skip the bounds scan, so their clip and solid fields stay
                // zero.
                if( !forceSystemTextures )
                    CalculateDimensions(textureIndex, textureBuffer, texturePageWidth, texturePageWidth);

                // The entry that fills the last cell triggers the upload below instead of being
                // tracked, because its full-page UVs are already correct.
                if (++numOnPage < numPerPage)
                {
                    // add the index to the ones on the current page
                    indicesOnPage.Add(textureIndex);

                    // more to come, count columns etc
                    if (++x == numColumns)
                    {
                        x = 0;
                        y++;
                    }
                }
                else
                {
                    // create the texture for the whole page, and reset
                    numOnPage = x = y = 0;
                    indicesOnPage.Clear();

                    // create texture page texture
                    Texture2D texture2D = new Texture2D(sizeMax, forceBranchTextures ? sizeMax / 2 : sizeMax, false, PixelFormat.Rgba);
                    texture2D.SetPixels(0, texturePageBuffer, PixelFormat.Rgba);
                    texture2D.SetWrap(TextureWrapMode.ClampToEdge);
                    texture2D.SetFilter( TextureFilterMode.Linear);
                    mTextureInfos[singlePage ? startPage : textureIndex].mTexture2D = texture2D;

                    // The next page goes into the following slot, so a second sprite page lands in
                    // slot 1.
                    if (singlePage)
                        startPage++;
                }
            }
            catch (Exception e)
            {
                TTDebug.Error(e.Message);
            }
        }

        // Only packed groups can reach here. The leftover page is cut down to the rows in use, and
        // the UVs of its entries are rescaled to the smaller texture.
        if (numOnPage > 0)
        {
            // create the texture for ythe whole page, and reset
            y = (numOnPage - 1) / numColumns;
            x = (numOnPage - 1) % numColumns;

            int textureWidth = y == 0 ? (x + 1) * texturePageWidth : sizeMax;
            int textureHeight = (y + 1) * texturePageWidth;

            // Seventeen entries use three rows, 384 pixels, which is rounded up to 512, so those
            // entries' V coordinates are divided by 4.
            textureHeight = TTMathf.NextPowerOfTwo(textureHeight);

            if (forceBranchTextures)
                textureHeight /= 2;

            byte[] partialTexturePageBuffer = new byte[textureWidth * textureHeight * 4];
            int b = 0;
            // Copies rows of the trimmed width, stepping through the source at the full page
            // stride of sizeMax × 4 bytes.
            for (int by = 0; by < partialTexturePageBuffer.Length; by += textureWidth * 4)
            {
                for (int bx = 0; bx < textureWidth * 4; bx++)
                    partialTexturePageBuffer[by + bx] = texturePageBuffer[b + bx];
                b += sizeMax * 4;
            }

            // create texture page texture
            Texture2D texture2D = new Texture2D(textureWidth, textureHeight, false, PixelFormat.Rgba);
            texture2D.SetPixels(0, partialTexturePageBuffer, PixelFormat.Rgba);
            texture2D.SetWrap(TextureWrapMode.ClampToEdge);
            texture2D.SetFilter(TextureFilterMode.Linear);
            mTextureInfos[startPage].mTexture2D = texture2D;

            // convert the uvs in the indices on the page to the smaller texture
            numColumns = textureWidth / texturePageWidth;
            numRows = textureHeight / texturePageWidth;

            x = 0;
            y = 0;
            foreach (int index in indicesOnPage)
            {
                mTextureInfos[index].mUVStart = new Vector2((float)x / (float)numColumns, (float)y / (float)numRows);
                mTextureInfos[index].mUVEnd = new Vector2((float)(x + 1) / (float)numColumns, (float)(y + 1) / (float)numRows);

                if (++x == numColumns)
                {
                    x = 0;
                    y++;
                }
            }
        }
    }

    /// <summary>
    /// Produces one cell's RGBA pixels and copies them into the page buffer at (startX, startY).
    /// texturePageWidth is the page row length used as the stride, and width and height are the
    /// cell size. Returns the cell buffer before plating, which is what the bounds scan reads.
    /// </summary>
    byte[] CreateSpriteTexture(TTSetting setting, TTSetting textureRoot, byte[] texturePageBuffer, int startX, int startY, int texturePageWidth, int width, int height, TextureGroup textureGroup, bool plated)
    {
        bool forceBranchTextures = textureGroup == TextureGroup.Branch;
        bool forceSystemTextures = textureGroup == TextureGroup.UI || textureGroup == TextureGroup.Debug;

        App.sTextureGenerator.SetSize(width, height);

        byte[] buffer;

        if (setting.Strings.Length == 1)
        {
            // completely procedural
            string name = setting.String;

            // A missing definition throws, and LoadTextureGroup catches and logs it for that
            // entry.
            TTSetting textureSettings = textureRoot.Get("Procedural." + (forceSystemTextures ? "UI." : "Game.") + name);
            if (textureSettings == null)
                throw (new Exception("Texture not defined: " + name));

            // Runs a fixed sequence on the shared generator: reset, read this texture's settings,
            // convert coordinates, generate.
            App.sTextureGenerator.Reset();
            TTScript.ReadSettings(App.sTextureGenerator, textureSettings);
            App.sTextureGenerator.ConvertCoordinates();
            buffer = App.sTextureGenerator.Generate(true);
        }
        else
        {
            // uses some image file
            bool RGBA = string.Compare(setting.Strings[0], "FileRGBA", true) == 0 ? false : true;

            Sce.PlayStation.Core.Imaging.Image image = new Sce.PlayStation.Core.Imaging.Image("/Application/Textures/Sprites/" + setting.Strings[1] + ".png");

            // Files are stretched to the cell size so every cell in a page has the same
            // dimensions.
            if (image.Size.Width != width || image.Size.Height != height)
            {
                Sce.PlayStation.Core.Imaging.Image resizedImage = image.Resize(new ImageSize(width, height));
                image.Dispose();
                image = resizedImage;
            }

            image.Decode();
            buffer = image.ToBuffer();

            if (RGBA)
                PreMultiplyAlphaGreyscale(buffer, width, forceBranchTextures ? height / 2 : height);
            else
                PreMultiplyAlpha(buffer, width, forceBranchTextures ? height / 2 : height);

            image.Dispose();
        }

        if (forceBranchTextures)
            height /= 2;

        // h is the byte offset of the destination row. For example, startY 128 on a 1024 page
        // starts at 128 × 1024 × 4 = 524288.
        int h = startY * texturePageWidth * 4;
        for (int i = 0; i < height * width * 4; i += width * 4)
        {
            int h0 = startX * 4;
            for (int j = 0; j < width * 4; j += 4)
            {
                texturePageBuffer[h + h0++] = buffer[i + j];
                texturePageBuffer[h + h0++] = buffer[i + j + 1];
                texturePageBuffer[h + h0++] = buffer[i + j + 2];
                texturePageBuffer[h + h0++] = buffer[i + j + 3];
            }
            h += texturePageWidth * 4;
        }

        // if requrested, put a transparent line on the top and bottom and left and right to make the sampling make them transparent and stop the edges being sampled onto the sprites
        if (plated && !forceBranchTextures)
        {
            // Zeroes every byte of the cell's top row in the page buffer; the bottom row is zeroed
            // the same way further down.
            h = startY * texturePageWidth * 4;
            int w0 = startX * 4;
            for (int j = 0; j < width * 4; j ++)
                texturePageBuffer[h + w0++] = 0;

            h = startY * texturePageWidth * 4;
            for (int i = 0; i < height; i++)
            {
                texturePageBuffer[h] = 0;
                texturePageBuffer[h + (startX + width - 1) * 4] = 0;
                h += texturePageWidth * 4;
            }

            w0 = startX * 4;
            h = (startY + height - 1) * texturePageWidth * 4;
            for (int j = 0; j < width * 4; j++)
                texturePageBuffer[h + w0++] = 0;
        }

        return buffer;
    }

    /// <summary>
    /// Finds the box of every pixel that isn't Color.clear and the box of pixels with alpha of at
    /// least SolidAlpha, then stores both as fractions of the cell. The radius values are the
    /// largest extent from the centre, relative to half the cell.
    /// </summary>
    void CalculateDimensions( int index, byte[] buffer, int width, int height )
    {
        int clipTop = height;
        int clipBottom = 0;
        int clipLeft = width;
        int clipRight = 0;
        int solidTop = height;
        int solidBottom = 0;
        int solidLeft = width;
        int solidRight = 0;

        for (int y = 0; y < height; y++)
        {
            int b = y * width * 4;
            for (int x = 0; x < width; x++)
            {
                Color c = new Color(buffer[b + x * 4] / 255.0f, buffer[b + x * 4 + 1] / 255.0f, buffer[b + x * 4 + 2] / 255.0f, buffer[b + x * 4 + 3] / 255.0f);

                if( c != Color.clear )
                {
                    if (clipLeft > x)
                        clipLeft = x;
                    if (clipRight < x)
                        clipRight = x;
                    if (clipTop > y)
                        clipTop = y;
                    if (clipBottom < y)
                        clipBottom = y;
                }

                if (c.a >= SolidAlpha )
                {
                    if (solidLeft > x)
                        solidLeft = x;
                    if (solidRight < x)
                        solidRight = x;
                    if (solidTop > y)
                        solidTop = y;
                    if (solidBottom < y)
                        solidBottom = y;
                }
            }
        }

        // give the clip region a 2 pixel amount of padding so that smoothing errors don't creap over the edges
        const int Padding = 2;
        // For example, on a 128-wide cell with visible columns 10 to 100, the clip becomes 8 to
        // 102, giving 0.0625 and 0.796875. The radius becomes max(64 − 8, 102 − 64) / 64 = 0.875.
        // A fully clear cell leaves left beyond right.
        clipLeft = TTMathf.Max(0, clipLeft - Padding);
        clipRight = TTMathf.Min(width, clipRight + Padding);
        clipTop = TTMathf.Max(0, clipTop - Padding);
        clipBottom = TTMathf.Min(height, clipBottom + Padding);

        mTextureInfos[index].mLeftClip = (float)clipLeft / (float)width;
        mTextureInfos[index].mRightClip = (float)clipRight / (float)width;
        mTextureInfos[index].mTopClip = (float)clipTop / (float)height;
        mTextureInfos[index].mBottomClip = (float)clipBottom / (float)height;

        float radius1 = TTMathf.Max(width / 2.0f - clipLeft, clipRight - width / 2.0f);
        float radius2 = TTMathf.Max(height / 2.0f - clipTop, clipBottom - height / 2.0f);
        mTextureInfos[index].mRadiusClip = TTMathf.Max(radius1 / (width / 2), radius2 / (height / 2));

        // Solid bounds get no padding; they mark where the sprite is reliably opaque.
        mTextureInfos[index].mLeftSolid = (float)solidLeft / (float)width;
        mTextureInfos[index].mRightSolid = (float)solidRight / (float)width;
        mTextureInfos[index].mTopSolid = (float)solidTop / (float)height;
        mTextureInfos[index].mBottomSolid = (float)solidBottom / (float)height;

        radius1 = TTMathf.Max(width / 2.0f - solidLeft, solidRight - width / 2.0f);
        radius2 = TTMathf.Max(height / 2.0f - solidTop, solidBottom - height / 2.0f);
        mTextureInfos[index].mRadiusSolid = TTMathf.Max(radius1 / (width / 2), radius2 / (height / 2));
    }

    /// <summary>
    /// Each pixel goes through Color.PreMultiplyAlpha, and the float results are truncated back to
    /// bytes.
    /// </summary>
    static void PreMultiplyAlpha(byte[] buffer, int width, int height)
    {
        for( int y = 0; y < height; y++)
        {
            int h = y * width * 4;
            for (int x = 0; x < width; x++)
            {
                Color textureColor = new Color(buffer[h + x * 4] / 255.0f, buffer[h + x * 4 + 1] / 255.0f, buffer[h + x * 4 + 2] / 255.0f, buffer[h + x * 4 + 3] / 255.0f);
                textureColor.PreMultiplyAlpha();
                buffer[h + x * 4] = (byte)(textureColor.r * 255.0f);
                buffer[h + x * 4 + 1] = (byte)(textureColor.g * 255.0f);
                buffer[h + x * 4 + 2] = (byte)(textureColor.b * 255.0f);
                buffer[h + x * 4 + 3] = (byte)(textureColor.a * 255.0f);
            }
        }
    }

    static void PreMultiplyAlphaGreyscale(byte[] buffer, int width, int height)
    {
        for (int y = 0; y < height; y++)
        {
            int h = y * width * 4;
            for (int x = 0; x < width; x++)
            {
                // For example, (255, 255, 255, 128) becomes 128 in every channel, and (0, 0, 0,
                // 255) becomes 0.
                int max = TTMathf.Max(buffer[h + x * 4], buffer[h + x * 4 + 1]);
                max = TTMathf.Max(max, buffer[h + x * 4 + 2]);
                int value = TTMathf.Min(max, buffer[h + x * 4 + 3]);

                // the alpha actually contains the image, the RGB fill is 1
                // so that it can be altered with SetColor(), turn it into A
                buffer[h + x * 4] = (byte)value;
                buffer[h + x * 4 + 1] = (byte)value;
                buffer[h + x * 4 + 2] = (byte)value;
                buffer[h + x * 4 + 3] = (byte)value;
            }
        }
    }

    /// <summary>
    /// Returns the cached image for this type, loading from BgFgs only when nothing is cached or
    /// the name differs. A replaced entry's image is disposed, so earlier returned objects should
    /// not be used after a reload.
    /// </summary>
    public LevelTexture GetBgFgTexture(LevelTextureTypes type, string name)
    {
        LevelTexture t = mLevelTextures[(int)type];
        if (t.mImage == null || name != t.mName)
        {
            // need to load that texture
            string filename = "/Application/Textures/BgFgs/" + name + ".png";
            LevelTexture l = new LevelTexture();
            try
            {
                l.mImage = new Sce.PlayStation.Core.Imaging.Image(filename);
                l.mImage.Decode();
                l.mBuffer = l.mImage.ToBuffer();
                l.mName = name;
                // A zero-width image counts as a failed load, so the catch block handles it.
                if( l.mImage.Size.Width == 0)
                    throw(new Exception());

                // clear any existing texture information
                TTUtils.SafeDispose<Sce.PlayStation.Core.Imaging.Image>(ref t.mImage);
                t.mBuffer = null;

                t = l;

                mLevelTextures[(int)type] = t;
            }
            catch(Exception)
            {
                TTDebug.Error("Texture failed to load: " + filename);
                if (l.mImage != null)
                    TTUtils.SafeDispose<Sce.PlayStation.Core.Imaging.Image>(ref l.mImage);
                l.mBuffer = null;
            }
        }
        return t;
    }

    /// <summary>
    /// Same caching as GetBgFgTexture but reads from Modifiers. Both methods share mLevelTextures,
    /// so a given type holds one image whichever method loaded it.
    /// </summary>
    public LevelTexture GetModifierTexture(LevelTextureTypes type, string name)
    {
        LevelTexture t = mLevelTextures[(int)type];
        if (t.mImage == null || name != t.mName)
        {
            // need to load that texture
            string filename = "/Application/Textures/Modifiers/" + name + ".png";
            LevelTexture l = new LevelTexture();
            try
            {
                l.mImage = new Sce.PlayStation.Core.Imaging.Image(filename);
                l.mImage.Decode();
                l.mBuffer = l.mImage.ToBuffer();
                l.mName = name;
                if (l.mImage.Size.Width == 0)
                    throw (new Exception());

                // clear any existing texture information
                TTUtils.SafeDispose<Sce.PlayStation.Core.Imaging.Image>(ref t.mImage);
                t.mBuffer = null;

                t = l;

                mLevelTextures[(int)type] = t;
            }
            catch (Exception)
            {
                TTDebug.Error("Texture failed to load: " + filename);
                if (l.mImage != null)
                    TTUtils.SafeDispose<Sce.PlayStation.Core.Imaging.Image>(ref l.mImage);
                l.mBuffer = null;
            }
        }
        return t;
    }

    public ImageResource GetImageResource(string texture_name)
    {
        ImageResource imageResource;

        // An unregistered name leaves the default value of ImageResource.
        mImageResources.TryGetValue(texture_name, out imageResource);

        return imageResource;
    }

    /// <summary>
    /// Parameters are ignored; the script keyword always triggers a full game texture rebuild.
    /// </summary>
    void RebuildTexturesCB(string[] paramaters)
    {
        Rebuild();
    }

    /// <summary>
    /// Takes key/value pairs with case-insensitive keys; for example, ["name", "Tree", "FILENAME",
    /// "tree.png"] registers "Tree". An unknown key, a missing pair or a duplicate name throws.
    /// </summary>
    void ImageResourceCB(string[] parameters)
    {
        string name = null;
        string filename = null;

        for (int p = 0; p < parameters.Length; p++)
        {
            string parameter = parameters[p];

            if (string.Compare(parameter, "Name", true) == 0)
                name = parameters[++p];
            else if (string.Compare(parameter, "Filename", true) == 0)
                filename = parameters[++p];
            else
                throw (new Exception("Unknown Parameter:" + parameter));
        }

        if (name == null || filename == null)
            throw (new Exception("Name or Filename parameter missing"));

        if (!mImageResources.ContainsKey(name))
            mImageResources.Add(name, new ImageResource(name, filename));
        else
            throw (new Exception("ImageResource already defined:" + name));
    }
    public const int DebugFontCharWidth = 8;
    public const int DebugFontCharHeight = 8;

    /// <summary>
    /// Pixel widths indexed by character code minus 32; DebugFontMeasureText adds one pixel of
    /// spacing per character.
    /// </summary>
    public static readonly int[] DebugFontKerningData = new int[] {
        4, 2, 5, 6, 6, 7, 6, 2, 3, 3, 6, 8, 2, 7, 2, 4,
        6, 3, 6, 6, 6, 6, 6, 5, 6, 6, 3, 3, 5, 6, 5, 7,
        8, 7, 6, 7, 6, 6, 6, 6, 6, 4, 5, 6, 6, 7, 6, 6,
        6, 6, 6, 6, 6, 6, 8, 6, 6, 6, 7, 4, 4, 4, 6, 7,
        3, 6, 6, 6, 6, 6, 4, 6, 6, 3, 4, 5, 3, 6, 6, 5,
        5, 6, 5, 5, 4, 5, 6, 7, 6, 5, 5, 4, 2, 4, 4, 4,
        4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4,
        4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4
    };

    /// <summary>
    /// Set by LoadSystemTextures and read by InitialiseApp for its line height.
    /// </summary>
    public static BmFont.FontFile sFonts;

    /// <summary>
    /// Minimum normalised alpha for a pixel to count toward the solid bounds in
    /// CalculateDimensions.
    /// </summary>
    private const float SolidAlpha = 0.75f;

    /// <summary>
    /// Both scalers are set by InitialiseApp from the screen height.
    /// </summary>
    public float mFontToDisplayScaler;
    public float mSpriteToDisplayScaler;

    public float mDebugFontCharTextureWidth;
    public float mDebugFontCharTextureHeight;
}
