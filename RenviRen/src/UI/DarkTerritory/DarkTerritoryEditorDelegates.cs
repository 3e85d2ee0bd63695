/*
 * Two handler types, each receiving the DarkTerritoryEditor that raised the notification.
 */
namespace RenviRen.UI.DarkTerritory;

public delegate void OnRedraw(DarkTerritoryEditor sender);
public delegate void OnPreviewStringChanged(DarkTerritoryEditor sender);
