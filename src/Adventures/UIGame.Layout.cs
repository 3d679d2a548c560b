#pragma warning disable 1591


using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace Adventures
{
	public partial class UIGame : Sce.PlayStation.HighLevel.UI.Scene

	{
	    /// <summary>
	    /// Writes every value in one pass and reads no widget state, so repeating a call with the
	    /// same orientation gives the same result. Calling it with the other orientation replaces
	    /// every field it sets. No widget field is checked for null, so every widget named here
	    /// must already exist. If one is null, a NullReferenceException stops the method partway:
	    /// earlier widgets keep the new geometry and later ones keep the old.
	    /// </summary>
	    public void
	    SetWidgetLayout(Sce.PlayStation.HighLevel.UI.LayoutOrientation orientation)
	    {
	        // Only Portrait has its own case. Any other LayoutOrientation value goes to default
	        // and receives the 960 by 544 geometry.
	        switch (orientation)
	        {
	            // Portrait branch. Panels stay visible. Widgets of one kind mostly share a single
	            // rectangle instead of separate rows: the 56 by 56 widgets at 620,40, the
	            // label-sized widgets at 220,0, and the wide widgets at 28,20.
	            case Sce.PlayStation.HighLevel.UI.LayoutOrientation.Portrait:
	            {
	                // Width and height are swapped relative to the default branch (544 by 960
	                // here, 960 by 544 there). All coordinates that follow are expressed in this
	                // design space.
	                this.DesignWidth = 544.000000f;
	                this.DesignHeight = 960.000000f;
	                // panelHud gets a 100 by 100 box at 400,240 with no anchors and, unlike in the
	                // default branch, stays visible. Only it and panelDev (700,280) sit away from
	                // the 464,245 shared by the other panels.
	                this.panelHud.SetPosition(400.000000f, 240.000000f);
	                this.panelHud.SetSize(100.000000f, 100.000000f);
	                this.panelHud.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelHud.Visible = true;
	                // panelGeneral shares position 464,245 and size 100 by 100 with
	                // panelArtifacts, panelConfig, panelConsole, panelShader and panelTexture, so
	                // these six panels cover the same rectangle in portrait.
	                this.panelGeneral.SetPosition(464.000000f, 245.000000f);
	                this.panelGeneral.SetSize(100.000000f, 100.000000f);
	                // Top | Height | Left | Width holds the widget's top and left margins, its
	                // height and its width steady when its parent is resized. In portrait the six
	                // shared-rectangle panels use this set; in the default branch every panel
	                // except panelDev uses None instead.
	                this.panelGeneral.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.panelGeneral.Visible = true;
	                // In portrait, generalSpeed, generalUpdateMode, generalPlayerPath and
	                // generalPlayerLevel all receive 28,20 and 360 by 56. The same rectangle goes
	                // to artifactsList, artifactsCollected, artifactsEquipped, the five
	                // configSetting widgets, configInput, configInputCommand, shaderEffect,
	                // shaderMode, shaderSetting, textureTexture and textureSetting. The default
	                // branch gives each its own place.
	                this.generalSpeed.SetPosition(28.000000f, 20.000000f);
	                this.generalSpeed.SetSize(360.000000f, 56.000000f);
	                this.generalSpeed.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalSpeed.Visible = true;
	                // Same 28,20 rectangle as generalSpeed above. In the default branch
	                // generalUpdateMode moves to the row at y = 60 beneath it.
	                this.generalUpdateMode.SetPosition(28.000000f, 20.000000f);
	                this.generalUpdateMode.SetSize(360.000000f, 56.000000f);
	                this.generalUpdateMode.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalUpdateMode.Visible = true;
	                // generalRespawnPlayer takes the 214 by 56 rectangle at 520,0 with no anchors.
	                // In portrait this rectangle is shared by generalKillPlayer, artifactsEquip,
	                // artifactsUnequip, artifactsUse, artifactsReset and six of the nine config
	                // widgets of that size. In the default branch it narrows to 200 to match the
	                // left column.
	                this.generalRespawnPlayer.SetPosition(520.000000f, 0.000000f);
	                this.generalRespawnPlayer.SetSize(214.000000f, 56.000000f);
	                this.generalRespawnPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalRespawnPlayer.Visible = true;
	                // generalPlayerPath joins the shared 28,20 rectangle. In the default branch it
	                // sits at y = 240.
	                this.generalPlayerPath.SetPosition(28.000000f, 20.000000f);
	                this.generalPlayerPath.SetSize(360.000000f, 56.000000f);
	                this.generalPlayerPath.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayerPath.Visible = true;
	                // In portrait, every Label_ widget of the general block, plus generalColumn1,
	                // generalColumn2 and generalColumn3, takes 214 by 36 at 220,0 with no anchors.
	                // The exceptions are Label_11, Label_19, Label_23 and Label_24, which use
	                // 520,264.
	                this.Label_1.SetPosition(220.000000f, 0.000000f);
	                this.Label_1.SetSize(214.000000f, 36.000000f);
	                this.Label_1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_1.Visible = true;
	                // generalPlayerInvulnerable starts the run of general 56 by 56 widgets that
	                // all sit at 620,40 in portrait. They anchor only Height | Width: size is held
	                // but no edge is pinned. In the default branch they also pin top and left.
	                this.generalPlayerInvulnerable.SetPosition(620.000000f, 40.000000f);
	                this.generalPlayerInvulnerable.SetSize(56.000000f, 56.000000f);
	                this.generalPlayerInvulnerable.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayerInvulnerable.Visible = true;
	                // Label_2 receives the shared label rectangle. In the default branch it
	                // becomes the y = 70 label beside generalPeacetime at y = 60.
	                this.Label_2.SetPosition(220.000000f, 0.000000f);
	                this.Label_2.SetSize(214.000000f, 36.000000f);
	                this.Label_2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_2.Visible = true;
	                this.generalPeacetime.SetPosition(620.000000f, 40.000000f);
	                this.generalPeacetime.SetSize(56.000000f, 56.000000f);
	                this.generalPeacetime.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPeacetime.Visible = true;
	                // generalRenderEnabled also lands on 620,40 here. In the default branch it
	                // heads the first square column at 211,0.
	                this.generalRenderEnabled.SetPosition(620.000000f, 40.000000f);
	                this.generalRenderEnabled.SetSize(56.000000f, 56.000000f);
	                this.generalRenderEnabled.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalRenderEnabled.Visible = true;
	                // generalColumn1 has the same rectangle as the Label_ widgets in portrait;
	                // only in the default branch does it take the row-0 label slot of column one.
	                this.generalColumn1.SetPosition(220.000000f, 0.000000f);
	                this.generalColumn1.SetSize(214.000000f, 36.000000f);
	                this.generalColumn1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalColumn1.Visible = true;
	                this.generalFlora.SetPosition(620.000000f, 40.000000f);
	                this.generalFlora.SetSize(56.000000f, 56.000000f);
	                this.generalFlora.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalFlora.Visible = true;
	                this.Label_4.SetPosition(220.000000f, 0.000000f);
	                this.Label_4.SetSize(214.000000f, 36.000000f);
	                this.Label_4.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_4.Visible = true;
	                this.generalEntities.SetPosition(620.000000f, 40.000000f);
	                this.generalEntities.SetSize(56.000000f, 56.000000f);
	                this.generalEntities.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalEntities.Visible = true;
	                this.Label_5.SetPosition(220.000000f, 0.000000f);
	                this.Label_5.SetSize(214.000000f, 36.000000f);
	                this.Label_5.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_5.Visible = true;
	                this.generalVehicles.SetPosition(620.000000f, 40.000000f);
	                this.generalVehicles.SetSize(56.000000f, 56.000000f);
	                this.generalVehicles.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalVehicles.Visible = true;
	                this.Label_6.SetPosition(220.000000f, 0.000000f);
	                this.Label_6.SetSize(214.000000f, 36.000000f);
	                this.Label_6.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_6.Visible = true;
	                this.generalSteerings.SetPosition(620.000000f, 40.000000f);
	                this.generalSteerings.SetSize(56.000000f, 56.000000f);
	                this.generalSteerings.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalSteerings.Visible = true;
	                // Label_7 takes the same label rectangle. The numeric suffixes give no layout
	                // order in either branch; only the coordinates do.
	                this.Label_7.SetPosition(220.000000f, 0.000000f);
	                this.Label_7.SetSize(214.000000f, 36.000000f);
	                this.Label_7.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_7.Visible = true;
	                this.generalExplosives.SetPosition(620.000000f, 40.000000f);
	                this.generalExplosives.SetSize(56.000000f, 56.000000f);
	                this.generalExplosives.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalExplosives.Visible = true;
	                this.Label_8.SetPosition(220.000000f, 0.000000f);
	                this.Label_8.SetSize(214.000000f, 36.000000f);
	                this.Label_8.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_8.Visible = true;
	                this.generalArtifacts.SetPosition(620.000000f, 40.000000f);
	                this.generalArtifacts.SetSize(56.000000f, 56.000000f);
	                this.generalArtifacts.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalArtifacts.Visible = true;
	                this.Label_9.SetPosition(220.000000f, 0.000000f);
	                this.Label_9.SetSize(214.000000f, 36.000000f);
	                this.Label_9.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_9.Visible = true;
	                // Label_10 is written right after Label_9 and before generalEnemies. Statement
	                // order here has no effect, because no assignment reads another.
	                this.Label_10.SetPosition(220.000000f, 0.000000f);
	                this.Label_10.SetSize(214.000000f, 36.000000f);
	                this.Label_10.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_10.Visible = true;
	                this.generalEnemies.SetPosition(620.000000f, 40.000000f);
	                this.generalEnemies.SetSize(56.000000f, 56.000000f);
	                this.generalEnemies.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalEnemies.Visible = true;
	                // generalPlayer uses the shared square rectangle here. In the default branch
	                // it heads the second square column at 399,0.
	                this.generalPlayer.SetPosition(620.000000f, 40.000000f);
	                this.generalPlayer.SetSize(56.000000f, 56.000000f);
	                this.generalPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayer.Visible = true;
	                // generalColumn2 uses the shared label rectangle like generalColumn1.
	                this.generalColumn2.SetPosition(220.000000f, 0.000000f);
	                this.generalColumn2.SetSize(214.000000f, 36.000000f);
	                this.generalColumn2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalColumn2.Visible = true;
	                this.Label_12.SetPosition(220.000000f, 0.000000f);
	                this.Label_12.SetSize(214.000000f, 36.000000f);
	                this.Label_12.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_12.Visible = true;
	                this.generalColonies.SetPosition(620.000000f, 40.000000f);
	                this.generalColonies.SetSize(56.000000f, 56.000000f);
	                this.generalColonies.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalColonies.Visible = true;
	                // generalClipRegions, generalCollisionRegions and generalTouchRegions all use
	                // 620,40 as well, so in portrait they differ only in the order they are
	                // written.
	                this.generalClipRegions.SetPosition(620.000000f, 40.000000f);
	                this.generalClipRegions.SetSize(56.000000f, 56.000000f);
	                this.generalClipRegions.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalClipRegions.Visible = true;
	                this.Label_13.SetPosition(220.000000f, 0.000000f);
	                this.Label_13.SetSize(214.000000f, 36.000000f);
	                this.Label_13.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_13.Visible = true;
	                this.Label_14.SetPosition(220.000000f, 0.000000f);
	                this.Label_14.SetSize(214.000000f, 36.000000f);
	                this.Label_14.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_14.Visible = true;
	                this.generalCollisionRegions.SetPosition(620.000000f, 40.000000f);
	                this.generalCollisionRegions.SetSize(56.000000f, 56.000000f);
	                this.generalCollisionRegions.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalCollisionRegions.Visible = true;
	                this.generalTouchRegions.SetPosition(620.000000f, 40.000000f);
	                this.generalTouchRegions.SetSize(56.000000f, 56.000000f);
	                this.generalTouchRegions.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalTouchRegions.Visible = true;
	                this.Label_15.SetPosition(220.000000f, 0.000000f);
	                this.Label_15.SetSize(214.000000f, 36.000000f);
	                this.Label_15.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_15.Visible = true;
	                this.Label_16.SetPosition(220.000000f, 0.000000f);
	                this.Label_16.SetSize(214.000000f, 36.000000f);
	                this.Label_16.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_16.Visible = true;
	                // generalDrawMetrics and generalMarkersOnly keep the 620,40 square. In the
	                // default branch they take rows 300 and 360 of the second square column.
	                this.generalDrawMetrics.SetPosition(620.000000f, 40.000000f);
	                this.generalDrawMetrics.SetSize(56.000000f, 56.000000f);
	                this.generalDrawMetrics.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalDrawMetrics.Visible = true;
	                this.generalMarkersOnly.SetPosition(620.000000f, 40.000000f);
	                this.generalMarkersOnly.SetSize(56.000000f, 56.000000f);
	                this.generalMarkersOnly.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalMarkersOnly.Visible = true;
	                this.Label_17.SetPosition(220.000000f, 0.000000f);
	                this.Label_17.SetSize(214.000000f, 36.000000f);
	                this.Label_17.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_17.Visible = true;
	                this.Label_18.SetPosition(220.000000f, 0.000000f);
	                this.Label_18.SetSize(214.000000f, 36.000000f);
	                this.Label_18.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_18.Visible = true;
	                this.generalVortices.SetPosition(620.000000f, 40.000000f);
	                this.generalVortices.SetSize(56.000000f, 56.000000f);
	                this.generalVortices.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalVortices.Visible = true;
	                // CheckBox_17 to CheckBox_20 and CheckBox_28 follow the same 620,40 rule as
	                // the named squares around them. Their numbers give no row order; the default
	                // branch sets that through coordinates alone.
	                this.CheckBox_17.SetPosition(620.000000f, 40.000000f);
	                this.CheckBox_17.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_17.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_17.Visible = true;
	                // generalColumn3 shares the label rectangle. In the default branch it is the
	                // row-0 label of the third square column.
	                this.generalColumn3.SetPosition(220.000000f, 0.000000f);
	                this.generalColumn3.SetSize(214.000000f, 36.000000f);
	                this.generalColumn3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalColumn3.Visible = true;
	                this.Label_20.SetPosition(220.000000f, 0.000000f);
	                this.Label_20.SetSize(214.000000f, 36.000000f);
	                this.Label_20.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_20.Visible = true;
	                this.CheckBox_18.SetPosition(620.000000f, 40.000000f);
	                this.CheckBox_18.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_18.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_18.Visible = true;
	                this.CheckBox_19.SetPosition(620.000000f, 40.000000f);
	                this.CheckBox_19.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_19.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_19.Visible = true;
	                this.Label_21.SetPosition(220.000000f, 0.000000f);
	                this.Label_21.SetSize(214.000000f, 36.000000f);
	                this.Label_21.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_21.Visible = true;
	                this.Label_22.SetPosition(220.000000f, 0.000000f);
	                this.Label_22.SetSize(214.000000f, 36.000000f);
	                this.Label_22.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_22.Visible = true;
	                this.CheckBox_20.SetPosition(620.000000f, 40.000000f);
	                this.CheckBox_20.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_20.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_20.Visible = true;
	                // generalUnlockAllLevels is another 620,40 square. In the default branch it
	                // goes to the fourth column at row 120.
	                this.generalUnlockAllLevels.SetPosition(620.000000f, 40.000000f);
	                this.generalUnlockAllLevels.SetSize(56.000000f, 56.000000f);
	                this.generalUnlockAllLevels.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalUnlockAllLevels.Visible = true;
	                this.Label_29.SetPosition(220.000000f, 0.000000f);
	                this.Label_29.SetSize(214.000000f, 36.000000f);
	                this.Label_29.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_29.Visible = true;
	                this.Label_30.SetPosition(220.000000f, 0.000000f);
	                this.Label_30.SetSize(214.000000f, 36.000000f);
	                this.Label_30.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_30.Visible = true;
	                this.CheckBox_28.SetPosition(620.000000f, 40.000000f);
	                this.CheckBox_28.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_28.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_28.Visible = true;
	                // generalPlayerLevel rejoins the shared 28,20 rectangle. It is written after
	                // all the squares even though in the default branch it belongs to the left
	                // column.
	                this.generalPlayerLevel.SetPosition(28.000000f, 20.000000f);
	                this.generalPlayerLevel.SetSize(360.000000f, 56.000000f);
	                this.generalPlayerLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayerLevel.Visible = true;
	                // generalDebugPlayer is treated like the other squares here. In the default
	                // branch it is the only square placed in the left column, at 0,360.
	                this.generalDebugPlayer.SetPosition(620.000000f, 40.000000f);
	                this.generalDebugPlayer.SetSize(56.000000f, 56.000000f);
	                this.generalDebugPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalDebugPlayer.Visible = true;
	                this.Label_3.SetPosition(220.000000f, 0.000000f);
	                this.Label_3.SetSize(214.000000f, 36.000000f);
	                this.Label_3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_3.Visible = true;
	                // generalKillPlayer shares 520,0 with generalRespawnPlayer. The default branch
	                // puts the two on neighbouring rows, 120 and 180.
	                this.generalKillPlayer.SetPosition(520.000000f, 0.000000f);
	                this.generalKillPlayer.SetSize(214.000000f, 56.000000f);
	                this.generalKillPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalKillPlayer.Visible = true;
	                // Label_11, Label_19, Label_23 and Label_24 share 520,264 at 214 by 36. The
	                // four generalPad and generalEdgeControl widgets share 611,244 at 360 by 56.
	                // All use no anchors, so each label's top is 20 below, and its left 91 left
	                // of, the widgets' shared rectangle.
	                this.Label_11.SetPosition(520.000000f, 264.000000f);
	                this.Label_11.SetSize(214.000000f, 36.000000f);
	                this.Label_11.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_11.Visible = true;
	                // generalPadSensitivity and generalPadDeadZone take the same 611,244 rectangle
	                // and, unlike the default branch, pin no edges.
	                this.generalPadSensitivity.SetPosition(611.000000f, 244.000000f);
	                this.generalPadSensitivity.SetSize(360.000000f, 56.000000f);
	                this.generalPadSensitivity.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalPadSensitivity.Visible = true;
	                this.Label_19.SetPosition(520.000000f, 264.000000f);
	                this.Label_19.SetSize(214.000000f, 36.000000f);
	                this.Label_19.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_19.Visible = true;
	                this.generalPadDeadZone.SetPosition(611.000000f, 244.000000f);
	                this.generalPadDeadZone.SetSize(360.000000f, 56.000000f);
	                this.generalPadDeadZone.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalPadDeadZone.Visible = true;
	                this.Label_23.SetPosition(520.000000f, 264.000000f);
	                this.Label_23.SetSize(214.000000f, 36.000000f);
	                this.Label_23.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_23.Visible = true;
	                this.Label_24.SetPosition(520.000000f, 264.000000f);
	                this.Label_24.SetSize(214.000000f, 36.000000f);
	                this.Label_24.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.Label_24.Visible = true;
	                // generalEdgeControlWidth and generalEdgeControlHeight complete the group on
	                // 611,244. In the default branch the four widgets stack at 246, 302, 358 and
	                // 416.
	                this.generalEdgeControlWidth.SetPosition(611.000000f, 244.000000f);
	                this.generalEdgeControlWidth.SetSize(360.000000f, 56.000000f);
	                this.generalEdgeControlWidth.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalEdgeControlWidth.Visible = true;
	                this.generalEdgeControlHeight.SetPosition(611.000000f, 244.000000f);
	                this.generalEdgeControlHeight.SetSize(360.000000f, 56.000000f);
	                this.generalEdgeControlHeight.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.generalEdgeControlHeight.Visible = true;
	                // panelArtifacts sits on the shared 464,245 panel rectangle and stays visible
	                // in portrait.
	                this.panelArtifacts.SetPosition(464.000000f, 245.000000f);
	                this.panelArtifacts.SetSize(100.000000f, 100.000000f);
	                this.panelArtifacts.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.panelArtifacts.Visible = true;
	                // artifactsList, artifactsCollected and artifactsEquipped use the 28,20
	                // rectangle. In the default branch they form a 320-wide column on rows 0, 80
	                // and 160.
	                this.artifactsList.SetPosition(28.000000f, 20.000000f);
	                this.artifactsList.SetSize(360.000000f, 56.000000f);
	                this.artifactsList.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsList.Visible = true;
	                // artifactsGive and artifactsRemove take 464,45. The other 214 by 56 artifacts
	                // widgets use 520,0, so portrait splits this group between two rectangles.
	                this.artifactsGive.SetPosition(464.000000f, 45.000000f);
	                this.artifactsGive.SetSize(214.000000f, 56.000000f);
	                this.artifactsGive.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.artifactsGive.Visible = true;
	                this.artifactsEquip.SetPosition(520.000000f, 0.000000f);
	                this.artifactsEquip.SetSize(214.000000f, 56.000000f);
	                this.artifactsEquip.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.artifactsEquip.Visible = true;
	                this.artifactsUnequip.SetPosition(520.000000f, 0.000000f);
	                this.artifactsUnequip.SetSize(214.000000f, 56.000000f);
	                this.artifactsUnequip.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.artifactsUnequip.Visible = true;
	                this.artifactsCollected.SetPosition(28.000000f, 20.000000f);
	                this.artifactsCollected.SetSize(360.000000f, 56.000000f);
	                this.artifactsCollected.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsCollected.Visible = true;
	                this.artifactsEquipped.SetPosition(28.000000f, 20.000000f);
	                this.artifactsEquipped.SetSize(360.000000f, 56.000000f);
	                this.artifactsEquipped.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsEquipped.Visible = true;
	                // artifactsUse and artifactsReset stay on 520,0 with artifactsEquip and
	                // artifactsUnequip.
	                this.artifactsUse.SetPosition(520.000000f, 0.000000f);
	                this.artifactsUse.SetSize(214.000000f, 56.000000f);
	                this.artifactsUse.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.artifactsUse.Visible = true;
	                this.artifactsReset.SetPosition(520.000000f, 0.000000f);
	                this.artifactsReset.SetSize(214.000000f, 56.000000f);
	                this.artifactsReset.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.artifactsReset.Visible = true;
	                this.artifactsRemove.SetPosition(464.000000f, 45.000000f);
	                this.artifactsRemove.SetSize(214.000000f, 56.000000f);
	                this.artifactsRemove.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.artifactsRemove.Visible = true;
	                // panelConfig shares the 464,245 panel rectangle and is visible.
	                this.panelConfig.SetPosition(464.000000f, 245.000000f);
	                this.panelConfig.SetSize(100.000000f, 100.000000f);
	                this.panelConfig.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.panelConfig.Visible = true;
	                // All five configSetting widgets receive the same 28,20 rectangle here. In the
	                // default branch they take five rows, 60 apart.
	                this.configSetting1.SetPosition(28.000000f, 20.000000f);
	                this.configSetting1.SetSize(360.000000f, 56.000000f);
	                this.configSetting1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting1.Visible = true;
	                this.configSetting2.SetPosition(28.000000f, 20.000000f);
	                this.configSetting2.SetSize(360.000000f, 56.000000f);
	                this.configSetting2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting2.Visible = true;
	                this.configSetting3.SetPosition(28.000000f, 20.000000f);
	                this.configSetting3.SetSize(360.000000f, 56.000000f);
	                this.configSetting3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting3.Visible = true;
	                this.configSetting4.SetPosition(28.000000f, 20.000000f);
	                this.configSetting4.SetSize(360.000000f, 56.000000f);
	                this.configSetting4.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting4.Visible = true;
	                this.configSetting5.SetPosition(28.000000f, 20.000000f);
	                this.configSetting5.SetSize(360.000000f, 56.000000f);
	                this.configSetting5.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting5.Visible = true;
	                // configSettingValue takes 146,473 at 360 by 56 with all four anchors.
	                // shaderValue, textureValue and devPrompt receive exactly the same rectangle
	                // in portrait.
	                this.configSettingValue.SetPosition(146.000000f, 473.000000f);
	                this.configSettingValue.SetSize(360.000000f, 56.000000f);
	                this.configSettingValue.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSettingValue.Visible = true;
	                // configRebuildFlora, configRebuildLevel and configRestartLevel use the common
	                // 520,0 rectangle.
	                this.configRebuildFlora.SetPosition(520.000000f, 0.000000f);
	                this.configRebuildFlora.SetSize(214.000000f, 56.000000f);
	                this.configRebuildFlora.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configRebuildFlora.Visible = true;
	                this.configRebuildLevel.SetPosition(520.000000f, 0.000000f);
	                this.configRebuildLevel.SetSize(214.000000f, 56.000000f);
	                this.configRebuildLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configRebuildLevel.Visible = true;
	                this.configRestartLevel.SetPosition(520.000000f, 0.000000f);
	                this.configRestartLevel.SetSize(214.000000f, 56.000000f);
	                this.configRestartLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configRestartLevel.Visible = true;
	                // configLog1 to configLog5, shaderLog, textureLog, devPromptNext and
	                // devPromptPrev share 440,191 at 214 by 56 with no anchors. In the default
	                // branch every one of them shrinks to a 32 by 32 square.
	                this.configLog1.SetPosition(440.000000f, 191.000000f);
	                this.configLog1.SetSize(214.000000f, 56.000000f);
	                this.configLog1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configLog1.Visible = true;
	                this.configLog2.SetPosition(440.000000f, 191.000000f);
	                this.configLog2.SetSize(214.000000f, 56.000000f);
	                this.configLog2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configLog2.Visible = true;
	                this.configLog3.SetPosition(440.000000f, 191.000000f);
	                this.configLog3.SetSize(214.000000f, 56.000000f);
	                this.configLog3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configLog3.Visible = true;
	                this.configLog4.SetPosition(440.000000f, 191.000000f);
	                this.configLog4.SetSize(214.000000f, 56.000000f);
	                this.configLog4.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configLog4.Visible = true;
	                this.configLog5.SetPosition(440.000000f, 191.000000f);
	                this.configLog5.SetSize(214.000000f, 56.000000f);
	                this.configLog5.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configLog5.Visible = true;
	                // configClearEnemies and configRebuildSprites share 1912,755. configClearFlora
	                // uses 1912,765, 10 lower. These are the largest coordinates written in the
	                // portrait branch.
	                this.configClearEnemies.SetPosition(1912.000000f, 755.000000f);
	                this.configClearEnemies.SetSize(214.000000f, 56.000000f);
	                this.configClearEnemies.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configClearEnemies.Visible = true;
	                this.configClearFlora.SetPosition(1912.000000f, 765.000000f);
	                this.configClearFlora.SetSize(214.000000f, 56.000000f);
	                this.configClearFlora.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configClearFlora.Visible = true;
	                // configSelectLevel takes 1476,730 at 360 by 56 with all four anchors. No
	                // other widget in this branch is placed there.
	                this.configSelectLevel.SetPosition(1476.000000f, 730.000000f);
	                this.configSelectLevel.SetSize(360.000000f, 56.000000f);
	                this.configSelectLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSelectLevel.Visible = true;
	                // configInput and configInputCommand rejoin the shared 28,20 rectangle. In the
	                // default branch they split row 400 between them.
	                this.configInput.SetPosition(28.000000f, 20.000000f);
	                this.configInput.SetSize(360.000000f, 56.000000f);
	                this.configInput.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configInput.Visible = true;
	                this.configInputCommand.SetPosition(28.000000f, 20.000000f);
	                this.configInputCommand.SetSize(360.000000f, 56.000000f);
	                this.configInputCommand.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configInputCommand.Visible = true;
	                this.configRebuildSprites.SetPosition(1912.000000f, 755.000000f);
	                this.configRebuildSprites.SetSize(214.000000f, 56.000000f);
	                this.configRebuildSprites.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configRebuildSprites.Visible = true;
	                // configRebuildPlayer, configSaveGame and configLoadGame complete the config
	                // widgets that sit on 520,0.
	                this.configRebuildPlayer.SetPosition(520.000000f, 0.000000f);
	                this.configRebuildPlayer.SetSize(214.000000f, 56.000000f);
	                this.configRebuildPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configRebuildPlayer.Visible = true;
	                this.configSaveGame.SetPosition(520.000000f, 0.000000f);
	                this.configSaveGame.SetSize(214.000000f, 56.000000f);
	                this.configSaveGame.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configSaveGame.Visible = true;
	                this.configLoadGame.SetPosition(520.000000f, 0.000000f);
	                this.configLoadGame.SetSize(214.000000f, 56.000000f);
	                this.configLoadGame.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.configLoadGame.Visible = true;
	                // panelConsole sits on the shared panel rectangle like the others. No
	                // console-prefixed widget is placed by this method, and in the default branch
	                // its height differs from the rest.
	                this.panelConsole.SetPosition(464.000000f, 245.000000f);
	                this.panelConsole.SetSize(100.000000f, 100.000000f);
	                this.panelConsole.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.panelConsole.Visible = true;
	                // panelShader shares the 464,245 panel rectangle and stays visible.
	                this.panelShader.SetPosition(464.000000f, 245.000000f);
	                this.panelShader.SetSize(100.000000f, 100.000000f);
	                this.panelShader.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.panelShader.Visible = true;
	                // shaderEffect, shaderMode and shaderSetting use the 28,20 rectangle. In the
	                // default branch shaderSetting instead moves to x = 440 and anchors to the
	                // right.
	                this.shaderEffect.SetPosition(28.000000f, 20.000000f);
	                this.shaderEffect.SetSize(360.000000f, 56.000000f);
	                this.shaderEffect.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderEffect.Visible = true;
	                this.shaderMode.SetPosition(28.000000f, 20.000000f);
	                this.shaderMode.SetSize(360.000000f, 56.000000f);
	                this.shaderMode.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderMode.Visible = true;
	                this.shaderSetting.SetPosition(28.000000f, 20.000000f);
	                this.shaderSetting.SetSize(360.000000f, 56.000000f);
	                this.shaderSetting.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderSetting.Visible = true;
	                this.shaderValue.SetPosition(146.000000f, 473.000000f);
	                this.shaderValue.SetSize(360.000000f, 56.000000f);
	                this.shaderValue.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderValue.Visible = true;
	                this.shaderLog.SetPosition(440.000000f, 191.000000f);
	                this.shaderLog.SetSize(214.000000f, 56.000000f);
	                this.shaderLog.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.shaderLog.Visible = true;
	                // shaderDisplayDistanceField, textureDisplay and textureHighlightAlpha share
	                // 331,60 at 56 by 56, anchored Height | Width like the general squares.
	                this.shaderDisplayDistanceField.SetPosition(331.000000f, 60.000000f);
	                this.shaderDisplayDistanceField.SetSize(56.000000f, 56.000000f);
	                this.shaderDisplayDistanceField.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderDisplayDistanceField.Visible = true;
	                // panelTexture uses the same 464,245 rectangle. In the default branch it is
	                // the only panel not placed at the origin.
	                this.panelTexture.SetPosition(464.000000f, 245.000000f);
	                this.panelTexture.SetSize(100.000000f, 100.000000f);
	                this.panelTexture.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.panelTexture.Visible = true;
	                this.textureTexture.SetPosition(28.000000f, 20.000000f);
	                this.textureTexture.SetSize(360.000000f, 56.000000f);
	                this.textureTexture.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureTexture.Visible = true;
	                this.textureSetting.SetPosition(28.000000f, 20.000000f);
	                this.textureSetting.SetSize(360.000000f, 56.000000f);
	                this.textureSetting.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureSetting.Visible = true;
	                this.textureValue.SetPosition(146.000000f, 473.000000f);
	                this.textureValue.SetSize(360.000000f, 56.000000f);
	                this.textureValue.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureValue.Visible = true;
	                this.textureLog.SetPosition(440.000000f, 191.000000f);
	                this.textureLog.SetSize(214.000000f, 56.000000f);
	                this.textureLog.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.textureLog.Visible = true;
	                this.textureDisplay.SetPosition(331.000000f, 60.000000f);
	                this.textureDisplay.SetSize(56.000000f, 56.000000f);
	                this.textureDisplay.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureDisplay.Visible = true;
	                // textureRebuildTextures is the only texture widget with a rectangle of its
	                // own in portrait: 10,200 at 214 by 56, no anchors.
	                this.textureRebuildTextures.SetPosition(10.000000f, 200.000000f);
	                this.textureRebuildTextures.SetSize(214.000000f, 56.000000f);
	                this.textureRebuildTextures.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.textureRebuildTextures.Visible = true;
	                this.textureHighlightAlpha.SetPosition(331.000000f, 60.000000f);
	                this.textureHighlightAlpha.SetSize(56.000000f, 56.000000f);
	                this.textureHighlightAlpha.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureHighlightAlpha.Visible = true;
	                // panelDev takes 100 by 100 at 700,280 with no anchors. In the default branch
	                // it becomes a 64-tall bottom strip pinned left and bottom.
	                this.panelDev.SetPosition(700.000000f, 280.000000f);
	                this.panelDev.SetSize(100.000000f, 100.000000f);
	                this.panelDev.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelDev.Visible = true;
	                // devPrompt shares 146,473 with the three value widgets above.
	                this.devPrompt.SetPosition(146.000000f, 473.000000f);
	                this.devPrompt.SetSize(360.000000f, 56.000000f);
	                this.devPrompt.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.devPrompt.Visible = true;
	                this.devPromptNext.SetPosition(440.000000f, 191.000000f);
	                this.devPromptNext.SetSize(214.000000f, 56.000000f);
	                this.devPromptNext.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.devPromptNext.Visible = true;
	                this.devPromptPrev.SetPosition(440.000000f, 191.000000f);
	                this.devPromptPrev.SetSize(214.000000f, 56.000000f);
	                this.devPromptPrev.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.devPromptPrev.Visible = true;
	                // devMenu is placed at 600,480 with 360 by 56 and anchors Height alone. No
	                // other widget in this method uses that single flag.
	                this.devMenu.SetPosition(600.000000f, 480.000000f);
	                this.devMenu.SetSize(360.000000f, 56.000000f);
	                this.devMenu.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Height;
	                this.devMenu.Visible = true;
	                // devPromptExecute takes 904,36 at 214 by 56. In the default branch it becomes
	                // a 32 by 32 square beside devPrompt.
	                this.devPromptExecute.SetPosition(904.000000f, 36.000000f);
	                this.devPromptExecute.SetSize(214.000000f, 56.000000f);
	                this.devPromptExecute.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.devPromptExecute.Visible = true;
	            }
	            // Closes the Portrait case. C# allows no fall-through from a non-empty case into
	            // default, so this break is required.
	            break;
	            
	            // Default branch, used for every non-Portrait value. Panels cover the 960 by 544
	            // design area and start hidden. Widgets sit on a grid whose rows step by 60, or by
	            // 80 in the artifacts group.
	            default:
	            {
	                // Width and height swap back to 960 by 544. Every coordinate in this branch is
	                // read against this design size.
	                this.DesignWidth = 960.000000f;
	                this.DesignHeight = 544.000000f;
	                // panelHud covers the full 960 by 544 area from the origin and is hidden. No
	                // hud-prefixed widget is positioned by this method.
	                this.panelHud.SetPosition(0.000000f, 0.000000f);
	                this.panelHud.SetSize(960.000000f, 544.000000f);
	                this.panelHud.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                // Every panel's Visible is false in this branch, while the widgets written
	                // after it are set true. After a default-branch layout, no panel shows until
	                // other code sets its flag, and calling this method again turns such a panel
	                // back off.
	                this.panelHud.Visible = false;
	                // panelGeneral also fills the whole design area with no anchors and starts
	                // hidden.
	                this.panelGeneral.SetPosition(0.000000f, 0.000000f);
	                this.panelGeneral.SetSize(960.000000f, 544.000000f);
	                this.panelGeneral.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelGeneral.Visible = false;
	                // Left column of the general group: x = 0, width 200, rows at y = 0, 60, 120,
	                // 180, 240, 300 and 360. Each row is 56 tall, so neighbours leave a 4-unit gap
	                // (0 + 56 = 56, next row at 60). generalSpeed takes row 0.
	                this.generalSpeed.SetPosition(0.000000f, 0.000000f);
	                this.generalSpeed.SetSize(200.000000f, 56.000000f);
	                this.generalSpeed.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalSpeed.Visible = true;
	                // generalUpdateMode takes row 60, directly under generalSpeed.
	                this.generalUpdateMode.SetPosition(0.000000f, 60.000000f);
	                this.generalUpdateMode.SetSize(200.000000f, 56.000000f);
	                this.generalUpdateMode.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalUpdateMode.Visible = true;
	                // generalRespawnPlayer takes row 120 and keeps all four anchors, unlike its
	                // portrait placement, which had none.
	                this.generalRespawnPlayer.SetPosition(0.000000f, 120.000000f);
	                this.generalRespawnPlayer.SetSize(200.000000f, 56.000000f);
	                this.generalRespawnPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalRespawnPlayer.Visible = true;
	                // generalPlayerPath takes row 240. Row 180 between is filled by
	                // generalKillPlayer, written further down.
	                this.generalPlayerPath.SetPosition(0.000000f, 240.000000f);
	                this.generalPlayerPath.SetSize(200.000000f, 56.000000f);
	                this.generalPlayerPath.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayerPath.Visible = true;
	                // Label_1 sits at 840,10, 10 units below the top of the square at 780,0, and
	                // is 42 tall. Every label beside a 56-tall square uses this +10 drop. Its 139
	                // width is wider than the 119 used in the inner columns.
	                this.Label_1.SetPosition(840.000000f, 10.000000f);
	                this.Label_1.SetSize(139.000000f, 42.000000f);
	                this.Label_1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_1.Visible = true;
	                // Fourth square column at x = 780. It holds generalPlayerInvulnerable at row
	                // 0, generalPeacetime at 60, generalUnlockAllLevels at 120 and CheckBox_28 at
	                // 180. The labels sit at x = 840 or 841 (780 + 56 + 4 or 5).
	                this.generalPlayerInvulnerable.SetPosition(780.000000f, 0.000000f);
	                this.generalPlayerInvulnerable.SetSize(56.000000f, 56.000000f);
	                this.generalPlayerInvulnerable.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayerInvulnerable.Visible = true;
	                // Label_2 at 840,70 labels row 60 of the fourth column, following the +10 rule
	                // (60 + 10 = 70).
	                this.Label_2.SetPosition(840.000000f, 70.000000f);
	                this.Label_2.SetSize(139.000000f, 42.000000f);
	                this.Label_2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_2.Visible = true;
	                // generalPeacetime takes row 60 of the fourth column.
	                this.generalPeacetime.SetPosition(780.000000f, 60.000000f);
	                this.generalPeacetime.SetSize(56.000000f, 56.000000f);
	                this.generalPeacetime.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPeacetime.Visible = true;
	                // First square column at x = 211, leaving 11 units after the 200-wide left
	                // column. It runs eight rows, 60 apart, from generalRenderEnabled at y = 0 to
	                // generalEnemies at y = 420.
	                this.generalRenderEnabled.SetPosition(211.000000f, 0.000000f);
	                this.generalRenderEnabled.SetSize(56.000000f, 56.000000f);
	                this.generalRenderEnabled.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalRenderEnabled.Visible = true;
	                // generalColumn1 takes the row-0 label slot of column one at 272,10. The
	                // square's right edge is 211 + 56 = 267, plus a 5-unit gap gives 272, and 0 +
	                // 10 = 10. Its 119 width ends at 391, 8 units before the next square column at
	                // 399.
	                this.generalColumn1.SetPosition(272.000000f, 10.000000f);
	                this.generalColumn1.SetSize(119.000000f, 42.000000f);
	                this.generalColumn1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalColumn1.Visible = true;
	                // generalFlora takes row 60 of column one; Label_4 below sits at 70 by the +10
	                // rule.
	                this.generalFlora.SetPosition(211.000000f, 60.000000f);
	                this.generalFlora.SetSize(56.000000f, 56.000000f);
	                this.generalFlora.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalFlora.Visible = true;
	                this.Label_4.SetPosition(272.000000f, 70.000000f);
	                this.Label_4.SetSize(119.000000f, 42.000000f);
	                this.Label_4.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_4.Visible = true;
	                // generalEntities at row 120, with Label_5 at 130.
	                this.generalEntities.SetPosition(211.000000f, 120.000000f);
	                this.generalEntities.SetSize(56.000000f, 56.000000f);
	                this.generalEntities.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalEntities.Visible = true;
	                this.Label_5.SetPosition(272.000000f, 130.000000f);
	                this.Label_5.SetSize(119.000000f, 42.000000f);
	                this.Label_5.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_5.Visible = true;
	                // generalVehicles at row 180, with Label_6 at 190.
	                this.generalVehicles.SetPosition(211.000000f, 180.000000f);
	                this.generalVehicles.SetSize(56.000000f, 56.000000f);
	                this.generalVehicles.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalVehicles.Visible = true;
	                this.Label_6.SetPosition(272.000000f, 190.000000f);
	                this.Label_6.SetSize(119.000000f, 42.000000f);
	                this.Label_6.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_6.Visible = true;
	                // generalSteerings at row 240, with Label_7 at 250.
	                this.generalSteerings.SetPosition(211.000000f, 240.000000f);
	                this.generalSteerings.SetSize(56.000000f, 56.000000f);
	                this.generalSteerings.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalSteerings.Visible = true;
	                this.Label_7.SetPosition(272.000000f, 250.000000f);
	                this.Label_7.SetSize(119.000000f, 42.000000f);
	                this.Label_7.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_7.Visible = true;
	                // generalExplosives at row 300, with Label_8 at 310.
	                this.generalExplosives.SetPosition(211.000000f, 300.000000f);
	                this.generalExplosives.SetSize(56.000000f, 56.000000f);
	                this.generalExplosives.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalExplosives.Visible = true;
	                this.Label_8.SetPosition(272.000000f, 310.000000f);
	                this.Label_8.SetSize(119.000000f, 42.000000f);
	                this.Label_8.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_8.Visible = true;
	                // generalArtifacts at row 360, with Label_9 at 370. This is the last row whose
	                // square is written before its label in column one.
	                this.generalArtifacts.SetPosition(211.000000f, 360.000000f);
	                this.generalArtifacts.SetSize(56.000000f, 56.000000f);
	                this.generalArtifacts.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalArtifacts.Visible = true;
	                this.Label_9.SetPosition(272.000000f, 370.000000f);
	                this.Label_9.SetSize(119.000000f, 42.000000f);
	                this.Label_9.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_9.Visible = true;
	                // Label_10 is written before generalEnemies but sits at y = 430, the label
	                // slot of generalEnemies at 420. Source order does not follow visual order,
	                // and since no statement reads another, these assignments can be reordered
	                // freely.
	                this.Label_10.SetPosition(272.000000f, 430.000000f);
	                this.Label_10.SetSize(119.000000f, 42.000000f);
	                this.Label_10.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_10.Visible = true;
	                this.generalEnemies.SetPosition(211.000000f, 420.000000f);
	                this.generalEnemies.SetSize(56.000000f, 56.000000f);
	                this.generalEnemies.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalEnemies.Visible = true;
	                // Second square column at x = 399 (391 + 8). It holds generalPlayer at 0, then
	                // generalColonies, generalClipRegions, generalCollisionRegions,
	                // generalTouchRegions, generalDrawMetrics, generalMarkersOnly and
	                // generalVortices at 60 through 420. Labels sit at x = 460 = 399 + 56 + 5.
	                this.generalPlayer.SetPosition(399.000000f, 0.000000f);
	                this.generalPlayer.SetSize(56.000000f, 56.000000f);
	                this.generalPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayer.Visible = true;
	                // generalColumn2 takes the row-0 label slot of column two. It ends at 460 +
	                // 119 = 579, leaving 12 units before the third square column at 591.
	                this.generalColumn2.SetPosition(460.000000f, 10.000000f);
	                this.generalColumn2.SetSize(119.000000f, 42.000000f);
	                this.generalColumn2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalColumn2.Visible = true;
	                // Label_12 at 460,70 sits beside generalColonies at 399,60.
	                this.Label_12.SetPosition(460.000000f, 70.000000f);
	                this.Label_12.SetSize(119.000000f, 42.000000f);
	                this.Label_12.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_12.Visible = true;
	                this.generalColonies.SetPosition(399.000000f, 60.000000f);
	                this.generalColonies.SetSize(56.000000f, 56.000000f);
	                this.generalColonies.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalColonies.Visible = true;
	                // generalClipRegions takes row 120. Its label Label_13 follows at 130, and
	                // Label_14 at 190 pairs with generalCollisionRegions at 180.
	                this.generalClipRegions.SetPosition(399.000000f, 120.000000f);
	                this.generalClipRegions.SetSize(56.000000f, 56.000000f);
	                this.generalClipRegions.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalClipRegions.Visible = true;
	                this.Label_13.SetPosition(460.000000f, 130.000000f);
	                this.Label_13.SetSize(119.000000f, 42.000000f);
	                this.Label_13.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_13.Visible = true;
	                this.Label_14.SetPosition(460.000000f, 190.000000f);
	                this.Label_14.SetSize(119.000000f, 42.000000f);
	                this.Label_14.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_14.Visible = true;
	                this.generalCollisionRegions.SetPosition(399.000000f, 180.000000f);
	                this.generalCollisionRegions.SetSize(56.000000f, 56.000000f);
	                this.generalCollisionRegions.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalCollisionRegions.Visible = true;
	                // generalTouchRegions at row 240; Label_15 at 250 is its neighbour.
	                this.generalTouchRegions.SetPosition(399.000000f, 240.000000f);
	                this.generalTouchRegions.SetSize(56.000000f, 56.000000f);
	                this.generalTouchRegions.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalTouchRegions.Visible = true;
	                this.Label_15.SetPosition(460.000000f, 250.000000f);
	                this.Label_15.SetSize(119.000000f, 42.000000f);
	                this.Label_15.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_15.Visible = true;
	                this.Label_16.SetPosition(460.000000f, 310.000000f);
	                this.Label_16.SetSize(119.000000f, 42.000000f);
	                this.Label_16.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_16.Visible = true;
	                // generalDrawMetrics at row 300 with Label_16 at 310; generalMarkersOnly at
	                // 360 pairs with Label_17 at 370.
	                this.generalDrawMetrics.SetPosition(399.000000f, 300.000000f);
	                this.generalDrawMetrics.SetSize(56.000000f, 56.000000f);
	                this.generalDrawMetrics.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalDrawMetrics.Visible = true;
	                this.generalMarkersOnly.SetPosition(399.000000f, 360.000000f);
	                this.generalMarkersOnly.SetSize(56.000000f, 56.000000f);
	                this.generalMarkersOnly.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalMarkersOnly.Visible = true;
	                this.Label_17.SetPosition(460.000000f, 370.000000f);
	                this.Label_17.SetSize(119.000000f, 42.000000f);
	                this.Label_17.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_17.Visible = true;
	                this.Label_18.SetPosition(460.000000f, 430.000000f);
	                this.Label_18.SetSize(119.000000f, 42.000000f);
	                this.Label_18.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_18.Visible = true;
	                // generalVortices closes column two at row 420; Label_18 at 430 sits beside
	                // it.
	                this.generalVortices.SetPosition(399.000000f, 420.000000f);
	                this.generalVortices.SetSize(56.000000f, 56.000000f);
	                this.generalVortices.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalVortices.Visible = true;
	                // Third square column at x = 591, with only four rows: CheckBox_17 at 0,
	                // CheckBox_18 at 60, CheckBox_19 at 120, CheckBox_20 at 180. Labels at x = 652
	                // (591 + 56 + 5) are generalColumn3, Label_20, Label_21 and Label_22.
	                this.CheckBox_17.SetPosition(591.000000f, 0.000000f);
	                this.CheckBox_17.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_17.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_17.Visible = true;
	                // generalColumn3 ends at 652 + 119 = 771, 9 units before the fourth square
	                // column at 780.
	                this.generalColumn3.SetPosition(652.000000f, 10.000000f);
	                this.generalColumn3.SetSize(119.000000f, 42.000000f);
	                this.generalColumn3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalColumn3.Visible = true;
	                this.Label_20.SetPosition(652.000000f, 70.000000f);
	                this.Label_20.SetSize(119.000000f, 42.000000f);
	                this.Label_20.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_20.Visible = true;
	                this.CheckBox_18.SetPosition(591.000000f, 60.000000f);
	                this.CheckBox_18.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_18.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_18.Visible = true;
	                this.CheckBox_19.SetPosition(591.000000f, 120.000000f);
	                this.CheckBox_19.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_19.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_19.Visible = true;
	                this.Label_21.SetPosition(652.000000f, 130.000000f);
	                this.Label_21.SetSize(119.000000f, 42.000000f);
	                this.Label_21.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_21.Visible = true;
	                this.Label_22.SetPosition(652.000000f, 190.000000f);
	                this.Label_22.SetSize(119.000000f, 42.000000f);
	                this.Label_22.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_22.Visible = true;
	                this.CheckBox_20.SetPosition(591.000000f, 180.000000f);
	                this.CheckBox_20.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_20.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_20.Visible = true;
	                // generalUnlockAllLevels takes row 120 of the fourth column, below
	                // generalPeacetime.
	                this.generalUnlockAllLevels.SetPosition(780.000000f, 120.000000f);
	                this.generalUnlockAllLevels.SetSize(56.000000f, 56.000000f);
	                this.generalUnlockAllLevels.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalUnlockAllLevels.Visible = true;
	                // Label_29 and Label_30 start at 841, one unit right of Label_1 and Label_2 at
	                // 840. At 119 wide they end at 841 + 119 = 960, the right edge of the design
	                // area.
	                this.Label_29.SetPosition(841.000000f, 130.000000f);
	                this.Label_29.SetSize(119.000000f, 42.000000f);
	                this.Label_29.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_29.Visible = true;
	                this.Label_30.SetPosition(841.000000f, 190.000000f);
	                this.Label_30.SetSize(119.000000f, 42.000000f);
	                this.Label_30.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_30.Visible = true;
	                // CheckBox_28 takes row 180 of the fourth column; Label_30 at 190 is beside
	                // it.
	                this.CheckBox_28.SetPosition(780.000000f, 180.000000f);
	                this.CheckBox_28.SetSize(56.000000f, 56.000000f);
	                this.CheckBox_28.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.CheckBox_28.Visible = true;
	                // generalPlayerLevel takes row 300 of the left column, below generalPlayerPath
	                // at 240.
	                this.generalPlayerLevel.SetPosition(0.000000f, 300.000000f);
	                this.generalPlayerLevel.SetSize(200.000000f, 56.000000f);
	                this.generalPlayerLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPlayerLevel.Visible = true;
	                // generalDebugPlayer is the only square in the left column, at 0,360.
	                this.generalDebugPlayer.SetPosition(0.000000f, 360.000000f);
	                this.generalDebugPlayer.SetSize(56.000000f, 56.000000f);
	                this.generalDebugPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalDebugPlayer.Visible = true;
	                // Label_3 starts at 61 = 0 + 56 + 5 and is 139 wide, ending at 200, level with
	                // the right edge of the buttons above. Its y of 367 is 7 below the square, not
	                // the 10 used elsewhere.
	                this.Label_3.SetPosition(61.000000f, 367.000000f);
	                this.Label_3.SetSize(139.000000f, 42.000000f);
	                this.Label_3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_3.Visible = true;
	                // generalKillPlayer fills the y = 180 slot between generalRespawnPlayer (120)
	                // and generalPlayerPath (240), although it is written near the end of the
	                // general block.
	                this.generalKillPlayer.SetPosition(0.000000f, 180.000000f);
	                this.generalKillPlayer.SetSize(200.000000f, 56.000000f);
	                this.generalKillPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalKillPlayer.Visible = true;
	                // Right-hand group of four label and value pairs. Labels sit at x = 586 with
	                // size 186 by 36; value widgets sit at x = 800 with size 111 by 54, ending at
	                // 911. Each label is 9 or 10 below its widget, for example Label_11 at 256
	                // against generalPadSensitivity at 246.
	                this.Label_11.SetPosition(586.000000f, 256.000000f);
	                this.Label_11.SetSize(186.000000f, 36.000000f);
	                this.Label_11.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_11.Visible = true;
	                // generalPadSensitivity heads the value column at y = 246.
	                this.generalPadSensitivity.SetPosition(800.000000f, 246.000000f);
	                this.generalPadSensitivity.SetSize(111.000000f, 54.000000f);
	                this.generalPadSensitivity.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPadSensitivity.Visible = true;
	                this.Label_19.SetPosition(586.000000f, 311.000000f);
	                this.Label_19.SetSize(186.000000f, 36.000000f);
	                this.Label_19.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_19.Visible = true;
	                // generalPadDeadZone at 302 starts 2 units below generalPadSensitivity's
	                // bottom edge (246 + 54 = 300). Label_19 at 311 is 9 lower.
	                this.generalPadDeadZone.SetPosition(800.000000f, 302.000000f);
	                this.generalPadDeadZone.SetSize(111.000000f, 54.000000f);
	                this.generalPadDeadZone.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalPadDeadZone.Visible = true;
	                // Label_23 is placed at y = 425, beside generalEdgeControlHeight at 416, while
	                // Label_24 at 367 sits beside generalEdgeControlWidth at 358. The label
	                // numbers run opposite to the rows.
	                this.Label_23.SetPosition(586.000000f, 425.000000f);
	                this.Label_23.SetSize(186.000000f, 36.000000f);
	                this.Label_23.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_23.Visible = true;
	                this.Label_24.SetPosition(586.000000f, 367.000000f);
	                this.Label_24.SetSize(186.000000f, 36.000000f);
	                this.Label_24.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.Label_24.Visible = true;
	                // generalEdgeControlWidth at 358 starts 2 units below generalPadDeadZone's
	                // bottom (302 + 54 = 356).
	                this.generalEdgeControlWidth.SetPosition(800.000000f, 358.000000f);
	                this.generalEdgeControlWidth.SetSize(111.000000f, 54.000000f);
	                this.generalEdgeControlWidth.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalEdgeControlWidth.Visible = true;
	                // generalEdgeControlHeight at 416 is the lowest value widget; its bottom is
	                // 416 + 54 = 470.
	                this.generalEdgeControlHeight.SetPosition(800.000000f, 416.000000f);
	                this.generalEdgeControlHeight.SetSize(111.000000f, 54.000000f);
	                this.generalEdgeControlHeight.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.generalEdgeControlHeight.Visible = true;
	                // panelArtifacts covers the full design area and starts hidden.
	                this.panelArtifacts.SetPosition(0.000000f, 0.000000f);
	                this.panelArtifacts.SetSize(960.000000f, 544.000000f);
	                this.panelArtifacts.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelArtifacts.Visible = false;
	                // The artifacts group steps rows by 80 rather than 60. The three 320-wide
	                // widgets artifactsList, artifactsCollected and artifactsEquipped sit at x = 0
	                // on y = 0, 80 and 160.
	                this.artifactsList.SetPosition(0.000000f, 0.000000f);
	                this.artifactsList.SetSize(320.000000f, 56.000000f);
	                this.artifactsList.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsList.Visible = true;
	                // The 160 by 56 artifacts widgets use columns at x = 340 (320 + 20), 520 (340
	                // + 160 + 20) and 700 (520 + 160 + 20). artifactsGive takes the 340 column at
	                // row 0.
	                this.artifactsGive.SetPosition(340.000000f, 0.000000f);
	                this.artifactsGive.SetSize(160.000000f, 56.000000f);
	                this.artifactsGive.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsGive.Visible = true;
	                // artifactsEquip takes row 80 of the 340 column, and artifactsUnequip below it
	                // takes row 160.
	                this.artifactsEquip.SetPosition(340.000000f, 80.000000f);
	                this.artifactsEquip.SetSize(160.000000f, 56.000000f);
	                this.artifactsEquip.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsEquip.Visible = true;
	                this.artifactsUnequip.SetPosition(340.000000f, 160.000000f);
	                this.artifactsUnequip.SetSize(160.000000f, 56.000000f);
	                this.artifactsUnequip.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsUnequip.Visible = true;
	                this.artifactsCollected.SetPosition(0.000000f, 80.000000f);
	                this.artifactsCollected.SetSize(320.000000f, 56.000000f);
	                this.artifactsCollected.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsCollected.Visible = true;
	                this.artifactsEquipped.SetPosition(0.000000f, 160.000000f);
	                this.artifactsEquipped.SetSize(320.000000f, 56.000000f);
	                this.artifactsEquipped.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsEquipped.Visible = true;
	                // artifactsUse takes row 160 of the 520 column, under artifactsRemove at row
	                // 80. Row 0 of that column is left empty.
	                this.artifactsUse.SetPosition(520.000000f, 160.000000f);
	                this.artifactsUse.SetSize(160.000000f, 56.000000f);
	                this.artifactsUse.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsUse.Visible = true;
	                // artifactsReset is the only widget in the 700 column, at row 160, ending at
	                // 860.
	                this.artifactsReset.SetPosition(700.000000f, 160.000000f);
	                this.artifactsReset.SetSize(160.000000f, 56.000000f);
	                this.artifactsReset.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsReset.Visible = true;
	                // artifactsRemove sits at 520,80, level with artifactsEquip.
	                this.artifactsRemove.SetPosition(520.000000f, 80.000000f);
	                this.artifactsRemove.SetSize(160.000000f, 56.000000f);
	                this.artifactsRemove.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.artifactsRemove.Visible = true;
	                // panelConfig fills the design area and starts hidden.
	                this.panelConfig.SetPosition(0.000000f, 0.000000f);
	                this.panelConfig.SetSize(960.000000f, 544.000000f);
	                this.panelConfig.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelConfig.Visible = false;
	                // configSetting1 to configSetting5 are 460 wide at x = 0, on rows 0, 60, 120,
	                // 180 and 240.
	                this.configSetting1.SetPosition(0.000000f, 0.000000f);
	                this.configSetting1.SetSize(460.000000f, 56.000000f);
	                this.configSetting1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting1.Visible = true;
	                this.configSetting2.SetPosition(0.000000f, 60.000000f);
	                this.configSetting2.SetSize(460.000000f, 56.000000f);
	                this.configSetting2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting2.Visible = true;
	                this.configSetting3.SetPosition(0.000000f, 120.000000f);
	                this.configSetting3.SetSize(460.000000f, 56.000000f);
	                this.configSetting3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting3.Visible = true;
	                this.configSetting4.SetPosition(0.000000f, 180.000000f);
	                this.configSetting4.SetSize(460.000000f, 56.000000f);
	                this.configSetting4.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting4.Visible = true;
	                this.configSetting5.SetPosition(0.000000f, 240.000000f);
	                this.configSetting5.SetSize(460.000000f, 56.000000f);
	                this.configSetting5.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSetting5.Visible = true;
	                // configSettingValue skips the slot at 300 and sits at 320, level with
	                // configSelectLevel. That leaves 24 units below configSetting5 (240 + 56 =
	                // 296).
	                this.configSettingValue.SetPosition(0.000000f, 320.000000f);
	                this.configSettingValue.SetSize(460.000000f, 56.000000f);
	                this.configSettingValue.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSettingValue.Visible = true;
	                // Config widgets of size 214 by 56 form two columns. At x = 520: RebuildFlora
	                // 0, ClearFlora 60, RebuildSprites 120, ClearEnemies 180. At x = 746:
	                // RebuildLevel 0, RestartLevel 60, SaveGame 120, LoadGame 180, RebuildPlayer
	                // 240.
	                this.configRebuildFlora.SetPosition(520.000000f, 0.000000f);
	                this.configRebuildFlora.SetSize(214.000000f, 56.000000f);
	                this.configRebuildFlora.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configRebuildFlora.Visible = true;
	                // x = 746 is 520 + 214 + 12. The second column ends at 746 + 214 = 960, flush
	                // with the design width.
	                this.configRebuildLevel.SetPosition(746.000000f, 0.000000f);
	                this.configRebuildLevel.SetSize(214.000000f, 56.000000f);
	                this.configRebuildLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configRebuildLevel.Visible = true;
	                // configRestartLevel takes row 60 of the 746 column.
	                this.configRestartLevel.SetPosition(746.000000f, 60.000000f);
	                this.configRestartLevel.SetSize(214.000000f, 56.000000f);
	                this.configRestartLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configRestartLevel.Visible = true;
	                // configLog1 to configLog5 are 32 by 32 squares at x = 468, 8 right of the
	                // 460-wide settings. Each is 20 below the top of the same-numbered setting row
	                // (0 + 20 up to 240 + 20 = 260). 468 + 32 = 500 leaves 20 before the 520
	                // column.
	                this.configLog1.SetPosition(468.000000f, 20.000000f);
	                this.configLog1.SetSize(32.000000f, 32.000000f);
	                this.configLog1.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configLog1.Visible = true;
	                this.configLog2.SetPosition(468.000000f, 80.000000f);
	                this.configLog2.SetSize(32.000000f, 32.000000f);
	                this.configLog2.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configLog2.Visible = true;
	                this.configLog3.SetPosition(468.000000f, 140.000000f);
	                this.configLog3.SetSize(32.000000f, 32.000000f);
	                this.configLog3.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configLog3.Visible = true;
	                this.configLog4.SetPosition(468.000000f, 200.000000f);
	                this.configLog4.SetSize(32.000000f, 32.000000f);
	                this.configLog4.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configLog4.Visible = true;
	                this.configLog5.SetPosition(468.000000f, 260.000000f);
	                this.configLog5.SetSize(32.000000f, 32.000000f);
	                this.configLog5.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configLog5.Visible = true;
	                // configClearEnemies takes row 180 of the 520 column, though it is written
	                // after the log squares.
	                this.configClearEnemies.SetPosition(520.000000f, 180.000000f);
	                this.configClearEnemies.SetSize(214.000000f, 56.000000f);
	                this.configClearEnemies.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configClearEnemies.Visible = true;
	                // configClearFlora fills row 60 of the 520 column, between configRebuildFlora
	                // and configRebuildSprites.
	                this.configClearFlora.SetPosition(520.000000f, 60.000000f);
	                this.configClearFlora.SetSize(214.000000f, 56.000000f);
	                this.configClearFlora.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configClearFlora.Visible = true;
	                // configSelectLevel is 320 wide at 648,320, on the same row as
	                // configSettingValue.
	                this.configSelectLevel.SetPosition(648.000000f, 320.000000f);
	                this.configSelectLevel.SetSize(320.000000f, 56.000000f);
	                this.configSelectLevel.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSelectLevel.Visible = true;
	                // configInput and configInputCommand share row 400: 160 wide at x = 0, a
	                // 20-unit gap, then 780 wide from 180. 180 + 780 = 960 reaches the right edge.
	                this.configInput.SetPosition(0.000000f, 400.000000f);
	                this.configInput.SetSize(160.000000f, 56.000000f);
	                this.configInput.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configInput.Visible = true;
	                this.configInputCommand.SetPosition(180.000000f, 400.000000f);
	                this.configInputCommand.SetSize(780.000000f, 56.000000f);
	                this.configInputCommand.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configInputCommand.Visible = true;
	                // configRebuildSprites takes row 120 of the 520 column.
	                this.configRebuildSprites.SetPosition(520.000000f, 120.000000f);
	                this.configRebuildSprites.SetSize(214.000000f, 56.000000f);
	                this.configRebuildSprites.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configRebuildSprites.Visible = true;
	                // configRebuildPlayer is the only fifth-row entry of the config columns, at
	                // 746,240.
	                this.configRebuildPlayer.SetPosition(746.000000f, 240.000000f);
	                this.configRebuildPlayer.SetSize(214.000000f, 56.000000f);
	                this.configRebuildPlayer.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configRebuildPlayer.Visible = true;
	                // configSaveGame at row 120 and configLoadGame at 180 sit under
	                // configRestartLevel in the 746 column.
	                this.configSaveGame.SetPosition(746.000000f, 120.000000f);
	                this.configSaveGame.SetSize(214.000000f, 56.000000f);
	                this.configSaveGame.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configSaveGame.Visible = true;
	                this.configLoadGame.SetPosition(746.000000f, 180.000000f);
	                this.configLoadGame.SetSize(214.000000f, 56.000000f);
	                this.configLoadGame.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.configLoadGame.Visible = true;
	                // panelConsole is the only full-width panel made shorter: 960 by 436 instead
	                // of 544, stopping 108 units above the bottom and 44 above panelDev at 480. It
	                // is hidden like the rest.
	                this.panelConsole.SetPosition(0.000000f, 0.000000f);
	                this.panelConsole.SetSize(960.000000f, 436.000000f);
	                this.panelConsole.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelConsole.Visible = false;
	                // panelShader fills the design area and starts hidden.
	                this.panelShader.SetPosition(0.000000f, 0.000000f);
	                this.panelShader.SetSize(960.000000f, 544.000000f);
	                this.panelShader.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelShader.Visible = false;
	                // shaderEffect and shaderMode form a 320-wide left column on rows 0 and 60.
	                this.shaderEffect.SetPosition(0.000000f, 0.000000f);
	                this.shaderEffect.SetSize(320.000000f, 56.000000f);
	                this.shaderEffect.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderEffect.Visible = true;
	                this.shaderMode.SetPosition(0.000000f, 60.000000f);
	                this.shaderMode.SetSize(320.000000f, 56.000000f);
	                this.shaderMode.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderMode.Visible = true;
	                // shaderSetting and shaderValue use Right in place of Left, holding their
	                // distance from the right edge when the parent resizes. shaderSetting spans
	                // 440 to 740 and shaderValue 760 to 954, leaving 6 units to the 960 edge.
	                this.shaderSetting.SetPosition(440.000000f, 0.000000f);
	                this.shaderSetting.SetSize(300.000000f, 56.000000f);
	                this.shaderSetting.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Right | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderSetting.Visible = true;
	                // shaderValue sits on row 0 with shaderSetting, separated from it by a 20-unit
	                // gap.
	                this.shaderValue.SetPosition(760.000000f, 0.000000f);
	                this.shaderValue.SetSize(194.000000f, 56.000000f);
	                this.shaderValue.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Right | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderValue.Visible = true;
	                // shaderLog is a 32 by 32 square at 340,20, 20 right of the 320-wide column.
	                // It has the same 20-unit drop from row 0 that configLog1 has.
	                this.shaderLog.SetPosition(340.000000f, 20.000000f);
	                this.shaderLog.SetSize(32.000000f, 32.000000f);
	                this.shaderLog.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderLog.Visible = true;
	                // shaderDisplayDistanceField is a 56 by 56 square at 340,60, level with
	                // shaderMode.
	                this.shaderDisplayDistanceField.SetPosition(340.000000f, 60.000000f);
	                this.shaderDisplayDistanceField.SetSize(56.000000f, 56.000000f);
	                this.shaderDisplayDistanceField.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.shaderDisplayDistanceField.Visible = true;
	                // panelTexture is the only panel not at the origin: it sits at 10,10 while
	                // keeping the 960 by 544 size.
	                this.panelTexture.SetPosition(10.000000f, 10.000000f);
	                this.panelTexture.SetSize(960.000000f, 544.000000f);
	                this.panelTexture.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.None;
	                this.panelTexture.Visible = false;
	                // textureTexture is 214 by 56 at 0,0 and heads the texture column.
	                this.textureTexture.SetPosition(0.000000f, 0.000000f);
	                this.textureTexture.SetSize(214.000000f, 56.000000f);
	                this.textureTexture.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureTexture.Visible = true;
	                // textureSetting starts at 56, directly under textureTexture (0 + 56) with no
	                // gap. At 64 tall it ends at 120; textureValue follows at 123.
	                this.textureSetting.SetPosition(0.000000f, 56.000000f);
	                this.textureSetting.SetSize(214.000000f, 64.000000f);
	                this.textureSetting.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureSetting.Visible = true;
	                // textureValue is 194 wide, 20 narrower than the widgets above it.
	                this.textureValue.SetPosition(0.000000f, 123.000000f);
	                this.textureValue.SetSize(194.000000f, 56.000000f);
	                this.textureValue.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureValue.Visible = true;
	                // textureLog is a 32 by 32 square at 238,12, 24 right of the 214-wide column.
	                this.textureLog.SetPosition(238.000000f, 12.000000f);
	                this.textureLog.SetSize(32.000000f, 32.000000f);
	                this.textureLog.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureLog.Visible = true;
	                // textureDisplay sits at 230,123, level with textureValue, 36 units after
	                // textureValue's right edge (194 + 36).
	                this.textureDisplay.SetPosition(230.000000f, 123.000000f);
	                this.textureDisplay.SetSize(56.000000f, 56.000000f);
	                this.textureDisplay.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureDisplay.Visible = true;
	                // textureRebuildTextures at 0,190 starts 11 below textureValue's bottom edge
	                // (123 + 56 = 179).
	                this.textureRebuildTextures.SetPosition(0.000000f, 190.000000f);
	                this.textureRebuildTextures.SetSize(214.000000f, 56.000000f);
	                this.textureRebuildTextures.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureRebuildTextures.Visible = true;
	                // textureHighlightAlpha at 230,190 lines up under textureDisplay and beside
	                // textureRebuildTextures.
	                this.textureHighlightAlpha.SetPosition(230.000000f, 190.000000f);
	                this.textureHighlightAlpha.SetSize(56.000000f, 56.000000f);
	                this.textureHighlightAlpha.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Top | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.textureHighlightAlpha.Visible = true;
	                // panelDev is a 960 by 64 strip at y = 480, so 480 + 64 = 544 puts its bottom
	                // on the bottom of the design area. It is hidden like the other panels.
	                this.panelDev.SetPosition(0.000000f, 480.000000f);
	                this.panelDev.SetSize(960.000000f, 64.000000f);
	                // Left | Bottom pins the left and bottom margins but holds neither width nor
	                // height. In this branch it is the only panel whose anchors are not None.
	                this.panelDev.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Bottom;
	                this.panelDev.Visible = false;
	                // devPrompt is 640 by 56 at 0,8, so 8 + 56 = 64, the height of panelDev. It
	                // and the three 32 by 32 dev squares use Bottom in place of Top in their
	                // anchors.
	                this.devPrompt.SetPosition(0.000000f, 8.000000f);
	                this.devPrompt.SetSize(640.000000f, 56.000000f);
	                this.devPrompt.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Bottom | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.devPrompt.Visible = true;
	                // devPromptExecute at 654, devPromptPrev at 700 and devPromptNext at 740 are
	                // 32 by 32 at y = 16, whose centre 16 + 16 = 32 is half of 64. Gaps are 14
	                // after devPrompt (640 + 14), then 14, then 8.
	                this.devPromptNext.SetPosition(740.000000f, 16.000000f);
	                this.devPromptNext.SetSize(32.000000f, 32.000000f);
	                this.devPromptNext.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Bottom | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.devPromptNext.Visible = true;
	                // devPromptPrev sits between devPromptExecute and devPromptNext, 8 units left
	                // of devPromptNext (700 + 32 = 732, next at 740).
	                this.devPromptPrev.SetPosition(700.000000f, 16.000000f);
	                this.devPromptPrev.SetSize(32.000000f, 32.000000f);
	                this.devPromptPrev.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Bottom | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.devPromptPrev.Visible = true;
	                // devMenu spans 800 to 960 at y = 8, reaching the right end of the 960 width.
	                this.devMenu.SetPosition(800.000000f, 8.000000f);
	                this.devMenu.SetSize(160.000000f, 56.000000f);
	                // Right in place of Left makes devMenu hold its right margin, while devPrompt
	                // and the squares hold their left.
	                this.devMenu.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Bottom | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Right | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.devMenu.Visible = true;
	                // devPromptExecute is the leftmost of the three squares, 14 units after
	                // devPrompt's right edge at 640.
	                this.devPromptExecute.SetPosition(654.000000f, 16.000000f);
	                this.devPromptExecute.SetSize(32.000000f, 32.000000f);
	                this.devPromptExecute.Anchors = Sce.PlayStation.HighLevel.UI.Anchors.Bottom | Sce.PlayStation.HighLevel.UI.Anchors.Height | Sce.PlayStation.HighLevel.UI.Anchors.Left | Sce.PlayStation.HighLevel.UI.Anchors.Width;
	                this.devPromptExecute.Visible = true;
	            }
	            // Closes the default case. Both branches reach the orientation assignment below.
	            break;
	        }
	        // Stored only after the switch, so it matches the geometry just written. It holds the
	        // argument as passed, so any non-Portrait value is recorded as itself even though the
	        // default geometry was applied. If an exception escapes earlier, this line is not
	        // reached and the previous value stays.
	        this._currentLayoutOrientation = orientation;
	    }
	}
}
