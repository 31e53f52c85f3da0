/*
 * Wraps one SQLite async connection and gives each table simple read, insert, update and
 * bulk-delete calls, each returning rows or a count of affected rows.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TripUpload.Databases.Models;
using TripUpload.Models;

namespace TripUpload.Databases.SQLite
{
    public class TUDatabase
    {
        private readonly SQLiteAsyncConnection m_dbSQLite;
        public TUDatabase(
            string strDBPath)
        {
            // DateTime values are stored as ticks, which is how the date comparison in
            // RemoveAllTripCatchs is made against stored values.
            m_dbSQLite = new SQLiteAsyncConnection(strDBPath, storeDateTimeAsTicks: true);
            // Waiting on each table creation blocks the constructor until all four tables exist,
            // so the query methods can run as soon as the object is built.
            m_dbSQLite.CreateTableAsync<Product>().Wait();
            m_dbSQLite.CreateTableAsync<TripCatch>().Wait();
            m_dbSQLite.CreateTableAsync<Vehicle>().Wait();
            m_dbSQLite.CreateTableAsync<TripJournal>().Wait();
        }
        #region Product
        public async Task<List<Product>> GetProducts()
        {
            return await m_dbSQLite.Table<Product>().ToListAsync();
        }
        public async Task<List<Product>> GetProducts(
            int intVehicleID)
        {
            return await m_dbSQLite
                .Table<Product>()
                .Where(i => i.VehicleID == intVehicleID)
                .ToListAsync();
        }
        public async Task<int> InsertProduct(
            Product objProduct)
        {
            return await m_dbSQLite.InsertAsync(objProduct);
        }
        public async Task<int> RemoveAllProducts()
        {
            // Deletes every product row at once and returns how many were removed.
            return await m_dbSQLite.ExecuteAsync("DELETE FROM Product");
        }
        #endregion
        #region TripCatch
        public async Task<List<TripCatch>> GetTripCatchs()
        {
            return await m_dbSQLite.Table<TripCatch>().ToListAsync();
        }
        public async Task<List<TripCatch>> GetTripCatchs(
            Guid gJournalID)
        {
            return await m_dbSQLite
                .Table<TripCatch>()
                .Where(i => i.TripJournalID == gJournalID)
                .ToListAsync();
        }
        public async Task<int> InsertTripCatch(
            TripCatch objTripCatch)
        {
            // An existing row with the same primary key is replaced rather than causing an insert
            // failure, so this also works as an upsert.
            return await m_dbSQLite.InsertOrReplaceAsync(objTripCatch);
        }
        public async Task<int> UpdateTripCatch(
            TripCatch objTripCatch)
        {
            // Matches the row by primary key; the result is the number of rows changed, which is 0
            // when no row matched.
            return await m_dbSQLite.UpdateAsync(objTripCatch);
        }
        public async Task<int> UpdateAllTripCatch(
            List<TripCatch> lstTripCatches)
        {
            return await m_dbSQLite.UpdateAllAsync(lstTripCatches);
        }
        public async Task<int> RemoveAllTripCatchs()
        {
            return await m_dbSQLite.ExecuteAsync("DELETE FROM TripCatch");
        }
        public async Task<int> RemoveAllTripCatchs(
            DateTime dtDate)
        {
            // Drops the time part, so every catch created before midnight at the start of that
            // date is removed.
            return await m_dbSQLite.ExecuteAsync("DELETE FROM TripCatch WHERE TripCatchCreated < ?",
                dtDate.Date);
        }
        #endregion
        #region Vehicle
        public async Task<List<Vehicle>> GetVehicles()
        {
            return await m_dbSQLite.Table<Vehicle>().ToListAsync();
        }
        public async Task<int> InsertVehicle(
            Vehicle objVehicle)
        {
            return await m_dbSQLite.InsertAsync(objVehicle);
        }
        public async Task<int> RemoveAllVehicles()
        {
            return await m_dbSQLite.ExecuteAsync("DELETE FROM Vehicle");
        }
        #endregion
        #region TripJournal
        public async Task<List<TripJournal>> TripJournals()
        {
            return await m_dbSQLite.Table<TripJournal>().ToListAsync();
        }
        public async Task<Guid> GetTripJournalID(
            int intVesselID)
        {
            // Returns Guid.Empty when the vessel has no journal, so callers can test for that
            // instead of null.
            var t = await GetTripJournal(intVesselID);
            return t == null ? Guid.Empty : t.TripJournalID;
        }
        public async Task<TripJournal> GetTripJournal(
            int intVesselID)
        {
            // FindAsync yields the first matching journal or null; the int vessel ID is compared
            // with the stored decimal VesselID.
            return await m_dbSQLite.FindAsync<TripJournal>(i =>
                i.VesselID == intVesselID);
        }
        public async Task<TripJournal> GetTripJournal(
            Guid gJournalID)
        {
            return await m_dbSQLite.FindAsync<TripJournal>(i =>
                i.TripJournalID == gJournalID);
        }
        /// <summary>
        /// A plain insert, unlike InsertTripCatch, so a journal whose ID already exists is not
        /// replaced.
        /// </summary>
        public async Task<int> InsertTripJournal(
            TripJournal objTripJournal)
        {
            return await m_dbSQLite.InsertAsync(objTripJournal);
        }
        public async Task<int> UpdateTripJournal(
            TripJournal objTripJournal)
        {
            return await m_dbSQLite.UpdateAsync(objTripJournal);
        }
        public async Task<int> RemoveAllTripJournals()
        {
            return await m_dbSQLite.ExecuteAsync("DELETE FROM TripJournal");
        }
        #endregion
    }
}
