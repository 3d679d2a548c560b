/*
 * Draws the map background as one large textured quad whose shader reads a 512×512 data texture,
 * where each texel packs four bytes: a block map value, a colony mask, a border value and a core
 * distance value. ReadParams loads settings. Generate builds the data texture on several threads
 * and loads the background, foreground and colony textures. Render binds those five textures and
 * pushes camera parallax, repeat, border and colour uniforms every frame. Initialise must run
 * before Generate or Render, because it creates the programs, the quad and the data texture both
 * of them use. SetMode and a live ReadParams both rebuild through Generate.
 */
using System;
using System.Linq;
using Sce.PlayStation.Core.Graphics;
using Tuna;

namespace ZalsaLix
{
    public class MapEffectBlocky : MapEffect
    {
        /// <summary>
        /// Render indexes the program array with a mode's integer value, so these values must stay
        /// in the same order as Programs: TwoTone selects Blocky and Simple selects BlockySimple.
        /// </summary>
        enum Modes { TwoTone, Simple }

        // Programs:
        enum Programs { Blocky, BlockySimple }

        /// <summary>
        /// Key of the settings block that ReadParams reads; SettingName also returns it.
        /// </summary>
        string settingDefaultsName = "MapEffect.Blocky";

        /// <summary>
        /// Width and height in texels of the packed data texture. It is also the number of rows
        /// that Generate splits across threads.
        /// </summary>
        const int TextureSize = 512;
        const float BlurBorder = 0.5f;
        /// <summary>
        /// Passed to MapEffectManager.CreateBorder as its scale when the border channel is built.
        /// </summary>
        const int BorderScale = 128;

        // Properties from settings.
        Color mBgColour;
        Color mFgColour;
        Color mDfColour;
        Color mBlockColour;
        bool mBlockBlur;
        /// <summary>
        /// These defaults hold until ReadParams overwrites them from the settings.
        /// </summary>
        float mBorderSoftness = 0.3f;
        /// <summary>
        /// After ReadParams this holds twice the BlockBorderSoftness setting.
        /// </summary>
        float mBlockBorderSoftness = 0.25f;
        float mBgRepeat = 4;
        float mFgRepeat = 1;
        Vector2 mBgOffset;
        Sce.PlayStation.Core.Vector2 mFgOffset;
        /// <summary>
        /// Sets how far the background offset moves, in texture widths, per 512 world units of
        /// camera travel in Render.
        /// </summary>
        float mParallaxSpeed = 0.5f;
        bool mTintTextures;
        string mFgTextureName;
        string mBgTextureName;

        /// <summary>
        /// Set from the mode setting on a full ReadParams, or by SetMode. Render uses its integer
        /// value to pick the shader program.
        /// </summary>
        Modes currentMode;
        public override string SettingName { get { return settingDefaultsName; } }
        public override int Mode { get { return (int)currentMode;  } }

        // Textures
        Texture2D textureBuffer;
        /// <summary>
        /// Filled by MapEffectManager.LoadBgFg during Generate and bound to texture units 1 and 2
        /// in Render.
        /// </summary>
        Texture2D textureBackground;
        Texture2D textureForeground;
        /// <summary>
        /// Built by MapEffectManager.CreateColonyTextures during Generate and bound to units 3 and
        /// 4.
        /// </summary>
        Texture2D textureColonyIndex;
        Texture2D textureColonyColour;
        public override Texture2D TextureColonyColour { get { return textureColonyColour; } }

        /// <summary>
        /// Names come back in declaration order, so each name's index is the integer that SetMode
        /// takes and Mode reports.
        /// </summary>
        public override string[] GetModes()
        {
            return Enum.GetNames(typeof(Modes));
        }

        // These are only created once per game session
        ShaderProgram[] programs = new ShaderProgram[Enum.GetValues(typeof(Programs)).Length];

        // Geometry
        VertexBuffer quadVertexBuffer;
        
        /// <summary>
        /// Twelve floats hold the four corners, three components each, of the strip drawn in
        /// Render. The UV array holds the same four corners with two components each.
        /// </summary>
        float[] quadVertices = new float[3 * 2 * 2]; // 3 components per vertex * 2 triangles per quad * 2 vertices per triangle.
        float[] quadUVs = new float[2 * 2 * 2];      // 2 components per vertex * 2 triangles per quad * 2 vertices per triangle.

        /// <summary>
        /// Both programs get identical uniform and attribute slots, so Render can set uniforms by
        /// index whichever program is active. Each shader path is "BG" plus the Programs name, e.g.
        /// /Application/Shaders/BGBlocky.cgx.
        /// </summary>
        public override void Initialise()
        {
            // Create the shader programs:
            int index = (int)Programs.Blocky;
            programs[index] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)index) + ".cgx");            
            programs[index].SetUniformBinding(0, "WorldViewProj");
            programs[index].SetUniformBinding(1, "bgParallax");
            programs[index].SetUniformBinding(2, "bgRepeat");
            programs[index].SetUniformBinding(3, "fgRepeat");
            programs[index].SetUniformBinding(4, "borderSoftness");    
            programs[index].SetUniformBinding(5, "borderStart");
            programs[index].SetUniformBinding(6, "borderSoftnessDoubled");
            programs[index].SetUniformBinding(7, "blockBorderSoftness");
            programs[index].SetUniformBinding(8, "blockBorderStart");
            programs[index].SetUniformBinding(9, "blockBorderSoftnessDoubled");
            programs[index].SetUniformBinding(10, "fgColour");
            programs[index].SetUniformBinding(11, "dfColour");
            programs[index].SetUniformBinding(12, "blockColour");
            programs[index].SetUniformBinding(13, "fgOffset");
            programs[index].SetAttributeBinding(0, "a_Position");
            programs[index].SetAttributeBinding(1, "a_TexCoord");

            index = (int)Programs.BlockySimple;
            programs[index] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)index) + ".cgx");
            programs[index].SetUniformBinding(0, "WorldViewProj");
            programs[index].SetUniformBinding(1, "bgParallax");
            programs[index].SetUniformBinding(2, "bgRepeat");
            programs[index].SetUniformBinding(3, "fgRepeat");
            programs[index].SetUniformBinding(4, "borderSoftness");
            programs[index].SetUniformBinding(5, "borderStart");
            programs[index].SetUniformBinding(6, "borderSoftnessDoubled");
            programs[index].SetUniformBinding(7, "blockBorderSoftness");
            programs[index].SetUniformBinding(8, "blockBorderStart");
            programs[index].SetUniformBinding(9, "blockBorderSoftnessDoubled");
            programs[index].SetUniformBinding(10, "fgColour");
            programs[index].SetUniformBinding(11, "dfColour");
            programs[index].SetUniformBinding(12, "blockColour");
            programs[index].SetUniformBinding(13, "fgOffset");
            programs[index].SetAttributeBinding(0, "a_Position");
            programs[index].SetAttributeBinding(1, "a_TexCoord");

            // Create the geometry:
            int vertexCount = 0;
            // The quad spans world -512 to 1536 on both axes with UVs -1 to 3, so UV rises by 1
            // per 512 world units. World 0 maps to UV 0 and world 512 to UV 1, which leaves a
            // one-map-width margin on every side of the map.
            PolyUtils.AddTexturedQuad(quadVertices, quadUVs, ref vertexCount,
                new Vector3(-512, -512, 0), new Vector3(512 * 3, 512 * 3, 0),
                Vector2.one * -1, Vector2.one * 3);
            // Four vertices with a position stream in slot 0 and a UV stream in slot 1, matching
            // the a_Position and a_TexCoord bindings.
            quadVertexBuffer = new VertexBuffer(4, new Sce.PlayStation.Core.Graphics.VertexFormat[] { Sce.PlayStation.Core.Graphics.VertexFormat.Float3, Sce.PlayStation.Core.Graphics.VertexFormat.Float2 });
            quadVertexBuffer.SetVertices(0, quadVertices);
            quadVertexBuffer.SetVertices(1, quadUVs);

            // Create the textures:
            textureBuffer = new Texture2D(TextureSize, TextureSize, false, PixelFormat.Rgba);
            // Clamping makes UVs outside 0..1 on the oversized quad repeat the data texture's edge
            // texels instead of wrapping around to the other side.
            textureBuffer.SetWrap(TextureWrapMode.ClampToEdge);
            textureBuffer.SetFilter(TextureFilterMode.Linear);                      
        }

        /// <summary>
        /// Colours, softness, repeats, offsets and parallax are read on every call because Render
        /// uses them each frame. The remaining settings only take effect through Generate. A live
        /// update compares them and rebuilds only when one has changed. A full read just stores
        /// them and leaves the rebuild to a later Generate or SetMode.
        /// </summary>
        public override void ReadParams(bool liveUpdate = false)
        {
            TTSetting settings = TTScript.Get(settingDefaultsName);

            // These properties we can always update:
            mFgColour = settings.Get("FgColour").Color3;
            mDfColour = settings.Get("DfColour").Color3;
            mBlockColour = settings.Get("BlockColour").Color3;
            mBorderSoftness = settings.Get("BorderSoftness").Real;
            // Stored at twice the setting, so a setting of 0.125 becomes 0.25. Render uses the
            // stored value as the block border softness and doubles it again for
            // blockBorderSoftnessDoubled.
            mBlockBorderSoftness = settings.Get("BlockBorderSoftness").Real * 2;
            mBgRepeat = settings.Get("BgRepeat").Real;
            mFgRepeat = settings.Get("FgRepeat").Real;
            mBgOffset = settings.Get("BgOffset").Vector2;
            mFgOffset = (Sce.PlayStation.Core.Vector2)settings.Get("FgOffset").Vector2;
            mParallaxSpeed = settings.Get("ParallaxSpeed").Real;
            if (liveUpdate)
            {
                // Writes the active mode's name back into the settings so the setting matches a
                // mode chosen through SetMode.
                settings.Get("Mode").SetData(Enum.GetName(typeof(Modes), currentMode));
                bool newBlockBlur = settings.Get("BlockBlur").Boolean;
                Color newBgColour = settings.Get("BgColour").Color3;
                bool newTintTextures = settings.Get("TextureTint").Boolean;
                string newFgTextureName = settings.Get("ForegroundTexture").String;
                string newBgTextureName = settings.Get("BackgroundTexture").String;

                // Background colour, block blur, tint flag and texture names are consumed only by
                // Generate. A change to any of them triggers a full rebuild, and otherwise no
                // textures are regenerated.
                if (mTintTextures != newTintTextures || mFgTextureName != newFgTextureName || mBgTextureName != newBgTextureName ||
                    mBgColour != newBgColour || newBlockBlur != mBlockBlur)
                {
                    mBlockBlur = newBlockBlur;
                    mBgColour = newBgColour;
                    mTintTextures = newTintTextures;
                    mFgTextureName = newFgTextureName;
                    mBgTextureName = newBgTextureName;
                    Generate();
                }
            }
            else
            {
                // Otherwise just load all of the properties normally:
                currentMode = (Modes)Enum.Parse(typeof(Modes), settings.Get("mode").String);
                mBlockBlur = settings.Get("BlockBlur").Boolean;
                mBgColour = settings.Get("BgColour").Color3;
                mTintTextures = settings.Get("TextureTint").Boolean;
                mFgTextureName = settings.Get("ForegroundTexture").String;
                mBgTextureName = settings.Get("BackgroundTexture").String;
            }
        }

        /// <summary>
        /// Releases the quad buffer, the packed data texture and each shader program through
        /// TTUtils.SafeDispose, which takes each field by reference.
        /// </summary>
        public override void Dispose()
        {            
            TTUtils.SafeDispose(ref quadVertexBuffer);
            TTUtils.SafeDispose(ref textureBuffer);
            for (int i = 0; i < programs.Length; i++)
            {
                TTUtils.SafeDispose(ref programs[i]);
            }
        }

        public override void FixedUpdate(float time) { }

        /// <summary>
        /// Needs Initialise and Generate to have run first, because it binds the quad and the
        /// textures they create. Every uniform is set through the slot index assigned in
        /// Initialise.
        /// </summary>
        public override void Render()
        {
            GraphicsContext context = App.sGraphics;

            // Select the current mode:
            ShaderProgram program = programs[Mode];

            context.SetShaderProgram(program);
            // Unit 0 holds Generate's packed data, units 1 and 2 the background and foreground,
            // and units 3 and 4 the colony index and colour textures.
            context.SetTexture(0, textureBuffer);
            context.SetTexture(1, textureBackground);
            context.SetTexture(2, textureForeground);
            context.SetTexture(3, textureColonyIndex);
            context.SetTexture(4, textureColonyColour);
            context.SetVertexBuffer(0, quadVertexBuffer);
            program.SetUniformValue(0, ref App.sGame.mCamera.mProjectionMatrix);

            // Calculate the map origin offset.
            Sce.PlayStation.Core.Vector2 offsetFg = (Sce.PlayStation.Core.Vector2)(App.sGame.mCamera.mPosition / 512.0f * -mParallaxSpeed);
            // Apply the user-specified offset
            offsetFg += (Sce.PlayStation.Core.Vector2)mBgOffset;

            // The offset moves against the camera: a camera at (1024, 0) with parallax 0.5 gives
            // (-1, 0), and the user's BgOffset is then added on top.
            program.SetUniformValue(1, ref offsetFg);
            program.SetUniformValue(2, mBgRepeat);
            program.SetUniformValue(3, mFgRepeat);

            // Foreground offset
            program.SetUniformValue(13, ref mFgOffset);

            // Calculate some more positions based on the parameters passed in.  Precalculating the border values
            // here means less overhead in the shader.
            float borderStart = 0.5f - mBorderSoftness;
            // With softness 0.3 the band starts at 0.2 and is 0.6 wide, so it is centred on 0.5
            // and ends at 0.8.
            float borderSoftnessDoubled = mBorderSoftness * 2;

            // The block border is anchored at 1 rather than 0.5. A stored softness of 0.25 gives a
            // start of 0.75 and a doubled width of 0.5.
            float blockBorderStart = 1 - mBlockBorderSoftness;
            float blockBorderSoftnessDoubled = mBlockBorderSoftness * 2;

            // Set border values
            program.SetUniformValue(4, mBorderSoftness);
            program.SetUniformValue(5, borderStart);
            program.SetUniformValue(6, borderSoftnessDoubled);

            // Set block border values
            program.SetUniformValue(7, mBlockBorderSoftness);
            program.SetUniformValue(8, blockBorderStart);
            program.SetUniformValue(9, blockBorderSoftnessDoubled);

            // Set bg/fg colour modifiers
            Sce.PlayStation.Core.Vector4 fg = (Sce.PlayStation.Core.Vector4)mFgColour;
            // Each colour is converted into a local Vector4 so it can be passed by reference.
            program.SetUniformValue(10, ref fg);
            Sce.PlayStation.Core.Vector4 df = (Sce.PlayStation.Core.Vector4)mDfColour;
            program.SetUniformValue(11, ref df);
            Sce.PlayStation.Core.Vector4 block = (Sce.PlayStation.Core.Vector4)mBlockColour;
            program.SetUniformValue(12, ref block);

            // Four vertices drawn as a strip form the quad's two triangles.
            context.DrawArrays(DrawMode.TriangleStrip, 0, 4);
        }
        /// <summary>
        /// Expects an index returned by GetModes, because Render uses it to index the program
        /// array. Generate runs straight away so the textures follow the new mode.
        /// </summary>
        public override void SetMode(int mode)
        {
            currentMode = (Modes)mode;
            Generate();
        }
        // Prepare the textures.
        public override void Generate()
        {
            // Each array has one uint per texel of the 512×512 texture. mapOutput becomes the
            // final packed data, blockMapOutput holds the block map channel, and tempOutput is
            // scratch space for the blur and border steps.
            uint[] mapOutput = new uint[TextureSize * TextureSize];
            uint[] tempOutput = new uint[TextureSize * TextureSize];
            uint[] blockMapOutput = new uint[TextureSize * TextureSize];

            // Core field creation:
            TTDebug.StartProfile((int)Profiles.Map);
            // The distance field and block map are taken from the level manager, so Generate needs
            // both of them in place before it runs.
            DistanceField distanceField = App.sGame.mLevelManager.mDistanceField;
            byte[] coreField = distanceField.mCoreField;
            int blockWidth = TextureSize;

            const int margin = 0;

            int textureArraySize = mapOutput.Length;
            float sampleScale = ((float)blockWidth + (float)margin * 2) / (float)TextureSize;

            float sx, sy;
            int ix, iy, pixelCount = 0;

            // Core field creation:  
            sy = 0;

            iy = 0;
            BlockMap blockMap = App.sGame.mLevelManager.mBlockMap;
            blockMap.Border = false;

            while (iy < TextureSize)
            {
                sx = 0;
                ix = 0;
                while (ix < TextureSize)
                {
                    // Sample the block map
                    uint value = 0;
                    // The block map is read at 256×256, so each cell covers 2×2 texels: texel
                    // (300, 10) reads cell (150, 5). A positive cell becomes 255 and anything else
                    // 0, filling the full range of the top byte.
                    if(blockMap[(ix * 256) / TextureSize, (iy * 256) / TextureSize] > 0)
                    {
                        value = 255;
                    }
                    blockMapOutput[pixelCount++] = value;

                    ++ix;
                    sx += sampleScale;
                }
                ++iy;
                sy += sampleScale;
            }

            TTDebug.Profile("Block map");


            // When blurring, blockMapOutput is blurred in place, with tempOutput as scratch.
            if (mBlockBlur)
            {
                MapEffectManager.GaussianBlurFast(blockMapOutput, tempOutput, TextureSize);
                TTDebug.Profile("Blur block map");
            }
            // CreateBorder fills mapOutput with each texel's border value, using tempOutput as
            // working space. GenerateFieldData reads each of these values back before overwriting
            // the texel with packed data.
            MapEffectManager.CreateBorder(mapOutput, tempOutput, TextureSize, BorderScale);

            #region Threaded
            // Counts pool work items still outstanding. Each one is counted before it is queued,
            // so the wait loop cannot see zero while work is pending.
            Int64 threadCount = 0;

            int i;
            int maxItems = TextureSize;

            // With 512 rows and sMaxThreads 3 the batch size is 170: pool items take rows 0–169
            // and 170–339, and the calling thread takes 340–511 (172 rows). With sMaxThreads 1
            // nothing is queued and the calling thread does every row.
            int workItemsBatchSize = ((int)maxItems / App.sMaxThreads);
            
            // Built once and shared by every batch; GenerateFieldData only reads it.
            byte[] colonyMask = Colony.GenerateColonyMask();

            // Slice things up into equal batches.
            for (i = 0; i < App.sMaxThreads - 1; ++i)
            {
                // Get some work started as quickly as possible...
                System.Threading.Interlocked.Increment(ref threadCount);
                // Copied into a variable local to the loop body so each delegate captures its own
                // start row rather than the shared counter i.
                int workItemsBatchStart = i * workItemsBatchSize;
                System.Threading.ThreadPool.QueueUserWorkItem(
                    (System.Threading.WaitCallback)delegate(Object stateInfo)
                {
                    // Batches cover disjoint row ranges, and each texel is read and rewritten
                    // within one batch, so two batches never touch the same texel.
                    GenerateFieldData(mapOutput, workItemsBatchStart, workItemsBatchSize, TextureSize, colonyMask, blockMapOutput);
                    System.Threading.Interlocked.Decrement(ref threadCount);
                });
            }
            // Last slice may be a variable size since maxItems may not be divisible by the number of threads:
            GenerateFieldData(mapOutput, i * workItemsBatchSize, maxItems - i * workItemsBatchSize, TextureSize, colonyMask, blockMapOutput);

            // Wait for threads to complete.
            while (System.Threading.Interlocked.Read(ref threadCount) > 0) ;
            #endregion
            

            TTDebug.Profile("Create Map Shader Data");

            // Copy the data into the buffer texture.
            textureBuffer.SetPixels(0, mapOutput);                        
            
            // The fields are passed by reference so LoadBgFg can replace the background and
            // foreground textures built from the current names, colours and tint flag.
            MapEffectManager.LoadBgFg(ref textureBackground, ref textureForeground, mBgTextureName, mFgTextureName,
                mBgColour, mFgColour, mTintTextures, false);

            // The colony index and colour textures are rebuilt at the data texture's size on every
            // Generate.
            MapEffectManager.CreateColonyTextures(ref textureColonyIndex, ref textureColonyColour, TextureSize);
        }

        // Generate a core field for the field per pixel from the general field.
        public void GenerateFieldData(uint[] output, int startRows, int numRows, int textureSize, byte[] colonyMask, uint[] blockMapOutput)
        {
            // Handles rows startRows through startRows + numRows − 1. When textureSize equals
            // TextureSize the scale is 1, so texel (x, row) samples coreField and colonyMask at
            // row × 512 + x, and both need at least 512×512 entries.
            DistanceField distanceField = App.sGame.mLevelManager.mDistanceField;
            int blockWidth = TextureSize;
            byte[] coreField = distanceField.mCoreField;
            
            float rowFloatScale = ((float)blockWidth / (float)textureSize);
            float sampleRowStart = startRows * rowFloatScale;

            // Starts at the first texel of the batch's first row, so writes stay inside this
            // batch's rows.
            int pixelCount = startRows * textureSize;

            for (int row = startRows; row < startRows + numRows; row++)
            {
                float sx = 0;

                int offset = (int)sampleRowStart * blockWidth;
                for (int index = 0; index < textureSize; index++)
                {
                    uint value = coreField[offset + (int)sx];
                    
                    // Reads the border byte left by CreateBorder before this texel is overwritten.
                    uint border = output[pixelCount];
                    uint blockMapVal = blockMapOutput[pixelCount];
                    uint colonyVal = colonyMask[offset + (int)sx];

                    // Bits 24–31 hold the block map value, 16–23 the colony mask, 8–15 the border
                    // and 0–7 the core value. For example, block 255, colony 1, border 128 and
                    // core 64 give 0xFF018040.
                    output[pixelCount++] = blockMapVal << 24 | colonyVal << 16 | border << 8 | value;

                    sx += rowFloatScale;
                }

                sampleRowStart += rowFloatScale;
            }
        }
    }
}
