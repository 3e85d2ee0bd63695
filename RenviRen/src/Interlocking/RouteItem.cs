using System;
using System.Collections.Generic;
using System.Text;
using static RenviRen.Serialization.SimLoadSave;
using RenviRen.Infrastructure;

namespace RenviRen.Interlocking
{
        // -------------------------------------------------
        /// <summary>
        /// A class that implements an enumerator for the 
        /// route items/elements.
        /// </summary>
        // -------------------------------------------------
        public class RoutesEnumerator : System.Collections.IEnumerator
        {
            private int index;
            private List<RouteItem> items;
            // ---------------------------------------------
            #region Constructors
            /// <summary>
            /// Constructor.
            /// </summary>
            // ---------------------------------------------
            public RoutesEnumerator(List<RouteItem> items)
            {
                // The list is held by reference, so items added to or removed from it later are
                // seen during enumeration.
                this.items = items;
            }
            #endregion
            // ---------------------------------------------
            #region IEnumerator Members
            /// <summary>
            /// Reset the enumerator back to the start of the route.
            /// </summary>
            // ---------------------------------------------
            public void Reset()
            {
                // This returns the enumerator to the same state as a new instance, before the
                // first item.
                index = 0;
            }
            /// <summary>
            /// Move to the next item in the Route.
            /// </summary>
            // ---------------------------------------------
            public bool MoveNext()
            {
                // The index is one-based: 0 means before the first item, and MoveNext first moves
                // it to 1, which is the first item at list position 0. For example, with 3 items
                // MoveNext returns true for index 1, 2 and 3 and returns false once the index
                // reaches 4.
                index++;
                // Once this returns false, each further call still increments the index and still
                // returns false, so the enumerator stays past the end until Reset is called.
                if (index > items.Count)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            /// <summary>
            /// Return the current element in the route.
            /// </summary>
            // ---------------------------------------------
            public object Current
            {
                get
                {
                    // An index of 0 means MoveNext has not been called yet, either after
                    // construction or after Reset, so there is no current item to return.
                    if (index < 1)
                    {
                        throw new InvalidOperationException();
                    }
                    // This also covers the case where the list has shrunk since MoveNext returned
                    // true, because the count is read again on each access.
                    if (index > items.Count)
                    {
                        throw new InvalidOperationException();
                    }
                    // The index is converted back to a zero-based list position here.
                    return items[index - 1];
                }
            }
            #endregion
        }

        // -------------------------------------------------
        /// <summary>
        /// Define a class to store Route items into the 
        /// the array list structure of a Route object. Route
        /// items consist of track objects, switch objects 
        /// and signal objects. They also store the RequiredState
        /// of the switch object and or the track object in
        /// the case it is being protected by a flank.
        /// </summary>
        // -------------------------------------------------
        public class RouteItem
        {
            /// <summary>
            /// The element holds a Track, a Switch or a Signal, set by the constructor overloads.
            /// Every member that reads it relies on it being one of these three types.
            /// </summary>
            private object element;
            private Switch.State state;
            private bool hilit;
            private Flank protection;
            // ---------------------------------------------
            #region Constructors and Destructors
            /// <summary>
            /// Constructor.
            /// </summary>
            // ---------------------------------------------
            public RouteItem(Track element)
            {
                this.element = element;
                // Tracks and signals have no point position. They hold OutOfCorrespondence so that
                // RequiredState always has a value, and only a switch item is given a real state.
                this.state = Switch.State.OutOfCorrespondence;
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            // ---------------------------------------------
            public RouteItem(Track element, Flank protection)
            {
                this.element = element;
                // Only track items are given flank protection through a constructor. For other
                // items it stays null unless it is set through the Protection property.
                this.protection = protection;
                this.state = Switch.State.OutOfCorrespondence;
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            // ---------------------------------------------
            public RouteItem(Signal element)
            {
                this.element = element;
                this.state = Switch.State.OutOfCorrespondence;
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            // ---------------------------------------------
            public RouteItem(Switch element, Switch.State state)
            {
                this.element = element;
                this.state = state;
            }
            /// <summary>
            /// Destructor.
            /// </summary>
            // ---------------------------------------------
            ~RouteItem()
            {
                // This drops the references held by the item when the finalizer runs.
                element = null;
                protection = null;
            }
            #endregion
            // ---------------------------------------------
            #region Properties
            /// <summary>
            /// Property is true if hilit.
            /// </summary>
            // ---------------------------------------------
            public bool HiLit
            {
                set 
                {
                    // The field is written only when the value changes.
                    if (hilit != value)
                    {
                        hilit = value;
                    }
                }
                get { return hilit; }
            }
            /// <summary>
            /// The desired state of the switch.
            /// </summary>
            // ---------------------------------------------
            public Switch.State RequiredState
            {
                get { return state; }
                set { state = value; }
            }
            /// <summary>
            /// The fixed enclosure/flank protecting a track.
            /// </summary>
            // ---------------------------------------------
            public Flank Protection
            {
                get { return protection; }
                set { protection = value; }
            }
            /// <summary>
            /// The type of the element object e.g. Track or Switch or Signal.
            /// </summary>
            // ---------------------------------------------
            public Type Type
            {
                // This throws if the element is null, for example after the finalizer has run.
                get { return element.GetType(); }
            }
            /// <summary>
            /// The element ontained for this item 
            /// (cast to an object)
            /// </summary>
            // ---------------------------------------------
            public object AsObject
            {
                get { return element; }
            }
            /// <summary>
            /// The element ontained for this item 
            /// (cast to a track)
            /// </summary>
            // ---------------------------------------------
            public Track AsTrack
            {
                get 
                {
                    if (element is Track)
                        return element as Track;
                    else 
                        return null;
                }
            }
            /// <summary>
            /// The element ontained for this item 
            /// (cast to a switch)
            /// </summary>
            // ---------------------------------------------
            public Switch AsSwitch
            {
                get 
                {
                    if (element is Switch)
                        return element as Switch;
                    else 
                        return null;
                }
            }
            /// <summary>
            /// The element ontained for this item 
            /// (cast to a signal)
            /// </summary>
            // ---------------------------------------------
            public Signal AsSignal
            {
                get 
                {
                    if (element is Signal)
                        return element as Signal;
                    else 
                        return null;
                }
            }
            /// <summary>
            /// Returns a string representation of the Item object.
            /// </summary>
            // ---------------------------------------------
            public string String
            {
                get
                {
                    // Exactly one of the checks below matches, because the element is one of three
                    // unrelated types. For example, a switch gives "{ Switch: <description>
                    // <state> }". If none matches, the result is an empty string.
                    StringBuilder s = new StringBuilder();
                    if (element is Track)
                    {
                        s.Append("{ Track: ");
                        s.Append((element as Track).Description);
                        s.Append(" }");
                        // The flank part is appended only for track items that have protection,
                        // and it is written after the closing brace of the track part.
                        if (protection != null)
                        {
                            s.Append(" {Flank: " + Protection.ToString() + " }");
                        }
                    }
                    if (element is Switch)
                    {
                        s.Append("{ Switch: ");
                        s.Append((element as Switch).Description);
                        s.Append("   ");
                        s.Append(state.ToString());
                        s.Append(" }");
                    }
                    if (element is Signal)
                    {
                        s.Append("{ Signal: ");
                        s.Append((element as Signal).Description);
                        s.Append(" }");
                    }
                    return s.ToString(); 
                }
            }
            #endregion 
            /// <summary>
          /// Save the Item to XML.
          /// </summary>
          // ---------------------------------------------
          internal RouteItemData Save()
          {
              // Only the description and the type are recorded, so the element is found again by
              // its description when the route is loaded. The flank protection is not written to
              // the record.
              RouteItemData itemData = new RouteItemData();
              if (element is Track)
              {
                  itemData.element = this.AsTrack.Description;
                  itemData.type = RouteItemDataType.Track;
              }
              else if (element is Switch)
              {
                  itemData.element = this.AsSwitch.Description;
                  itemData.type = RouteItemDataType.Switch;
                  // The required state is saved only for switches, because on other elements it is
                  // always the OutOfCorrespondence placeholder.
                  itemData.state = state;
              }
              else if (element is Signal)
              {
                  itemData.element = this.AsSignal.Description;
                  itemData.type = RouteItemDataType.Signal;
              }
              return itemData;
          } 
      }
}
