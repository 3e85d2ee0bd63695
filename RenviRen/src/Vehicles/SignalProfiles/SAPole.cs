/*
 * Four enums: pole position, sign kind, main color with flashing variants, and a sub setting that
 * is Off or a speed, some flashing.
 */
namespace RenviRen.Vehicles.SignalProfiles;

public enum SAPole
        {
            High, Low
        }

        public enum SASign
        {
            Automatic, Non_Automatic
        }

        public enum SAMain
        {
            Dark, Red, Yellow, Yellow_Flashing, Green, Green_Flashing, White
        }

        public enum SASub
        {
            Off, Speed_40, Speed_60, Speed_80, Speed_100, Speed_110, Speed_120, Speed_130, Speed_140, Speed_Flashing_40, Speed_Flashing_60, Speed_Flashing_80
        }
