/*
 * Groups an ordered chain of interlocking routes so they can be handled as one. The first route
 * supplies the start signal and the last route supplies the end button, end signal and end object.
 * Activating or deactivating the group passes the flag down to every member route. The priority is
 * the sum of the member priorities. Reading it also recounts the switches the chain needs in
 * normal position.
 */
using System.Collections.Generic;
using System.Diagnostics;
using RenviRen.UI.Buttons;

namespace RenviRen.Interlocking
{
    [DebuggerDisplay("{StartSignal} -> { EndObject} Prio: {Priority}")]
    public class SuperRoute : List<Route>
    {
        /// <summary>
        /// Backing field for Description. It is set by both constructors.
        /// </summary>
        private string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Holds the count from the last read of Priority only. Nothing else updates it, so read
        /// Priority first when an up-to-date number is needed.
        /// </summary>
        public int NumberOfNormalSwitches { get; set; }

        #region Eigenschaften

        /// <summary>
        /// Die Priorität der Superroute
        /// </summary>
        public int Priority
        {
            // Adds up the route priorities and recounts normal-position switches in the same pass.
            // For example, routes with priorities 3 and 5 give 8. Every read resets the switch
            // count, and that includes the debugger display and ToString.
            get
            {
                int highestPrio = 0;
                // The reset to zero is what stops the count growing with each repeated read of
                // Priority.
                NumberOfNormalSwitches = 0;
                foreach (Route r in this)
                {
                    highestPrio += r.Priority;
                    // Items are walked backwards. Only the total matters, so the order has no
                    // effect on the result.
                    for (int i = r.Items.Length - 1; i >= 0; i--)
                    {
                        RouteItem item = r.Items[i];
                        if (item.AsSwitch != null && item.RequiredState == Infrastructure.Switch.State.Normal)
                        {
                            this.NumberOfNormalSwitches++;
                        }
                    }
                    
                }
                return highestPrio;
            }
        }

        /// <summary>
        /// Gibt true zurück, wenn alle enthaltenen Routen aktiv sind.
        /// </summary>
        public bool Active
        {
            get
            {
                // Starts out true, so an empty super route reports itself as active.
                bool activeRoute = true;
                foreach (Route r in this)
                {
                    if (!r.Active)
                    {
                        activeRoute = false;
                        break;
                    }
                }

                return activeRoute;
            }
            set
            {
                // Writes the same flag to each member route, with no check of their current state.
                foreach (Route r in this)
                {
                    r.Active = value;
                }
            }
        }

        /// <summary>
        /// Gibt das Startsignal der Superroute zurück.
        /// </summary>
        public Signal StartSignal
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].StartSignal;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gibt den Endknopf der Superroute zurück.
        /// </summary>
        public EndButton EndButtonForSuperRoute
        {
            get
            {
                if (this.Count > 0)
                {
                    // The end button comes from the last route, the one that ends the whole chain.
                    return this[this.Count-1].EndButtonForRoute;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gibt das Endsignal der Superroute zurück.
        /// </summary>
        public Signal EndSignalForSuperRoute
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[this.Count - 1].EndSignalForRoute;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
        #region Konstruktoren

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse RenviRen.Interlocking.Super_Route
        /// </summary>
        /// <param name="description">Beschreibung der Superroute</param>
        public SuperRoute(string description)
        {
            Description=description;
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse RenviRen.Interlocking.Super_Route
        /// </summary>
        /// <param name="routes">Liste mit Routen</param>
        public SuperRoute(List<Route> routes)
        {
            Description="for later";
            // AddRange keeps the given order, so routes[0] becomes the start of the chain.
            this.AddRange(routes);
        }

        #endregion

        /// <summary>
        /// Gibt die letzte Belegstelle der letzten Route zurück.
        /// </summary>
        public string EndObject
        {
            get
            {
                // Reads the last route without a count check, so this getter requires at least one
                // route, unlike the getters above that return null when the list is empty.
                return this[this.Count - 1].EndObject.ToString();
            }
        }

        public override string ToString()
        {
            string output = "";
            // StartSignal is null when the list is empty, so this line needs at least one route.
            output += this.StartSignal.Description + " ";
            output += this.Priority.ToString();

            return output;
        }
    }
}
