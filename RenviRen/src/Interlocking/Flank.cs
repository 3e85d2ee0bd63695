/*
 * Holds flank protection for an interlocking: each Flank ties a trigger track to switches that
 * must stand in given positions, and FlankList keeps these flanks grouped by track. The Load
 * methods read XML in which each Trigger element names a track, each child element is one flank
 * with a hash attribute, and each grandchild is one switch with id, Wish and LiberalWish
 * attributes and its state as an integer in the text. Show occupies the trigger and throws and
 * locks the switches, while Hide frees them again. ToString serves as a flank's identity for its
 * MD5 hash and for WithString.
 */
using System;
using System.Collections.Generic;
using System.Text;

using RenviRen.Infrastructure;
using RenviRen.Simulation;

using System.Security.Cryptography;
using System.Xml ;

namespace RenviRen.Interlocking {

    public class Flank	{
		private Track trigger = null;
		private List <FlankItem> protections = null;
		
		/// <summary>
		/// An empty string means the hash is not yet computed, so the Hash getter rebuilds it on
		/// its next read.
		/// </summary>
		private string hash = "";
		

		public Flank() {
			protections = new List <FlankItem>();			
		}

		~Flank() {
			protections.Clear();
			protections = null;
			trigger = null;
		}
	
	
		public FlankItem this [int index] {
			get {
				return protections[index];
			}
			set {
				protections[index] = value;
			}
		}
		
		public Switch[] Switches {
			get {
				Switch[] sl = new Switch[protections.Count];
				for (int i=0; i < protections.Count; i++) {
					sl[i] = protections[i].Item;
				}
				return sl;
				
			}
		}
		
		
		/// <summary>
		/// Switches marked LiberalWish are skipped, while Wish switches must still match their real
		/// position. With no switches the result is true. If switch A must be in state 1 and is in
		/// 0, and switch B is a liberal wish, the result is false because of A alone.
		/// </summary>
		public bool Ready {
			get {
				bool readyToGo = true;
				foreach (FlankItem fi in protections) {
					if (! fi.LiberalWish) {
						readyToGo = readyToGo && (fi.Item.SwitchStateRealLife == fi.RequiredState);					
					}
				}
				return readyToGo;
			}
		}

		
		public RenviRen.Infrastructure.Track Trigger {
			get { return trigger; }
			set { trigger = value; }
		}

		public int Count {
			get {
				return protections.Count;
			}
		}

		/// <summary>
		/// Shows the first character of the state name, and a LiberalWish suffix replaces a Wish
		/// suffix when both flags are set.
		/// </summary>
		public string [] Text {
			get {
				string [] l = new string[Count];
				for (int i=0; i<Count; i++) {
					string suf = "";
					if (protections[i].Wish) suf = "{ Wish }";
					if (protections[i].LiberalWish) suf = "{ Liberal Wish }";
					l[i] = protections[i].Item.Description + ": " + protections[i].RequiredState.ToString()[0] + " " + suf;
				}
				return l;
			}
		}

		/// <summary>
		/// Needs a trigger to be set. The Hash and WithString methods both depend on this exact
		/// text.
		/// </summary>
		public override string ToString () {
			StringBuilder sb = new StringBuilder();
			sb.Append ("Track " + trigger.Description);	
			foreach (FlankItem fi in protections) {
				sb.Append(" " + fi.ToString());
			}
			return sb.ToString();
		}




		/// <summary>
		/// An existing entry for the same switch is updated in place rather than added twice. When
		/// isWish is true the loop breaks before LiberalWish is assigned, so the old liberal flag
		/// is kept: an entry with LiberalWish true that is updated with isWish true and
		/// isLiberalWish false keeps LiberalWish true.
		/// </summary>
		public void AddSwitch(Switch switchItem, Switch.State requiredState, bool isWish, bool isLiberalWish) {
			bool found = false;
			foreach (FlankItem fi in protections) {
				if (fi.Item == switchItem) {
					found = true;
				    fi.RequiredState = requiredState;
				    fi.Wish = isWish;
				    if (fi.Wish) break;
				    fi.LiberalWish = isLiberalWish;
				    break;
				}
			}
			
		   if (! found) {
				   protections.Add(new FlankItem(switchItem, requiredState, isWish, isLiberalWish));	
		   }
			
	    }
		
		/// <summary>
		/// On first read this hashes the ASCII bytes of ToString with MD5 and gives 32 uppercase
		/// hex characters. The value is cached, so switches added later do not change it unless
		/// Hash is set to "" first. Flanks loaded from XML take their hash from the file as given.
		/// </summary>
		public string Hash {
			get {
				if (hash == "") {
					StringBuilder sb = new StringBuilder ();
					sb.Append(ToString());
					byte[] buffer = System.Text.Encoding.ASCII.GetBytes(sb.ToString());
				    byte[] hashValue = new MD5CryptoServiceProvider().ComputeHash(buffer);
				    StringBuilder newstr = new System.Text.StringBuilder(hashValue.Length);
				    for (int i = 0; i < hashValue.Length; i++) {
				        newstr.Append(hashValue[i].ToString("X2"));
				    }
					hash = newstr.ToString();
				}
				return hash;
			}
			set {
				hash = value;
			}
		}
		
		

		/// <summary>
		/// Occupies the trigger track first and then sets and locks every switch in list order.
		/// </summary>
		public void Show () {
			Trigger.Occupy();
			foreach (FlankItem fi in protections) {
				fi.Show();
			}
		}
		
		public void Hide () {
			Trigger.Deoccupy();
			foreach (FlankItem fi in protections) {
				fi.Hide();
			}
		}
		
		public string ListString{
			get {
				return ToString();
			}
		}
		
		/// <summary>
		/// Compares switch descriptions and returns the first match, or null when none matches.
		/// </summary>
		public FlankItem WithName(string name) {
			FlankItem result = null;
			foreach(FlankItem fi in protections) {
				if (name == fi.Item.Description) {
					result =  fi;
					break;
				}
			}
			return result;
		}

   }

   
	 /// <summary>
	 /// Holds one switch of a flank together with its required state and its Wish and LiberalWish
	 /// flags.
	 /// </summary>
	 public class FlankItem {
		
		private Switch item = null;
		private bool wish = false;
		private Switch.State requiredState = new Switch.State();
	    private bool liberalWish = false;
		
		public FlankItem (Switch item, Switch.State requiredState, bool isWish, bool isLiberalWish) {
			this.item = item;
			this.requiredState = requiredState;
			Wish = isWish;
			LiberalWish = isLiberalWish;
		}
		
		public FlankItem() {
		}


		~FlankItem() {
			item = null;
		}
		
		public bool Wish {
			get { 
				return wish; 
			}
			set { 
				 wish = value;
			}
		}
		
		public bool LiberalWish {
			get {
				return liberalWish;
			}
			set {
				liberalWish = value;
			}
		}

		public Switch Item {
			get { return item; } 
			set { item = value;}
		}

		public Switch.State RequiredState {
			get {return requiredState;}
			set {requiredState = value;} 

		}

		/// <summary>
		/// Sound is muted while the state is written, and the switch is locked only once it is set.
		/// A coupled switch gets the same state and is locked too.
		/// </summary>
		public void Show() {
			item.Locked = false;
			item.SuppressSound = true;
			item.SwitchState = RequiredState;
			if (item.CoupledWith != null) { // a crossing CW
				item.CoupledWith.SuppressSound = true;
				item.CoupledWith.SwitchState = RequiredState;
				item.CoupledWith.SuppressSound = false;
				item.CoupledWith.Locked = true;
			}
			item.SuppressSound = false;
			item.Locked = true;
		}
		
		/// <summary>
		/// Only unlocks the switch and its coupled switch; the positions set by Show stay as they
		/// are.
		/// </summary>
		public void Hide() {
			item.Locked = false;
			if (item.CoupledWith != null) { // a crossing CW
				item.CoupledWith.Locked = false;
			}				
			
		}
		
		
	    public override string ToString() {
		  StringBuilder sb = new StringBuilder();
		  sb.Append("Sw ");
		  sb.Append(Item.Description);
		  sb.Append(" in ");
		  sb.Append(requiredState.ToString()[0]);
		  if (Wish) sb.Append(" {Wish} ");
	      if (LiberalWish) sb.Append(" {Liberal Wish} ");
		  return sb.ToString();
	    }		
	}
	
	/// <summary>
	/// Maps each trigger track to its flanks. The hash index is built lazily by WithHash from the
	/// flanks present at its first call.
	/// </summary>
	public class FlankList {
	    private Sim simulation = null;
	    private Dictionary <Track, List <Flank>> flanks = null;
  	    private Dictionary <string, Flank> indexed = null;

		public FlankList(Sim simulation) {
			this.simulation = simulation;
			flanks = new Dictionary <Track, List <Flank>> ();
		}
		
		~FlankList() {
			simulation = null;
			foreach (KeyValuePair <Track, List <Flank>> flankPair in flanks) {
				flankPair.Value.Clear();
			}
			flanks.Clear();
			flanks = null;
			if (indexed != null) indexed.Clear();
		}
		
		public string[] All {
			get {
				List <string> fll = new List <string> ();
				foreach (KeyValuePair <Track, List <Flank>> flankPair in flanks) {
					foreach (Flank fl in flankPair.Value) {
						fll.Add(fl.ToString());
					}
				}
				return  fll.ToArray();
			}
		}
		
		/// <summary>
		/// Gives an empty array for a null track or a track with no flanks.
		/// </summary>
		public string[] Filter(Track tk) {
			List < string> sls = new List<string>();
			if (tk != null && flanks.ContainsKey(tk)) {
				foreach (Flank fl in flanks[tk]) {
					sls.Add(fl.ToString());
				}
			
			}
			return sls.ToArray();
		}
		
		
		/// <summary>
		/// Each Trigger element adds a new key with Dictionary.Add, which throws if that track
		/// already has an entry. Unlike the file loaders, it does not check for duplicate hashes.
		/// </summary>
		public void Load(string flankList) {
			XmlDocument xmldoc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while parsing.
			xmldoc.XmlResolver = null;
		 	xmldoc.LoadXml(flankList);
			XmlNodeList triggerNodes = xmldoc.GetElementsByTagName("Trigger");
			foreach (XmlNode triggerNode in triggerNodes) {
				Track tk = simulation.TrackByDescription(triggerNode.Attributes["Name"].Value);
				List <Flank> fl = new List <Flank> ();
				foreach (XmlNode flankNode in triggerNode.ChildNodes) {
					Flank f = new Flank();
					f.Hash = flankNode.Attributes["hash"].Value;
					f.Trigger = tk;
					foreach (XmlNode item in flankNode.ChildNodes) {
						f.AddSwitch(simulation.SwitchByNumber(Convert.ToInt32(item.Attributes["id"].Value)),
								 (Switch.State) Convert.ToInt32(item.InnerText),
								 Convert.ToBoolean(item.Attributes["Wish"].Value),
								 Convert.ToBoolean(item.Attributes["LiberalWish"].Value)
							     );
					}
					fl.Add(f);
				}
				flanks.Add(tk, fl);
			}
		}
		

		
		/// <summary>
		/// Flanks count as duplicates when their stored hash strings are equal, and only flanks
		/// under the same track are compared.
		/// </summary>
		private static bool Duplicate(Dictionary <Track, List <Flank>> flankData, Track tk, string hash) {
			bool duplicate = false;
			if (flankData.ContainsKey(tk)) {
				foreach(Flank fl in flankData[tk]) {
					duplicate = (fl.Hash == hash);
					if (duplicate) break;
				}
			}
			return duplicate;
		}
		
		/// <summary>
		/// Gives null, not an empty list, for a track without flanks.
		/// </summary>
		public List <Flank> FlanksOfTrack (Track tk) {
			if (! flanks.ContainsKey(tk)) 
				return null;
			return flanks[tk];
		}
		
		/// <summary>
		/// Merges into the caller's dictionary by appending to any list that track already has,
		/// with no duplicate check. The returned count is never incremented, so it is always 0.
		/// </summary>
		public static int Load(string fileName, Dictionary <Track, List <Flank>> flankData, Sim simul) {
			int count = 0;
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.XmlResolver = null;
		 	xmldoc.Load(fileName);
			XmlNodeList triggerNodes = xmldoc.GetElementsByTagName("Trigger");
			foreach (XmlNode triggerNode in triggerNodes) {
				Track tk = simul.TrackByDescription(triggerNode.Attributes["Name"].Value);
				List <Flank> fl;
				if (flankData.ContainsKey(tk)) {
					fl = flankData[tk];
				} else {
					fl = new List<Flank>();
				}
				foreach (XmlNode flankNode in triggerNode.ChildNodes) {
					Flank f = new Flank();
					f.Trigger = tk;
					f.Hash = flankNode.Attributes["hash"].Value;
					foreach (XmlNode item in flankNode.ChildNodes) {
						f.AddSwitch(simul.SwitchByNumber(Convert.ToInt32(item.Attributes["id"].Value)),
							(Switch.State) Convert.ToInt32(item.InnerText),
							Convert.ToBoolean(item.Attributes["Wish"].Value),
							Convert.ToBoolean(item.Attributes["LiberalWish"].Value)
							);
					}
					fl.Add(f);
				}
				if (! flankData.ContainsKey(tk)) {
					flankData.Add(tk, fl);
				}
			}
			return count;
		}
		
		/// <summary>
		/// Skips any flank whose hash already exists under its track and returns how many were
		/// skipped: with three flanks in the file and one already loaded, two are added and 1 is
		/// returned. For a track not yet present, its new list joins flanks only after its loop, so
		/// hashes inside that one Trigger element are not compared with each other.
		/// </summary>
		public int Load(string fileName, Sim simul) {
			int count = 0;
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.XmlResolver = null;
		 	xmldoc.Load(fileName);
			XmlNodeList triggerNodes = xmldoc.GetElementsByTagName("Trigger");
			foreach (XmlNode triggerNode in triggerNodes) {
				Track tk = simul.TrackByDescription(triggerNode.Attributes["Name"].Value);
				List <Flank> fl;
				if (flanks.ContainsKey(tk)) {
					fl = flanks[tk];
				} else {
				    fl = new List <Flank>();
				}
				foreach (XmlNode flankNode in triggerNode.ChildNodes) {
					if (! Duplicate(flanks, tk, flankNode.Attributes["hash"].Value)) {
					  Flank f = new Flank();
					  f.Hash = flankNode.Attributes["hash"].Value;
					  f.Trigger = tk;
					  foreach (XmlNode item in flankNode.ChildNodes) {
						f.AddSwitch(simul.SwitchByNumber(Convert.ToInt32(item.Attributes["id"].Value)),
								(Switch.State) Convert.ToInt32(item.InnerText),
								Convert.ToBoolean(item.Attributes["Wish"].Value),
								Convert.ToBoolean(item.Attributes["LiberalWish"].Value)
							    );
					  }
					  fl.Add(f);
					} else {
						count += 1;
					}
				}

				if (! flanks.ContainsKey(tk)) {
					flanks.Add(tk, fl);
				}
			}
			return count;
		}


        /// <summary>
        /// Returns the first flank whose ToString equals s, searching every track, or null if none
        /// matches.
        /// </summary>
        public Flank WithString(string s) {
		    Flank result = null;
		    foreach(KeyValuePair <Track, List <Flank>> kv in flanks) {
			    foreach(Flank fl in kv.Value) {
				    if (s == fl.ToString()) {
					    result = fl;
					    break;
				    }
			    }
			    if (result != null) break;
		    }
		    return result;
	    }
	  
	    
	    /// <summary>
	    /// When several flanks share a hash, the first one met while building the index is kept.
	    /// </summary>
	    public Flank WithHash(string hash) {
		    if (indexed == null) {
			  indexed = new Dictionary<string, Flank>();
			  foreach(KeyValuePair <Track, List <Flank>> kv in flanks) {
			    foreach(Flank fl in kv.Value) {
					if (! indexed.ContainsKey(fl.Hash)) {
			           indexed.Add(fl.Hash, fl);
					}
			    }
			  }
		    }
		    if (indexed.ContainsKey(hash)) {
			    return indexed[hash];
		    } else {
			    return null;
		    }
	    }
  }

}
