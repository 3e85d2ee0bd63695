/*
 * Walks a list of routes by index for non-generic enumeration: the index starts before the first
 * route, MoveNext advances it, Current reads the route there, and Reset returns to the start.
 */
using System.Collections.Generic;
using System.Collections;

namespace RenviRen.Interlocking {
    class RouteListEnumerator : IEnumerator {
        List<Route> routes;

        int current;

        public RouteListEnumerator(List<Route> routes) {
            this.routes = routes;
            current = -1;
        }

        public object Current {
            get {
                if (current < 0) {
                    throw new System.InvalidOperationException("MoveNext() must be called first.");
                }
                // Once MoveNext has returned false, including at once on an empty list, Current
                // throws here instead of indexing past the end.
                if (current > (routes.Count - 1)) {
                    throw new System.InvalidOperationException("Range exceeded.");
                }
                return routes[current];
            }
        }

        public bool MoveNext() {
            current++;
            if (current > (routes.Count - 1)) { return false; }
            return true;
        }

        public void Reset() {
            this.current = -1;
        }
    }
}
