// Stand-in for Syncfusion.SfDataGrid.XForms, Syncfusion.Data and Syncfusion.Licensing (not served here): the data
// grid with the properties, columns and events that MainPage uses, and cell editing as the grid does it for a user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // No key is accepted here: the grid runs unlicensed, as it does with the placeholder key.
        public static void RegisterLicense(string strKey)
        {
        }
    }
}

namespace Syncfusion.Data
{
    public enum LiveDataUpdateMode
    {
        Default,
        AllowChildViewUpdate
    }
}

namespace Syncfusion.SfDataGrid.XForms
{
    public enum GridLinesVisibility
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor() => Color.Parse("Default");
        public virtual GridLinesVisibility GetGridLinesVisibility() => GridLinesVisibility.Horizontal;
    }

    public class GridColumn
    {
        public string HeaderText { get; set; }
        public string MappingName { get; set; }
        public bool AllowEditing { get; set; } = true;
        public double Width { get; set; }
        public string TextAlignment { get; set; }
        public string HeaderTextAlignment { get; set; }
        public string HeaderFontAttribute { get; set; }
        public double CellTextSize { get; set; }
        public double HeaderCellTextSize { get; set; }
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GridNumericColumn : GridColumn
    {
        public double MaxValue { get; set; } = double.MaxValue;
    }

    public class GridCurrentCellBeginEditEventArgs : EventArgs
    {
    }

    public class GridCurrentCellEndEditEventArgs : EventArgs
    {
    }

    public class GridTappedEventArgs : EventArgs
    {
    }

    public class SfDataGrid : View
    {
        object m_objEditRow;
        GridColumn m_gcEditColumn;

        public object ItemsSource { get => Get<object>(); set => Set(value); }
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public bool AllowEditing { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public bool AllowKeyboardNavigation { get; set; }
        public double HeaderRowHeight { get; set; }
        public string ColumnSizer { get; set; }
        public string SelectionMode { get; set; }
        public string NavigationMode { get; set; }
        public string EditTapAction { get; set; }
        public string EditorSelectionBehavior { get; set; }
        public Syncfusion.Data.LiveDataUpdateMode LiveDataUpdateMode { get; set; }

        // The text in the editor of the cell being edited, as a user typed it.
        public string EditorText { get; set; }

        public event EventHandler<GridCurrentCellBeginEditEventArgs> CurrentCellBeginEdit;
        public event EventHandler<GridCurrentCellEndEditEventArgs> CurrentCellEndEdit;
        public event EventHandler<GridTappedEventArgs> GridTapped;

        public IList<object> Rows => (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        // Row 1 is the first record (row 0 is the header); column 0 is the first column. False where editing is not allowed.
        public bool BeginEdit(int intRowIndex, int intColumnIndex)
        {
            EndEdit();
            GridColumn gcColumn = Columns[intColumnIndex];
            if (!AllowEditing || !gcColumn.AllowEditing || intRowIndex < 1 || intRowIndex > Rows.Count)
            {
                return false;
            }
            m_objEditRow = Rows[intRowIndex - 1];
            m_gcEditColumn = gcColumn;
            EditorText = Convert.ToString(CellValue(m_objEditRow, gcColumn), CultureInfo.InvariantCulture);
            CurrentCellBeginEdit?.Invoke(this, new GridCurrentCellBeginEditEventArgs());
            (m_objEditRow as IEditableObject)?.BeginEdit();
            return true;
        }

        public static object CellValue(object objRow, GridColumn gcColumn) => objRow.GetType().GetProperty(gcColumn.MappingName).GetValue(objRow);

        // Commits the editor's value through the column's MappingName; a value that is not a number is not committed.
        public void EndEdit()
        {
            object objRow = m_objEditRow;
            if (objRow == null)
            {
                return;
            }
            m_objEditRow = null;
            var piCell = objRow.GetType().GetProperty(m_gcEditColumn.MappingName);
            object objNew = string.IsNullOrWhiteSpace(EditorText) ? null : EditorText;
            if (objNew != null && m_gcEditColumn is GridNumericColumn gncColumn)
            {
                if (!decimal.TryParse(EditorText, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal decValue))
                {
                    (objRow as IEditableObject)?.CancelEdit();
                    return;
                }
                objNew = (double)decValue > gncColumn.MaxValue ? (decimal)gncColumn.MaxValue : decValue;
            }
            piCell.SetValue(objRow, BindableObject.ChangeType(objNew, piCell.PropertyType));
            CurrentCellEndEdit?.Invoke(this, new GridCurrentCellEndEditEventArgs());
            (objRow as IEditableObject)?.EndEdit();
        }
    }
}
