/*
 * Stores one trip journal per row, keyed by its Guid; a trip counts as finished, or as uploaded,
 * once past seven days after departure.
 */
using SQLite;
using System;

namespace TripUpload.Databases.Models
{
    [Table("TripJournal")]
    public class TripJournal
    {
        [PrimaryKey]
        public Guid TripJournalID { get; set; }
        public decimal VesselID { get; set; }
        public DateTime TripJournalDeparture { get; set; }
        public DateTime TripJournalUploaded { get; set; }
        public bool IsFinished()
        {
            // Compares calendar dates only: departing on day 1 makes day 8 the cutoff, so the trip
            // is finished from day 9.
            return DateTime.Now.Date > TripJournalDeparture.AddDays(7).Date;
        }
        public bool IsUploaded()
        {
            return TripJournalUploaded.Date >= TripJournalDeparture.AddDays(7).Date;
        }
    }
}
