/*
 * Builds sprite definitions in two passes. While the sprite definitions config is loaded, keyword
 * callbacks registered in the constructor record each sprite type as a ScriptedConfig. That record
 * is an ordered list of layer and element directives (add, select or clone), each paired with the
 * setting node that holds its values. InitialiseLevel then replays those records in order,
 * starting each SpriteDef from its parent's cloned configuration and overlaying the values read
 * from its settings. Rebuild repeats that pass and asks every Entity in the mob manager's active
 * and added lists to rebuild its sprite. The callbacks share the "current" config, layer and root
 * fields, so layer and element keywords attach to whatever the most recent AddSpriteDef or layer
 * keyword set up.
 */
using System;
using System.Collections.Generic;

using Tuna;
using ZalsaLix;


public class SpriteManager
{
    /// <summary>
    /// Built definitions keyed by type name. InitialiseLevel clears and refills this, and
    /// GetSpriteDef reads from it.
    /// </summary>
    Dictionary<string, SpriteDef> mSpriteDefs;

    /// <summary>
    /// One entry per AddSpriteDef keyword, kept in script order. The order matters because
    /// InitialiseLevel can only clone a parent that was built earlier in the same pass.
    /// </summary>
    List<ScriptedConfig> mScriptedConfigs;

    /// <summary>
    /// Sources of generated names ("L0", "L1", ... and "E0", "E1", ...) for layer and element
    /// keywords given no name. Only LoadGameConfiguration resets them, so numbering runs on across
    /// sprite types. For example, two unnamed layers in one type followed by one in the next are
    /// named L0, L1 and L2.
    /// </summary>
    int mLayerCounter;
    int mElementCounter;

    /// <summary>
    /// Setting nodes that new layers and elements nest under. AddSpriteDefCB sets the sprite root,
    /// and each layer keyword sets the layer root.
    /// </summary>
    TTSetting mCurrentSpriteRoot;
    TTSetting mCurrentLayerRoot;

    /// <summary>
    /// Targets that layer and element keywords append their directives to. Each must have been set
    /// by an earlier AddSpriteDef or layer keyword.
    /// </summary>
    ScriptedConfig.ScriptedLayer mCurrentScriptedLayer;
    ScriptedConfig mCurrentScriptedConfig;

    /// <summary>
    /// Registers every sprite keyword with the script system, so parsing a file that uses them
    /// calls back into this instance.
    /// </summary>
    public SpriteManager()
    {
        TTScript.AddKeywordDelegate("AddSpriteDef", AddSpriteDefCB);
        TTScript.AddKeywordDelegate("AddLayer", AddLayerCB);
        TTScript.AddKeywordDelegate("AddElement", AddElementCB);
        TTScript.AddKeywordDelegate("CloneLayer", CloneLayerCB);
        TTScript.AddKeywordDelegate("CloneElement", CloneElementCB);
        TTScript.AddKeywordDelegate("SelectLayer", SelectLayerCB);
        TTScript.AddKeywordDelegate("SelectElement", SelectElementCB);
        TTScript.AddKeywordDelegate("RebuildSprites", RebuildSpritesCB);

        mSpriteDefs = new Dictionary<string, SpriteDef>(128);
        mScriptedConfigs = new List<ScriptedConfig>(128);
    }


    public void LoadGameConfiguration()
    {
        // Resets all recorded directives, name counters and current pointers so a reload starts
        // from an empty record.
        mScriptedConfigs.Clear();
        mLayerCounter = 0;
        mElementCounter = 0;
        mCurrentSpriteRoot = null;
        mCurrentLayerRoot = null;
        mCurrentScriptedLayer = null;
        mCurrentScriptedConfig = null;

        // Drops the existing SpriteDef setting tree before reloading, so the nodes the callbacks
        // create belong to the newly loaded file.
        TTScript.Delete("SpriteDef");
        App.sGlobalParser.Load("/Application/Settings/SpriteDefs.cfg", false);
    }


    public void InitialiseUI()
    {
        InitialiseLevel();
    }

    /// <summary>
    /// Turns the recorded configs into SpriteDefs, reading each one's values from the SpriteDef
    /// setting tree that the callbacks populated.
    /// </summary>
    public void InitialiseLevel()
    {
        TTSetting tSetting;

        // The callbacks rooted each type at "SpriteDef.<type>", so each type's settings are a
        // child of this node.
        TTSetting SpriteDefRoot = TTScript.Get("SpriteDef");

        mSpriteDefs.Clear();

        foreach (ScriptedConfig scriptedConfig in mScriptedConfigs)
        {
            // When the same type is declared twice, the first declaration wins; the later one is
            // logged and skipped.
            if (mSpriteDefs.ContainsKey(scriptedConfig.mTypeName) == true)
            {
                TTDebug.Error("SpriteDef already exists: " + scriptedConfig.mTypeName);
                continue;
            }

            // Give items not defined a Default parent
            if (scriptedConfig.mParentName == null && scriptedConfig.mTypeName != "Default")
            {
                // This writes into the recorded config, so later Rebuild passes see "Default" as
                // an explicit parent.
                scriptedConfig.mParentName = "Default";
            }

             
            SpriteDef spriteDef;
            SpriteDef parent;
            
            if (scriptedConfig.mParentName != null)
            {
                // mSpriteDefs was cleared above, so the parent must appear earlier in
                // mScriptedConfigs. GetSpriteDef throws for a name it does not hold.
                GetSpriteDef(scriptedConfig.mParentName, out parent);

                if (parent == null)
                {
                    TTDebug.Error("Parent SpriteDef:" + scriptedConfig.mParentName + " not defined. Ensure Parent SpriteDef is defined before this one:" + scriptedConfig.mTypeName);
                    continue;
                }

                // The child starts from the parent's cloned configuration, so ReadConfig only
                // needs to overwrite or extend what the child's own settings mention.
                spriteDef = parent.CloneConfiguration();
            }
            else
            {
                parent = null;
                spriteDef = new SpriteDef();
            }

            spriteDef.Initialise(scriptedConfig.mTypeName, parent);

            // Registered before its settings are read, so even a type with no settings node can
            // serve as a parent for later types.
            mSpriteDefs.Add(scriptedConfig.mTypeName, spriteDef);

            // Check if base component of SpriteDef.SpriteDefType exists and if so then acquire values from it
            if (SpriteDefRoot.GetFast(scriptedConfig.mTypeName, out tSetting) == true)
            {
                ReadConfig(scriptedConfig, spriteDef, tSetting);
            }
        }
    }

    // This method will perform a rebuild on any entity that is on screen
    public void Rebuild()
    {
        // The definitions are rebuilt first so entities rebuild against the new SpriteDefs. Mobs
        // that are not Entity are left untouched.
        InitialiseLevel();

        foreach (Mob mob in App.sMobManager.ActiveMobs)
        {

            if (mob is Entity)
            {
                ((Entity)mob).RebuildSprite();
            }
        }

        // Also walks the mob manager's AddMobs list, not only ActiveMobs.
        foreach (Mob mob in App.sMobManager.AddMobs)
        {

            if (mob is Entity)
            {
                ((Entity)mob).RebuildSprite();
            }
        }
    }

    /// <summary>
    /// Applies sprite-level values from root onto spriteDef, then replays the recorded layer
    /// directives in order. Each directive passes through ReadLayer, whatever its mode.
    /// </summary>
    void ReadConfig(ScriptedConfig scriptedConfig, SpriteDef spriteDef, TTSetting root)
    {
        TTSetting tSetting;

        // Static Variable settings

        // Head

        if (root.GetFast("HotspotMode", out tSetting) == true) { spriteDef.HotspotMode = (SpriteDef.HotspotModes)Enum.Parse(typeof(SpriteDef.HotspotModes), tSetting.String, true); }
        if (root.GetFast("Hotspot", out tSetting) == true) { spriteDef.Hotspot = tSetting.Vector2; }

        // Enum names are parsed case-insensitively. An unrecognised name makes Enum.Parse throw,
        // which aborts the whole pass.
        if (root.GetFast("AttachmentMode", out tSetting) == true) { spriteDef.AttachmentMode = (SpriteDef.HotspotModes)Enum.Parse(typeof(SpriteDef.HotspotModes), tSetting.String, true); }
        if (root.GetFast("AttachmentPoint", out tSetting) == true) { spriteDef.AttachmentPoint = tSetting.Vector2; }
        // Angles are written in degrees in the config and stored in radians.
        if (root.GetFast("AttachmentAngle", out tSetting) == true) { spriteDef.AttachmentAngle = tSetting.Real * MathUtilities.sDegsToRads; }

        if (root.GetFast("RotationModifier", out tSetting) == true) { spriteDef.RotationModifier = tSetting.Real * MathUtilities.sDegsToRads; }

        // Scale factors

        if (root.GetFast("ScaleBase", out tSetting) == true) { spriteDef.ScaleBase = tSetting.Real; }
        if (root.GetFast("ScaleMultiplier", out tSetting) == true) { spriteDef.ScaleMultiplier = tSetting.Real; }

        // Ranges are written as [min, max] and stored as (min, span). For example, [2, 5] becomes
        // (2, 3). The setting needs at least two reals, or indexing throws.
        if (root.GetFast("ScaleEnergyRange", out tSetting) == true) { spriteDef.ScaleEnergyRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
        if (root.GetFast("ScaleStrengthRange", out tSetting) == true) { spriteDef.ScaleStrengthRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
        if (root.GetFast("ScaleSpeedRange", out tSetting) == true) { spriteDef.ScaleSpeedRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }

        // Colours

        if (root.GetFast("DamageColour", out tSetting) == true) { spriteDef.DamageColour = ColourDef.ReadSetting(tSetting); }
        if (root.GetFast("HealthRecolourProportion", out tSetting) == true) { spriteDef.HealthRecolourProportion = tSetting.Real; }

        // Layers/Elements
        SpriteDef.Layer lastLayer = null;

        // lastLayer tracks the layer produced by the previous directive, whatever its mode, so
        // that Clone can copy it.
        foreach (ScriptedConfig.ScriptedLayer scriptedLayer in scriptedConfig.mLayers)
        {
            SpriteDef.Layer layer;

            layer = null;

            switch (scriptedLayer.mMode)
            {
                case ScriptedConfig.Modes.Add:
                    {
                        // Add appends a fresh layer under the directive's name.
                        layer = new SpriteDef.Layer();
                        spriteDef.mLayers.Add(layer);
                        layer.mName = scriptedLayer.mName;
                        break;
                    }
                case ScriptedConfig.Modes.Select:
                    {
                        // Select finds the first layer with a matching name among those already on
                        // spriteDef, whether they came from the cloned parent configuration or
                        // from earlier directives. It throws if there is none.
                        foreach (SpriteDef.Layer l in spriteDef.mLayers)
                        {
                            if (scriptedLayer.mName == l.mName)
                            {
                                layer = l;
                                break;
                            }
                        }

                        if (layer == null) { throw new System.Exception("Selected layer not found: " + scriptedLayer.mName + " on " + scriptedConfig.mTypeName); }

                        break;
                    }
                case ScriptedConfig.Modes.Clone:
                    {
                        // Clone copies the layer from the previous directive and appends it under
                        // a new name. lastLayer is null before the first directive, so a Clone
                        // must follow another layer directive.
                        layer = lastLayer.ShallowCopy();
                        spriteDef.mLayers.Add(layer);
                        layer.mName = scriptedLayer.mName;
                        break;
                    }
            }

            // Settings on the directive's node overlay the added, selected or cloned layer.
            ReadLayer(layer, scriptedLayer);

            lastLayer = layer;
        }
    }

    /// <summary>
    /// Reads layer-level values, then replays the element directives, which work like the layer
    /// directives in ReadConfig. Element classes and type-specific settings are chosen from
    /// layer.Type, so Type must be set by this node or already present on a selected or cloned
    /// layer before elements are added.
    /// </summary>
    void ReadLayer(SpriteDef.Layer layer, ScriptedConfig.ScriptedLayer scriptedLayer)
    {
        TTSetting tSetting;
        TTSetting root = scriptedLayer.mRoot;

        // ElementType
        if (root.GetFast("Type", out tSetting) == true) { layer.Type = (SpriteDef.ElementTypes)Enum.Parse(typeof(SpriteDef.ElementTypes), tSetting.String, true); }

        // Layer Mode
        if (root.GetFast("Mode", out tSetting) == true) { layer.Mode = (SpriteDef.LayerModes)Enum.Parse(typeof(SpriteDef.LayerModes), tSetting.String, true); }

        // Either Texture to use or Animation to use
        if (root.GetFast("Texture", out tSetting) == true) { layer.Texture = (ResourceManager.Textures)Enum.Parse(typeof(ResourceManager.Textures), tSetting.String, true); }
        if (root.GetFast("Animation", out tSetting) == true) { layer.Animation = (SpriteDef.ElementAnimations)Enum.Parse(typeof(SpriteDef.ElementAnimations), tSetting.String, true); }

        // Growth Attribute
        if (root.GetFast("GrowthAttribute", out tSetting) == true) { layer.GrowthAttribute = (Attributes.Types)Enum.Parse(typeof(Attributes.Types), tSetting.String, true); }
        if (root.GetFast("GrowthThreshold", out tSetting) == true) { layer.GrowthThreshold = tSetting.Real; }

        // Elements

        SpriteDef.Element lastElement = null;

        foreach (ScriptedConfig.ScriptedElement se in scriptedLayer.mElements)
        {
            SpriteDef.Element element;

            element = null;

            // Add picks the element class from the layer's type. The three texture types share
            // TextureElement.
            if (se.mMode == ScriptedConfig.Modes.Add)
            {
                switch (layer.Type)
                {
                    case SpriteDef.ElementTypes.Wings: { element = new SpriteDef.WingElement(); break; }
                    case SpriteDef.ElementTypes.Body: { element = new SpriteDef.BodyElement(); break; }
                    case SpriteDef.ElementTypes.Nose: { element = new SpriteDef.NoseElement(); break; }
                    case SpriteDef.ElementTypes.ExtendedLine: { element = new SpriteDef.ExtendedLineElement(); break; }
                    case SpriteDef.ElementTypes.TextureSquareFixed:
                    case SpriteDef.ElementTypes.TextureCenter:
                    case SpriteDef.ElementTypes.TextureBase: { element = new SpriteDef.TextureElement(); break; }
                    case SpriteDef.ElementTypes.Marker: { element = new SpriteDef.MarkerElement(); break; }
                }

                layer.mElements.Add(element);
                element.mName = se.mName;
            }
            else if (se.mMode == ScriptedConfig.Modes.Select)
            {
                // Select searches this layer's existing elements by name, takes the first match
                // and throws if none matches.
                foreach (SpriteDef.Element e in layer.mElements)
                {
                    if (se.mName == e.mName)
                    {
                        element = e;
                        break;
                    }
                }

                if (element == null) { throw new Exception("Selected Element not found: " + se.mName); }
            }
            else if (se.mMode == ScriptedConfig.Modes.Clone)
            {
                // Clone copies the element from the previous directive. It is null for the first
                // directive in a layer, so a Clone must follow another element directive.
                element = lastElement.ShallowCopy();
                layer.mElements.Add(element);
                element.mName = se.mName;
            }

            // The node recorded by the element keyword, nested under its layer's node.
            TTSetting subroot = se.mRoot;

            // Hotspot
            if (subroot.GetFast("HotspotMode", out tSetting) == true) { element.HotspotMode = (SpriteDef.HotspotModes)Enum.Parse(typeof(SpriteDef.HotspotModes), tSetting.String, true); }
            if (subroot.GetFast("Hotspot", out tSetting) == true) { element.Hotspot = tSetting.Vector2; }

            // Width vars
            if (subroot.GetFast("WidthBase", out tSetting) == true) { element.WidthBase = tSetting.Real; }

            // The same [min, max] to (min, span) conversion as the sprite-level ranges. For
            // example, [0.5, 2] becomes (0.5, 1.5).
            if (subroot.GetFast("WidthEnergyRange", out tSetting) == true) { element.WidthEnergyRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
            if (subroot.GetFast("WidthStrengthRange", out tSetting) == true) { element.WidthStrengthRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
            if (subroot.GetFast("WidthSpeedRange", out tSetting) == true) { element.WidthSpeedRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }

            if (subroot.GetFast("WidthEnergyStrengthMultiplier", out tSetting) == true) { element.WidthEnergyStrengthMultiplier = tSetting.Real; }
            if (subroot.GetFast("WidthEnergySpeedMultiplier", out tSetting) == true) { element.WidthEnergySpeedMultiplier = tSetting.Real; }
            if (subroot.GetFast("WidthStrengthSpeedMultiplier", out tSetting) == true) { element.WidthStrengthSpeedMultiplier = tSetting.Real; }

            // Length vars
            if (subroot.GetFast("LengthBase", out tSetting) == true) { element.LengthBase = tSetting.Real; }

            if (subroot.GetFast("LengthEnergyRange", out tSetting) == true) { element.LengthEnergyRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
            if (subroot.GetFast("LengthStrengthRange", out tSetting) == true) { element.LengthStrengthRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
            if (subroot.GetFast("LengthSpeedRange", out tSetting) == true) { element.LengthSpeedRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }

            if (subroot.GetFast("LengthEnergyStrengthMultiplier", out tSetting) == true) { element.LengthEnergyStrengthMultiplier = tSetting.Real; }
            if (subroot.GetFast("LengthEnergySpeedMultiplier", out tSetting) == true) { element.LengthEnergySpeedMultiplier = tSetting.Real; }
            if (subroot.GetFast("LengthStrengthSpeedMultiplier", out tSetting) == true) { element.LengthStrengthSpeedMultiplier = tSetting.Real; }

            // Offset
            if (subroot.GetFast("Offset", out tSetting) == true) { element.Offset = tSetting.Real; }

            // Colours
            if (subroot.GetFast("Colour1", out tSetting) == true) { element.Colour1 = ColourDef.ReadSetting(tSetting); }
            if (subroot.GetFast("Colour2", out tSetting) == true) { element.Colour2 = ColourDef.ReadSetting(tSetting); }

            // Element type specific
            switch (layer.Type)
            {
                case SpriteDef.ElementTypes.Wings:
                    {
                        // AngleRange is converted to (min, span) and then to radians. For example,
                        // [-30, 30] degrees becomes (-30, 60) degrees, about (-0.524, 1.047)
                        // radians.
                        if (subroot.GetFast("AngleRange", out tSetting) == true) { ((SpriteDef.WingElement)element).AngleRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]) * MathUtilities.sDegsToRads; }
                        break;
                    }
                case SpriteDef.ElementTypes.Body:
                    {
                        if (subroot.GetFast("AngleRange", out tSetting) == true) { ((SpriteDef.BodyElement)element).AngleRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]) * MathUtilities.sDegsToRads; }
                        break;
                    }
                case SpriteDef.ElementTypes.Nose:
                    {
                        if (subroot.GetFast("AngleRange", out tSetting) == true) { ((SpriteDef.NoseElement)element).AngleRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]) * MathUtilities.sDegsToRads; }
                        break;
                    }
                case SpriteDef.ElementTypes.ExtendedLine:
                    {
                        if (subroot.GetFast("ExtensionBase", out tSetting) == true) { ((SpriteDef.ExtendedLineElement)element).ExtensionBase = tSetting.Real; }

                        if (subroot.GetFast("ExtensionEnergyRange", out tSetting) == true) { ((SpriteDef.ExtendedLineElement)element).ExtensionEnergyRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
                        if (subroot.GetFast("ExtensionStrengthRange", out tSetting) == true) { ((SpriteDef.ExtendedLineElement)element).ExtensionStrengthRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }
                        if (subroot.GetFast("ExtensionSpeedRange", out tSetting) == true) { ((SpriteDef.ExtendedLineElement)element).ExtensionSpeedRange = new Vector2(tSetting.Reals[0], tSetting.Reals[1] - tSetting.Reals[0]); }

                        if (subroot.GetFast("Angle", out tSetting) == true) { ((SpriteDef.ExtendedLineElement)element).Angle = tSetting.Real * MathUtilities.sDegsToRads; }
                        break;
                    }
                case SpriteDef.ElementTypes.TextureSquareFixed:
                case SpriteDef.ElementTypes.TextureCenter:
                case SpriteDef.ElementTypes.TextureBase:
                    {
                        if (subroot.GetFast("Angle", out tSetting) == true) { ((SpriteDef.TextureElement)element).Angle = tSetting.Real * MathUtilities.sDegsToRads; }
                        break;
                    }
                case SpriteDef.ElementTypes.Marker:
                    {
                        if (subroot.GetFast("Angle", out tSetting) == true) { ((SpriteDef.MarkerElement)element).Angle = tSetting.Real * MathUtilities.sDegsToRads; }
                        break;
                    }
            }

            // Kept so that a following Clone directive copies this element.
            lastElement = element;
        }

    }


    /// <summary>
    /// Looks up a built definition by type name and throws instead of handing back null when it is
    /// absent.
    /// </summary>
    public void GetSpriteDef(string name, out SpriteDef spriteDef)
    {
        mSpriteDefs.TryGetValue(name, out spriteDef);

        if (spriteDef == null) { throw new System.Exception("SpriteDef not found: " + name); }
    }


    /// <summary>
    /// Parameters are keyword/value pairs such as "Type X Parent Y", matched case-insensitively.
    /// ++i consumes the value, so a keyword in last position with no value throws an index error.
    /// Unknown keywords throw, and Type is required while Parent is optional.
    /// </summary>
    void AddSpriteDefCB(string[] parameters)
    {
        string type = null;
        string parentName = null;

        for (int i = 0; i < parameters.Length; i++)
        {
            string p = parameters[i];

            if (String.Compare(p, "Type", true) == 0) { type = parameters[++i]; }
            else if (String.Compare(p, "Parent", true) == 0) { parentName = parameters[++i]; }
            else { throw new System.Exception("Unknown Parameter:" + p); }
        }

        if (type == null) { throw new System.Exception("Missing Type parameter"); }

        // This becomes the config that later layer keywords attach to, until the next
        // AddSpriteDef.
        mCurrentScriptedConfig = new ScriptedConfig(type, parentName);

        mScriptedConfigs.Add(mCurrentScriptedConfig);

        // Creates or selects the "SpriteDef.<type>" node that InitialiseLevel later reads this
        // type's values from. sRoot then becomes the parent node for this type's layers.
        TTScript.SetRoot("SpriteDef." + type);
        mCurrentSpriteRoot = TTScript.sRoot;
    }


    /// <summary>
    /// Records an Add layer directive. Its settings node is a child of the current sprite node, and
    /// it becomes the current layer that following element keywords attach to.
    /// </summary>
    void AddLayerCB(string[] parameters)
    {
        string name;

        if (parameters.Length > 0) { name = parameters[0]; }
        else { name = "L" + mLayerCounter++; }

        TTScript.SetRoot(mCurrentSpriteRoot, name);
        mCurrentLayerRoot = TTScript.sRoot;

        mCurrentScriptedLayer = new ScriptedConfig.ScriptedLayer(name, mCurrentLayerRoot, ScriptedConfig.Modes.Add);

        mCurrentScriptedConfig.mLayers.Add(mCurrentScriptedLayer);
    }


    void AddElementCB(string[] parameters)
    {
        string name;

        if (parameters.Length > 0) { name = parameters[0]; }
        else { name = "E" + mElementCounter++; }

        // Rooted at the layer node rather than the previous element, so consecutive elements are
        // sibling nodes.
        TTScript.SetRoot(mCurrentLayerRoot, name);

        mCurrentScriptedLayer.mElements.Add(new ScriptedConfig.ScriptedElement(name, TTScript.sRoot, ScriptedConfig.Modes.Add));
    }


    /// <summary>
    /// Identical to AddLayerCB except for the Clone mode, so ReadConfig copies the previous layer
    /// instead of creating one.
    /// </summary>
    void CloneLayerCB(string[] parameters)
    {
        string name;

        if (parameters.Length > 0) { name = parameters[0]; }
        else { name = "L" + mLayerCounter++; }

        TTScript.SetRoot(mCurrentSpriteRoot, name);
        mCurrentLayerRoot = TTScript.sRoot;

        mCurrentScriptedLayer = new ScriptedConfig.ScriptedLayer(name, mCurrentLayerRoot, ScriptedConfig.Modes.Clone);

        mCurrentScriptedConfig.mLayers.Add(mCurrentScriptedLayer);
    }


    /// <summary>
    /// Identical to AddElementCB except for the Clone mode.
    /// </summary>
    void CloneElementCB(string[] parameters)
    {
        string name;

        if (parameters.Length > 0) { name = parameters[0]; }
        else { name = "E" + mElementCounter++; }

        TTScript.SetRoot(mCurrentLayerRoot, name);

        mCurrentScriptedLayer.mElements.Add(new ScriptedConfig.ScriptedElement(name, TTScript.sRoot, ScriptedConfig.Modes.Clone));
    }


    void SelectLayerCB(string[] parameters)
    {
        // A name is required here, because Select must match a layer that already exists by name.
        if (parameters.Length == 0) { throw new System.Exception("Missing layer parameter"); }
        string name = parameters[0];

        TTScript.SetRoot(mCurrentSpriteRoot, name);
        mCurrentLayerRoot = TTScript.sRoot;

        mCurrentScriptedLayer = new ScriptedConfig.ScriptedLayer(name, mCurrentLayerRoot, ScriptedConfig.Modes.Select);

        mCurrentScriptedConfig.mLayers.Add(mCurrentScriptedLayer);
    }


    void SelectElementCB(string[] parameters)
    {
        // A name is required here, because Select must match an element that already exists by
        // name.
        if (parameters.Length == 0) { throw new System.Exception("Missing element parameter"); }
        string name = parameters[0];

        TTScript.SetRoot(mCurrentLayerRoot, name);

        mCurrentScriptedLayer.mElements.Add(new ScriptedConfig.ScriptedElement(name, TTScript.sRoot, ScriptedConfig.Modes.Select));
    }


    /// <summary>
    /// Lets a script trigger Rebuild. If this runs while a file is still loading, InitialiseLevel
    /// sees only the configs recorded so far.
    /// </summary>
    void RebuildSpritesCB(string[] parameters)
    {
        Rebuild();
    }



    /// <summary>
    /// A record of directives for one sprite type, not its values. The values are read later from
    /// each directive's mRoot node, so the record can be replayed on every rebuild.
    /// </summary>
    class ScriptedConfig
    {
        public string mTypeName;
        public string mParentName;

        public List<ScriptedLayer> mLayers = new List<ScriptedLayer>();

        public ScriptedConfig(string type, string parentName)
        {
            mTypeName = type;
            mParentName = parentName;
        }

        /// <summary>
        /// One layer directive: the layer name, its settings node, how ReadConfig obtains the
        /// layer, and the element directives recorded under it.
        /// </summary>
        public class ScriptedLayer
        {
            public string mName;
            public TTSetting mRoot;
            public Modes mMode;
            public List<ScriptedElement> mElements = new List<ScriptedElement>();

            public ScriptedLayer(string name, TTSetting root, Modes mode)
            {
                mName = name;
                mRoot = root;
                mMode = mode;
            }
        }


        /// <summary>
        /// One element directive: the element name, its settings node, and how ReadLayer obtains
        /// the element.
        /// </summary>
        public class ScriptedElement
        {
            public string mName;
            public TTSetting mRoot;
            public Modes mMode;

            public ScriptedElement(string name, TTSetting root, Modes mode)
            {
                mName = name;
                mRoot = root;
                mMode = mode;
            }
        }


        /// <summary>
        /// How a directive obtains its target. Add creates one, Select finds one by name, and Clone
        /// copies the one produced by the previous directive at the same level.
        /// </summary>
        public enum Modes
        {
            Add,
            Select,
            Clone
        }
    }
}
