using System;
using System.Collections.Generic;
using RenviRen.TimeTable;

namespace RenviRen.Infrastructure.Platforms
{
    /// <summary>
    /// A timetable path template (table TimeTablePathTemplates): the stops of a train path whose
    /// times count from the reference time a timetable assignment order gives.
    /// </summary>
    public class PlatformItemListTemplate
    {
        private readonly string itinerary;
        private readonly Simulation.Sim simulation;

        public int ID { get; private set; }
        public string TrainType { get; private set; }
        public string HeadedTowards { get; private set; }
        public string StopTemplateDescription { get; private set; }

        /// <summary>
        /// The template's name by upper-case language code (EN, NL, DE).
        /// </summary>
        public Dictionary<string, string> Names { get; private set; }

        public PlatformItemListTemplate(int ID, string itinerary, string trainType, string headedTowards,
            string stopTemplateDescription, Dictionary<string, string> names, Simulation.Sim simulation)
        {
            this.ID = ID;
            this.itinerary = itinerary;
            this.TrainType = trainType;
            this.HeadedTowards = headedTowards;
            this.StopTemplateDescription = stopTemplateDescription;
            this.Names = names;
            this.simulation = simulation;
        }

        /// <summary>
        /// The stops of the itinerary (in the timetable's stop format), each time taken as an
        /// offset from referenceTime: "00:12" is twelve minutes after it.
        /// </summary>
        public PlatformItemList Generate(DateTime referenceTime)
        {
            PlatformItemList stops = new PlatformItemList();
            TimeTableItem.ParseRawPlatformData(itinerary, stops, referenceTime.Date, simulation);
            foreach (PlatformItem stop in stops)
            {
                if (stop.Depart < DateTime.MaxValue)
                    stop.Depart = stop.Depart.Add(referenceTime.TimeOfDay);
                if (stop.Arrive < DateTime.MaxValue)
                    stop.Arrive = stop.Arrive.Add(referenceTime.TimeOfDay);
            }
            return stops;
        }
    }

    /// <summary>
    /// The timetable path templates by ID.
    /// </summary>
    public class PlatformItemListTemplateManager
    {
        /// <summary>
        /// A template as a list shows it.
        /// </summary>
        public class Display
        {
            public int ID { get; private set; }
            public string Name { get; private set; }

            public Display(int ID, string name)
            {
                this.ID = ID;
                this.Name = name;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        private readonly Dictionary<int, PlatformItemListTemplate> templates = new Dictionary<int, PlatformItemListTemplate>();

        public void Add(int ID, PlatformItemListTemplate template)
        {
            templates.Add(ID, template);
        }

        public bool Contains(int ID)
        {
            return templates.ContainsKey(ID);
        }

        public PlatformItemListTemplate this[int ID]
        {
            get { return templates[ID]; }
        }

        /// <summary>
        /// The destinations the templates head for, each once, sorted; a template list is
        /// filtered by one of them.
        /// </summary>
        public IEnumerable<string> Filters
        {
            get
            {
                SortedSet<string> filters = new SortedSet<string>();
                foreach (PlatformItemListTemplate template in templates.Values)
                {
                    if (!string.IsNullOrEmpty(template.HeadedTowards))
                        filters.Add(template.HeadedTowards);
                }
                return filters;
            }
        }

        /// <summary>
        /// The templates heading for filter, named in language, in ID order.
        /// </summary>
        public List<Display> GetDisplayList(string language, string filter)
        {
            List<Display> list = new List<Display>();
            List<int> ids = new List<int>(templates.Keys);
            ids.Sort();
            foreach (int ID in ids)
            {
                PlatformItemListTemplate template = templates[ID];
                if (template.HeadedTowards == filter)
                {
                    string name;
                    template.Names.TryGetValue(language.ToUpperInvariant(), out name);
                    list.Add(new Display(ID, name ?? string.Empty));
                }
            }
            return list;
        }
    }
}
