using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using RenviRen;
using RenviRen.Serialization;
using Xunit;

namespace Signals.Tests
{
    public class SaveGameTests
    {
        [Fact]
        public void SaveGameKeepsItsDictionariesThroughTheBinarySave()
        {
            SimLoadSave save = new SimLoadSave();
            save.routeData.Add("S12-E4", new SimLoadSave.RouteData { hash = "9f1c", active = true });
            SimLoadSave.SharedLightData light = new SimLoadSave.SharedLightData { id = "BOOM_1", previousLit = true };
            save.sharedLightData.Add(light);

            // Round-tripping through BinaryFormatter checks that the save's dictionaries and lists
            // survive the binary save.
            BinaryFormatter formatter = new BinaryFormatter();
            SimLoadSave loaded;
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, save);
                stream.Position = 0;
                loaded = (SimLoadSave)formatter.Deserialize(stream);
            }

            Assert.Single(loaded.routeData);
            Assert.True(loaded.routeData["S12-E4"].active);
            Assert.Equal("9f1c", loaded.routeData["S12-E4"].hash);
            // A collection that was never filled still comes back as an empty collection, not
            // null.
            Assert.Empty(loaded.consists);
            Assert.Equal("BOOM_1", loaded.sharedLightData[0].id);
        }

        [Fact]
        public void DictionaryWritesAndReadsItsEntriesAsXml()
        {
            SerializableDictionary<string, int> tracks = new SerializableDictionary<string, int>();
            tracks.Add("T101", 3);
            // A zero value checks that entries holding the default are written and read too.
            tracks.Add("T102", 0);
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));

            SerializableDictionary<string, int> read;
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, tracks);
                // Keys are written as string elements.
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
    }
}
