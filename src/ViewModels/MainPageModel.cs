/*
 * Page model for a trip catch screen. It lists vehicles from the local database and loads the
 * chosen vessel's trip journal and one catch row per product. It saves edits, then either uploads
 * the rows through TripCatchApi or, when offline, exports them to an Excel sheet. The selection is
 * shared through AppSettings.VesselID and AppSettings.TripJournalID, where -1 and Guid.Empty mean
 * nothing is selected. Each time the view appears, ViewIsAppearing loads the vehicles and then
 * calls CheckSelectedVessel, which populates, prompts for upload or resets depending on the
 * journal's finished and uploaded state. Both the save and upload paths end any grid edit and
 * stamp every row as modified before writing or sending anything.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using FreshMvvm;
using Xamarin.Forms;
using Syncfusion.XlsIO;
using Syncfusion.SfDataGrid.XForms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using TripUpload.Interfaces;
using TripUpload.Helpers;
using TripUpload.Models;
using TripUpload.RestApi;
using TripUpload.Databases.Models;

namespace TripUpload.ViewModels
{
    /// <summary>
    /// Holds the vessel list, the selected vessel's catch rows and the totals rows as bindable
    /// collections. Each collection setter swaps in a whole new instance and raises
    /// PropertyChanged, so the code replaces lists rather than clearing them and bound views rebind
    /// to the new instance.
    /// </summary>
    public class MainPageModel : BasePageModel
    {
        /// <summary>
        /// Backing collections for the three list properties; Populate, ResetVessel and
        /// CreateTotals replace them with new instances instead of mutating them.
        /// </summary>
        private ObservableCollection<TripCatch> m_lstTripCatchList = new ObservableCollection<TripCatch>();
        private ObservableCollection<TotalTripCatch> m_lstTotalsList = new ObservableCollection<TotalTripCatch>();
        private ObservableCollection<Vehicle> m_lstVesselList = new ObservableCollection<Vehicle>();

        /// <summary>
        /// Backing field for SelectedVessel; SelectVessel reads it and clears it to null when
        /// selecting fails with an exception.
        /// </summary>
        private Vehicle m_objSelectedVessel;

        /// <summary>
        /// Set from the vessel's CarPlate in Populate; ExportExcel also uses it for the sheet's
        /// vessel label and as the start of the file name.
        /// </summary>
        private string m_strSelectedVesselName = "";
        public string SelectedVesselName
        {
            get { return m_strSelectedVesselName; }
            set { m_strSelectedVesselName = value; RaisePropertyChanged("SelectedVesselName"); }
        }

        /// <summary>
        /// True while no vessel is loaded; Populate sets it false once rows are shown and
        /// ResetVessel sets it back to true.
        /// </summary>
        private bool m_blnIsSelectVessel = true;
        public bool IsSelectVessel
        {
            get { return m_blnIsSelectVessel; }
            set { m_blnIsSelectVessel = value; RaisePropertyChanged("IsSelectVessel"); }
        }

        /// <summary>
        /// Set true by SaveAll after rows are written, and reset to false every time the view
        /// appears.
        /// </summary>
        private bool m_blnIsCommitted = false;
        public bool IsCommitted
        {
            get { return m_blnIsCommitted; }
            set { m_blnIsCommitted = value; RaisePropertyChanged("IsCommitted"); }
        }

        /// <summary>
        /// Grid reference supplied from the view; it may be null, which Refresh allows for, and it
        /// is only used to commit a cell edit that is still in progress.
        /// </summary>
        private SfDataGrid m_dgDataGrid;
        public SfDataGrid DataGrid
        {
            get { return m_dgDataGrid; }
            set { m_dgDataGrid = value; RaisePropertyChanged("DataGrid"); }
        }

        public ObservableCollection<TripCatch> TripCatchList
        {
            get { return m_lstTripCatchList; }
            set { m_lstTripCatchList = value; RaisePropertyChanged("TripCatchList"); }
        }

        public ObservableCollection<TotalTripCatch> TotalsList
        {
            get { return m_lstTotalsList; }
            set { m_lstTotalsList = value; RaisePropertyChanged("TotalsList"); }
        }

        public ObservableCollection<Vehicle> VesselList
        {
            get { return m_lstVesselList; }
            set { m_lstVesselList = value; RaisePropertyChanged("VesselList"); }
        }

        public Vehicle SelectedVessel
        {
            get { return m_objSelectedVessel; }
            set { m_objSelectedVessel = value; RaisePropertyChanged("SelectedVessel"); }
        }

        /// <summary>
        /// Acts only when a vessel is picked and it differs from the stored VesselID, so re-picking
        /// the current vessel does nothing. The vessel id is stored first, its journal is found by
        /// vehicle id, and the journal id is stored before CheckSelectedVessel reloads that journal
        /// by Guid.
        /// </summary>
        public async Task SelectVessel()
        {
            await ScreenLoading("Loading...");

            try
            {
                if (SelectedVessel != null)
                {
                    if (SelectedVessel.VehicleID != AppSettings.VesselID)
                    {
                        AppSettings.VesselID = SelectedVessel.VehicleID;

                        // Uses the int overload to find the vessel's journal; CheckSelectedVessel
                        // later uses the Guid overload with the id stored here.
                        var objTrip = await App.Database.GetTripJournal(AppSettings.VesselID);

                        if (objTrip != null)
                        {
                            AppSettings.TripJournalID = objTrip.TripJournalID;

                            await CheckSelectedVessel();
                        }
                        else
                        {
                            // Without a journal both settings go back to their sentinels, so the
                            // vessel is not left half selected for the next appearance.
                            // SelectedVessel itself keeps the picked value.
                            AppSettings.VesselID = -1;
                            AppSettings.TripJournalID = Guid.Empty;

                            await CoreMethods.DisplayAlert("Alert", "No Trip Journal found!", "Ok");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure clears both the picker value and the stored ids, so the next
                // CheckSelectedVessel falls through to ResetVessel.
                SelectedVessel = null;
                AppSettings.VesselID = -1;
                AppSettings.TripJournalID = Guid.Empty;

                await CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
            finally
            {
                await ScreenFinished();
            }
        }

        /// <summary>
        /// This is async void because it is bound to a Command that takes an Action, so every
        /// exception is handled here. With no vessel or no rows it still shows and hides the
        /// loading screen but writes nothing.
        /// </summary>
        public async void SaveAll()
        {
            await ScreenLoading("Loading...");

            try
            {
                if (AppSettings.VesselID != -1 && TripCatchList.Count > 0)
                {
                    // The grid edit is ended before the rows are stamped and written; otherwise a
                    // value still being typed would not be on its row when SetModified saves it.
                    Refresh();
                    await SetModified();

                    IsCommitted = true;
                }
            }
            catch (Exception e)
            {
                await CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
            finally
            {
                await ScreenFinished();
            }
        }

        /// <summary>
        /// Builds two summary rows. The first has an empty description and sums each day column,
        /// the bags column and every row's CalcTotal. The second, labelled TOTAL KG, holds the
        /// summed CalcTotal times 25 plus the first row's own CalcTotal. For example, a summed
        /// CalcTotal of 4 and 30 from the summary row's CalcTotal gives 4*25+30 = 130.
        /// </summary>
        public void CreateTotals()
        {
            TotalTripCatch objTotalKg = new TotalTripCatch();
            TotalTripCatch objTotals = new TotalTripCatch();

            // A new collection on every call means repeated calls do not stack up duplicate
            // summary rows.
            TotalsList = new ObservableCollection<TotalTripCatch>();

            try
            {
                objTotals.ProductDescription = "TOTAL KG";
                objTotals.TripCatchDayTotal = 0;

                // Every counter starts at zero rather than null, because adding to a null nullable
                // in C# stays null and the whole column would be lost.
                objTotalKg.ProductDescription = "";
                objTotalKg.TripCatchDayTotal = 0;
                objTotalKg.TripCatchDay1 = 0;
                objTotalKg.TripCatchDay2 = 0;
                objTotalKg.TripCatchDay3 = 0;
                objTotalKg.TripCatchDay4 = 0;
                objTotalKg.TripCatchDay5 = 0;
                objTotalKg.TripCatchDay6 = 0;
                objTotalKg.TripCatchDay7 = 0;
                objTotalKg.TripCatchDay8 = 0;
                objTotalKg.TripCatchDayBags = 0;

                foreach (var objTripCatch in TripCatchList)
                {
                    objTotalKg.TripCatchDayTotal += objTripCatch.CalcTotal();
                    // Null day values count as zero, so one empty cell does not turn the column
                    // sum into null.
                    objTotalKg.TripCatchDay1 += objTripCatch.TripCatchDay1 == null ? 0 : objTripCatch.TripCatchDay1;
                    objTotalKg.TripCatchDay2 += objTripCatch.TripCatchDay2 == null ? 0 : objTripCatch.TripCatchDay2;
                    objTotalKg.TripCatchDay3 += objTripCatch.TripCatchDay3 == null ? 0 : objTripCatch.TripCatchDay3;
                    objTotalKg.TripCatchDay4 += objTripCatch.TripCatchDay4 == null ? 0 : objTripCatch.TripCatchDay4;
                    objTotalKg.TripCatchDay5 += objTripCatch.TripCatchDay5 == null ? 0 : objTripCatch.TripCatchDay5;
                    objTotalKg.TripCatchDay6 += objTripCatch.TripCatchDay6 == null ? 0 : objTripCatch.TripCatchDay6;
                    objTotalKg.TripCatchDay7 += objTripCatch.TripCatchDay7 == null ? 0 : objTripCatch.TripCatchDay7;
                    objTotalKg.TripCatchDay8 += objTripCatch.TripCatchDay8 == null ? 0 : objTripCatch.TripCatchDay8;
                    objTotalKg.TripCatchDayBags += objTripCatch.TripCatchDayBags == null ? 0 : objTripCatch.TripCatchDayBags;
                }

                // Reading .Value is safe here because TripCatchDayTotal was set to zero above and
                // only ever has values added to it.
                objTotals.TripCatchDayTotal = (objTotalKg.TripCatchDayTotal.Value * 25) + objTotalKg.CalcTotal();
            }
            catch (Exception e)
            {
                // The alert is not awaited, so the finally block adds the rows straight away.
                CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
            finally
            {
                // Both rows are added even after an exception, carrying whatever partial sums were
                // reached.
                TotalsList.Add(objTotalKg);
                TotalsList.Add(objTotals);
            }
        }

        /// <summary>
        /// Decides what to show for the stored selection. A missing journal or sentinel ids reset
        /// the page. A finished and uploaded journal resets it too. A finished but not uploaded
        /// journal is populated and offered for upload, and an unfinished journal is just
        /// populated. Because the ids live in AppSettings, a selection survives the page
        /// disappearing and appearing again.
        /// </summary>
        private async Task CheckSelectedVessel()
        {
            await ScreenLoading("Loading...");

            try
            {
                // With TripJournalID still Guid.Empty this lookup is expected to find nothing,
                // which leads to ResetVessel below.
                var objTrip = await App.Database.GetTripJournal(AppSettings.TripJournalID);

                if (objTrip != null)
                {
                    if (AppSettings.VesselID != -1 && AppSettings.TripJournalID != Guid.Empty)
                    {
                        if (objTrip.IsFinished())
                        {
                            if (objTrip.IsUploaded())
                            {
                                ResetVessel();
                            }
                            else
                            {
                                // Populate runs first so that TripCatchList holds the journal's
                                // rows before they are passed to UploadData.
                                await Populate();

                                if (await CoreMethods.DisplayAlert("Alert", "The final upload has not been completed on a previous trip, " +
                                    "Do you wish to upload?", "Yes", "No"))
                                {
                                    await UploadData(TripCatchList.ToList(), TotalsList.ToList());
                                    // UploadData catches its own errors, so the reset follows
                                    // whether the upload succeeded, an export was offered or an
                                    // error was shown.
                                    ResetVessel();
                                }
                            }
                        }
                        else
                        {
                            await Populate();
                        }
                    }
                    else
                    {
                        ResetVessel();
                    }
                }
                else
                {
                    ResetVessel();
                }
            }
            catch (Exception e)
            {
                await CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
            finally
            {
                await ScreenFinished();
            }
        }

        /// <summary>
        /// Returns to the no-selection state with sentinel ids, empty collections and the vessel
        /// selector shown. SelectedVessel and SelectedVesselName are left as they were.
        /// </summary>
        private void ResetVessel()
        {
            AppSettings.VesselID = -1;
            AppSettings.TripJournalID = Guid.Empty;
            TripCatchList = new ObservableCollection<TripCatch>();
            TotalsList = new ObservableCollection<TotalTripCatch>();
            IsSelectVessel = true;
        }

        /// <summary>
        /// Looks the stored vessel up in VesselList, so the vehicles must be loaded first, as
        /// ViewIsAppearing does. If the vessel is missing it throws, and callers turn that into an
        /// error alert.
        /// </summary>
        private async Task Populate()
        {
            var objVessel = VesselList.FirstOrDefault(i => i.VehicleID == AppSettings.VesselID);

            if (objVessel != null)
            {
                SelectedVesselName = objVessel.CarPlate;
                TripCatchList = new ObservableCollection<TripCatch>();
                TotalsList = new ObservableCollection<TotalTripCatch>();

                await PopulateTripCatch(AppSettings.VesselID, AppSettings.TripJournalID);

                IsSelectVessel = false;
            }
            else
            {
                // The message carries the stored id so the alert shows which vessel could not be
                // matched; for example, an id of 7 gives "Vessel ID (7) cannot be found!".
                throw new Exception("Vessel ID (" + AppSettings.VesselID + ") cannot be found!");
            }
        }

        /// <summary>
        /// Makes sure the journal has one row per product of the vehicle, then reloads them. For
        /// example, with products A, B and C and an existing row only for A, it inserts empty rows
        /// for B and C and the reload returns three rows.
        /// </summary>
        private async Task PopulateTripCatch(int intVehicleID, Guid gTripJournalID)
        {
            List<Product> lstProducts = new List<Product>();
            List<TripCatch> lstTripCatch = new List<TripCatch>();

            try
            {
                lstProducts = await App.Database.GetProducts(intVehicleID);
                lstTripCatch = await App.Database.GetTripCatchs(gTripJournalID);

                foreach (var objProduct in lstProducts)
                {
                    // Matching is by exact, case-sensitive description, so "Hake" and "HAKE" count
                    // as different products.
                    var objTripCatch = lstTripCatch.FirstOrDefault(i => i.ProductDescription.Equals(objProduct.ProductDescription));

                    if (objTripCatch == null)
                    {
                        // New rows get a fresh id, a creation time and the journal id, with every
                        // day value left unset.
                        TripCatch objNewTripCatch = new TripCatch()
                        {
                            TripCatchID = Guid.NewGuid(),
                            TripCatchCreated = DateTime.Now,
                            ProductDescription = objProduct.ProductDescription,
                            TripJournalID = gTripJournalID
                        };

                        await App.Database.InsertTripCatch(objNewTripCatch);
                    }
                }

                // The rows are re-read from the database so the list includes the rows just
                // inserted.
                lstTripCatch = await App.Database.GetTripCatchs(gTripJournalID);
                // Sorts by upper-cased description so the order ignores case, and treats a null
                // description as empty.
                TripCatchList = new ObservableCollection<TripCatch>(lstTripCatch.OrderBy(i => (i.ProductDescription ?? "").ToUpper()));
            }
            catch (Exception e)
            {
                // Errors are only shown here and not rethrown, so Populate still hides the vessel
                // selector after a failed load.
                await CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
        }

        /// <summary>
        /// Command handler that saves the rows the same way SaveAll does, then asks before
        /// uploading. It has no ScreenLoading of its own; the loading screen comes from UploadData,
        /// and the finally block hides it on every path.
        /// </summary>
        private async void Upload()
        {
            try
            {
                if (AppSettings.VesselID != -1 && TripCatchList.Count > 0)
                {
                    Refresh();
                    await SetModified();

                    if (await CoreMethods.DisplayAlert("Alert", "Do you wish to upload?", "Yes", "No"))
                    {
                        await UploadData(TripCatchList.ToList(), TotalsList.ToList());
                    }
                }
                else
                {
                    // Shown when no vessel is selected or the list has no rows.
                    await CoreMethods.DisplayAlert("Alert", "Please select a valid vessel...", "Ok");
                }
            }
            catch (Exception e)
            {
                await CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
            finally
            {
                await ScreenFinished();
            }
        }

        /// <summary>
        /// When online, the rows are posted in bulk, a non-empty "Error" entry in the result is
        /// raised as an exception, and the journal is marked uploaded on success. When offline, an
        /// Excel export is offered behind a storage permission check. The online path uses only
        /// lstTripCatch; lstTotals is passed on only to ExportExcel.
        /// </summary>
        private async Task UploadData(List<TripCatch> lstTripCatch, List<TotalTripCatch> lstTotals)
        {
            await ScreenLoading("Loading...");

            try
            {
                Dictionary<string, object> objResult = new Dictionary<string, object>();

                if (await Network.CheckConnection())
                {
                    objResult = await TripCatchApi.InsertBulkTripCatch(lstTripCatch);

                    // Checking ContainsKey first avoids a KeyNotFoundException, and an "Error"
                    // entry of "" counts as success.
                    if (objResult.ContainsKey("Error") && objResult["Error"].ToString() != "")
                    {
                        throw new Exception(objResult["Error"].ToString());
                    }

                    // The journal is marked uploaded only after the API reports no error, so a
                    // failed post leaves it pending for the prompt in CheckSelectedVessel.
                    await SetUploaded();

                    await CoreMethods.DisplayAlert("Alert", "Uploaded Successfully!", "Ok");
                }
                else
                {
                    if (await CoreMethods.DisplayAlert("Alert", "Internet connection could not be found, Do you wish to export an Excel Spreadsheet?",
                        "Yes", "No"))
                    {
                        // The current storage permission is checked first, and it is requested
                        // only when not granted; the request returns a dictionary keyed by
                        // permission, from which the storage result is read.
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                        if (status != PermissionStatus.Granted)
                        {
                            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                            status = results[Permission.Storage];
                        }

                        if (status == PermissionStatus.Granted)
                        {
                            await ExportExcel("FISH TRAWL UNLOAD LOG", SelectedVesselName, lstTripCatch, lstTotals);
                        }
                        else
                        {
                            await CoreMethods.DisplayAlert("Alert", "Storage Permissions are needed to export an Excel Spreadsheet, " +
                                "Please enable storage permissions.", "Ok");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
            finally
            {
                await ScreenFinished();
            }
        }

        /// <summary>
        /// Builds a one-sheet workbook with the vessel and title on row 1, column headings on rows
        /// 2 to 4 and one row per catch from row 5. The totals list is accepted but not written to
        /// the sheet. The workbook is saved to a stream and handed to the platform ISave service,
        /// and the journal is then marked uploaded, so an export counts the same as a successful
        /// upload.
        /// </summary>
        private async Task ExportExcel(string strTitle, string strVessel, List<TripCatch> lstTripCatch, List<TotalTripCatch> lstTotals)
        {
            try
            {
                await ScreenLoading("Loading...");

                ExcelEngine excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;

                // Sets the default format for the new workbook, which is written to an .xlsx file
                // below.
                application.DefaultVersion = ExcelVersion.Excel2013;

                IWorkbook workbook = application.Workbooks.Create(1);
                IWorksheet worksheet = workbook.Worksheets[0];

                // Named styles shared across the sheet; they differ only in size, weight and
                // horizontal alignment, with borders and alignment applied by each.
                IStyle headerStyle = workbook.Styles.Add("HeaderStyle");
                headerStyle.Font.Bold = true;
                headerStyle.Font.FontName = "Arial";
                headerStyle.Font.Size = 14.0;
                headerStyle.IncludeBorder = true;
                headerStyle.IncludeAlignment = true;
                headerStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;

                IStyle titleStyle = workbook.Styles.Add("TitleStyle");
                titleStyle.Font.Bold = true;
                titleStyle.Font.FontName = "Arial";
                titleStyle.Font.Size = 14.0;
                titleStyle.IncludeBorder = true;
                titleStyle.IncludeAlignment = true;
                titleStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                IStyle descStyle = workbook.Styles.Add("DescStyle");
                descStyle.Font.Size = 12.0;
                descStyle.Font.FontName = "Arial";
                descStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                descStyle.IncludeBorder = true;
                descStyle.IncludeAlignment = true;

                IStyle cellStyle = workbook.Styles.Add("CellStyle");
                cellStyle.Font.Size = 11.0;
                cellStyle.Font.FontName = "Arial";
                cellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                cellStyle.IncludeBorder = true;
                cellStyle.IncludeAlignment = true;

                IStyle totalStyle = workbook.Styles.Add("TotalStyle");
                totalStyle.Font.Size = 11.0;
                totalStyle.Font.FontName = "Arial";
                totalStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                totalStyle.Font.Bold = true;
                totalStyle.IncludeBorder = true;
                totalStyle.IncludeAlignment = true;

                //Main
                worksheet.Range["A1"].Text = "VESSEL:" + strVessel.ToUpper();
                // The vessel label and title both use the left-aligned bold title style; the A
                // column is autofitted to the vessel label.
                worksheet.Range["A1"].CellStyle = titleStyle;
                worksheet.Range["A1"].AutofitColumns();

                worksheet.Range["D1"].Text = strTitle;
                worksheet.Range["D1"].CellStyle = titleStyle;

                //Headings
                worksheet.Range["B2"].Text = "TOTAL";
                worksheet.Range["B3"].Text = "ON";
                worksheet.Range["B4"].Text = "BOARD";
                // The TOTAL ON BOARD heading fills all three header rows of column B, while each
                // other column has its heading in row 2 and an empty bordered block in rows 3 and
                // 4, so all headings read as one three-row band.
                worksheet.Range["B2:B4"].CellStyle = headerStyle;
                worksheet.Range["B2:B4"].AutofitColumns();
                worksheet.Range["B2:B4"].BorderAround();

                // Columns C to J hold days 1 to 8 and column K holds bags, matching the cells
                // written for each catch row below.
                worksheet.Range["C2"].Text = "DAY 1";
                worksheet.Range["C2"].CellStyle = headerStyle;
                worksheet.Range["C2"].AutofitColumns();
                worksheet.Range["C2"].BorderAround();
                worksheet.Range["C3:C4"].BorderAround();

                worksheet.Range["D2"].Text = "DAY 2";
                worksheet.Range["D2"].CellStyle = headerStyle;
                worksheet.Range["D2"].AutofitColumns();
                worksheet.Range["D2"].BorderAround();
                worksheet.Range["D3:D4"].BorderAround();

                worksheet.Range["E2"].Text = "DAY 3";
                worksheet.Range["E2"].CellStyle = headerStyle;
                worksheet.Range["E2"].AutofitColumns();
                worksheet.Range["E2"].BorderAround();
                worksheet.Range["E3:E4"].BorderAround();

                worksheet.Range["F2"].Text = "DAY 4";
                worksheet.Range["F2"].CellStyle = headerStyle;
                worksheet.Range["F2"].AutofitColumns();
                worksheet.Range["F2"].BorderAround();
                worksheet.Range["F3:F4"].BorderAround();

                worksheet.Range["G2"].Text = "DAY 5";
                worksheet.Range["G2"].CellStyle = headerStyle;
                worksheet.Range["G2"].AutofitColumns();
                worksheet.Range["G2"].BorderAround();
                worksheet.Range["G3:G4"].BorderAround();

                worksheet.Range["H2"].Text = "DAY 6";
                worksheet.Range["H2"].CellStyle = headerStyle;
                worksheet.Range["H2"].AutofitColumns();
                worksheet.Range["H2"].BorderAround();
                worksheet.Range["H3:H4"].BorderAround();

                worksheet.Range["I2"].Text = "DAY 7";
                worksheet.Range["I2"].CellStyle = headerStyle;
                worksheet.Range["I2"].AutofitColumns();
                worksheet.Range["I2"].BorderAround();
                worksheet.Range["I3:I4"].BorderAround();

                worksheet.Range["J2"].Text = "DAY 8";
                worksheet.Range["J2"].CellStyle = headerStyle;
                worksheet.Range["J2"].AutofitColumns();
                worksheet.Range["J2"].BorderAround();
                worksheet.Range["J3:J4"].BorderAround();

                worksheet.Range["K2"].Text = "BAGS";
                worksheet.Range["K2"].CellStyle = headerStyle;
                worksheet.Range["K2"].AutofitColumns();
                worksheet.Range["K2"].BorderAround();
                worksheet.Range["K3:K4"].BorderAround();

                //Products
                int intCounter = 5;

                // Data starts on row 5, below the heading band, and intCounter moves down one row
                // per catch, so the third catch lands on row 7.
                foreach (var objTripCatch in lstTripCatch)
                {
                    worksheet.Range["A" + intCounter.ToString()].Text = objTripCatch.ProductDescription;
                    worksheet.Range["A" + intCounter.ToString()].CellStyle = descStyle;
                    worksheet.Range["A" + intCounter.ToString()].BorderAround();

                    // Column B holds CalcTotal for the row, while unset day and bag values are
                    // written as empty text rather than 0 so blank cells stay blank.
                    worksheet.Range["B" + intCounter.ToString()].Text = objTripCatch.CalcTotal().ToString();
                    worksheet.Range["B" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["B" + intCounter.ToString()].BorderAround();

                    worksheet.Range["C" + intCounter.ToString()].Text = objTripCatch.TripCatchDay1.HasValue ? objTripCatch.TripCatchDay1.ToString() : "";
                    worksheet.Range["C" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["C" + intCounter.ToString()].BorderAround();

                    worksheet.Range["D" + intCounter.ToString()].Text = objTripCatch.TripCatchDay2.HasValue ? objTripCatch.TripCatchDay2.ToString() : "";
                    worksheet.Range["D" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["D" + intCounter.ToString()].BorderAround();

                    worksheet.Range["E" + intCounter.ToString()].Text = objTripCatch.TripCatchDay3.HasValue ? objTripCatch.TripCatchDay3.ToString() : "";
                    worksheet.Range["E" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["E" + intCounter.ToString()].BorderAround();

                    worksheet.Range["F" + intCounter.ToString()].Text = objTripCatch.TripCatchDay4.HasValue ? objTripCatch.TripCatchDay4.ToString() : "";
                    worksheet.Range["F" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["F" + intCounter.ToString()].BorderAround();

                    worksheet.Range["G" + intCounter.ToString()].Text = objTripCatch.TripCatchDay5.HasValue ? objTripCatch.TripCatchDay5.ToString() : "";
                    worksheet.Range["G" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["G" + intCounter.ToString()].BorderAround();

                    worksheet.Range["H" + intCounter.ToString()].Text = objTripCatch.TripCatchDay6.HasValue ? objTripCatch.TripCatchDay6.ToString() : "";
                    worksheet.Range["H" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["H" + intCounter.ToString()].BorderAround();

                    worksheet.Range["I" + intCounter.ToString()].Text = objTripCatch.TripCatchDay7.HasValue ? objTripCatch.TripCatchDay7.ToString() : "";
                    worksheet.Range["I" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["I" + intCounter.ToString()].BorderAround();

                    worksheet.Range["J" + intCounter.ToString()].Text = objTripCatch.TripCatchDay8.HasValue ? objTripCatch.TripCatchDay8.ToString() : "";
                    worksheet.Range["J" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["J" + intCounter.ToString()].BorderAround();

                    worksheet.Range["K" + intCounter.ToString()].Text = objTripCatch.TripCatchDayBags.HasValue ? objTripCatch.TripCatchDayBags.ToString() : "";
                    worksheet.Range["K" + intCounter.ToString()].CellStyle = cellStyle;
                    worksheet.Range["K" + intCounter.ToString()].BorderAround();

                    intCounter++;
                }

                MemoryStream stream = new MemoryStream();

                // The workbook is saved into the stream before Close, because closing first would
                // leave nothing to write.
                workbook.SaveAs(stream);
                workbook.Close();

                // The file name is the vessel name plus a timestamp to the second, so exports made
                // in different seconds get distinct names.
                DependencyService.Get<ISave>().SaveAndView(strVessel + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx",
                    "application/msexcel", stream);

                excelEngine.Dispose();

                // Marks the journal uploaded just as a successful API post does.
                await SetUploaded();
            }
            catch (Exception e)
            {
                await CoreMethods.DisplayAlert("Error", e.Message, "Ok");
            }
            finally
            {
                await ScreenFinished();
            }
        }

        /// <summary>
        /// Ends any cell edit so the bound row has the typed value before it is saved.
        /// </summary>
        private void Refresh()
        {
            if (DataGrid != null)
            {
                DataGrid.EndEdit();
            }
        }

        /// <summary>
        /// Stamps each row with the current time, then writes the whole list in one database call.
        /// </summary>
        private async Task SetModified()
        {
            for (int i = 0; i < TripCatchList.Count; i++)
            {
                TripCatchList[i].TripCatchModified = DateTime.Now;
            }

            await App.Database.UpdateAllTripCatch(TripCatchList.ToList());
        }

        /// <summary>
        /// Re-reads the journal by the stored id and stamps its upload time; if no journal is
        /// found, nothing is changed and no error is raised.
        /// </summary>
        private async Task SetUploaded()
        {
            var objTrip = await App.Database.GetTripJournal(AppSettings.TripJournalID);

            if (objTrip != null)
            {
                objTrip.TripJournalUploaded = DateTime.Now;

                await App.Database.UpdateTripJournal(objTrip);
            }
        }

        /// <summary>
        /// Bound commands for the upload and save buttons, created in the constructor.
        /// </summary>
        public Command UploadCommand { get; }
        public Command SaveAllCommand { get; }

        /// <summary>
        /// Runs each time the page appears. It clears IsCommitted, reloads the vehicles and only
        /// then checks the stored selection, because Populate looks the vessel up in VesselList.
        /// </summary>
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            IsCommitted = false;

            var lstVehicles = await App.Database.GetVehicles();
            VesselList = new ObservableCollection<Vehicle>(lstVehicles);

            await CheckSelectedVessel();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Command(Action) takes the async void handlers directly, so the commands start them
        /// without awaiting them.
        /// </summary>
        public MainPageModel()
        {
            UploadCommand = new Command(Upload);
            SaveAllCommand = new Command(SaveAll);
        }
    }
}
