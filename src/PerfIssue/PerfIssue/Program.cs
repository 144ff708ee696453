/*
 * Reads a JSON array of event records and turns it into a printable Excel report with Syncfusion
 * XlsIO, one block per person on a single worksheet. Main deserializes the file into EventData
 * objects, collects the distinct person ids, and writes each person's block by filtering the full
 * record list again and again. A single running row counter positions every block, and a
 * horizontal page break after each person separates them in print. When there are no records, a
 * placeholder sheet with a logo and a message is written instead. Page setup then applies to
 * whichever sheet was built, and the workbook is saved under a timestamped name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PerformanceIssue
{
    class Program
    {

        static void Main(string[] args)
        {
            List<EventData> events;
            // The relative path is resolved against the process's current working directory, not
            // the executable's folder.
            using (var sr = System.IO.File.OpenText("../JSON.txt"))
            {
                var serializer = new JsonSerializer();
                // Json.NET reads the whole file in one pass; the JSON must be an array of objects
                // whose property names match EventData members, and missing properties keep their
                // default values.
                events = (List<EventData>)serializer.Deserialize(sr, typeof(List<EventData>));
            }

            // Persons come out in pilot order: the stable sort runs first, then Distinct keeps
            // each id at its first occurrence. Example: pilots and ids (B,P2), (A,P1), (A,P2) sort
            // to (A,P1), (A,P2), (B,P2), giving [P1, P2].
            List<string> personIds = events.OrderBy(p => p.Pilot).Select(x => x.PersonId).Distinct().ToList();

            // The engine is disposed at the end of this block, so the workbook has to be saved and
            // closed inside it.
            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                IApplication application = excelEngine.Excel;

                // Sets the file format that newly created workbooks use.
                application.DefaultVersion = ExcelVersion.Excel2013;

                //Create workbook, add worksheet
                IWorkbook workbook;
                IWorksheet worksheet;

                // An empty list here means the JSON array had no records, and this branch builds
                // the one-sheet "No Records" workbook.
                if (personIds == null || personIds.Count == 0)
                {
                    workbook = application.Workbooks.Create(new string[] { "No Records" });
                    //Accessing front worksheet in the collection

                    worksheet = workbook.ActiveSheet;

                    //Declaring picture variable with the type IPictureShape
                    IPictureShape picture = worksheet.Shapes.AddPicture(@"../Content/img/GARNENOExcelLogo.jpg");
                    //Setting the width for the picture.
                    picture.Width = 300;
                    picture.Height = 130;

                    // Range[row, column] is 1-based, so the message lands in B10, below the
                    // picture.
                    worksheet.Range[10, 2].Text = "No data found for selected criteria.";
                    // Runs after the text is written, so the used range already includes B10.
                    worksheet.UsedRange.CellStyle.Font.Size = 10;
                    //Auto fit the column.
                    worksheet.UsedRange.AutofitColumns();
                }
                else
                {
                    //Create workbook, add worksheet
                    workbook = application.Workbooks.Create(new string[] { "Report Data" });
                    // A 1-based row cursor shared by all persons; every block moves it forward and
                    // it is never reset between persons.
                    int rowIndex = 1;

                    //Accessing front worksheet in the collection
                    worksheet = workbook.ActiveSheet;

                    // Both named styles are created once and then assigned to many cells below.
                    IStyle headerStyleBold = workbook.Styles.Add("FontBoldStyle");
                    headerStyleBold.Font.Bold = true;
                    headerStyleBold.Font.Size = 10;

                    IStyle headerStyle = workbook.Styles.Add("FontStyle");
                    headerStyle.Font.Size = 10;


                    // Widths set through row-1 cells apply to whole columns A–E; column C is the
                    // widest because it holds discipline names and event titles.
                    worksheet.Range["A1"].ColumnWidth = 5;

                    worksheet.Range["B1"].WrapText = true;
                    worksheet.Range["B1"].ColumnWidth = 8;

                    worksheet.Range["C1"].WrapText = true;
                    worksheet.Range["C1"].ColumnWidth = 50;

                    worksheet.Range["D1"].WrapText = true;
                    worksheet.Range["D1"].ColumnWidth = 15;

                    worksheet.Range["E1"].WrapText = true;
                    worksheet.Range["E1"].ColumnWidth = 8;

                    // Each Where below scans the whole events list, so the work grows with the
                    // number of persons times the number of records.
                    foreach (var person in personIds)
                    {

                        // Distinct values for this person, in order of first appearance. The same
                        // invoicing list is reused for every discipline, so some
                        // invoicing/discipline pairs match nothing.
                        List<string> disciplines = events.Where(x => x.PersonId == person).Select(x => x.Disziplin).Distinct().ToList();
                        List<string> eventNames = events.Where(x => x.PersonId == person).Select(x => x.Title).Distinct().ToList();
                        List<string> invoices = events.Where(x => x.PersonId == person).Select(x => x.Invoicing).Distinct().ToList();

                        // Anchors the logo at the current row in column A. The next step skips
                        // nine rows to clear the picture area: the first person's title row is 1 +
                        // 9 = 10.
                        IPictureShape picture = worksheet.Pictures.AddPicture(rowIndex, 1, @"../GARNENOExcelLogo.jpg");
                        picture.Width = 325;
                        picture.Height = 130;

                        rowIndex = rowIndex + 9;
                        worksheet.Range[rowIndex, 2].Text = "Aufstellung Fahrten am Alpental Eiskanal Nordhang ";
                        worksheet.Range[rowIndex, 2].CellStyle = headerStyleBold;

                        worksheet.Range[rowIndex, 2].CellStyle.WrapText = true;
                        // Merges columns B and C of the title row, for example "B10:C10".
                        worksheet.Range["B" + rowIndex + ":C" + rowIndex].Merge();
                        worksheet.Range[rowIndex, 4].Text = "2019";
                        worksheet.Range[rowIndex, 4].CellStyle = headerStyleBold;

                        worksheet.Range[rowIndex, 4].CellStyle.WrapText = true;
                        // The thin bottom borders on B through E underline the title row.
                        worksheet.Range[rowIndex, 2].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range[rowIndex, 3].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range[rowIndex, 4].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range[rowIndex, 5].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        rowIndex = rowIndex + 2;

                        // A record always exists, because the person id was taken from events; its
                        // Pilot fills the athlete row.
                        var personInfo = events.Where(x => x.PersonId == person).FirstOrDefault();

                        // Rows for the first person: title at 10, athlete at 12, column headers at
                        // 14, first discipline heading at 16.
                        worksheet.Range[rowIndex, 2].Text = "Athlet:";
                        worksheet.Range[rowIndex, 2].CellStyle = headerStyleBold;
                        worksheet.Range[rowIndex, 2].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;


                        worksheet.Range[rowIndex, 3].Text = personInfo.Pilot;
                        worksheet.Range[rowIndex, 3].CellStyle = headerStyleBold;
                        worksheet.Range[rowIndex, 3].CellStyle.WrapText = true;
                        worksheet.Range[rowIndex, 3].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range[rowIndex, 4].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range[rowIndex, 5].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;

                        rowIndex = rowIndex + 2;

                        worksheet.Range[rowIndex, 3].Text = "Veranstaltung";
                        worksheet.Range[rowIndex, 4].Text = "Verrechnung";
                        worksheet.Range[rowIndex, 5].Text = "Fahrten";


                        worksheet.Range[rowIndex, 3].CellStyle = headerStyleBold;
                        worksheet.Range[rowIndex, 4].CellStyle = headerStyleBold;
                        worksheet.Range[rowIndex, 5].CellStyle = headerStyleBold;
                        worksheet.Range[rowIndex, 5].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                        worksheet.Range[rowIndex, 3].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range[rowIndex, 4].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range[rowIndex, 5].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;

                        rowIndex = rowIndex + 2;
                        // Each discipline gets a heading row, then one row per record grouped by
                        // invoicing value in the order of invoices, then Total and Verrechenbar
                        // rows, then two blank rows.
                        foreach (string discipline in disciplines)
                        {
                            // All of this person's records for the current discipline.
                            var records = events.Where(x => x.PersonId == person && x.Disziplin == discipline).ToList();
                            if (records != null)
                            {
                                worksheet.Range[rowIndex, 3].Text = discipline;
                                worksheet.Range[rowIndex, 3].CellStyle = headerStyleBold;
                                rowIndex++;
                                int billableRunsCount = 0;
                                int totalRunsCount = 0;
                                foreach (string invoice in invoices)
                                {
                                    // An invoicing value that this discipline lacks gives an empty
                                    // list, and nothing is written for it.
                                    var invoiceRecords = events.Where(p => p.PersonId == person && p.Disziplin == discipline && p.Invoicing == invoice).ToList();

                                    if (invoiceRecords != null)
                                    {
                                        foreach (var record in invoiceRecords)
                                        {

                                            // Each record takes one row: title in C, invoicing
                                            // value in D, run count in E, right-aligned.
                                            worksheet.Range[rowIndex, 3].Text = record.Title;
                                            worksheet.Range[rowIndex, 3].CellStyle = headerStyle;
                                            worksheet.Range[rowIndex, 3].CellStyle.WrapText = true;

                                            worksheet.Range[rowIndex, 4].Text = invoice;
                                            worksheet.Range[rowIndex, 4].CellStyle = headerStyle;

                                            worksheet.Range[rowIndex, 5].Number = record.RunsCount;
                                            worksheet.Range[rowIndex, 5].CellStyle = headerStyle;
                                            worksheet.Range[rowIndex, 5].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                                            rowIndex++;
                                            // The total counts every run, whatever its invoicing
                                            // value.
                                            totalRunsCount = totalRunsCount + record.RunsCount;

                                            // Only the two exact, case-sensitive values
                                            // "Testfahrt" and "Keine verrechnung" are left out of
                                            // the billable count. Example: records with 4 runs
                                            // under another value and 2 runs under "Testfahrt"
                                            // give Total 6 and Verrechenbar 4.
                                            if (!(invoice == "Testfahrt" || invoice == "Keine verrechnung"))
                                            {
                                                billableRunsCount = billableRunsCount + record.RunsCount;
                                            }

                                        }
                                    }

                                }

                                worksheet.Range[rowIndex, 4].Text = "Total";
                                worksheet.Range[rowIndex, 5].Number = totalRunsCount;
                                worksheet.Range[rowIndex, 4].CellStyle = headerStyleBold;
                                worksheet.Range[rowIndex, 5].CellStyle = headerStyleBold;
                                // The top borders on D and E draw a rule between the record rows
                                // and the sums.
                                worksheet.Range[rowIndex, 4].CellStyle.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
                                worksheet.Range[rowIndex, 5].CellStyle.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;

                                rowIndex++;

                                worksheet.Range[rowIndex, 4].Text = "Verrechenbar";
                                worksheet.Range[rowIndex, 5].Number = billableRunsCount;
                                worksheet.Range[rowIndex, 4].CellStyle = headerStyleBold;
                                worksheet.Range[rowIndex, 5].CellStyle = headerStyleBold;
                                rowIndex++;
                            }
                            else
                            {
                                worksheet.Range[rowIndex, 3].Text = "No Records Found";
                                worksheet.Range[rowIndex, 3].CellStyle = headerStyleBold;
                                rowIndex++;
                            }
                            // Leaves two blank rows before the next discipline, or before the page
                            // break.
                            rowIndex = rowIndex + 2;
                        }

                        //adding page break
                        worksheet.HPageBreaks.Add(worksheet.Range["A" + rowIndex]);

                    }

                }

                // Applies to the worksheet chosen in either branch, so the placeholder sheet gets
                // the same landscape A4 setup.
                worksheet.PageSetup.Orientation = ExcelPageOrientation.Landscape;
                worksheet.PageSetup.PaperSize = ExcelPaperSize.PaperA4;
                // With this off, headers and footers do not scale along with the document.
                worksheet.PageSetup.HFScaleWithDoc = false;
                worksheet.PageSetup.TopMargin = 0.91;
                worksheet.PageSetup.BottomMargin = 0.91;
                worksheet.PageSetup.LeftMargin = 0.20;
                worksheet.PageSetup.RightMargin = 0.20;
                worksheet.PageSetup.HeaderMargin = 0.30;
                worksheet.PageSetup.FooterMargin = 0.30;

                if (personIds != null)
                {
                    // Built from local time as AthleteExport_ followed by the year, two-digit
                    // month and day, an underscore, and two-digit hour, minute and second; the
                    // year is not padded.
                    string fileName = "AthleteExport_" + DateTime.Now.Year +
                       DateTime.Now.Month.ToString("D2") + DateTime.Now.Day.ToString("D2") +
                       "_" + DateTime.Now.Hour.ToString("D2") + DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2");

                    // Several persons add "_All", a single person adds that pilot's name, and an
                    // empty report keeps the bare timestamp name.
                    if (personIds.Count > 1)
                    {
                        fileName = fileName + "_All";
                    }
                    else if (personIds.Count == 1)
                    {
                        // With only one distinct person id, every record belongs to that person,
                        // so the first record's Pilot names them.
                        var personInfo = events.FirstOrDefault();
                        fileName = fileName + "_" + personInfo.Pilot;
                    }
                    // Saved one directory above the working directory and closed before the engine
                    // is disposed.
                    workbook.SaveAs("../" + fileName + ".xlsx");
                    workbook.Close();
                }
            }
        }
    }

    /// <summary>
    /// Shape of one JSON record for Json.NET. Main reads only PersonId, Pilot, Disziplin, Title,
    /// Invoicing and RunsCount; the other properties are just carried along.
    /// </summary>
    public class EventData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string StartDateTime { get; set; }
        public DateTime Eventdatum { get; set; }
        public string PersonId { get; set; }
        public string RunId { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string AddressPostalcode { get; set; }
        public string AddressCity { get; set; }
        public string Startzeit { get; set; }
        public string Zielzeit { get; set; }
        public string Status { get; set; }
        public string BobNr { get; set; }
        public string Rolle { get; set; }
        public string Eventtyp { get; set; }
        public string Disziplin { get; set; }
        public string AfterRunId { get; set; }
        public string Schlitten { get; set; }
        public string Gruppe { get; set; }
        /// <summary>
        /// Summed into each discipline's Total and, unless the record is excluded by its invoicing
        /// value, into Verrechenbar. A missing JSON value stays 0.
        /// </summary>
        public int RunsCount { get; set; }
        public string RunTime { get; set; }
        public string Pilot { get; set; }
        public string Invoicing { get; set; }
        public string Start { get; set; }
        public string Type { get; set; }

        public bool IsTestRun { get; set; }
        public int TestRunCount { get; set; }

        public int RunsCountStatusOk { get; set; }
        public int RunsCountStatusDNF { get; set; }
        public int RunsCountStatusDNS { get; set; }
        public int RunsCountStatusDSQ { get; set; }
    }
}
