/*
 * Reads the panel's "redcap" XML once, when the manager is constructed, and builds one RedCap per
 * Location element, keyed by its name. Each location's name, title, optional callWalkie flag and
 * destination directions are read. Any exception while parsing stops the loop and is traced, and
 * the locations added before it are kept. Lookups by location name ignore case, both through
 * Exists and through the indexer.
 */
namespace RenviRen.GamePlay.WrittenOrders {
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using RenviRen.Simulation;
    using RenviRen.Vehicles;

    // RedCapManager parses the red cap locations from the panel data.  Each red cap hands railroad crossing orders
    // to trains stopping at its location that are headed for one of its destinations.
    public class RedCapManager
    {
        public RedCapManager(Sim simulation)
        {
            this._simulation = simulation;

            string data = this.simulation.rmPanel.GetString("redcap");
            this.Parse(data);
        }

        // <Location> tags name the stations where trains are issued crossing orders.
        private void Parse(string data)
        {
            if (!String.IsNullOrEmpty(data))
            {
                var doc = new XmlDataDocument();
                // Leaves the resolver unset, so the document doesn't fetch external DTDs or
                // entities while loading.
                doc.XmlResolver = null;

                try
                {
                    doc.LoadXml(data);

                    XmlNodeList locations = doc.GetElementsByTagName("Location");
                    foreach (XmlNode node in locations)
                    {
                        // If the name or title attribute is missing, this throws. The catch below
                        // then ends parsing.
                        string locationAttName = node.Attributes["name"].Value;
                        string locationAttTitle = node.Attributes["title"].Value;
                        XmlElement elem = node as XmlElement;

                        bool callWalkie = false;
                        if (elem.HasAttribute("callWalkie"))
                        {
                            // A callWalkie value that doesn't parse leaves callWalkie false.
                            Boolean.TryParse(elem.Attributes["callWalkie"].Value, out callWalkie);
                        }

                        Dictionary<string, Direction> entries = this.ParseDestinations(node);

                        // The check ignores case, so "Woodf" and "WOODF" collide. The exception is
                        // caught below, so the remaining locations are skipped.
                        if (this.Exists(locationAttName))
                        {
                            throw new ArgumentException("Key '" + locationAttName + "' already exists in RedCapManager!");
                        }
                        this.RedCaps.Add(locationAttName, new RedCap(this, locationAttName, locationAttTitle, entries));
                        this.RedCaps[locationAttName].CallWalkie = callWalkie;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Error parsing RedCaps; remaining locations skipped: " + ex.Message);
                }
            }
        }

        // The single child of a <Location> tag holds the destinations with their directions.
        private Dictionary<string, Direction> ParseDestinations(XmlNode location)
        {
            Dictionary<string, Direction> entries = new Dictionary<string, Direction>();

            XmlNode childNode = null;
            // Destinations are read only when the Location has exactly one child node. Any other
            // count gives an empty dictionary.
            if (location.ChildNodes.Count == 1)
            {
                childNode = location.ChildNodes[0];
            }

            if (childNode != null)
            {
                foreach (XmlNode destination in childNode.ChildNodes)
                {
                    string attDir = destination.Attributes["dir"].Value;
                    Direction direction = Direction.Left;
                    if (attDir == "L")
                    {
                        direction = Direction.Left;
                    }
                    else if (attDir == "R")
                    {
                        direction = Direction.Right;
                    }
                    else
                    {
                        // dir must be exactly "L" or "R", and case matters. This exception reaches
                        // the catch in Parse.
                        throw new Exception("Error parsing RedCaps: attribute 'dir' must be either 'L or 'R'.");
                    }

                    // A repeated destination name makes Dictionary.Add throw, which also ends
                    // parsing.
                    entries.Add(destination.Attributes["name"].Value, direction);
                }
            }

            return entries;
        }

        // Returns true when the panel has a location defined with this name, case insensitive
        public bool Exists(string location)
        {
            // A linear scan that compares upper-cased strings, so it takes time in proportion to
            // the number of red caps.
            foreach (string key in this.RedCaps.Keys)
            {
                if (key.ToUpperInvariant() == location.ToUpperInvariant())
                {
                    return true;
                }
            }

            return false;
        }

        // Returns true when the panel has a location defined with this name; if so, 'actual' has the key value, case insensitive
        public bool Exists(string location, out string actual)
        {
            // When nothing matches, actual keeps the name that was passed in.
            actual = location;
            foreach (var kvp in this.RedCaps)
            {
                if (kvp.Key.ToUpperInvariant() == location.ToUpperInvariant())
                {
                    actual = kvp.Key;
                    return true;
                }
            }

            return false;
        }

        private Dictionary<string, RedCap> redCaps;
        private Dictionary<string, RedCap> RedCaps
        {
            get
            {
                return this.redCaps ?? (this.redCaps = new Dictionary<string, RedCap>());
            }
        }

        /// <summary>
        /// Lets callers run foreach over the manager and get location/RedCap pairs.
        /// </summary>
        public Dictionary<string, RedCap>.Enumerator GetEnumerator()
        {
            return this.RedCaps.GetEnumerator();
        }

        // Access to red caps by location
        public RedCap this[string location]
        {
            get
            {
                string actual;
                // Resolves the name ignoring case into the stored key. An unknown name throws
                // KeyNotFoundException.
                if (!this.Exists(location, out actual))
                {
                    throw new KeyNotFoundException("RedCap does not contain an entry for '" + location + "'.");
                }
                return this.RedCaps[actual];
            }
        }

        private Sim _simulation;

        internal Sim simulation
        {
            get
            {
                return this._simulation;
            }
        }
    }
}
