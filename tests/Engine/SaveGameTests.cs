/*
 * Tests that a save keeps its data through the binary and XML forms and loads back into a running
 * station. A SimLoadSave is filled by hand or by Sim.Save, written with BinaryFormatter or Main's
 * file helpers, and read back. SaveAndLoad repeats the whole load sequence into a new Hengelo Sim,
 * so that engineering work, Almelo's to-do list and queued routes can be checked after loading.
 * The save editor test drives the form through reflection and its named controls, and a separate
 * test covers SerializableDictionary as XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml.Serialization;
using Common.Helpers;
using RenviRen;
using RenviRen.GamePlay;
using RenviRen.Interlocking;
using RenviRen.Serialization;
using RenviRen.Simulation;
using Signals_Basic.SaveEditor.Forms;
using Xunit;

namespace Signals.Tests
{
    public class SaveGameTests
    {
        [Fact]
        public void SaveGameKeepsItsDictionariesThroughTheBinarySave()
        {
            SimLoadSave save = new SimLoadSave();
            // The save gets one route entry, keyed by its start and end, and one shared light.
            save.routeData.Add("S12-E4", new SimLoadSave.RouteData { hash = "9f1c", active = true });
            SimLoadSave.SharedLightData light = new SimLoadSave.SharedLightData { id = "BOOM_1", previousLit = true };
            save.sharedLightData.Add(light);

            BinaryFormatter formatter = new BinaryFormatter();
            SimLoadSave loaded;
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, save);
                // The stream is set back to 0 after writing; otherwise Deserialize would start
                // reading at its end.
                stream.Position = 0;
                loaded = (SimLoadSave)formatter.Deserialize(stream);
            }

            Assert.Single(loaded.routeData);
            Assert.True(loaded.routeData["S12-E4"].active);
            Assert.Equal("9f1c", loaded.routeData["S12-E4"].hash);
            // The consists were never filled, yet they come back as an empty collection and not as
            // null.
            Assert.Empty(loaded.consists);
            Assert.Equal("BOOM_1", loaded.sharedLightData[0].id);
        }

        [Fact]
        public void TheGameLoadsItsOwnSaveAndRefusesOneNamingAForeignType()
        {
            // Hengelo saved with train 7914 on the line, as the Simulation menu's Save writes it.
            Sim sim = TestStation.LoadHengelo();
            // Sim.Save asks this handler for notepad lines; the line it adds is checked after the
            // load.
            sim.requestNotepadData += delegate(List<string> lines) { lines.Add("7914 late"); };
            // The clock moves in half-second steps through six minutes of game time, so that 7914
            // is on the line when the game is saved.
            DateTime end = sim.timer.Now.AddMinutes(6);
            while (sim.timer.Now < end)
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
            }
            SimLoadSave save = new SimLoadSave();
            sim.Save(save);
            // GetTempFileName creates an empty file; the finally block deletes it whether the
            // asserts pass or not.
            string path = Path.GetTempFileName();
            try
            {
                Signals_Basic.Main.SerializeToFile(save, path);
                SimLoadSave loaded = Signals_Basic.Main.DeserializeFromFile(path);
                Assert.Contains(loaded.consists.Values, c => c.id == "7914");
                Assert.Equal("7914 late", loaded.coreSimData.notepadData.Single());

                // The same save with a framework type that no save holds is refused as it is read.
                save.delegateObjs.Add(new SimLoadSave.DelegateObj { obj = new SimLoadSave.ObjMetaData { value = new Version(1, 0) } });
                // Writing the save with a Version in delegateObjs succeeds.
                Signals_Basic.Main.SerializeToFile(save, path);
                // Only the read fails, with a SerializationException.
                Assert.Throws<SerializationException>(() => Signals_Basic.Main.DeserializeFromFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheSaveEditorKeepsEditsToFieldsOfStructsAndOfListedAndQueuedStructs()
        {
            string path = Path.GetTempFileName();
            SimLoadSave save = new SimLoadSave();
            save.sharedLightData.Add(new SimLoadSave.SharedLightData { id = "BOOM_1" });
            // A new queue holds one conversation, so the editor shows a queued item under
            // outgoing.
            save.commSystemData.outgoing = new Queue<SimLoadSave.ConversationData>();
            save.commSystemData.outgoing.Enqueue(new SimLoadSave.ConversationData { id = "7914" });
            Signals_Basic.Main.SerializeToFile(save, path);

            using (SaveEditor editor = new SaveEditor())
            {
                editor.Show();
                // LoadBinary, MakeTree, the edits and SaveBinary are private, and they run in this
                // order: read the file, build the tree, change values, write back.
                Call(editor, "LoadBinary", path);
                Call(editor, "MakeTree");
                // Each path is the list of node texts from the top of the tree. List and queue
                // items are found by their id, as in BOOM_1 and 7914.
                Edit(editor, "5", "coreSimData", "revokationCount");
                Edit(editor, "True", "sharedLightData", "BOOM_1", "previousLit");
                Edit(editor, "True", "commSystemData", "outgoing", "7914", "answered");
                Call(editor, "SaveBinary", path);
            }

            // The file is deleted before the asserts, so a failing assert leaves no temporary file
            // behind.
            SimLoadSave saved = Signals_Basic.Main.DeserializeFromFile(path);
            File.Delete(path);
            // Each of the three edits must reach the file: a plain field, a field of a listed item
            // and a field of a queued item.
            Assert.Equal(5, saved.coreSimData.revokationCount);
            Assert.True(saved.sharedLightData[0].previousLit);
            Assert.True(saved.commSystemData.outgoing.Peek().answered);
        }

        private static void Call(SaveEditor editor, string method, params object[] arguments)
        {
            // A failure inside the invoked method reaches the test wrapped in a
            // TargetInvocationException.
            typeof(SaveEditor).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, arguments);
        }

        /// <summary>Selects the node at the given path of names in the editor's tree, types value and commits it.</summary>
        private static void Edit(SaveEditor editor, string value, params string[] names)
        {
            // Find with true also searches nested controls; if no control is called tree, [0]
            // throws.
            TreeView tree = (TreeView)editor.Controls.Find("tree", true)[0];
            TreeNodeCollection nodes = tree.Nodes;
            foreach (string name in names)
            {
                // Single needs each name to be unique among the nodes at its level. Each node is
                // selected in turn before the search goes down into its children.
                tree.SelectedNode = nodes.Cast<TreeNode>().Single(node => node.Text == name);
                nodes = tree.SelectedNode.Nodes;
            }
            // The first child of editPanel is taken as the value editor, and it must hold exactly
            // one TextBox and one Button.
            Control valueEditor = editor.Controls.Find("editPanel", true)[0].Controls[0];
            valueEditor.Controls.OfType<TextBox>().Single().Text = value;
            // PerformClick commits the typed value as a user's click would.
            valueEditor.Controls.OfType<Button>().Single().PerformClick();
        }

        [Fact]
        public void DictionaryWritesAndReadsItsEntriesAsXml()
        {
            SerializableDictionary<string, int> tracks = new SerializableDictionary<string, int>();
            tracks.Add("T101", 3);
            // An entry with value 0 checks that a default value still makes the round trip.
            tracks.Add("T102", 0);
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));

            SerializableDictionary<string, int> read;
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, tracks);
                // Keys are written as string elements, the element name XmlSerializer uses for a
                // string.
                Assert.Contains("<string>T101</string>", writer.ToString());
                using (StringReader reader = new StringReader(writer.ToString()))
                {
                    read = (SerializableDictionary<string, int>)serializer.Deserialize(reader);
                }
            }

            Assert.Equal(2, read.Count);
            Assert.Equal(3, read["T101"]);
            Assert.Equal(0, read["T102"]);
        }

        [Fact]
        public void AnEngineeringWorkerOnTheLineWhenSavedIsAnsweredAfterLoading()
        {
            // The first engineering work asks for its track now; the worker's call waits on BASA.
            Sim sim = TestStation.LoadHengelo();
            // Running, then moving the first work's start to now, then running again makes the
            // worker begin calling before the save.
            TestStation.Run(sim, 2);
            sim.works.ToList()[0].StartTime = sim.timer.Now;
            TestStation.Run(sim, 2);

            Sim loaded = SaveAndLoad(sim);
            EngineeringWorkItem work = loaded.works.ToList()[0];
            // After loading, the work is still calling, so the pending call came back with it.
            Assert.True(work.Calling);

            // The dispatcher refuses: the call ends and the worker asks again 2 to 4 minutes later.
            loaded.commSystem.DynamicIncoming["BASA"].Peek().State = 6;
            // Setting the conversation's State ends the call at once, with no update run in
            // between.
            Assert.False(work.Calling);
            // Only the lower bound of the new start is checked.
            Assert.True(work.StartTime > loaded.timer.Now.AddMinutes(1));
        }

        [Fact]
        public void ARouteActionOfAlmeloThatNeedsPermissionStillWaitsForItAfterLoading()
        {
            Sim sim = TestStation.LoadHengelo();
            // Find gives null if no neighbour has ID AML, and the next line would then fail.
            AIDispatcher almelo = sim.Neighbours.Find(n => n.ID == "AML");
            almelo.ToDoList.Add(new AI_RouteAction(almelo, sim.SignalByName("AML1"), sim.EndButtonByName("102"),
                sim.TrackByDescription("AML_1"), "", 1, Signal.AutoHandler.HandleType.Permission));

            Sim loaded = SaveAndLoad(sim);

            // The loaded action still has MustWaitOnPermission set.
            Assert.True(loaded.Neighbours.Find(n => n.ID == "AML").ToDoList[0].MustWaitOnPermission);
        }

        [Fact]
        public void ASaveWhoseQueuedRouteTheStationNoLongerHasStillLoads()
        {
            // A route waiting on its relay, and prepared, that the station's routes no longer hold: its hash matches none.
            Sim sim = TestStation.LoadHengelo();
            Route gone = new Route(sim.routeList.Cast<Route>().First(r => r.StartSignal.Description == "102"));
            // Adding ES_1 makes the copy differ from the route it was taken from.
            gone.AddTrack(sim.TrackByDescription("ES_1"));
            sim.routeList.ToCallShuntRoutes.Add(gone, new RouteList.RouteSettingVariables());
            // The route is both queued and prepared, so the load meets it in both lists.
            sim.routeList.PreparedShuntRoutes.Add(gone);

            Sim loaded = SaveAndLoad(sim);
            // After a short run both lists are empty: the load dropped the route it could not
            // match instead of failing.
            TestStation.Run(loaded, 2);

            Assert.Empty(loaded.routeList.ToCallShuntRoutes);
            Assert.Empty(loaded.routeList.PreparedShuntRoutes);
        }

        /// <summary>
        /// Saves the simulation as Main.SaveSimulation does, through the binary file form, and loads it
        /// into a new Hengelo as Main.LoadExisting does.
        /// </summary>
        private static Sim SaveAndLoad(Sim sim)
        {
            SimLoadSave save = new SimLoadSave();
            // An empty handler answers the notepad request with no lines.
            sim.requestNotepadData += delegate (List<string> lines) { };
            sim.Save(save);
            // The round trip runs in memory through BinaryFormatter, with no file.
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, save);
                stream.Position = 0;
                save = (SimLoadSave)formatter.Deserialize(stream);
            }

            // The new Sim is built for Hengelo again, with the same start time as the shipped
            // game.
            Sim loaded = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
            loaded.TempLoadData = save;
            loaded.DPIScale = 1f;
            Signals_Basic.SettingsAlt.SettingsOverride settings = new Signals_Basic.SettingsAlt.SettingsOverride(Signals_Basic.Properties.Settings.Default);
            // The settings are read from the save, not from the defaults alone.
            settings.Load(save);
            loaded.Settings = settings;
            // Loading, the timetable metadata and its file name are all set before either Load
            // call.
            loaded.Loading = true;
            loaded.timeTableMetaData = save.timeTableMetaData;
            loaded.timeTableFileName = save.timeTableFileName;
            // Load(false) runs first, as for a new game, and then Load(save) applies the saved
            // state on top of it.
            loaded.Load(false);
            loaded.Load(save);
            return loaded;
        }
    }
}
