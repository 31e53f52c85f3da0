/*
 * SQLite table row pairing a vehicle's primary-key ID with its car plate.
 */
using SQLite;

namespace TripUpload.Models {
    [Table("Vehicle")]
    public class Vehicle
    {
        [PrimaryKey ]
        public int VehicleID { get; set; }
        public string CarPlate { get; set; }
    }
}
