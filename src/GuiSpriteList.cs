/*
 * A GuiList whose item strings are sprite names. For each item, AddItem keeps a sprite definition
 * and a prepared instance in lists that line up by index with the base items. Render draws each
 * visible row's sprite at the row centre: the selected row at full parent alpha, the others at
 * 60%. Scrolling, selection and tap handling come from GuiList. Render calls no base Render, so no
 * text or scroll bar is drawn.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;

public class GuiSpriteList : GuiList
{
    private List<SpriteDef> m_SpriteDefs = new List<SpriteDef>();
    private List<SpriteInstance> m_SpriteInstances = new List<SpriteInstance>();
    private float m_SpriteScale = 1.0f;

	public GuiSpriteList(int id) : base(id)
	{
	}

	public override void Render(GuiComponent parent)
	{
	    Color button_colour = m_UnselectedColour;

        if (Disabled)
        {
            button_colour = m_DisabledColour;
        }

        button_colour.a *= parent.Alpha;

        if (HasBorder)
        {            
            App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, parent.Rect.Position + Rect.Position + Rect.Size / 2.0f, Rect.Size.x, Rect.Size.y, 0.025f, button_colour);
        }
        
        if(ClipView)
        {
            App.sDrawing.SetScissorNormalised(true, parent.Rect.Position.x + Rect.Left, parent.Rect.Position.y + Rect.Bottom, Rect.Width, Rect.Height);
        }
        
        float aspectRatio = App.sDisplaySettings.AspectRatio();

        int k = 0;
        GuiRect rect;
        while ((rect = GetNextItemRect(k)) != null)
        {

            // This uses the same row skipping and stopping as GuiList when ClipView is off.
            if (!ClipView && rect.Top < Rect.Top)
            {
                k++;
                continue;
            }
            
            if (!ClipView && (rect.Bottom - Rect.Bottom > 0.001f))
            {
                k++;
                break;
            }
            
            // An empty item name stores a null instance, which leaves a blank row.
            if (m_SpriteInstances[k] != null)
            {
                // The size is this list's sprite scale multiplied by the resource manager's
                // display scaler.
                m_SpriteInstances[k].Render(new Vector2(parent.Rect.Position.x + rect.PositionCentre.x, parent.Rect.Position.y + rect.PositionCentre.y), m_SpriteScale * App.sResourceManager.mSpriteToDisplayScaler, 0f, (SelectedItem == k) ? parent.Alpha : parent.Alpha * 0.6f, aspectRatio);
            }


            k++;
        }
        
        if(ClipView)
        {
            App.sDrawing.SetScissorNormalised(false, 0,0,0,0);
        }
	}
	
	public override void AddItem(String item)
    {
        SpriteDef spriteDef = null;
        SpriteInstance spriteInstance = null;
        
        // Both branches add to every list, keeping the sprite lists aligned with the base items.
        // An empty name gets null placeholders.
        if (item != "")
        {
            base.AddItem(item);
            
            App.sSpriteManager.GetSpriteDef(item, out spriteDef);
            
            m_SpriteDefs.Add(spriteDef);
            
            spriteInstance = spriteDef.CreateSpriteInstance();
            
            m_SpriteInstances.Add(spriteInstance);
            
            // Each instance is prepared with the colours of the team named Team1 and fixed
            // attributes.
            Team team = Team.GetTeam("Team1");
            
            Attributes attributes = new Attributes(1, 1, 1);
    
            spriteDef.ProcessSpriteInstance(spriteInstance, attributes, team.mColours);
        }
        else
        {
            base.AddItem(item);
            m_SpriteDefs.Add(null);
            m_SpriteInstances.Add(null);
        }    
    }
    
    public override void ResetItems()
    {
        // The sprite lists are cleared before the base items, and the base call also clears the
        // selection.
        m_SpriteInstances.Clear();
        m_SpriteDefs.Clear();
        base.ResetItems();
    }
    
    public void SetSpriteScale(float scale)
    {
        // The new scale takes effect at the next Render.
        m_SpriteScale = scale;
    }
}
