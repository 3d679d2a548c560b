/*
 * Draws the map background with or without a coloured border on a large textured quad. Its shader
 * reads a 512×512 data texture in which each texel packs a colony mask, a border value and a core
 * distance value. ReadParams loads settings. Generate builds the data texture in parallel row
 * batches and loads the background, foreground and colony textures. Render binds these and sets
 * border band edges derived from thickness and softness. Initialise must run first to create the
 * three programs, the quad and the data texture. When the distance-field debug overlay is on,
 * Render draws the quad a second time with blending and a debug program.
 */
using System;
using System.Linq;
using Sce.PlayStation.Core.Graphics;
using Tuna;
using System.Threading;

namespace ZalsaLix
{
    public class MapEffectClassic : MapEffect
    {
        /// <summary>
        /// Mode values line up with the first two Programs entries: Border selects Classic and
        /// NoBorder selects ClassicNoBorder. DistanceFieldDebug is reached only through the overlay
        /// in Render.
        /// </summary>
        enum Modes { Border, NoBorder }

        // Programs:
        enum Programs { Classic, ClassicNoBorder, DistanceFieldDebug }

        string settingDefaultsName = "MapEffect.Classic";

        const int TextureSize = 512;
        const float BlurBorder = 0.5f;
        const int BorderScale = 128;

        // Properties from settings.
        Color mBgColour;
        Color mFgColour;
        Color mBorderColour;
        /// <summary>
        /// These defaults hold until ReadParams runs. Render turns thickness and softness into band
        /// edges around 0.5.
        /// </summary>
        float mBorderThickness = 0.03f;
        float mBorderSoftness = 0.05f;
        /// <summary>
        /// Render subtracts this, together with the border thickness, from 0.5 to get the colony
        /// range.
        /// </summary>
        float mColonyThickness = 0.1f;
        float mBgRepeat = 4.0f;
        float mFgRepeat = 1.0f;
        Vector2 mBgOffset;
        Sce.PlayStation.Core.Vector2 mFgOffset;
        float mParallaxSpeed = 0.5f;
        bool mTintTextures;
        string mFgTextureName;
        string mBgTextureName;

        /// <summary>
        /// Set from the mode setting on a full ReadParams, or by SetMode. Its integer value selects
        /// the program in Render.
        /// </summary>
        Modes currentMode;
        public override string SettingName { get { return settingDefaultsName; } }
        public override int Mode { get { return (int)currentMode; } }

        // Textures
        Texture2D textureBuffer;
        Texture2D textureBackground;
        Texture2D textureForeground;
        Texture2D textureColonyIndex;
        Texture2D textureColonyColour;
        public override Texture2D TextureColonyColour { get { return textureColonyColour; } }

        /// <summary>
        /// Names come back in declaration order, so each name's index is the integer that SetMode
        /// takes.
        /// </summary>
        public override string[] GetModes()
        {
            return Enum.GetNames(typeof(Modes));
        }

        // These are only created once per game session
        ShaderProgram[] programs = new ShaderProgram[Enum.GetValues(typeof(Programs)).Length];

        // Geometry
        VertexBuffer quadVertexBuffer;

        float[] quadVertices = new float[3 * 2 * 2]; // 3 components per vertex * 2 triangles per quad * 2 vertices per triangle.
        float[] quadUVs = new float[2 * 2 * 2];      // 2 components per vertex * 2 triangles per quad * 2 vertices per triangle.

        /// <summary>
        /// The no-border program binds the same slots as Classic except 4, 6 and 8. This matches
        /// Render, which sets those three only in Border mode. Shader paths are "BG" plus the
        /// Programs name.
        /// </summary>
        public override void Initialise()
        {
            // Create the shader programs:
            int index = (int)Programs.Classic;
            programs[index] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)index) + ".cgx");            
            programs[index].SetUniformBinding(0, "WorldViewProj");
            programs[index].SetUniformBinding(1, "bgParallax");
            programs[index].SetUniformBinding(2, "bgRepeat");
            programs[index].SetUniformBinding(3, "fgRepeat");
            programs[index].SetUniformBinding(4, "borderColour");
            programs[index].SetUniformBinding(5, "borderSoftness");
            programs[index].SetUniformBinding(6, "bgBorderEnd");
            programs[index].SetUniformBinding(7, "bgBorderStart");
            programs[index].SetUniformBinding(8, "fgBorderEnd");
            programs[index].SetUniformBinding(9, "fgBorderStart");
            programs[index].SetUniformBinding(10, "colonyRange");
            programs[index].SetUniformBinding(11, "fgOffset");
            programs[index].SetAttributeBinding(0, "a_Position");
            programs[index].SetAttributeBinding(1, "a_TexCoord");

            index = (int)Programs.ClassicNoBorder;
            programs[index] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)index) + ".cgx");
            programs[index].SetUniformBinding(0, "WorldViewProj");
            programs[index].SetUniformBinding(1, "bgParallax");
            programs[index].SetUniformBinding(2, "bgRepeat");
            programs[index].SetUniformBinding(3, "fgRepeat");            
            
            programs[index].SetUniformBinding(5, "borderSoftness");            
            
            programs[index].SetUniformBinding(7, "bgBorderStart");            
            
            programs[index].SetUniformBinding(9, "fgBorderStart");
            programs[index].SetUniformBinding(10, "colonyRange");
            programs[index].SetUniformBinding(11, "fgOffset");
            programs[index].SetAttributeBinding(0, "a_Position");
            programs[index].SetAttributeBinding(1, "a_TexCoord");

            // Debug program:
            index = (int)Programs.DistanceFieldDebug;
            // The debug program binds only the projection matrix and a Mode integer.
            programs[index] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)index) + ".cgx");
            programs[index].SetUniformBinding(0, "WorldViewProj");
            programs[index].SetUniformBinding(1, "Mode");
                        
            // Create the geometry:
            int vertexCount = 0;
            // The quad covers world -512 to 1536 with UVs -1 to 3, so the 512-unit map spans UV 0
            // to 1.
            PolyUtils.AddTexturedQuad(quadVertices, quadUVs, ref vertexCount,
                new Vector3(-512, -512, 0), new Vector3(512 * 3, 512 * 3, 0),
                Vector2.one * -1, Vector2.one * 3);
            quadVertexBuffer = new VertexBuffer(4, new Sce.PlayStation.Core.Graphics.VertexFormat[] { Sce.PlayStation.Core.Graphics.VertexFormat.Float3, Sce.PlayStation.Core.Graphics.VertexFormat.Float2 });
            quadVertexBuffer.SetVertices(0, quadVertices);
            quadVertexBuffer.SetVertices(1, quadUVs);
            
            // Create the textures:
            textureBuffer = new Texture2D(TextureSize, TextureSize, false, PixelFormat.Rgba);
            // Clamping repeats edge texels across the quad's margin instead of wrapping the data
            // texture.
            textureBuffer.SetWrap(TextureWrapMode.ClampToEdge);            
            textureBuffer.SetFilter(TextureFilterMode.Linear);
        }

        /// <summary>
        /// Border colour, thickness, softness, colony thickness, repeats, offsets and parallax feed
        /// Render directly and are read on every call. On a live update, the colours, tint flag and
        /// texture names are compared and Generate runs only if one changed. A full read stores
        /// them and relies on a later Generate or SetMode.
        /// </summary>
        public override void ReadParams(bool liveUpdate = false)
        {
            TTSetting settings = TTScript.Get(settingDefaultsName);            

            // These properties we can always update:
            mBorderColour = settings.Get("BorderColour").Color3;
            mBorderThickness = settings.Get("BorderThickness").Real;
            mBorderSoftness = settings.Get("BorderSoftness").Real;
            mColonyThickness = settings.Get("ColonyThickness").Real;

            mBgRepeat = settings.Get("BgRepeat").Real;
            mFgRepeat = settings.Get("FgRepeat").Real;
            mBgOffset = settings.Get("BgOffset").Vector2;
            mFgOffset = (Sce.PlayStation.Core.Vector2)settings.Get("FgOffset").Vector2;
            mParallaxSpeed = settings.Get("ParallaxSpeed").Real;
            if (liveUpdate)
            {
                // Keeps the stored mode name in step with a mode chosen through SetMode.
                settings.Get("mode").SetData(Enum.GetName(typeof(Modes), currentMode));
                Color newBgColour = settings.Get("BgColour").Color3;
                Color newFgColour = settings.Get("FgColour").Color3;
                bool newTintTextures = settings.Get("TextureTint").Boolean;
                string newFgTextureName = settings.Get("ForegroundTexture").String;
                string newBgTextureName = settings.Get("BackgroundTexture").String;

                // Both colours count as changes here because Generate passes them to LoadBgFg.
                if (mTintTextures != newTintTextures || mFgTextureName != newFgTextureName || mBgTextureName != newBgTextureName ||
                    mBgColour != newBgColour || mFgColour != newFgColour)
                {
                    mBgColour = newBgColour;
                    mFgColour = newFgColour;
                    mTintTextures = newTintTextures;
                    mFgTextureName = newFgTextureName;
                    mBgTextureName = newBgTextureName;
                    Generate();
                }
            }
            else
            {
                // Enum.Parse throws if the stored string is not a Modes name.
                currentMode = (Modes)Enum.Parse(typeof(Modes), settings.Get("mode").String);
                mBgColour = settings.Get("BgColour").Color3;
                mFgColour = settings.Get("FgColour").Color3;
                mTintTextures = settings.Get("TextureTint").Boolean;
                mFgTextureName = settings.Get("ForegroundTexture").String;
                mBgTextureName = settings.Get("BackgroundTexture").String;
            }            
        }

        /// <summary>
        /// Releases the quad buffer, all five textures and each shader program.
        /// </summary>
        public override void Dispose()
        {
            TTUtils.SafeDispose(ref quadVertexBuffer);
            TTUtils.SafeDispose(ref textureBuffer);
            TTUtils.SafeDispose(ref textureBackground);
            TTUtils.SafeDispose(ref textureForeground);
            TTUtils.SafeDispose(ref textureColonyIndex);
            TTUtils.SafeDispose(ref textureColonyColour);
            for (int i = 0; i < programs.Length; i++)
            {
                TTUtils.SafeDispose(ref programs[i]);
            }
        }

        public override void FixedUpdate(float time)
        {            
        }

        /// <summary>
        /// Needs Initialise and Generate to have run first. Uniforms are set by the slot numbers
        /// from Initialise, and slots that the no-border program lacks are skipped.
        /// </summary>
        public override void Render()
        {
            GraphicsContext context = App.sGraphics;

            // Select the current mode:
            ShaderProgram program = programs[Mode];

            context.SetShaderProgram(program);
            // Unit 0 holds the packed data, units 1 and 2 the background and foreground, and units
            // 3 and 4 the colony textures.
            context.SetTexture(0, textureBuffer);
            context.SetTexture(1, textureBackground);
            context.SetTexture(2, textureForeground);
            context.SetTexture(3, textureColonyIndex);
            context.SetTexture(4, textureColonyColour);
            context.SetVertexBuffer(0, quadVertexBuffer);
            program.SetUniformValue(0, ref App.sGame.mCamera.mProjectionMatrix);

            // Calculate the background texture origin offset.
            Sce.PlayStation.Core.Vector2 offsetBg = (Sce.PlayStation.Core.Vector2)(App.sGame.mCamera.mPosition / 512.0f * -mParallaxSpeed);
            // Apply the user-specified offset
            offsetBg += (Sce.PlayStation.Core.Vector2)mBgOffset;

            // A camera at (512, -1024) with parallax 0.5 gives (-0.5, 1), and BgOffset is then
            // added.
            program.SetUniformValue(1, ref offsetBg);
            program.SetUniformValue(2, mBgRepeat);
            program.SetUniformValue(3, mFgRepeat);

            // Foreground offset
            program.SetUniformValue(11, ref mFgOffset);

            // Border operations.
            float border = 0;
            // In NoBorder mode the border stays 0 and no border colour is uploaded.
            if (Mode == (int)Modes.Border)
            {
                Sce.PlayStation.Core.Vector4 borderCol = (Sce.PlayStation.Core.Vector4)mBorderColour;
                program.SetUniformValue(4, ref borderCol);
                border = mBorderThickness;
            }
            program.SetUniformValue(5, mBorderSoftness);

            // Bg Border
            float bgBorderEnd = 0.5f - border;
            // In Border mode with thickness 0.03 and softness 0.05, the background band runs
            // 0.42–0.47 and the foreground band 0.53–0.58. In NoBorder mode the bands become
            // 0.45–0.5 and 0.5–0.55 and meet at 0.5.
            float bgBorderStart = bgBorderEnd - mBorderSoftness;

            // Fg Border
            float fgBorderStart = 0.5f + border;
            float fgBorderEnd = fgBorderStart + mBorderSoftness;

            // Slots 6 and 8 are set only in Border mode because only the Classic program binds
            // them.
            if (Mode == (int)Modes.Border)
            {
                program.SetUniformValue(6, bgBorderEnd);
            }
            program.SetUniformValue(7, bgBorderStart);

            if (Mode == (int)Modes.Border)
            {
                program.SetUniformValue(8, fgBorderStart);
            }
            program.SetUniformValue(9, fgBorderEnd);

            // Colony border.
            float colonyBorder = 0.5f - mColonyThickness - mBorderThickness;
            // Subtracts mBorderThickness in either mode; with the defaults, 0.5 − 0.1 − 0.03 gives
            // 0.37.
            program.SetUniformValue(10, colonyBorder);
            
            // Draw the game area.
            context.DrawArrays(DrawMode.TriangleStrip, 0, 4);

            // Draw the debug output.
            if (App.sMapEffectManager.mDebugOverlayDistanceField)
            {
                // The overlay reuses the bound quad buffer and draws it again with blending on.
                // Blending is switched off afterwards so later draws are unaffected.
                context.Enable(EnableMode.Blend);
                program = programs[(int)Programs.DistanceFieldDebug];
                context.SetShaderProgram(program);
                program.SetUniformValue(0, ref App.sGame.mCamera.mProjectionMatrix);
                int mode = 3;
                // This sets the debug program's own slot 1, not the effect's current mode.
                program.SetUniformValue(1, mode);
                context.DrawArrays(DrawMode.TriangleStrip, 0, 4);
                context.Disable(EnableMode.Blend);
            }
        }
        /// <summary>
        /// Expects an index returned by GetModes; Generate then rebuilds the textures for the new
        /// mode.
        /// </summary>
        public override void SetMode(int mode)
        {
            currentMode = (Modes)mode;
            Generate();
        }
        // Prepare the textures.
        public override void Generate()
        {
            // One uint per texel: mapOutput receives the border values and then the packed data,
            // and tempOutput is working space for CreateBorder.
            uint[] mapOutput = new uint[TextureSize * TextureSize];
            uint[] tempOutput = new uint[TextureSize * TextureSize];
           
            // Fills mapOutput with each texel's border value, which GenerateFieldData reads back
            // before packing.
            MapEffectManager.CreateBorder(mapOutput, tempOutput, TextureSize, BorderScale);

            #region Threaded
            // Each pool item is counted before it is queued and uncounted when it finishes, so the
            // spin loop below waits for every batch.
            Int64 threadCount = 0;

            int i;
            int maxItems = TextureSize;

            // With sMaxThreads 4, each batch is 128 rows: pool items take rows 0–383 and the
            // calling thread takes 384–511.
            int workItemsBatchSize = ((int)maxItems / App.sMaxThreads);
            
            // Built once and shared by every batch, which only reads it.
            byte[] colonyMask = Colony.GenerateColonyMask();

            // Slice things up into equal batches.
            for (i = 0; i < App.sMaxThreads - 1; ++i)
            {
                // Get some work started as quickly as possible...
                System.Threading.Interlocked.Increment(ref threadCount);
                // A per-iteration local, so each delegate captures its own start row and not the
                // changing i.
                int workItemsBatchStart = i * workItemsBatchSize;
                System.Threading.ThreadPool.QueueUserWorkItem(
                    (System.Threading.WaitCallback)delegate(Object stateInfo)
                {
                    GenerateFieldData(mapOutput, workItemsBatchStart, workItemsBatchSize, TextureSize, colonyMask);
                    System.Threading.Interlocked.Decrement(ref threadCount);
                });
            }
            // Last slice may be a variable size since maxItems may not be divisible by the number of threads:
            GenerateFieldData(mapOutput, i * workItemsBatchSize, maxItems - i * workItemsBatchSize, TextureSize, colonyMask);

            // Wait for threads to complete.
            while (System.Threading.Interlocked.Read(ref threadCount) > 0) ;
            #endregion

            TTDebug.Profile("Create Map Shader Data");

            // Copy the data into the buffer texture.
            textureBuffer.SetPixels(0, mapOutput);                                    
            
            // The tint flag is passed for both of the last two arguments.
            MapEffectManager.LoadBgFg(ref textureBackground, ref textureForeground, mBgTextureName, mFgTextureName,
                mBgColour, mFgColour, mTintTextures, mTintTextures);

            // Colony index and colour textures are rebuilt on every Generate.
            MapEffectManager.CreateColonyTextures(ref textureColonyIndex, ref textureColonyColour, TextureSize);
        }

        // Generate a core field for the field per pixel from the general field.
        public void GenerateFieldData(uint[] output, int startRows, int numRows, int textureSize, byte[] colonyMask)
        {
            // Covers rows startRows through startRows + numRows − 1. With textureSize equal to
            // TextureSize the scale is 1, so texel (x, row) reads coreField and colonyMask at row
            // × 512 + x.
            DistanceField distanceField = App.sGame.mLevelManager.mDistanceField;
            int blockWidth = TextureSize;
            byte[] coreField = distanceField.mCoreField;
            
            float rowFloatScale = ((float)blockWidth / (float)textureSize);
            float sampleRowStart = startRows * rowFloatScale;

            int pixelCount = startRows * textureSize;

            for (int row = startRows; row < startRows + numRows; row++)
            {
                float sx = 0;

                int offset = (int)sampleRowStart * blockWidth;
                for (int index = 0; index < textureSize; index++)
                {
                    uint value = coreField[offset + (int)sx];
                    
                    // Reads the border byte from CreateBorder before this texel is overwritten.
                    uint border = output[pixelCount];
                    uint colonyVal = colonyMask[offset + (int)sx];

                    // The top byte stays 0, colony goes in bits 16–23, border in 8–15 and core in
                    // 0–7. For example, colony 2, border 200 and core 10 give 0x0002C80A.
                    output[pixelCount++] = colonyVal << 16 | border << 8 | value;

                    sx += rowFloatScale;
                }

                sampleRowStart += rowFloatScale;
            }
        }
    }
}
