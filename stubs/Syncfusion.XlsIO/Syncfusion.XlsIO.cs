// Stand-in for Syncfusion Essential XlsIO, which no registry serves here without a paid licence key.
// It holds only the types and members PerfIssue calls and hands the real work to ClosedXML.
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using System;
using System.Collections.Generic;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel2013 }
    public enum ExcelBordersIndex { EdgeTop, EdgeBottom }
    public enum ExcelLineStyle { Thin }
    public enum ExcelHAlign { HAlignRight }
    public enum ExcelPageOrientation { Landscape }
    // Numbered as the paper sizes of the file format.
    public enum ExcelPaperSize { PaperA4 = 9 }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        Workbooks Workbooks { get; }
    }

    public interface IWorkbook
    {
        IWorksheet ActiveSheet { get; }
        Styles Styles { get; }
        void SaveAs(string fileName);
        void Close();
    }

    public interface IWorksheet
    {
        IRange Range { get; }
        IRange UsedRange { get; }
        Pictures Shapes { get; }
        Pictures Pictures { get; }
        HPageBreaks HPageBreaks { get; }
        PageSetup PageSetup { get; }
    }

    public interface IRange
    {
        IRange this[int row, int column] { get; }
        IRange this[string name] { get; }
        string Text { set; }
        double Number { set; }
        IStyle CellStyle { get; set; }
        double ColumnWidth { set; }
        bool WrapText { set; }
        void Merge();
        void AutofitColumns();
    }

    public interface IStyle
    {
        IFont Font { get; }
        bool WrapText { set; }
        Borders Borders { get; }
        ExcelHAlign HorizontalAlignment { set; }
    }

    public interface IFont
    {
        bool Bold { set; }
        double Size { set; }
    }

    public interface IPictureShape
    {
        int Width { set; }
        int Height { set; }
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        /// <summary>
        /// Dispose does nothing in this stub; in XlsIO, disposing the engine releases it.
        /// </summary>
        public void Dispose() { }
    }

    class Application : IApplication
    {
        /// <summary>
        /// The version set here is only stored and nothing reads it, unlike XlsIO, where it sets
        /// the format of the workbooks the engine creates.
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        public IWorkbook Create(string[] sheetNames)
        {
            var book = new XLWorkbook();
            foreach (var name in sheetNames)
            {
                book.AddWorksheet(name);
            }
            return new Workbook(book);
        }
    }

    class Workbook : IWorkbook
    {
        readonly XLWorkbook book;

        public Workbook(XLWorkbook book) => this.book = book;

        public IWorksheet ActiveSheet => new Worksheet(book.Worksheet(1));
        public Styles Styles { get; } = new Styles();
        public void SaveAs(string fileName) => book.SaveAs(fileName);
        public void Close() => book.Dispose();
    }

    /// <summary>
    /// Add ignores the name and registers nothing in the workbook, unlike XlsIO, where the style is
    /// added to the workbook under that name. Its formats reach cells only when the style is
    /// assigned to a range.
    /// </summary>
    public class Styles
    {
        // A named style is a set of formats that is put on the cells it is given to.
        public IStyle Add(string name) => new Style(null);
    }

    class Worksheet : IWorksheet
    {
        readonly IXLWorksheet sheet;

        public Worksheet(IXLWorksheet sheet) => this.sheet = sheet;

        public IRange Range => new Range(sheet.AsRange());
        public IRange UsedRange => new Range(sheet.RangeUsed());
        public Pictures Shapes => Pictures;
        public Pictures Pictures => new Pictures(sheet);
        public HPageBreaks HPageBreaks => new HPageBreaks(sheet);
        public PageSetup PageSetup => new PageSetup(sheet.PageSetup);
    }

    class Range : IRange
    {
        readonly IXLRange cells;

        public Range(IXLRange cells) => this.cells = cells;

        public IRange this[int row, int column] => new Range(cells.Worksheet.Cell(row, column).AsRange());
        public IRange this[string name] => new Range(cells.Worksheet.Range(name));
        public string Text { set => cells.Value = value; }
        public double Number { set => cells.Value = value; }
        public IStyle CellStyle
        {
            get => new Style(cells);
            set => ((Style)value).ApplyTo(cells.Style);
        }
        public double ColumnWidth { set => Columns.Width = value; }
        public bool WrapText { set => CellStyle.WrapText = value; }
        public void Merge() => cells.Merge();
        public void AutofitColumns() => Columns.AdjustToContents();
        public int FirstRow => cells.FirstRow().RowNumber();
        IXLColumns Columns => cells.Worksheet.Columns(cells.FirstColumn().ColumnNumber(), cells.LastColumn().ColumnNumber());
    }

    // The formats of a named style (no cells: kept to be put on cells later) or of the given cells.
    class Style : IStyle, IFont
    {
        readonly IXLRange cells;
        readonly List<Action<IXLStyle>> formats = new List<Action<IXLStyle>>();

        public Style(IXLRange cells) => this.cells = cells;

        public IFont Font => this;
        public bool Bold { set => Set(s => s.Font.Bold = value); }
        public double Size { set => Set(s => s.Font.FontSize = value); }
        public bool WrapText { set => Set(s => s.Alignment.WrapText = value); }
        public Borders Borders => new Borders(this);
        public ExcelHAlign HorizontalAlignment { set => Set(s => s.Alignment.Horizontal = Enum.Parse<XLAlignmentHorizontalValues>(value.ToString().Substring("HAlign".Length))); }

        public void Set(Action<IXLStyle> format)
        {
            if (cells == null)
            {
                formats.Add(format);
            }
            else
            {
                format(cells.Style);
            }
        }

        public void ApplyTo(IXLStyle style) => formats.ForEach(format => format(style));
    }

    public class Borders
    {
        readonly Style style;

        internal Borders(Style style) => this.style = style;

        public Border this[ExcelBordersIndex index] => new Border(style, index);
    }

    public class Border
    {
        readonly Style style;
        readonly ExcelBordersIndex index;

        internal Border(Style style, ExcelBordersIndex index)
        {
            this.style = style;
            this.index = index;
        }

        public ExcelLineStyle LineStyle
        {
            set
            {
                var line = Enum.Parse<XLBorderStyleValues>(value.ToString());
                style.Set(s =>
                {
                    if (index == ExcelBordersIndex.EdgeTop)
                    {
                        s.Border.TopBorder = line;
                    }
                    else
                    {
                        s.Border.BottomBorder = line;
                    }
                });
            }
        }
    }

    public class Pictures
    {
        readonly IXLWorksheet sheet;

        internal Pictures(IXLWorksheet sheet) => this.sheet = sheet;

        public IPictureShape AddPicture(string fileName) => AddPicture(1, 1, fileName);

        public IPictureShape AddPicture(int topRow, int leftColumn, string fileName)
        {
            return new Picture(sheet.AddPicture(fileName).MoveTo(sheet.Cell(topRow, leftColumn)));
        }
    }

    class Picture : IPictureShape
    {
        readonly IXLPicture picture;

        public Picture(IXLPicture picture) => this.picture = picture;

        public int Width { set => picture.Width = value; }
        public int Height { set => picture.Height = value; }
    }

    public class HPageBreaks
    {
        readonly IXLWorksheet sheet;

        internal HPageBreaks(IXLWorksheet sheet) => this.sheet = sheet;

        // As in Excel the break is above the range; ClosedXML breaks below the row it is given.
        public void Add(IRange range) => sheet.PageSetup.AddHorizontalPageBreak(((Range)range).FirstRow - 1);
    }

    public class PageSetup
    {
        readonly IXLPageSetup setup;

        internal PageSetup(IXLPageSetup setup) => this.setup = setup;

        public ExcelPageOrientation Orientation { set => setup.PageOrientation = Enum.Parse<XLPageOrientation>(value.ToString()); }
        public ExcelPaperSize PaperSize { set => setup.PaperSize = (XLPaperSize)value; }
        public bool HFScaleWithDoc { set => setup.ScaleHFWithDocument = value; }
        public double TopMargin { set => setup.Margins.Top = value; }
        public double BottomMargin { set => setup.Margins.Bottom = value; }
        public double LeftMargin { set => setup.Margins.Left = value; }
        public double RightMargin { set => setup.Margins.Right = value; }
        public double HeaderMargin { set => setup.Margins.Header = value; }
        public double FooterMargin { set => setup.Margins.Footer = value; }
    }
}
