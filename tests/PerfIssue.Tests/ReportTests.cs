using ClosedXML.Excel;
using Newtonsoft.Json;
using PerformanceIssue;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PerfIssue.Tests
{
    // The program works in the process's current directory, so these tests stay in one class and never run in parallel.
    public class ReportTests
    {
        /// <summary>
        /// The trailing space belongs to the text, because cells are matched by exact string
        /// equality.
        /// </summary>
        const string Title = "Aufstellung Fahrten am Alpental Eiskanal Nordhang ";

        static EventData Event(string personId, string pilot, string discipline, string title, string invoicing, int runs)
        {
            return new EventData { PersonId = personId, Pilot = pilot, Disziplin = discipline, Title = title, Invoicing = invoicing, RunsCount = runs };
        }

        // Runs the program one level below a folder that holds JSON.txt and both logos, and opens the report it writes.
        static (string Name, IXLWorksheet Sheet) Run(params EventData[] events)
        {
            // A fresh folder per run means the Single call below finds only this run's report, and
            // it throws if none or several were written.
            var root = Directory.CreateTempSubdirectory().FullName;
            var work = Directory.CreateDirectory(Path.Combine(root, "PerfIssue")).FullName;
            var logo = Path.Combine(AppContext.BaseDirectory, "GARNENOExcelLogo.jpg");
            File.Copy(logo, Path.Combine(root, "GARNENOExcelLogo.jpg"));
            File.Copy(logo, Path.Combine(Directory.CreateDirectory(Path.Combine(root, "Content", "img")).FullName, "GARNENOExcelLogo.jpg"));
            File.WriteAllText(Path.Combine(root, "JSON.txt"), JsonConvert.SerializeObject(events));

            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = work;
            try
            {
                // The entry point gets an empty argument array. Anything the program throws
                // arrives wrapped in a TargetInvocationException, and the finally block still
                // restores the directory.
                typeof(EventData).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            var file = Directory.GetFiles(root, "AthleteExport_*.xlsx").Single();
            return (Path.GetFileName(file), new XLWorkbook(file).Worksheet(1));
        }

        static double[] NumbersBeside(IXLWorksheet sheet, string label)
        {
            // Each match adds one number, so the tests expect one value per athlete block, in
            // sheet order.
            return sheet.CellsUsed(c => c.GetString() == label).Select(c => c.CellRight().GetDouble()).ToArray();
        }

        [Fact]
        public void SeveralAthletesGetABlockEachInOrderOfPilot()
        {
            var (name, sheet) = Run(
                Event("2", "Zeller", "Bob", "Weltcup", "Verband", 5),
                Event("2", "Zeller", "Bob", "Saisonstart", "Testfahrt", 2),
                Event("2", "Zeller", "Bob", "Materialtest", "Keine verrechnung", 1),
                Event("1", "Adler", "Skeleton", "Training", "Verein", 3));

            Assert.EndsWith("_All.xlsx", name);
            Assert.Equal("Report Data", sheet.Name);
            Assert.Equal(2, sheet.Column(2).CellsUsed(c => c.GetString() == Title).Count());
            Assert.Equal("Adler", sheet.Cell(12, 3).GetString());
            // Zeller's events come first in the input, but the blocks come out as Adler and then
            // Zeller.
            Assert.Equal(new[] { "Adler", "Zeller" }, sheet.Column(3).CellsUsed(c => c.CellLeft().GetString() == "Athlet:").Select(c => c.GetString()));
            // Zeller's runs total 5 + 2 + 1 = 8. Only the 5 count as billable, because the
            // Testfahrt run and the Keine verrechnung run are left out. Adler's 3 runs are both
            // total and billable.
            Assert.Equal(new double[] { 3, 8 }, NumbersBeside(sheet, "Total"));
            Assert.Equal(new double[] { 3, 5 }, NumbersBeside(sheet, "Verrechenbar"));

            // The next athlete's block, its logo first, starts a new page.
            var logoRows = sheet.Pictures.Select(p => p.TopLeftCell.Address.RowNumber).OrderBy(r => r).ToArray();
            Assert.Equal(1, logoRows[0]);
            // RowBreaks holds the row that the break comes after, so a value one less than the
            // second logo's row puts that logo at the top of the new page.
            Assert.Equal(logoRows[1] - 1, sheet.PageSetup.RowBreaks[0]);
            Assert.Equal(XLPageOrientation.Landscape, sheet.PageSetup.PageOrientation);
            Assert.Equal(XLPaperSize.A4Paper, sheet.PageSetup.PaperSize);
        }

        [Fact]
        public void OneAthleteNamesTheFileAfterThePilot()
        {
            // The second event has no invoicing at all.
            var (name, sheet) = Run(Event("1", "Adler", "Skeleton", "Training", "Verein", 3), Event("1", "Adler", "Skeleton", "Lehrgang", null, 2));

            Assert.EndsWith("_Adler.xlsx", name);
            Assert.Equal("Adler", sheet.Cell(12, 3).GetString());
            // An event without an invoicing is neither a test run nor unbilled.
            Assert.Equal(new double[] { 5 }, NumbersBeside(sheet, "Verrechenbar"));
        }

        [Fact]
        public void NoEventsGiveTheNoRecordsSheet()
        {
            var (name, sheet) = Run();

            // With no events, the file name holds only an eight-digit date and a six-digit time,
            // and no pilot or All suffix.
            Assert.Matches(@"^AthleteExport_\d{8}_\d{6}\.xlsx$", name);
            Assert.Equal("No Records", sheet.Name);
            Assert.Equal("No data found for selected criteria.", sheet.Cell("B10").GetString());
            // The sheet with no records still carries exactly one picture.
            Assert.Single(sheet.Pictures);
        }
    }
}
