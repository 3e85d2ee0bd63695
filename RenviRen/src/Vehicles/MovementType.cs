/*
 * Four movement categories; Shunt is zero and so the default.
 */
namespace RenviRen.Vehicles;

public enum MovementType
	{
		Shunt,
		Train,
		Engineering,
        Evolution
    }
