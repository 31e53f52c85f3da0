/*
 * Holds one product's catch for a trip entry and keeps a running total for data binding and SQLite
 * storage. The entry has up to eight daily weights plus a bags figure. Each day setter stores its
 * raw value, raises a change notification and recomputes the total. The total sums only the days
 * whose getters report a positive value. BeginEdit snapshots every writable declared property by
 * reflection, CancelEdit writes that snapshot back through the same setters, and EndEdit drops the
 * snapshot and recalculates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SQLite;

namespace TripUpload.Models {
    [Table("TripCatch")]
	public class TripCatch : INotifyPropertyChanged, IEditableObject
	{
        /// <summary>
        /// Backing fields keep whatever was assigned, including zero or negatives; the public
        /// getters hide non-positive values as null.
        /// </summary>
        decimal? m_decTripCatchDay1;
        decimal? m_decTripCatchDay2;
        decimal? m_decTripCatchDay3;
        decimal? m_decTripCatchDay4;
        decimal? m_decTripCatchDay5;
        decimal? m_decTripCatchDay6;
        decimal? m_decTripCatchDay7;
        decimal? m_decTripCatchDay8;

        /// <summary>
        /// Bags are stored and exposed like a day but are never added to the total.
        /// </summary>
        decimal? m_decTripCatchBags;
        decimal? m_decTripCatchTotal;
        /// <summary>
        /// Snapshot from BackUp keyed by property name; null when no edit is in progress.
        /// </summary>
        Dictionary<string, object> storedValues;

        //Primary key - GUID for offline support
        [PrimaryKey]
        public System.Guid TripCatchID { get; set; }
        //Foreign key to TripJournalID in the TripJournal table
        public System.Guid TripJournalID { get; set; }

        //descriptions
        public string ProductDescription { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        void RaisePropertyChanged(string Name)
        {
            if(PropertyChanged != null )
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }

        //pounds
        public decimal? TripCatchDay1
        {
            // A lifted comparison: null or any value of 0 or less fails the test, so 0 or -2 reads
            // back as null while 3.5 reads back as 3.5.
            get { return (m_decTripCatchDay1 > 0) ? m_decTripCatchDay1 : null; }
            set
            {
                m_decTripCatchDay1 = value;
                RaisePropertyChanged("TripCatchDay1");
                // Recalculating on every set keeps TripCatchDayTotal current, and the
                // recalculation raises its own change notifications for the total.
                CalcTotal();
            }
        }

        //pounds
        public decimal? TripCatchDay2
        {

            get { return (m_decTripCatchDay2 > 0) ? m_decTripCatchDay2 : null; }
            set
            {
                m_decTripCatchDay2 = value;
                RaisePropertyChanged("TripCatchDay2");
                CalcTotal();
            }
        }

        //pounds
        public decimal? TripCatchDay3
        {
            get { return (m_decTripCatchDay3 > 0) ? m_decTripCatchDay3 : null; }
            set
            {
                m_decTripCatchDay3 = value;
                RaisePropertyChanged("TripCatchDay3");
                CalcTotal();
            }
        }

        //pounds
        public decimal? TripCatchDay4
        {

            get { return (m_decTripCatchDay4 > 0) ? m_decTripCatchDay4 : null; }
            set
            {
                m_decTripCatchDay4 = value;
                RaisePropertyChanged("TripCatchDay4");
                CalcTotal();
            }
        }

        //pounds
        public decimal? TripCatchDay5
        {
            get { return (m_decTripCatchDay5 > 0) ? m_decTripCatchDay5 : null; }
            set
            {
                m_decTripCatchDay5 = value;
                RaisePropertyChanged("TripCatchDay5");
                CalcTotal();
            }
        }
        //pounds
        public decimal? TripCatchDay6
        {
            get { return (m_decTripCatchDay6 > 0) ? m_decTripCatchDay6 : null; }
            set
            {
                m_decTripCatchDay6 = value;
                RaisePropertyChanged("TripCatchDay6");
                CalcTotal();
            }
        }

        //pounds
        public decimal? TripCatchDay7
        {
            get { return (m_decTripCatchDay7 > 0) ? m_decTripCatchDay7 : null; }
            set
            {
                m_decTripCatchDay7 = value;
                RaisePropertyChanged("TripCatchDay7");
                CalcTotal();
            }
        }

        public decimal? TripCatchDay8
        {
            get { return (m_decTripCatchDay8 > 0) ? m_decTripCatchDay8 : null; }
            set
            {
                m_decTripCatchDay8 = value;
                RaisePropertyChanged("TripCatchDay8");
                CalcTotal();
            }
        }

        //pounds
        public decimal? TripCatchDayBags
        {
            get { return (m_decTripCatchBags > 0) ? m_decTripCatchBags : null; }
            set
            {
                m_decTripCatchBags = value;
                RaisePropertyChanged("TripCatchDayBags");
            }
        }

        public decimal? TripCatchDayTotal
        {
            // Returns the stored value unfiltered, so unlike the day properties a total of 0 is
            // reported as 0.
            get { return m_decTripCatchTotal; }
            set
            {
                m_decTripCatchTotal = value;
                RaisePropertyChanged("TripCatchDayTotal");
            }
        }

        //general fields
        public DateTime TripCatchCreated { get; set; }
        public DateTime TripCatchModified { get; set; }

        public void BeginEdit()
        {
            this.storedValues = this.BackUp();
        }

        /// <summary>
        /// Starts from 0 and adds each day whose getter is non-null, meaning positive. For example,
        /// days of 5, -3, null and 2 give 7. Writes go through the property, so PropertyChanged
        /// fires for the total at the reset and at each addition.
        /// </summary>
        public decimal? CalcTotal()
        {
            TripCatchDayTotal = 0;
            if( TripCatchDay1 != null)
            TripCatchDayTotal = TripCatchDayTotal + TripCatchDay1;
            if (TripCatchDay2 != null)
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay2;
            if (TripCatchDay3 != null)
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay3;
            if (TripCatchDay4 != null)
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay4;
            if (TripCatchDay5 != null)
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay5;
            if (TripCatchDay6 != null)
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay6;
            if (TripCatchDay7 != null)
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay7;
            if (TripCatchDay8 != null)
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay8;
            return TripCatchDayTotal;
        }

        public void CancelEdit()
        {
            // Without a prior BeginEdit there is nothing to restore.
            if (this.storedValues == null)    // Verify the method was called.
            {
                return;
            }
            // The snapshot is not cleared here, so it remains until EndEdit.
            foreach (var item in storedValues)
            {
                // Matches by name among properties declared on this class only; a stored key with
                // no matching property is skipped.
                var prop = GetType().GetTypeInfo().DeclaredProperties.FirstOrDefault(p => p.Name == item.Key);
                if (prop != null)
                {
                    // Set the stored value back to the property.
                    prop.SetValue(this, item.Value);
                }
            }
        }

        public void EndEdit()
        {
            if (this.storedValues != null)
            {
                // Clear the back up data.
                this.storedValues.Clear();
                this.storedValues = null;
            }
            // The total is recomputed on every EndEdit, whether or not BeginEdit was called.
            CalcTotal();
        }

        protected Dictionary<string, object> BackUp()
        {

            Dictionary<string, object> d = new Dictionary<string, object>();

            // Only properties declared directly on TripCatch are captured, read through their
            // getters, so a day stored as 0 or less is saved as null and later restored as null.
            foreach (var prop in GetType().GetTypeInfo().DeclaredProperties)
            {
                // Read-only properties could not be restored by CancelEdit, so they are left out.
                if (prop.CanWrite)
                {
                    d.Add(prop.Name, prop.GetValue(this));
                }
            }

            return d;
        }
    }
}
