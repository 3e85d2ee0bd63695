namespace Common.Helpers
{
    /// <summary>A first and last name of a member of staff.</summary>
    public class StaffName
    {
        public StaffName(string first, string last)
        {
            First = first;
            Last = last;
        }

        public string First { get; private set; }

        public string Last { get; private set; }

        public override string ToString()
        {
            return First + " " + Last;
        }
    }
}
