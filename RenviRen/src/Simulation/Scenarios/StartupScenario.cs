/*
 * Loads a startup scenario from an XML file and fills in its description, start date and time,
 * instructions and the sim file to run. The constructor reads the file as UTF-8, strips XML
 * comments and hands the document to Parse. Parse throws when the Startup, Instructions or Source
 * data is missing, and the constructor catches that, shows an error box and sets Valid to false.
 * The language ID has to be set before parsing, because the description, instruction and source
 * choices all compare against it.
 */
using System;
using System.Text;
using RenviRen;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Common.Helpers;

namespace RenviRen.Simulation.Scenarios
{
	/// <summary>
	/// A scenario that starts a simulation, includes start time and date, description, and file location of simulation file.
	/// </summary>
	public class StartupScenario : Scenario
	{
		/// <summary>
		/// File name of the Sim file that should be started when starting this scenario
		/// </summary>
		public string SimFileName { get; set; }

		/// <summary>
		/// Instantiate a new scenario.
		/// </summary>
		/// <param name="scenarioPath">Path of the scenario file</param>
		public StartupScenario(string scenarioPath, string language) : base()
		{
			XmlDataDocument scenarioDoc = new XmlDataDocument();
			scenarioDoc.XmlResolver = null;
			string scenarioName = "UNKNOWN_SCNARIO";

			try
			{
				// GetParent gives the containing folder, so a path like
				// Scenarios/Harbour/startup.xml yields "Harbour"; if the call fails, the
				// placeholder name stays for use in error messages.
				scenarioName = Directory.GetParent(scenarioPath).Name;
			}
			catch
			{
				// no action
			}

			// Set before Parse runs, because Parse picks language-specific text by this ID.
			this.languageID = language;

			FileInfo fi = new FileInfo(scenarioPath);

			if (fi.Exists)
			{
				try
				{
					// Malformed XML and missing elements both surface as exceptions caught below,
					// so a bad file gives a message box rather than an unhandled error.
					scenarioDoc.LoadXml(StringHelper.StripXMLComments(File.ReadAllText(scenarioPath, System.Text.Encoding.UTF8)));
					Parse(scenarioDoc);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Unable to load scenario '" + scenarioName + "': data is missing or incorrect.  " +
						"Further details:" + Environment.NewLine + Environment.NewLine + ex.Message,
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.Valid = false;
				}
			}
			else
			{
				MessageBox.Show("Unable to load scenario.  The path " +
					Environment.NewLine + Environment.NewLine + scenarioPath + Environment.NewLine + Environment.NewLine +
					"does not exist.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Valid = false;
			}
		}

		private void Parse(XmlDocument scenarioXML)
		{
			// Only the first Startup element is read; with none, the indexer returns null and the
			// next line throws, which ends up as the invalid-scenario message.
			XmlElement startupNode = (XmlElement)scenarioXML.GetElementsByTagName("Startup")[0];

			// A plain description attribute wins over every language variant; a variant is used
			// only when it is absent and languageID matches that variant.
			if (startupNode.HasAttribute("description"))
			{
				this.description = startupNode.Attributes["description"].Value;
			}
			else if (startupNode.HasAttribute("descriptionEN") && languageID == "en")
			{
				this.description = startupNode.Attributes["descriptionEN"].Value;
			}
			else if (startupNode.HasAttribute("descriptionNL") && languageID == "nl")
			{
				this.description = startupNode.Attributes["descriptionNL"].Value;
			}
			else if (startupNode.HasAttribute("descriptionDE") && languageID == "de")
			{
				this.description = startupNode.Attributes["descriptionDE"].Value;
			}

			if (startupNode.HasAttribute("startDate") && startupNode.HasAttribute("startTime"))
			{
				// Date and time are joined with a space and parsed with invariant culture, so
				// "2010-05-01" and "08:30" give 1 May 2010 08:30 whatever the user's locale.
				this.startDateTime = DateTime.Parse(startupNode.Attributes["startDate"].Value + " " + startupNode.Attributes["startTime"].Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				throw new Exception("Scenario does not have a valid startDate or startTime!");
			}

			XmlNodeList instructionsNode = scenarioXML.GetElementsByTagName("Instructions");

			// Exactly one Instructions element is required; zero or several both throw.
			if (instructionsNode.Count == 1)
			{
				this.ParseInstructions(instructionsNode[0]);
			}
			else
			{
				throw new Exception("Scenario does not have Instructions!");
			}

			XmlNodeList sourcesNode = scenarioXML.GetElementsByTagName("Source");

			if (sourcesNode.Count == 1)
			{
				this.ParseSource(sourcesNode[0]);
			}
			else
			{
				throw new Exception("Scenario does not have a Source!");
			}
		}

		private void ParseInstructions(XmlNode xmlNode)
		{
			XmlNodeList instructionNodes = xmlNode.ChildNodes;
			XmlElement tmpElement;

			foreach (XmlNode instructionNode in instructionNodes)
			{
				tmpElement = (XmlElement)instructionNode;

				// Only children whose language attribute equals LanguageID are used; a later
				// matching child with the same name overwrites an earlier one.
				if (tmpElement.HasAttribute("language") && instructionNode.Attributes["language"].Value == this.LanguageID)
				{
					if (tmpElement.LocalName == "MainText")
					{
						this.MainText = tmpElement.InnerText.Trim();
					}
					if (tmpElement.LocalName == "ShortText")
					{
						this.ShortText = tmpElement.InnerText.Trim();
					}
					if (tmpElement.LocalName == "AdditionalInstructions")
					{
						this.Path = tmpElement.InnerText.Trim();
					}
				}
			}
		}

		private void ParseSource(XmlNode xmlNode)
		{
			XmlNodeList xmlNodes = xmlNode.ChildNodes;

			foreach (XmlNode node in xmlNodes)
			{
				// The first Source child whose language matches wins; if none matches, SimFileName
				// stays unset.
				if (node.Attributes["language"].Value == this.languageID)
				{
					this.SimFileName = node.InnerText.Trim();
					break;
				}
			}
		}
	}
}
