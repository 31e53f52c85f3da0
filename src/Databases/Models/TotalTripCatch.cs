/*
 * Holds one product's catch for a trip, with up to eight nullable daily amounts, a bags figure and
 * a running total. Setting any daily amount stores it, raises PropertyChanged and then recomputes
 * the total through CalcTotal, which raises its own change notices, so a bound view sees both
 * updates. BeginEdit snapshots every writable property by reflection. CancelEdit writes that
 * snapshot back through the same setters, and EndEdit drops the snapshot and recomputes the total,
 * so callers are expected to start an edit before cancelling it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TripUpload.Databases.Models
{
    public class TotalTripCatch : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the eight daily amounts; null means no amount was entered for that
        /// day and is skipped when totalling.
        /// </summary>
        Decimal? m_decTripCatchDay1;
        Decimal? m_decTripCatchDay2;
        Decimal? m_decTripCatchDay3;
        Decimal? m_decTripCatchDay4;
        Decimal? m_decTripCatchDay5;
        Decimal? m_decTripCatchDay6;
        Decimal? m_decTripCatchDay7;
        Decimal? m_decTripCatchDay8;
        Decimal? m_decTripCatchBags;
        Decimal? m_decTripCatchTotal;
        /// <summary>
        /// Snapshot of writable properties by name, filled by BeginEdit and read by CancelEdit;
        /// null when no edit is in progress.
        /// </summary>
        Dictionary<string, object> storedValues;
        public Guid TripCatchID { get; set; }
        public Guid TripJournalID { get; set; }
        public string ProductDescription { get; set; }
        public Decimal? TripCatchDay1
        {
            get
            {
                return m_decTripCatchDay1;
            }
            set
            {
                m_decTripCatchDay1 = value;
                RaisePropertyChanged("TripCatchDay1");
                CalcTotal();
            }
        }
        public Decimal? TripCatchDay2
        {
            get
            {
                return m_decTripCatchDay2;
            }
            set
            {
                m_decTripCatchDay2 = value;
                RaisePropertyChanged("TripCatchDay2");
                CalcTotal();
            }
        }
        public Decimal? TripCatchDay3
        {
            get
            {
                return m_decTripCatchDay3;
            }
            set
            {
                m_decTripCatchDay3 = value;
                RaisePropertyChanged("TripCatchDay3");
                CalcTotal();
            }
        }
        public Decimal? TripCatchDay4
        {
            get
            {
                return m_decTripCatchDay4;
            }
            set
            {
                m_decTripCatchDay4 = value;
                RaisePropertyChanged("TripCatchDay4");
                CalcTotal();
            }
        }
        public Decimal? TripCatchDay5
        {
            get
            {
                return m_decTripCatchDay5;
            }
            set
            {
                m_decTripCatchDay5 = value;
                RaisePropertyChanged("TripCatchDay5");
                CalcTotal();
            }
        }
        public Decimal? TripCatchDay6
        {
            get
            {
                return m_decTripCatchDay6;
            }
            set
            {
                m_decTripCatchDay6 = value;
                RaisePropertyChanged("TripCatchDay6");
                CalcTotal();
            }
        }
        public Decimal? TripCatchDay7
        {
            get
            {
                return m_decTripCatchDay7;
            }
            set
            {
                m_decTripCatchDay7 = value;
                RaisePropertyChanged("TripCatchDay7");
                CalcTotal();
            }
        }
        public Decimal? TripCatchDay8
        {
            get
            {
                return m_decTripCatchDay8;
            }
            set
            {
                m_decTripCatchDay8 = value;
                RaisePropertyChanged("TripCatchDay8");
                CalcTotal();
            }
        }
        /// <summary>
        /// Bags is kept apart from the daily sum: changing it raises a notice but does not
        /// recompute the total.
        /// </summary>
        public Decimal? TripCatchDayBags
        {
            get
            {
                return m_decTripCatchBags;
            }
            set
            {
                m_decTripCatchBags = value;
                RaisePropertyChanged("TripCatchDayBags");
            }
        }
        /// <summary>
        /// The setter is public, so a value set here directly stays only until the next daily
        /// change or CalcTotal overwrites it.
        /// </summary>
        public Decimal? TripCatchDayTotal
        {
            get
            {
                return m_decTripCatchTotal;
            }
            set
            {
                m_decTripCatchTotal = value;
                RaisePropertyChanged("TripCatchDayTotal");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string Name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Name));
        }
        public void BeginEdit()
        {
            storedValues = BackUp();
        }
        /// <summary>
        /// Rebuilds the total from zero and adds only the days that have a value, for example day 1
        /// = 3, day 2 = null and day 3 = 2 give 5. Every assignment goes through the
        /// TripCatchDayTotal setter, so listeners get one notice for the reset and one per non-null
        /// day. With all days null the result is 0, not null.
        /// </summary>
        public Decimal? CalcTotal()
        {
            TripCatchDayTotal = 0;
            if (TripCatchDay1.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay1.Value;
            }
            if (TripCatchDay2.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay2.Value;
            }
            if (TripCatchDay3.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay3.Value;
            }
            if (TripCatchDay4.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay4.Value;
            }
            if (TripCatchDay5.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay5.Value;
            }
            if (TripCatchDay6.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay6.Value;
            }
            if (TripCatchDay7.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay7.Value;
            }
            if (TripCatchDay8.HasValue)
            {
                TripCatchDayTotal = TripCatchDayTotal + TripCatchDay8.Value;
            }
            return TripCatchDayTotal;
        }
        public void CancelEdit()
        {
            // Without a prior BeginEdit there is nothing to restore, so the call does nothing.
            if (storedValues == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> item in storedValues)
            {
                // Only properties declared on this class are searched, matching what BackUp
                // recorded; restoring a daily amount goes through its setter and so recomputes the
                // total as it goes.
                PropertyInfo propertyInfo = GetType().GetTypeInfo()
                    .DeclaredProperties.FirstOrDefault(p => p.Name == item.Key);
                propertyInfo?.SetValue(this, item.Value);
            }
        }
        public void EndEdit()
        {
            // Discarding the snapshot means a later CancelEdit has nothing to return to until
            // BeginEdit is called again.
            if (storedValues != null)
            {
                storedValues.Clear();
                storedValues = null;
            }
            // Recomputing here leaves the total consistent with the daily values even if it was
            // set directly during the edit.
            CalcTotal();
        }
        /// <summary>
        /// Read-only properties are skipped because CancelEdit could not write them back; the
        /// identifiers, description, days, bags and total are all captured.
        /// </summary>
        protected Dictionary<string, object> BackUp()
        {
            var dicValues = new Dictionary<string, object>();
            foreach (PropertyInfo propertyInfo in GetType().GetTypeInfo().DeclaredProperties)
            {
                if (propertyInfo.CanWrite)
                {
                    dicValues.Add(propertyInfo.Name, propertyInfo.GetValue(this));
                }
            }
            return dicValues;
        }
    }
}
