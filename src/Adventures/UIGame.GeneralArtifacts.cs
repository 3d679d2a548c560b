/*
 * Debug-menu panel code that mirrors global game, player and debug-render state into the General
 * panel's widgets, and lets the Artifacts panel give, remove, equip, unequip, use and reset the
 * player's artifacts. GeneralPanelUpdate copies values only from state to widgets.
 * ArtifactsPanelInitialise hooks the button handlers once. ArtifactsPanelUpdate rebuilds the three
 * artifact popups only when a refresh is forced. Each handler changes player state first and then
 * rebuilds the affected popup from the player's name collections, so the lists always show what
 * the state now holds.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.UI;

using ZalsaLix;

namespace Adventures
{
    public partial class UIGame : Scene
    {
        // GENERAL

        private void GeneralPanelUpdate(bool forcedRefresh)
        {
            // The popup's item order must match the ordinals of the execution-state enum, because
            // the enum value is cast straight to a selection index. Each compare-then-set below
            // writes a widget only when its value differs from the state.
            int index = generalUpdateMode.SelectedIndex;
            if(index != (int)App.sGame.mDevExecutionState) {
                generalUpdateMode.SelectedIndex = (int)App.sGame.mDevExecutionState;
            }

            // As above, the enum ordinal is used directly as the popup index, so the path popup's
            // items must be in enum order.
            if(generalPlayerPath.SelectedIndex != (int)App.sPlayerState.AttributeSpecialisation) {
                generalPlayerPath.SelectedIndex = (int)App.sPlayerState.AttributeSpecialisation;
            }

            if(generalPlayerLevel.SelectedIndex != App.sPlayerState.LevelUpIndex) {
                generalPlayerLevel.SelectedIndex = App.sPlayerState.LevelUpIndex;
            }
            if(generalDebugPlayer.Checked != App.sPlayerState.m_PlayerDebugLevelUp) {
                generalDebugPlayer.Checked = App.sPlayerState.m_PlayerDebugLevelUp;
            }

            // The checkboxes from here on reflect the debug render and debug game flags. Changes
            // made in the widgets are not read back here, only overwritten with the current flags.
            if(generalRenderEnabled.Checked != App.sDebugRenderOptions.Enabled) {
                generalRenderEnabled.Checked = App.sDebugRenderOptions.Enabled;
            }

            if(generalFlora.Checked != App.sDebugRenderOptions.Flora) {
                generalFlora.Checked = App.sDebugRenderOptions.Flora;
            }

            if(generalEntities.Checked != App.sDebugRenderOptions.Entities) {
                generalEntities.Checked = App.sDebugRenderOptions.Entities;
            }

            if(generalVehicles.Checked != App.sDebugRenderOptions.Vehicles) {
                generalVehicles.Checked = App.sDebugRenderOptions.Vehicles;
            }

            if(generalSteerings.Checked != App.sDebugRenderOptions.Steerings) {
                generalSteerings.Checked = App.sDebugRenderOptions.Steerings;
            }

            if(generalEnemies.Checked != App.sDebugRenderOptions.Enemies) {
                generalEnemies.Checked = App.sDebugRenderOptions.Enemies;
            }

            if(generalExplosives.Checked != App.sDebugRenderOptions.Explosives) {
                generalExplosives.Checked = App.sDebugRenderOptions.Explosives;
            }

            if(generalPlayer.Checked != App.sDebugRenderOptions.Player) {
                generalPlayer.Checked = App.sDebugRenderOptions.Player;
            }

            if(generalColonies.Checked != App.sDebugRenderOptions.Colonies) {
                generalColonies.Checked = App.sDebugRenderOptions.Colonies;
            }

            if(generalClipRegions.Checked != App.sDebugRenderOptions.ClipRegions) {
                generalClipRegions.Checked = App.sDebugRenderOptions.ClipRegions;
            }

            if(generalCollisionRegions.Checked != App.sDebugRenderOptions.CollisionRegions) {
                generalCollisionRegions.Checked = App.sDebugRenderOptions.CollisionRegions;
            }

            if(generalTouchRegions.Checked != App.sDebugRenderOptions.TouchRegions) {
                generalTouchRegions.Checked = App.sDebugRenderOptions.TouchRegions;
            }

            if(generalDrawMetrics.Checked != App.sDebugRenderOptions.DrawMetrics) {
                generalDrawMetrics.Checked = App.sDebugRenderOptions.DrawMetrics;
            }

            if(generalMarkersOnly.Checked != App.sDebugRenderOptions.MarkersOnly) {
                generalMarkersOnly.Checked = App.sDebugRenderOptions.MarkersOnly;
            }

            if(generalArtifacts.Checked != App.sDebugRenderOptions.Artifacts) {
                generalArtifacts.Checked = App.sDebugRenderOptions.Artifacts;
            }

            if(generalVortices.Checked != App.sDebugRenderOptions.Vortices) {
                generalVortices.Checked = App.sDebugRenderOptions.Vortices;
            }

            if(generalPlayerInvulnerable.Checked != App.sDebugGameOptions.PlayerInvulnerable) {
                generalPlayerInvulnerable.Checked = App.sDebugGameOptions.PlayerInvulnerable;
            }

            if(generalPeacetime.Checked != App.sDebugGameOptions.Peacetime) {
                generalPeacetime.Checked = App.sDebugGameOptions.Peacetime;
            }

            if(generalUnlockAllLevels.Checked != App.sDebugGameOptions.UnlockAllLevels) {
                generalUnlockAllLevels.Checked = App.sDebugGameOptions.UnlockAllLevels;
            }

            // The pad size and dead-zone text fields are rewritten only on a forced refresh. On
            // other updates they keep whatever the user has typed.
            if(forcedRefresh) {
                if(generalPadSensitivity.Text != App.sPlayerState.VirtualPadSize.ToString()) {
                    generalPadSensitivity.Text = App.sPlayerState.VirtualPadSize.ToString();
                }

                if(generalPadDeadZone.Text != App.sPlayerState.VirtualPadDeadZone.ToString()) {
                    generalPadDeadZone.Text = App.sPlayerState.VirtualPadDeadZone.ToString();
                }
            }
        }

        // ARTIFACTS

        private void ArtifactsPanelInitialise()
        {
            // Each += adds another handler, so this must run once per panel, or each press would
            // act several times. Give takes the name selected in the full artifact catalogue, adds
            // it to the player, then rebuilds the collected list. The list's item count from
            // before the rebuild is passed as its index argument.
            artifactsGive.ButtonAction += (sender, e) => {
                App.sPlayerState.GiveArtifact(artifactsList.ListItems[artifactsList.SelectedIndex]);
                PopulatePopupList(artifactsCollected, App.sPlayerState.mCollectedArtifactNames.ToArray(), artifactsCollected.ListItems.Count);
            };

            artifactsRemove.ButtonAction += (sender, e) => {
                // With nothing collected there is no valid SelectedIndex to read, so the press is
                // ignored.
                if(artifactsCollected.ListItems.Count == 0) {
                    return;
                }

                App.sPlayerState.RemoveArtifact(artifactsCollected.ListItems[artifactsCollected.SelectedIndex]);
                // Both the collected and the equipped lists are rebuilt from the player's name
                // collections, so each list shows whatever RemoveArtifact left in it.
                PopulatePopupList(artifactsCollected, App.sPlayerState.mCollectedArtifactNames.ToArray(), artifactsCollected.SelectedIndex);
                PopulatePopupList(artifactsEquipped, App.sPlayerState.mEquippedArtifactNames.ToArray(), artifactsEquipped.SelectedIndex);
            };

            artifactsEquip.ButtonAction += (sender, e) => {
                if(artifactsCollected.ListItems.Count == 0) {
                    return;
                }

                // Setting the PlayerArtifactLoadout state flag after the equip records in the
                // state manager that the loadout has changed. Unequip below does the same.
                App.sPlayerState.EquipArtifact(artifactsCollected.ListItems[artifactsCollected.SelectedIndex]);
                App.sStateManager.Set(StateManager.StateID.PlayerArtifactLoadout, true);

                PopulatePopupList(artifactsEquipped, App.sPlayerState.mEquippedArtifactNames.ToArray(), artifactsEquipped.ListItems.Count);
            };

            artifactsUnequip.ButtonAction += (sender, e) => {
                if(artifactsEquipped.ListItems.Count == 0) {
                    return;
                }

                App.sPlayerState.UnequipArtifact(artifactsEquipped.ListItems[artifactsEquipped.SelectedIndex]);
                App.sStateManager.Set(StateManager.StateID.PlayerArtifactLoadout, true);

                PopulatePopupList(artifactsEquipped, App.sPlayerState.mEquippedArtifactNames.ToArray(), artifactsEquipped.SelectedIndex);
            };

            artifactsUse.ButtonAction += (sender, e) => {
                // Use and Reset look up the live Artifact object by its equipped name through the
                // artifact manager and act on that instance, not on the player state.
                if(artifactsEquipped.ListItems.Count == 0) {
                    return;
                }

                Artifact artifact;
                App.sArtifactManager.GetArtifact(artifactsEquipped.ListItems[artifactsEquipped.SelectedIndex], out artifact);
                artifact.Activate();
            };

            artifactsReset.ButtonAction += (sender, e) => {
                if(artifactsEquipped.ListItems.Count == 0) {
                    return;
                }

                Artifact artifact;
                App.sArtifactManager.GetArtifact(artifactsEquipped.ListItems[artifactsEquipped.SelectedIndex], out artifact);
                artifact.Reset();
            };
        }

        /// <summary>
        /// Nothing happens unless forcedRefresh is set. Then all three popups are rebuilt from the
        /// manager's catalogue and the player's collected and equipped names, each keeping its
        /// current selected index.
        /// </summary>
        private void ArtifactsPanelUpdate(bool forcedRefresh)
        {
            if(forcedRefresh) {
                PopulatePopupList(artifactsList, App.sArtifactManager.GetArtifactNames(), artifactsList.SelectedIndex);
                PopulatePopupList(artifactsCollected, App.sPlayerState.mCollectedArtifactNames.ToArray(), artifactsCollected.SelectedIndex);
                PopulatePopupList(artifactsEquipped, App.sPlayerState.mEquippedArtifactNames.ToArray(), artifactsEquipped.SelectedIndex);
            }
        }
    }
}
