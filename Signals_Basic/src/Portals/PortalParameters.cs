/*
 * Holds the state that PortalManager passes to the main form while joining a session: a flag set
 * after the handshake, a Starting flag, and the sim time received from the host.
 */
using System;

namespace Signals_Basic.Portals
{
    public class PortalParameters
    {
        private DateTime simTime;
        public bool anticipatingConnection = false;
        public bool starting = false;

        public DateTime SimTime
        {
            get { return simTime; }
            set { simTime = value; }
        }
        public bool AnticipatingConnection
        {
            get { return anticipatingConnection; }
            set { anticipatingConnection = value; }
        }
        public bool Starting
        {
            get { return starting; }
            set { starting = value; }
        }

    }
}
