/*
 * Lets the user pick one of the simulation's signals, lists the routes that the simulation's route
 * list matches for it, and highlights the chosen route. A signal selection refills the route list,
 * and a route selection goes through CurrentHiLitRoute, which switches off the previous route's
 * highlight before switching on the new one. This keeps at most one route highlighted by this
 * form, and an empty selection clears the highlight.
 */
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen;
using System.Collections.Generic;
using RenviRen.Interlocking;

namespace Signals_Basic.Design {
	public partial class RouteVerifierForm : Form {
		Sim simulation;
		
		public RouteVerifierForm(Sim simulation) {
			InitializeComponent();
			this.simulation = simulation;
			FillSignalList();
		}

		private void FillSignalList() {
			// The list box binds to an array made at this point, showing each signal's
			// Description.
			signalListBox.DataSource = simulation.signals.ToArray();
			signalListBox.DisplayMember = "Description";
		}

		private void FillRouteBox(List<Route> routes) {
			routeListBox.DataSource = routes.ToArray();
		}

		private void ClearRouteBox() {
			routeListBox.DataSource = null;
		}

		private void signalListBox_SelectedIndexChanged(object sender, System.EventArgs e) {
			if(signalListBox.SelectedItem != null) {
				Signal signal = signalListBox.SelectedItem as Signal;
				FillRouteBox(RoutesFromSignal(signal));
			} else {
				ClearRouteBox();
			}
		}

		Route currentHiLitRoute;
		private void routeListBox_SelectedIndexChanged(object sender, System.EventArgs e) {
			if(routeListBox.SelectedItem != null) {
				ShowRoute(routeListBox.SelectedItem as Route);
			} else {
				HideRoutes();
			}
		}

		/// <summary>
		/// Setting the same route again changes nothing, and null only turns off the old highlight.
		/// </summary>
		public Route CurrentHiLitRoute {
			get { return currentHiLitRoute; }
			set {
				if(currentHiLitRoute != value) {
					if(currentHiLitRoute != null)
						currentHiLitRoute.Highlight = false;
					currentHiLitRoute = value;
					if(currentHiLitRoute != null)
						currentHiLitRoute.Highlight = true;
				}
			}
		}

		private void ShowRoute(Route route) {
			route.Simulation = simulation;
			CurrentHiLitRoute = route;
		}

		private void HideRoutes() {
			CurrentHiLitRoute = null;
		}

		private List<Route> RoutesFromSignal(Signal signal) {
			return new List<Route>(simulation.routeList.FindMatchingRoutes(signal));
		}


	}
}
