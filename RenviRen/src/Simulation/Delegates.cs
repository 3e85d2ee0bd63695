/*
 * Declares the simulation-level callbacks for drawing, design-mode mouse input, spawning, danger
 * labels and hooks, environment changes and written orders, plus the EndSevere settings struct.
 * Most take the affected object or plain values rather than EventArgs. The danger label and hook
 * callbacks come as parameterless Activated/Disabled pairs, one pair each for placing and for
 * removing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Common.Helpers;
using RenviRen.Comm;
using RenviRen.GamePlay;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders;
using RenviRen.Plugins;
using RenviRen.Vehicles;

namespace RenviRen.Simulation
{
    public delegate void ConsistSpeedChange(Consist train);
    public delegate void CoworkerReminder(string text, string soundPath);
    public delegate void CurrentSwitchSelectionChanged();
    public delegate void DrawOccurred(Rectangle rectangle);
    /// <summary>
    /// A value type with only public fields. A default instance has Enabled and ShowDemoPage false,
    /// and null message, button and title.
    /// </summary>
    public struct EndSevere
    {
        public bool ShowDemoPage;
        public bool Enabled;
        public string message;
        public string button;
        public string title;
    }
    public delegate void EndSimulation();
    public delegate void EngineeringWorkAdded(EngineeringWorkItem sender);
    public delegate void FailureScheduled(DateTime time);
    public delegate void GreasingAdded(Greasing sender);
    /// <summary>
    /// Passes the whole int-keyed dictionary of pressed keys rather than a single key.
    /// </summary>
    public delegate void KeysPressedChanged(Dictionary<int, string> keysPressed);
    /// <summary>
    /// Carries one double value; no range for it is fixed here.
    /// </summary>
    public delegate void LoadUpdate(double value);
    public delegate void LockAuxiliaryUI();
    public delegate void MagnifyCenterChanged(Point location);
    public delegate void OnBriefingRequired();
    public delegate void OnCrossingAttentionRequired();
    public delegate void OnDesignClick(object sender, SimObjectDesignClickArgs e);
    public delegate void OnDesignHover(object sender, SimObjectHoverArgs e);
    public delegate void OnDesignMove(object sender, MouseRectArgs e);
    public delegate void OnDespawn(Consist consist);
    public delegate void OnFlankClick(object sender, SimObjectDesignClickArgs e);
    public delegate void OnHoverText(object sender, SimObjectHoverArgs e);
    public delegate void OnRequestNotepadData(List<string> notepadData);
    public delegate void OnSimTimeChange(object sender, TimeChangeEventArgs e);
    /// <summary>
    /// Takes only the Consist. RenviRen.TimeTable declares another OnSpawn that also passes a
    /// DateTime, so code importing both namespaces must qualify the name.
    /// </summary>
    public delegate void OnSpawn(Consist consist);
    public delegate void OnUserRequestHelp();
    public delegate void OnViewDebug(object sender, String text);
    public delegate void PlacingDangerHookActivated();
    public delegate void PlacingDangerHookDisabled();
    public delegate void PlacingDangerLabelActivated();
    public delegate void PlacingDangerLabelDisabled();
    public delegate void PlatformAnnounceSystemSelected(PlatformAnnounceSystem system);

    public delegate void RemovingDangerHookActivated();
    public delegate void RemovingDangerHookDisabled();
    public delegate void RemovingDangerLabelActivated();
    public delegate void RemovingDangerLabelDisabled();
    public delegate void SimulationFunctionKeyPressed(int fKey);
    public delegate void SunTransitionChange();
    public delegate void TemperatureChange();
    public delegate void TilePanelDrawRequested();
    public delegate void TileWatchAdded(Rectangle area, bool freeForm);
    public delegate void TrackOccupationChanged(Track track);
    public delegate void TrainRemovedFromSimulation(Consist consist);
    public delegate void UnlockLockAuxiliaryUI();
    public delegate void VisibilityChange();
    /// <summary>
    /// Both written-order callbacks pass the conversation, a success state number, a fail state
    /// number and a multiplayer ID string.
    /// </summary>
    public delegate void WrittenOrderCrossing(CommConversation conversation, int successState, int failState, string MultiPlayerID);
    public delegate void WrittenOrderPassRedSignal(CommConversation conversation, int successState, int failState, string MultiPlayerID);
}
