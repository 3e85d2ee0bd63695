namespace RenviRen.Interlocking.RouteSearching
{
    /// <summary>
    /// One item of the route network, keyed by its Code (a prefix letter and the name of the
    /// track, signal, end button or exemption it stands for), with the codes of its left and
    /// right neighbours.
    /// </summary>
    public class RouteNetworkItem
    {
        public string Code { get; private set; }

        /// <summary>
        /// The Track, Signal, EndButton or Switch of the item; null for an exemption.
        /// </summary>
        public object SimObject { get; private set; }

        public string NeL { get; set; }
        public string NeR { get; set; }

        public RouteNetworkItem(string code, object simObject)
        {
            this.Code = code;
            this.SimObject = simObject;
        }

        public override string ToString()
        {
            return Code;
        }
    }

    /// <summary>
    /// A switch of the route network: its neighbours on each side in the normal (N) and the
    /// reverse (R) position.
    /// </summary>
    public class RouteNetworkSwitchItem : RouteNetworkItem
    {
        public string NeLN { get; set; }
        public string NeLR { get; set; }
        public string NeRN { get; set; }
        public string NeRR { get; set; }

        public RouteNetworkSwitchItem(string code, object simObject)
            : base(code, simObject)
        {
        }
    }
}
