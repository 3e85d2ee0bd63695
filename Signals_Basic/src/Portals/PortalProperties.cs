/*
 * Holds a local server code and a list of target server codes; the list is created the first time
 * it is read through TargetServerCodes.
 */
using System.Collections.Generic;

namespace Signals_Basic.Portals
{
    public class PortalProperties
    {
        public string LocalServerCode { get; set; }

        public List<string> targetServerCodes;
        public List<string> TargetServerCodes
        {
            get { return targetServerCodes ?? (targetServerCodes = new List<string>()); }
        }
    }
}
