/*
 * Builds the clickable panel grid from the simulation's panel XML. Each Tile element stacks one
 * vector graphic per Layer and labels its groups. It then links tracks, switches, signals and end
 * buttons from its LayerConnection and Signal children, and wraps BUTTON groups in TileButtons
 * that point at simulation objects. One dictionary, shared across all tiles, maps each simulation
 * object back to the button that shows it, and the finished grid keeps it. Once all tiles are
 * built, button collars are restored first from saved load data and then from the scenario, so a
 * scenario collar replaces a saved one. ComputeOperationNumbers is a separate pass that needs an
 * already built grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Linq;

using Common;
using Common.TileTypes;
using Common.VectorUI;
using Common.VectorUI.Elements;

using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.UI.Buttons;
using RenviRen.UI.TileDrawing.TileItems;
using RenviRen.Simulation;
using RenviRen.Simulation.Scenarios;
using RenviRen.Interlocking.RouteSearching;
using static RenviRen.Serialization.SimLoadSave;
using Group = Common.VectorUI.Group;

namespace RenviRen.UI.TileDrawing {
	/// <summary>
	/// Stateless factory: every member is static, and all working state lives in locals passed
	/// between the helpers.
	/// </summary>
	public class TileGridFactory {

		public const float DEFAULTSCALE = 1f;
		private const int OPNUMBER_SEARCHWINDOW = 3;

		/// <summary>
		/// Within each tile the order of passes matters. Layers and LayerConnections set the tile's
		/// tracks and switches, and Signal elements set its signals, before the button pass reads
		/// them in LinkSimObject. The button pass also fills GroupIndex before FindMissingLabels
		/// reads it.
		/// </summary>
		public static TileGrid LoadTileData(Sim simulation, RouteNetwork network) {
            XmlDocument panel = new XmlDocument();
            // The panel layout is stored as an XML string under the "panel" key of the
            // simulation's resource store.
            panel.LoadXml((string)simulation.rmPanel.GetObject("panel"));
			List<Tile> tiles = new List<Tile>();
			Dictionary<string, XmlDocument> vgCache = new Dictionary<string, XmlDocument>();
			XmlElement root = panel.DocumentElement;
			int width = 0, height = 0;

			// The grid size is the largest tile coordinate plus one in each direction, so tiles at
			// x = 1..40 give a width of 41.
			ComputeHeight(panel, out width, out height);

			// Filled by ReverseLink while buttons are created; one entry per simulation object,
			// keyed by that object.
			Dictionary<object, TileButton> buttonIndex = new Dictionary<object, TileButton>();
			foreach (XmlNode tileNode in panel.GetElementsByTagName("Tile")) {
				XmlElement tileElement = tileNode as XmlElement;
				int xpos = Convert.ToInt32(tileNode.Attributes["x"].Value);
				int ypos = Convert.ToInt32(tileNode.Attributes["y"].Value);

				Tile tile = new Tile(xpos, ypos, simulation);
				string color = string.Empty;

				foreach (XmlElement layer in tileElement.GetElementsByTagName("Layer")) {
					int number = Convert.ToInt32(layer.Attributes["number"].Value);
					string vectorFile = layer.Attributes["visualPath"].Value;

					// Parsed graphics are cached by the full visualPath, but the bytes are looked
					// up by file name alone. Two paths that end in the same file name therefore
					// load the same data under separate cache entries.
					if (!vgCache.ContainsKey(vectorFile)) {						
                        string singleFile = Path.GetFileName(vectorFile);
                        XmlDocument xmlDoc = new XmlDocument();

                        byte[] b = null;
                        if (simulation.AuxSystemData.ContainsKey(singleFile)) {
                            b = Encoding.UTF8.GetBytes(simulation.AuxSystemData[singleFile]);
                        }
                        // A layer whose graphic file is absent from the auxiliary data stops the
                        // whole load with an exception.
                        if (b == null) {
                            throw new Exception(singleFile+"tile not found!");
                        }

                        using (Stream stream = new MemoryStream(b)) {

                            var settings = new XmlReaderSettings();
                            // With no resolver set, external references inside the graphic file
                            // are not fetched while it is parsed from memory.
                            settings.XmlResolver = null;
                            settings.ProhibitDtd = false;
                            XmlReader reader = XmlReader.Create(stream, settings);
                            xmlDoc.Load(reader);
                        }
                        
						vgCache.Add(vectorFile, xmlDoc);
					}

					string desc = string.Empty;
					if (layer.HasAttribute("label")) {
						desc = layer.Attributes["label"].Value;
					}
					
					// A trackDescription attribute on any layer becomes the tile's operation
					// number, and a later layer with the attribute replaces it.
					string op = string.Empty;
					if (layer.HasAttribute("trackDescription")) {
						op = layer.Attributes["trackDescription"].Value;
						tile.OperationNumber = op;
					}

                    string configGroups = string.Empty;
                    if (layer.HasAttribute("configLayersOff")) {
                        configGroups = layer.Attributes["configLayersOff"].Value;
                    }

                    // Tile coordinates are 1-based. A tile at x = 1 is drawn at offset 0, and one
                    // at x = 3 at twice the cell width.
                    VectorGraphic g = new VectorGraphic((xpos - 1) * TileGrid.CellWidth, (ypos - 1) * TileGrid.CellHeight);
					g.Append(vgCache[vectorFile], 1);
					tile.Graphic.Append(g);

                    // The whole attribute value becomes one list entry. A CONFIG_ group is hidden
                    // only when its ID equals that entire value.
                    if (!string.IsNullOrEmpty(configGroups)) {
                        var list = new List<string>() { configGroups };
                        SetupConfigGroups(g, list);
                    }

					// These are the groups of this layer's graphic only, so each one is stamped
					// with the layer number that FindMissingLabels later filters on.
					foreach (Group grp in g.Groups) {
						grp.Layer = number;

						// DESCRIPTIONA and DESCRIPTIONB must be tested before plain DESCRIPTION,
						// because StartsWith("DESCRIPTION") matches them too.
						if (grp.ID.StartsWith("DESCRIPTIONA")) {
							grp.Tag = FindDescription(layer, simulation, "A");
							tile.ConnectLabel(grp);
						} else if (grp.ID.StartsWith("DESCRIPTIONB")) {
							grp.Tag = FindDescription(layer, simulation, "B");
							tile.ConnectLabel(grp);
						} else if (grp.ID.StartsWith("DESCRIPTION")) {
							if (string.IsNullOrEmpty(desc)) {
								string ldesc = FindDescription(layer, simulation, string.Empty); //Find something someplace
								if (string.IsNullOrEmpty(ldesc)) {
									// Placeholder such as "%2" for layer 2. FindMissingLabels
									// later replaces any top-level tag that starts with "%".
									ldesc = string.Format("%{0}", number);
								}
								
								grp.Tag = ldesc;
							} else {
								grp.Tag = desc;
							}

							tile.ConnectLabel(grp);
						}
					
						// A separate if, not an else branch: TRACKDESCRIPTION does not start with
						// DESCRIPTION, so it is handled on its own.
						if (grp.ID.StartsWith("TRACKDESCRIPTION")) {
							grp.Tag = op;
							tile.ConnectTrackLabel(grp);
						}
					}

					// The color variable lives for the whole tile. Once a layer sets it, later
					// layers without a color attribute still cull with that color. The cull or
					// removal acts on the whole tile graphic after each layer.
					if (layer.HasAttribute("color")) {
						color = layer.Attributes["color"].Value;
					}

					if (color != string.Empty) {
						tile.Graphic.CullElements("COLORCODE", color);
					} else {
						tile.Graphic.RemoveGroup("COLORCODE");
					}
				}

				foreach (XmlElement rrx in tileElement.GetElementsByTagName("RRX")) {
					string crossingName = rrx.Attributes["name"].Value;

					// The crossing must exist in the simulation, because its Group is read right
					// after the lookup.
					tile.RRCrossing = simulation.crossings.Find(rrcross => rrcross.ID == crossingName);
					tile.RRCGroup = tile.RRCrossing.Group;
				}

				// Tidying of the finished graphic: editor-only groups are removed and hit areas
				// hidden. Bounds and drawing properties are computed only after this, so they
				// reflect the final set of groups.
				tile.Graphic.IsGroupSelective = true;
				tile.Graphic.RemoveGroup("EDITORONLY");
				tile.Graphic.Hide("HITEASY");
				tile.Graphic.Hide("HITEXPERT");
				tile.Graphic.SinkButtons();

				tile.Graphic.RaiseBaseStatic();
				tile.Graphic.PreComputeBase();

				tile.ComputeBounds();
				tile.ComputeDrawProperties();
				
				// Part defaults to "A" when the attribute is absent.
				foreach (XmlElement txd in tileElement.GetElementsByTagName("LayerConnection")) {
					tile.Lines.Add(ParseLine(txd.Attributes["Coords"].Value));
					string part = "A";

					if (txd.HasAttribute("Part")) {
						part = txd.Attributes["Part"].Value;
					}

					if (txd.HasAttribute("Track")) {
						Track track = simulation.TrackByDescription(txd.Attributes["Track"].Value);
						if (part == "A") {
							// For part A the first track found is kept, while for part B each
							// later connection overwrites the earlier one.
							if (tile.TrackA == null) {
								tile.TrackA = track;
							}
                        } else if (part == "B") {
							tile.TrackB = track;
						}
					}

					if (txd.HasAttribute("Extension")) {
						string extension = txd.Attributes["Extension"].Value;
						// The value has the form "switchName;part". The part is parsed
						// case-insensitively into SwitchParts.
						string[] data = extension.Split(';');

						if (part == "A") {
                            tile.ExtensionA.BelongsTo = simulation.SwitchByName(data[0]);
							tile.ExtensionA.Extends = (SwitchParts)Enum.Parse(typeof(SwitchParts), data[1], true);
						} else if (part == "B") {
                            tile.ExtensionB.BelongsTo = simulation.SwitchByName(data[0]);
							tile.ExtensionB.Extends = (SwitchParts)Enum.Parse(typeof(SwitchParts), data[1], true);							
						}
					}

					if (txd.HasAttribute("Switch")) {
						string switchc = txd.Attributes["Switch"].Value;
                        Switch sw = simulation.SwitchByName(switchc);

						if (part == "A") {
							tile.SwitchA = sw;
						} else if (part == "B") {
							tile.SwitchB = sw;
						}
					}
				}
				// Links the tile to signal objects by name. The Type attribute selects a main or
				// shunt Signal, an end button, or a distant or repeater signal. Names that are not
				// found are reported in a message box, and loading goes on.
				foreach (XmlElement sig in tileElement.GetElementsByTagName("Signal")) {
					Predicate<DistantSignal> spred = null;

					string name = sig.Attributes["Name"].Value;
					string type = sig.Attributes["Type"].Value;
					string part = "A";

					if (sig.HasAttribute("Part")) {
						part = sig.Attributes["Part"].Value;
					}

					if (type == "Signal") {
                        Signal signal = simulation.SignalByName(name);
						if (signal != null) {
							if (part == "A") {
								tile.SignalA = signal;
							} else if (part == "B") {
								tile.SignalB = signal;
							}
						}

						if (signal == null) {
							MessageBox.Show(string.Format("Signal '{0}' referenced by tile {1},{2} does not exist.", name, xpos, ypos));
						}
					} else if (type == "EndGeneral" || type == "EndMain" || type=="EndShunt") {
                        EndButton endButton = simulation.EndButtonByName(name);
						// End buttons always go to slot A, whatever the Part attribute says.
						tile.EndButtonA = endButton;
					} else if (type == "Distant" || type == "Repeater") {
						List<DistantSignal> list = simulation.DistantSignals;

						if (spred == null) {
							// The predicate captures this element's name, so Find returns the
							// first distant signal with that exact name.
							spred = d => d.Name == name;
						}

                        DistantSignal distant = list.Find(spred);

						if (distant != null) {
							tile.DistantSignalA = distant;
						}

						if (distant == null) {
							MessageBox.Show(string.Format("Distant Signal '{0}' referenced by tile {1},{2} does not exist.", name, xpos, ypos));
						}
					}
				}

				// Runs after every Signal and LayerConnection element is read, because
				// LinkSimObject takes its targets from the tile's SignalA/B, TrackA and SwitchA/B.
				// Top-level BUTTON groups are linked, and so are BUTTON subgroups inside SIGNALA
				// and SIGNALB.
				foreach (Group grp in tile.Graphic.Groups) {
					if (grp.ID.StartsWith("BUTTON")) {
						LinkSimObject(tile, grp, simulation, network, buttonIndex);
					}

					bool main = grp.ID == "SIGNALA";
					bool shunt = grp.ID == "SIGNALB";

					if (main || shunt) {
						foreach (Group sub in grp.SubGroups) {
							if (sub.ID.StartsWith("BUTTON")) {
								LinkSimObject(tile, sub, simulation, network, buttonIndex);
							} else if (sub.ID.StartsWith("DESCRIPTION")) {
								// Description subgroups of a signal take their label from the
								// linked signal, not from the layer's XML.
								if (main && tile.SignalA != null) {
									sub.Tag = tile.SignalA.Description;
									tile.ConnectLabel(sub);
								} else if (shunt && tile.SignalB != null) {
									sub.Tag = tile.SignalB.Description;
									tile.ConnectLabel(sub);
								}
							}
						}
					}
				}

				// Descriptor groups are bound to the tile's track A, so a tile that has one of
				// these groups needs a TrackA from a LayerConnection.
				foreach (Group grp in tile.Graphic.Groups) {
					if (grp.ID.StartsWith("TRAINDESCRIPTOR")) {
						LinkDescriptor(tile, grp);
					}

					if (grp.ID.StartsWith("TRAINSMALLDESCRIPTOR")) {
						LinkSmallDescriptor(tile, grp);
					}

					if (grp.ID.StartsWith("BLOCKDESCRIPTOR")) {
						LinkBlockDescriptor(tile, grp);
					}

					if (grp.ID.StartsWith("BLOCKSMALLDESCRIPTOR")) {
						LinkSmallBlockDescriptor(tile, grp);
					}
				}

				// Must follow the button pass, because it resolves "%n" placeholders through the
				// tile's GroupIndex.
				FindMissingLabels(tile);

				tiles.Add(tile);
			}

			TileGrid grid = new TileGrid(tiles, width, height, simulation);
			grid.SimObjButtonIndex = buttonIndex;

			// A flat list of every TileButton on every tile, which LoadSavedTileData searches by
			// hash.
			grid.Buttons = GatherTileButtons(tiles);

			// Saved collars are applied first and scenario collars second, so for the same button
			// the scenario's value is the one that remains.
			LoadSavedTileData(grid, simulation);
			LoadScenario(grid, simulation);
			
			return grid;
		}

		/// <summary>
		/// Loads the scenario data for the specified tiles.
		/// </summary>
		/// <param name="grid">Grid.</param>
		/// <param name="simulation">Simulation.</param>
		static void LoadScenario(TileGrid grid, Sim simulation) {
            // Each collar definition names a tile by grid index and a button by code. Definitions
            // outside the grid or on an empty cell are ignored, and only the first matching button
            // on the tile gets the collar.
            if (simulation.Scenario != null) {
                foreach (SituationScenario.CollarDefinition cd in simulation.Scenario.Collars) {
                    int x = cd.tile.X;
                    int y = cd.tile.Y;
                    bool found = false;

                    if (x >= 0 && x < grid.TileCountHorz && y >= 0 && y < grid.TileCountVert) {
                        if (grid.Tiles[x, y] != null) {
                            foreach (TileItem tli in grid.Tiles[x, y].TileItems) {
                                if (tli is TileButton) {
                                    TileButton btn = tli as TileButton;

                                    if (btn.Code == cd.buttonName) {
                                        btn.Collar = cd.kind;
                                        found = true;
                                        break;  // exit the TileItems loop
                                    }
                                }
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Gives each tile the operation number of a nearby tile that claims the same simulation
		/// object. A railroad crossing takes precedence over track A, and a tile with neither gets
		/// an empty string.
		/// </summary>
		internal static void ComputeOperationNumbers(TileGrid grid, Sim simulation) {
			for (int x = 0; x < grid.TileCountHorz; x++) {
				for (int y = 0; y < grid.TileCountVert; y++) {
					if (grid.Tiles[x, y] != null) {
                        string code = string.Empty;

                        if (grid.Tiles[x, y].TrackA != null) {
                            code = FindOperationNumberForSimObject(grid, simulation, x, y, grid.Tiles[x, y].TrackA);
                        }

                        if (grid.Tiles[x, y].RRCrossing != null) {
                            code = FindOperationNumberForSimObject(grid, simulation, x, y, grid.Tiles[x, y].RRCrossing);
                        }

                        grid.Tiles[x, y].ComputedOperationNumber = code;
					}
				}
			}
		}

		/// <summary>
		/// Scans a window around (x, y). For x = 5 in a 20-wide grid it runs from 2 to 7, because
		/// the upper bound is exclusive. At x = 1 it runs from 0 to 3, and at x = 18 it is cut to
		/// 15..19. Columns are outer and rows inner, so the first matching tile in that order
		/// supplies the number. A result is found only when SimObjectsFromTile lists the object
		/// under that tile's operation number.
		/// </summary>
		private static string FindOperationNumberForSimObject(TileGrid grid, Sim simulation, int x, int y, object simObj) {
			string op = string.Empty;
            bool found = false;
			
            int clip = 3;
			
			int minHorz = 0, minVert = 0;
			int maxHorz = grid.TileCountHorz, maxVert = grid.TileCountVert;
			
			if (x - clip >= minHorz) { minHorz = x - clip; }
			if (x + clip <= maxHorz) { maxHorz = x + clip; }
			if (y - clip >= minVert) { minVert = y - clip; }
			if (y + clip <= maxVert) { maxVert = y + clip; }
			
			for (int dx = minHorz; dx < maxHorz; dx++) {
				for (int dy = minVert; dy < maxVert; dy++) {
					if (grid.Tiles[dx, dy] != null && !String.IsNullOrEmpty(grid.Tiles[dx, dy].OperationNumber)) {
						List<object> objects = simulation.SimObjectsFromTile(grid.Tiles[dx, dy], grid.Tiles[dx, dy].OperationNumber);
						if (objects.Contains(simObj)) {
							op = grid.Tiles[dx, dy].OperationNumber;

                            found = true;
							break;
						}
					}
				}

                if (found) {
                    break;
                }
			}
			
			return op;
		}

		/// <summary>
		/// Restores collars from saved data by matching a stored hash against TileButton.HashCode.
		/// Stored entries with no matching button are skipped.
		/// </summary>
		private static void LoadSavedTileData(TileGrid grid, Sim simulation) {
			if (simulation.TempLoadData != null) {
				foreach (TileButtonData btn in simulation.TempLoadData.coreSimData.tileButtonData) {
                    TileButton tb = grid.Buttons.Find(b => b.HashCode == btn.Hash);
					
					if (tb != null) {
						tb.Collar = btn.Collar;
					}
				}
			}
		}

		/// <summary>
		/// Order follows the tile list, then each tile's item order.
		/// </summary>
		private static List<TileButton> GatherTileButtons(List<Tile> tiles) {
			List<TileButton> buttons = new List<TileButton>();
			
			foreach (Tile t in tiles) {
				foreach (TileItem i in t.TileItems) {
					if (i is TileButton) {
						buttons.Add(i as TileButton);
					}
				}
			}
			
			return buttons;
		}

		/// <summary>
		/// Both values start at -1 and are incremented at the end. A panel with no Tile elements
		/// therefore gives a 0 × 0 size, and tiles at x = 1..40 give a width of 41.
		/// </summary>
		private static void ComputeHeight(XmlDocument panel, out int width, out int height) {
			width = -1;
			height = -1;
			
			foreach (XmlElement e in panel.GetElementsByTagName("Tile")) {
				int xpos = Convert.ToInt32(e.Attributes["x"].Value);
				int ypos = Convert.ToInt32(e.Attributes["y"].Value);
				
				if (xpos > width) {
					width = xpos;
				}
				if (ypos > height) {
					height = ypos;
				}
			}
			
			width++;
			height++;
		}

        internal static void SetupConfigGroups(VectorGraphic Graphic, List<String> disabledConfGroups) {
            foreach (Group grp in Graphic.Groups) {
                SetConfigureGroupsInvisible(grp, disabledConfGroups);
            }
        }

        /// <summary>
        /// Only groups whose IDs start with CONFIG_ and appear in the list are hidden. Once a group
        /// is hidden, its subgroups are not visited; otherwise the search goes down through every
        /// level.
        /// </summary>
        static void SetConfigureGroupsInvisible(Group grp, List<String> disabledConfGroups) {
            if (grp.ID.StartsWith("CONFIG_") && disabledConfGroups.Contains(grp.ID)) {
                grp.Visible = false;
            } else {
                foreach (Group subgrp in grp.SubGroups) {
                    SetConfigureGroupsInvisible(subgrp, disabledConfGroups);
                }
            }
        }

		/// <summary>
		/// Replaces "%n" placeholders on top-level DESCRIPTION groups. If the layer has exactly one
		/// button, the label comes from that button's simulation object type. If it has several,
		/// the main signal A button supplies the label, and the placeholder stays when none is
		/// found. If it has none, the tile's own links are tried in this order: switch, signal, end
		/// button, distant signal, track.
		/// </summary>
		private static void FindMissingLabels(Tile tile) {
            var groupWithMissingLabels = tile.Graphic.Groups.FindAll(grp => grp.Tag != null && grp.Tag.ToString().StartsWith("%"));

            foreach (Group grp in groupWithMissingLabels) {
                if (grp.ID.StartsWith("DESCRIPTION")) {
                    int lnum = grp.Layer;

                    var inlayer = GroupIndexForLayer(tile.GroupIndex, lnum);

                    if (inlayer.Count == 1) {
                        var enumerator = inlayer.GetEnumerator();
                        if (enumerator.MoveNext()) {
                            var panelitem = enumerator.Current;

                            object simobj = panelitem.Value.SimObject;

                            if (simobj is EndButton) {
                                grp.Tag = (simobj as EndButton).FriendlyName;
                            } else if (simobj is AutomaticBlock) {
                                grp.Tag = (simobj as AutomaticBlock).Abbr;
                            } else if (simobj is Track) {
                                grp.Tag = (simobj as Track).FriendlyName;
                            } else if (simobj is Signal) {
                                grp.Tag = (simobj as Signal).Description;
                            } else if (simobj is Switch) {
                                grp.Tag = (simobj as Switch).Description;
                            } else {
                                grp.Tag = String.Empty;
                            }
                        }
                    } else if (inlayer.Count > 1) {
                        //Identify main signals within the double height tile.
                        foreach (var labeled in inlayer) {
                            if (labeled.Key.ID.StartsWith("BUTTONMAINSIGNALA")) {
                                // Needs tile.SignalA, which the button pass links to
                                // BUTTONMAINSIGNALA groups.
                                grp.Tag = tile.SignalA.Description;
                            }
                        }
                    } else if (tile.SwitchA != null) {
                        grp.Tag = tile.SwitchA.FriendlyName;
                    } else if (tile.SignalA != null) {
                        grp.Tag = tile.SignalA.Description;
                    } else if (tile.EndButtonA != null) {
                        grp.Tag = tile.EndButtonA.FriendlyName;
                    } else if (tile.DistantSignalA != null) {
                        grp.Tag = tile.DistantSignalA.Name;
                    } else if (tile.TrackA != null) {
                        grp.Tag = tile.TrackA.Description;
                    }
                }
            }
		}
        
        /// <summary>
        /// Returns a new dictionary with the GroupIndex entries whose group lies on the given
        /// layer; the input is not modified.
        /// </summary>
        static Dictionary<Group, TileItem> GroupIndexForLayer(Dictionary<Group, TileItem> dictionary, Int32 layerNum) {
            var idx = new Dictionary<Group, TileItem>();

            foreach (var kvp in dictionary) {
                if (kvp.Key.Layer == layerNum) {
                    idx.Add(kvp.Key, kvp.Value);
                }
            }

            return idx;
        }

		/// <summary>
		/// Walks the LayerConnection elements under the layer element in document order and stops
		/// at the first usable match. A usable match is a track with no switches, giving its
		/// friendly name, or a switch whose Part equals the selector, giving its description. An
		/// empty selector accepts any part, and no match returns an empty string.
		/// </summary>
		private static string FindDescription(XmlElement layer, Sim simulation, string selector) {
			string desc = string.Empty;

			foreach (XmlElement conn in layer.GetElementsByTagName("LayerConnection")) {
				if (conn.HasAttribute("Track")) {
					Track track = simulation.TrackByDescription(conn.Attributes["Track"].Value);
					
					if (track != null) {
						if (track.switches.Count == 0) {
							desc = track.FriendlyName;
							break;
						}
					}
				}
					
				if (conn.HasAttribute("Switch") && conn.HasAttribute("Part")) {
					string part = conn.Attributes["Part"].Value;
                    Switch sw = simulation.SwitchByName(conn.Attributes["Switch"].Value);
					
					if (sw != null) {
						if (selector == "" || selector == part) {
							desc = sw.Description;
							break;
						}
					}
				}
			}
			
			return desc;
		}

		/// <summary>
		/// Sets the back-reference from track A to this tile and adds a train-number item for the
		/// group. This requires TrackA to be set.
		/// </summary>
		private static void LinkDescriptor(Tile tile, Group grp) {
			TileTrainNumber ttn = new TileTrainNumber(grp.ID, tile.TrackA, grp, tile.X, tile.Y);
			tile.TrackA.DescriptorTile = tile;
			
			tile.TileItems.Add(ttn);
		}

		private static void LinkSmallDescriptor(Tile tile, Group grp) {
			TileTrainSmallNumber ttsmn = new TileTrainSmallNumber(grp.ID, tile.TrackA, grp, tile.X, tile.Y);
			tile.TrackA.DescriptorTile = tile;
			
			tile.TileItems.Add(ttsmn);
		}
		
		/// <summary>
		/// Unlike the train descriptors, block-number items do not set the track's DescriptorTile.
		/// </summary>
		private static void LinkBlockDescriptor(Tile tile, Group grp) {
			TileBlockNumber tbn = new TileBlockNumber(grp.ID, tile.TrackA, grp, tile.X, tile.Y);
			tile.TileItems.Add(tbn);
		}

		private static void LinkSmallBlockDescriptor(Tile tile, Group grp) {
			tile.TileItems.Add( new TileSmallBlockNumber(grp.ID, tile.TrackA, grp, tile.X, tile.Y) );
		}
		
		/// <summary>
		/// Accepts "x1,y1;x2,y2" or any mix of ';' and ',' and reads the first four numbers as two
		/// points, using the current culture. For example, "0,5;10,5" gives a line from (0,5) to
		/// (10,5).
		/// </summary>
		private static TileLine ParseLine(string p) {
			string[] s = p.Split(new char[] { ';', ',' });
			
			TileLine tl = new TileLine(new PointF(Convert.ToSingle(s[0]), Convert.ToSingle(s[1])), new PointF(Convert.ToSingle(s[2]), Convert.ToSingle(s[3])));
			return tl;
		}

		/// <summary>
		/// Creates one TileButton for a BUTTON group, hooks the group's draw events to the tile,
		/// and chooses the button's type and simulation object from substrings of the group ID. The
		/// tests are mostly independent ifs using Contains, so IDs with suffixes still match, and a
		/// later match overwrites Type and SimObject set by an earlier one.
		/// </summary>
		private static void LinkSimObject(Tile tile, Group grp, Sim simulation, RouteNetwork network, Dictionary<object, TileButton> buttonIndex) {
			TileButton tbtn = new TileButton(grp.ID);
			tbtn.GraphicGroup = grp;
			tbtn.MemberOf = tile;

			grp.OnBeforeDrawGroup += new BeforeDrawGroup(tile.OnBeforeDrawGroup);
			grp.OnAfterDrawGroup += new AfterDrawGroup(tile.OnAfterDrawGroup);
			
			// If a group is linked twice, GroupIndex keeps the first button created for it.
			if (!tile.GroupIndex.ContainsKey(grp)) {
				tile.GroupIndex.Add(grp, tbtn);
			}

			// Copies the button's hash onto its graphic group.
			grp.BtnHash = tbtn.HashCode;
			tile.TileItems.Add(tbtn);

			RouteNetwork n = network;

			if (grp.ID.Contains("BUTTONBLOCKTRACK")) {
				tbtn.Type = TileButtonType.BlockTrackMarker;
				tbtn.SimObject = tile.TrackA;
				ReverseLink(tile.TrackA, tbtn, buttonIndex);
			}

			if (grp.ID.Contains("BUTTONTRACK")) {
				tbtn.Type = TileButtonType.TrackMarker;
				tbtn.SimObject = tile.TrackA;
				ReverseLink(tile.TrackA, tbtn, buttonIndex);				
			}

            if (grp.ID.Contains("BUTTONSTATION")) {
                tbtn.Type = TileButtonType.Station;
            }
			
			if (grp.ID.Contains("BUTTONSHUNTENDRIGHTA")) {
				tbtn.Type = TileButtonType.ShuntEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Right, buttonIndex);
			}
			
			if (grp.ID.Contains("BUTTONSHUNTENDRIGHTB")) {
				tbtn.Type = TileButtonType.ShuntEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Right, buttonIndex);
			}
			
			if (grp.ID.Contains("BUTTONSHUNTENDLEFTA")) {
				tbtn.Type = TileButtonType.ShuntEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Left, buttonIndex);
			}
			
			if (grp.ID.Contains("BUTTONSHUNTENDLEFTB")) {
				tbtn.Type = TileButtonType.ShuntEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Left, buttonIndex);
			}
			
			if (grp.ID.Contains("BUTTONMAINENDRIGHTA")) {
				tbtn.Type = TileButtonType.MainEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Right, buttonIndex);
			}
			
			if (grp.ID.Contains("BUTTONMAINENDRIGHTB")) {
				tbtn.Type = TileButtonType.MainEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Right, buttonIndex);
			}
			
			if (grp.ID.Contains("BUTTONMAINENDLEFTA")) {
				tbtn.Type = TileButtonType.MainEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Left, buttonIndex);
			}

			if (grp.ID.Contains("BUTTONMAINENDLEFTB")) {
				tbtn.Type = TileButtonType.MainEndButton;
				ConnectEndButton(tile, simulation, tbtn, n, Direction.Left, buttonIndex);
			}

			if (grp.ID.Contains("BUTTONDIRECTION") && tile.TrackA != null && tile.TrackA.AutomaticBlock != null) {
				tbtn.SimObject = tile.TrackA.AutomaticBlock;
				tbtn.Type = TileButtonType.DirectionSelector;
				ReverseLink(tile.TrackA.AutomaticBlock, tbtn, buttonIndex);
			}

			if (grp.ID.Contains("BUTTONTRAINDESCRIPTOR")) {
				tbtn.SimObject = tile.TrackA;
				tbtn.Type = TileButtonType.TrainDescriptor;
				ReverseLink(tile.TrackA, tbtn, buttonIndex);
			}

			if (grp.ID.Contains("RRXMAIN")) {
				tbtn.Type = TileButtonType.RRCrossingMain;
				tbtn.SimObject = tile.RRCrossing;
			} else if (grp.ID.Contains("RRXAUX")) {
				tbtn.Type = TileButtonType.RRCrossingAux;
				tbtn.SimObject = tile.RRCrossing;
			}
			
			
			// SIGNALA and SIGNALB are exclusive branches. Within them, OVERLAP is tested before
			// MAINSIGNAL, and the button type comes from the first keyword found.
			if (grp.ID.Contains("SIGNALA")) {
				tbtn.SimObject = tile.SignalA;
				ReverseLink(tile.SignalA, tbtn, buttonIndex);

				if (grp.ID.Contains("OVERLAP")) {
					tbtn.Type = TileButtonType.OverlapReleaseButton;
				} else if (grp.ID.Contains("MAINSIGNAL")) {
					tbtn.Type = TileButtonType.MainSignalButton;
				} else if (grp.ID.Contains("SHUNTSIGNAL")) {
					tbtn.Type = TileButtonType.ShuntSignalButton;
				} else if (grp.ID.Contains("COVER")) {
					tbtn.Type = TileButtonType.CoverSignalButton;

					// A cover button on a tile that has both signals treats them as a pair. Both
					// are set to permanent proceed and made each other's cover partner, and the
					// index key is a DoubleSignal wrapper rather than either signal.
					if (tile.SignalB != null) {
						tbtn.SimObject = new DoubleSignal(tile.SignalA, tile.SignalB);
                        tile.SignalA.Classification = SignalClassification.PermanentProceed;
                        tile.SignalB.Classification = SignalClassification.PermanentProceed;
                        tile.SignalA.SignalAspect = Signal.VisualAspect.Proceed;
                        tile.SignalB.SignalAspect = Signal.VisualAspect.Proceed;
                        tile.SignalA.CoverSignalPartner = tile.SignalB;
                        tile.SignalB.CoverSignalPartner = tile.SignalA;
						ReverseLink(tbtn.SimObject, tbtn, buttonIndex);
					} else {
						// With only signal A, it alone becomes permanent proceed and its partner
						// is cleared.
						tbtn.SimObject = tile.SignalA;
                        tile.SignalA.Classification = SignalClassification.PermanentProceed;
                        tile.SignalA.SignalAspect = Signal.VisualAspect.Proceed;
                        tile.SignalA.CoverSignalPartner = null;
						ReverseLink(tbtn.SimObject, tbtn, buttonIndex);
					}
				}
			} else if (grp.ID.Contains("SIGNALB")) {
				tbtn.SimObject = tile.SignalB;
				ReverseLink(tile.SignalB, tbtn, buttonIndex);

				if (grp.ID.Contains("MAINSIGNAL")) {
					tbtn.Type = TileButtonType.MainSignalButton;
				} else if (grp.ID.Contains("SHUNTSIGNAL")) {
					tbtn.Type = TileButtonType.ShuntSignalButton;
				}  else if (grp.ID.Contains("COVER")) {
					tbtn.Type = TileButtonType.CoverSignalButton;
					tbtn.SimObject = new DoubleSignal(tile.SignalA, tile.SignalB);
					ReverseLink(tbtn.SimObject, tbtn, buttonIndex);
				}
			}
			
			// Matches the exact ID "BUTTONS". A single switch A is linked directly, and when both
			// slots are filled a DoubleSwitch wrapper is used. With only SwitchB set, neither
			// branch runs and the button has no object.
			if (grp.ID == "BUTTONS") {
				if (tile.SwitchB == null) {
					tbtn.SimObject = tile.SwitchA;
					tbtn.Type = TileButtonType.SwitchButton;
					ReverseLink(tile.SwitchA, tbtn, buttonIndex);
				} else if (tile.SwitchA != null && tile.SwitchB != null) {
					tbtn.SimObject = new DoubleSwitch(tile.SwitchA, tile.SwitchB);
					tbtn.Type = TileButtonType.SwitchButton;
					ReverseLink(tbtn.SimObject, tbtn, buttonIndex);
				}
			}
		}

		/// <summary>
		/// Null objects are skipped. For an object already indexed, the later button replaces the
		/// earlier one.
		/// </summary>
		private static void ReverseLink(object obj, TileButton button, Dictionary<object, TileButton> index) {
			if (obj != null) {
				index[obj] = button;
			}
		}

		/// <summary>
		/// Uses the tile's explicit end button if it has one. Otherwise it takes the one found by a
		/// route-network search from track "T" plus track A's description, in the given direction.
		/// Any exception during the search, including one caused by a missing track A, is swallowed
		/// and leaves no button found.
		/// </summary>
		private static void ConnectEndButton(Tile tile, Sim simulation, TileButton btn, RouteNetwork n, Direction dir, Dictionary<object, TileButton> buttonIndex) {
			EndButton ebn = null;
			string txt = "???";
		
			try {
				txt = n.GetFindFirstEndButton("T" + tile.TrackA.Description, dir);
                ebn = simulation.EndButtonByName(txt);
			} catch {
			}

			if (tile.EndButtonA != null) {
				btn.SimObject = tile.EndButtonA;
				ReverseLink(tile.EndButtonA, btn, buttonIndex);
			} else if (ebn != null) {
				btn.SimObject = ebn;
				ReverseLink(ebn, btn, buttonIndex);
			}

			if (btn.SimObject != null) {
				EndButton b = btn.SimObject as EndButton;

				// Merges route types across every button that points to the same end button. Main
				// then shunt gives Train, then Common. Shunt then main gives Shunt, then Common.
				// Repeated main buttons keep Train, and any other button type sets Common.
				switch (btn.Type) {
					case TileButtonType.MainEndButton:
						if (b.TypeOfRoute == EndButton.EBRouteType.Shunt) {
							b.TypeOfRoute = EndButton.EBRouteType.Common;
						} else {
							b.TypeOfRoute = EndButton.EBRouteType.Train;
						}
						break;
					case TileButtonType.ShuntEndButton:
						if (b.TypeOfRoute == EndButton.EBRouteType.Train) {
							b.TypeOfRoute = EndButton.EBRouteType.Common;
						} else {
							b.TypeOfRoute = EndButton.EBRouteType.Shunt;
						}
						break;
					default:
						b.TypeOfRoute = EndButton.EBRouteType.Common;
						break;
				}
			}
		}
	}
}
