// Stand-in for Syncfusion.XlsIO (not served here): the members that ExportExcel calls, writing a real .xlsx through
// the served package ClosedXML.
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// Wraps a ClosedXML workbook behind Syncfusion-style engine, workbook, sheet, range and style
    /// types, so cell text and styles set through ranges are written when the workbook is saved.
    /// </summary>
    public enum ExcelVersion
    {
        Excel2013
    }

    public enum ExcelHAlign
    {
        HAlignLeft,
        HAlignCenter,
        HAlignRight
    }

    public interface IFont
    {
        bool Bold { get; set; }
        string FontName { get; set; }
        double Size { get; set; }
    }

    public interface IStyle
    {
        IFont Font { get; }
        bool IncludeBorder { get; set; }
        bool IncludeAlignment { get; set; }
        ExcelHAlign HorizontalAlignment { get; set; }
    }

    public interface IRange
    {
        IRange this[string strAddress] { get; }
        string Text { get; set; }
        IStyle CellStyle { get; set; }
        void AutofitColumns();
        void BorderAround();
    }

    public interface IWorksheet
    {
        IRange Range { get; }
    }

    public interface IWorkbook
    {
        IList<IWorksheet> Worksheets { get; }
        WorkbookStyles Styles { get; }
        void SaveAs(Stream stmStream);
        void Close();
    }

    public interface IApplication
    {
        /// <summary>
        /// Stored only; the stub always writes ClosedXML's .xlsx format, whereas Syncfusion uses
        /// this to pick the file version.
        /// </summary>
        ExcelVersion DefaultVersion { get; set; }
        Workbooks Workbooks { get; }
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        /// <summary>
        /// Empty here, whereas Syncfusion's engine frees its resources on dispose.
        /// </summary>
        public void Dispose()
        {
        }

        class Application : IApplication
        {
            public ExcelVersion DefaultVersion { get; set; }
            public Workbooks Workbooks { get; } = new Workbooks();
        }
    }

    public class Workbooks
    {
        public IWorkbook Create(int intWorksheets) => new Workbook(intWorksheets);
    }

    public class WorkbookStyles
    {
        /// <summary>
        /// The name is ignored and nothing is registered, unlike Syncfusion, which adds the named
        /// style to the workbook.
        /// </summary>
        public IStyle Add(string strName) => new Style();
    }

    class Workbook : IWorkbook
    {
        readonly XLWorkbook m_xlWorkbook = new XLWorkbook();

        public Workbook(int intWorksheets)
        {
            for (int i = 1; i <= intWorksheets; i++)
            {
                Worksheets.Add(new Worksheet(m_xlWorkbook.AddWorksheet("Sheet" + i)));
            }
        }

        public IList<IWorksheet> Worksheets { get; } = new List<IWorksheet>();
        public WorkbookStyles Styles { get; } = new WorkbookStyles();
        public void SaveAs(Stream stmStream) => m_xlWorkbook.SaveAs(stmStream);
        public void Close() => m_xlWorkbook.Dispose();
    }

    class Worksheet : IWorksheet
    {
        readonly IXLWorksheet m_xlSheet;
        public Worksheet(IXLWorksheet xlSheet) { m_xlSheet = xlSheet; }

        // The sheet's range: its indexer gives the cells by address.
        public IRange Range => new Range(m_xlSheet.Range("A1"));
    }

    class Range : IRange
    {
        readonly IXLRange m_xlRange;
        IStyle m_objStyle;
        public Range(IXLRange xlRange) { m_xlRange = xlRange; }

        public IRange this[string strAddress] => new Range(m_xlRange.Worksheet.Range(strAddress));

        public string Text
        {
            get => m_xlRange.FirstCell().GetString();
            set => m_xlRange.Value = value;
        }

        public IStyle CellStyle
        {
            get => m_objStyle;
            set
            {
                m_objStyle = value;
                m_xlRange.Style.Font.Bold = value.Font.Bold;
                m_xlRange.Style.Font.FontName = value.Font.FontName;
                m_xlRange.Style.Font.FontSize = value.Font.Size;
                m_xlRange.Style.Alignment.Horizontal = value.HorizontalAlignment == ExcelHAlign.HAlignCenter ? XLAlignmentHorizontalValues.Center
                    : value.HorizontalAlignment == ExcelHAlign.HAlignRight ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.Left;
            }
        }

        public void AutofitColumns() => m_xlRange.Worksheet.Columns(m_xlRange.FirstColumn().ColumnNumber(), m_xlRange.LastColumn().ColumnNumber()).AdjustToContents();
        public void BorderAround() => m_xlRange.Style.Border.SetOutsideBorder(XLBorderStyleValues.Thin);
    }

    class Style : IStyle, IFont
    {
        public IFont Font => this;
        public bool Bold { get; set; }
        public string FontName { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
        public bool IncludeBorder { get; set; }
        public bool IncludeAlignment { get; set; }
        public ExcelHAlign HorizontalAlignment { get; set; }
    }
}
