/*
 * A serializable record with only public fields: template IDs, a description, an availability
 * chance and two flags. ValidUntil starts at DateTime.MinValue and every other field at its type's
 * default.
 */
using System;

namespace RenviRen.Vehicles
{
    [Serializable()]
    public class StackHelper
    {
        public int ConsistTemplate;
        public string SpareTrainDescription; 
        public int ChanceOfAvailability;
        public int PhysicsTemplateID;
        public bool checkedOut;
        public bool randomlyAvailable;

        public DateTime ValidUntil = DateTime.MinValue;

        public StackHelper()
        {
        }
    }
}
