/*
 * Maps Product table rows: a description linked to a vehicle.
 */
using SQLite;

namespace TripUpload.Models
{
    [Table("Product")]
    public class Product
    {
        public string ProductDescription { get; set; }
        public int VehicleID { get; set; }
    }
}
