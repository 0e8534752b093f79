/*
 * Turns a history record, a jobcard session and two lists of step values into a MigraDoc document,
 * renders it to PDF with PdfSharpCore, saves it on the device and opens it. CreateReport runs the
 * builders in a fixed order. The document must exist before styles are added. The only section is
 * created in AddHeader, and AddContent, the table builders and AddFooter all write into
 * document.LastSection, so none of them can run before AddHeader. Every builder reads the fields
 * set in the constructor, and each CreateReport call replaces the document field with a new
 * document.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;

using Xamarin.Essentials;

namespace BeldaRen.PdfReport
{
    /// <summary>
    /// One instance holds the inputs for one report, and each CreateReport call builds and saves a
    /// new PDF from them.
    /// </summary>
    public class PdfReport
    {
        /// <summary>
        /// Null until CreateDocument runs, then filled in place by every later step of
        /// CreateReport.
        /// </summary>
        Document document;
        private HistoryModel SelectedHistory;
        private JobCardSession jobcard;
        private ObservableCollection<StepPid> PreConditionResultList;
        private ObservableCollection<StepPid> PidInfoList;

        /// <summary>
        /// Keeps references to the inputs, so changes made to the collections before CreateReport
        /// appear in the report. It also changes two settings that reach beyond this object, and
        /// any exception in these steps is caught and ignored.
        /// </summary>
        public PdfReport(HistoryModel SelectedHistory, JobCardSession jobcard, ObservableCollection<StepPid> PreConditionResultList, ObservableCollection<StepPid> PidInfoList)
        {
            try
            {
                this.SelectedHistory = SelectedHistory;
                this.jobcard = jobcard;
                this.PidInfoList = PidInfoList;
                this.PreConditionResultList = PreConditionResultList;
                // Sets the PdfSharpCore font resolver for the whole process; PdfSharpCore uses it
                // when rendering to find font files for names such as OpenSans set in SetStyles.
                GlobalFontSettings.FontResolver = new GenericFontResolver();
                // Sets the current thread's culture to en-US, so the date and number text built
                // later does not depend on the device locale.
                CultureInfo.CurrentCulture = new CultureInfo("en-US", false);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The document is built synchronously; only getting the save path and opening the file are
        /// awaited. If no path is granted, the built document is never rendered or saved.
        /// </summary>
        public async Task CreateReport()
        {

            CreateDocument();

            SetStyles();

            AddHeader();

            AddContent();

            AddFooter();

            await SaveShowPDF();
        }

        // Create the document
        void CreateDocument()
        {
            document = new Document();
            document.Info.Title = "Vehicle Battery Health Manager";
            document.Info.Subject = "Create test report for Vehicle Battery Health Manager";
            document.Info.Author = "Sam Tester";

        }

        /// <summary>
        /// Defines the named styles that later steps use by name: Header for the page title,
        /// Heading1 for the jobcard block, MyParagraphStyle for the captions above the tables, and
        /// MyTableStyle for the table text. Because CreateDocument makes a new Document first,
        /// AddStyle always works on a fresh set of styles.
        /// </summary>
        void SetStyles()
        {
            // Get the predefined style Normal.
            Style style = document.Styles["Normal"];
            // Because all styles are derived from Normal, the next line changes the 
            // font of the whole document. Or, more exactly, it changes the font of
            // all styles and paragraphs that do not redefine the font.
            style.Font.Name = "OpenSans";
            style.Font.Color = Colors.Black;

            // Alignment
            style.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            style.ParagraphFormat.PageBreakBefore = false;

            // Header Style
            Style headerStyle = document.Styles["Header"];
            headerStyle.Font.Name = "OpenSans";
            headerStyle.Font.Size = 18;
            headerStyle.Font.Color = Colors.Black;
            headerStyle.Font.Bold = true;
            headerStyle.Font.Underline = Underline.Single;
            headerStyle.ParagraphFormat.Alignment = ParagraphAlignment.Center;

            // Style footer.
            document.Styles["Footer"].ParagraphFormat.AddTabStop("8cm", TabAlignment.Right);

            // Heading1 to Heading3 are predefined styles with an outline level. An outline level
            // other than OutlineLevel.BodyText automatically creates the outline (or bookmarks) 
            // in PDF.
            Style headingStyle1 = document.Styles["Heading1"];
            headingStyle1.Font.Name = "OpenSans";
            headingStyle1.Font.Size = 14;
            headingStyle1.Font.Bold = true;
            headingStyle1.Font.Italic = false;
            headingStyle1.Font.Color = Colors.DarkBlue;
            headingStyle1.ParagraphFormat.Shading.Color = Colors.SkyBlue;
            // For each paragraph style you can set either a uniform border around
            // all four edges or a more individual border for each edge.
            // Edges: bottom, left, right, top
            // Note that the visible attributes of the particular border types do not have default values,
            // so that the border is not visible until you set up these attributes.
            headingStyle1.ParagraphFormat.Borders.Distance = "3pt";
            // A plain double is read as points, so the border is 2.5pt wide, with 3pt between the
            // border and the text.
            headingStyle1.ParagraphFormat.Borders.Width = 2.5;
            headingStyle1.ParagraphFormat.Borders.Color = Colors.CadetBlue;
            headingStyle1.ParagraphFormat.SpaceAfter = "1cm";

            // Heading2 Style
            Style headingStyle2 = document.Styles["Heading2"];
            headingStyle2.Font.Size = 14;
            headingStyle2.Font.Bold = false;
            headingStyle2.Font.Italic = true;
            headingStyle2.Font.Color = Colors.DeepSkyBlue;
            headingStyle2.ParagraphFormat.Shading.Color = Colors.White;
            headingStyle2.ParagraphFormat.Borders.Width = 0;
            // 3pt before and after each Heading2 paragraph.
            headingStyle2.ParagraphFormat.SpaceAfter = 3;
            headingStyle2.ParagraphFormat.SpaceBefore = 3;

            Style paragraphStyle = document.Styles.AddStyle("MyParagraphStyle", "Normal");
            paragraphStyle.Font.Size = 12;
            paragraphStyle.Font.Color = Colors.Black;
            paragraphStyle.ParagraphFormat.SpaceAfter = 3;

            // Container Style.
            Style containerStyle = document.Styles.AddStyle("MyTableStyle", "Normal");
            containerStyle.Font.Size = 9;
            containerStyle.Font.Color = Colors.SlateBlue;
            containerStyle.ParagraphFormat.SpaceBefore = 3;
        }

        // HEADER
        void AddHeader()
        {
            // Each MigraDoc document needs at least one section.
            Section section = document.AddSection();

            // Page Setup
            PageSetup page = section.PageSetup;
            page.Orientation = Orientation.Portrait;
            page.TopMargin = "3cm";
            // The left and right margins are 15pt, about 0.53cm each, while top and bottom are
            // 3cm. On a 21cm wide A4 page this leaves about 19.9cm for content, which the 19cm of
            // table columns fit into.
            page.LeftMargin = 15;
            page.BottomMargin = "3cm";
            page.RightMargin = 15;
            page.PageFormat = PageFormat.A4;
            // With odd/even headers off, the Primary header and footer appear on every page.
            page.OddAndEvenPagesHeaderFooter = false;
            page.StartingNumber = 1;
            var header = section.Headers.Primary;
            var headerParagraph = new Paragraph();
            // SelectedHistory must be non-null here, even though AddContent checks it for null
            // later. An analyzer_type of "Battery" gives the title "Battery Report", and the same
            // value also starts the file name in SaveShowPDF.
            headerParagraph.AddText(SelectedHistory.analyzer_type + " Report");
            header.Add(headerParagraph);

            header.AddTable();
        }

        // CONTENT
        void AddContent()
        {
            // Always runs, so jobcard and jobcard.job_card must be non-null.
            AddJobcardBlock();
            // Each table is added only when its list has items. An empty list gets neither a
            // caption nor a table; otherwise the caption would read "Pass" above an empty table.
            if (this.PreConditionResultList != null && this.PreConditionResultList.Any())
            {
                AddPreCondTable();
            }

            if (this.PidInfoList != null && this.PidInfoList.Any())
            {
                AddPidInfoTable();
            }

            // The result table needs both a history record and at least one battery_analyzer
            // entry.
            if (SelectedHistory != null && SelectedHistory.battery_analyzer != null && SelectedHistory.battery_analyzer.Any())
            {
                AddResultTable();
            }
        }

        // FOOTER
        void AddFooter()
        {
            // The page and page-count fields are filled in per page when the PDF is rendered, so
            // page 2 of 5 shows " Page 2 of 5".
            Paragraph paragraph = new Paragraph();
            paragraph.AddText(" Page ");
            paragraph.AddPageField();
            paragraph.AddText(" of ");
            paragraph.AddNumPagesField();

            // LastSection is the single section created in AddHeader, so this footer applies to
            // the whole document.
            Section section = document.LastSection;
            // Only the clone is added to the footer; the original paragraph stays unattached.
            Paragraph footer = paragraph.Clone();

            // The tab moves to the right-aligned 8cm tab stop set on the Footer style in
            // SetStyles.
            footer.AddTab();
            footer.AddText("Date: ");
            // The date field is filled in at render time, so it shows when the PDF was made, not
            // when the test ran; the test time is in AddJobcardBlock.
            footer.AddDateField("dddd, MMMM dd, yyyy HH:mm:ss tt");
            section.Footers.Primary.Add(footer);
        }

        /// <summary>
        /// All the lines go into one Heading1 paragraph, so they share one shaded, bordered block
        /// with 1cm of space after it.
        /// </summary>
        void AddJobcardBlock()
        {
            string jobcardText = "Jobcard No. : " + jobcard.job_card.job_card_name;
            // Uses the session's id; AddJobcardLines uses jobcard.job_card.id instead.
            jobcardText = jobcardText + "\nJobcard Id : " + jobcard.id;
            jobcardText = jobcardText + "\nChassis Id : " + jobcard.job_card.chasis_id;
            jobcardText += string.Format("\nBattery Name : {0}", jobcard.battery_name);
            jobcardText += string.Format("\nRated Value : {0}", jobcard.rated_value);
            jobcardText = jobcardText + "\nBattery Voltage : " + jobcard.battery_voltage;
            // Day/month/year with 24-hour time, formatted under the en-US culture set in the
            // constructor.
            jobcardText += string.Format("\nTest Time : {0:dd/MM/yyyy HH:mm:ss}", SelectedHistory.created);
            document.LastSection.AddParagraph(jobcardText, "Heading1").AddLineBreak();
        }

        /// <summary>
        /// Adds a centred image, 5cm wide with a dark green outline, taken from a file found
        /// through the IImage platform service. The service's Prefix is put in front of fileName.
        /// When Extension is false, GetFileNameWithoutExtension strips both the folder and the
        /// extension, so "img/" + "logo.png" becomes "logo".
        /// </summary>
        void AddImage(string fileName)
        {
            Paragraph paragraphImage = document.LastSection.AddParagraph();
            paragraphImage.Format.Alignment = ParagraphAlignment.Center;
            IImage imageService = Xamarin.Forms.DependencyService.Get<IImage>();
            string filePath = imageService.Prefix + fileName;

            if (!imageService.Extension)
            {
                filePath = Path.GetFileNameWithoutExtension(filePath);
            }

            // Sets the image source implementation for all of MigraDoc, not just for this image.
            ImageSource.ImageSourceImpl = imageService.Implementation;
            var img = ImageSource.FromFile(filePath, 75);



            Image image = paragraphImage.AddImage(img);
            image.LineFormat = new LineFormat
            {
                Color = Colors.DarkGreen,
            };
            image.Width = "5cm";
        }

        /// <summary>
        /// Writes the jobcard details as separate MyParagraphStyle paragraphs, one per line,
        /// instead of the single Heading1 block built by AddJobcardBlock.
        /// </summary>
        void AddJobcardLines()
        {
            Section section = document.LastSection;
            string line = "Jobcard No. : " + jobcard.job_card.job_card_name;
            section.AddParagraph(line, "MyParagraphStyle");
            line = "Jobcard Id : " + jobcard.job_card.id;
            section.AddParagraph(line, "MyParagraphStyle");
            line = string.Format("Battery Name : {0}", jobcard.battery_name);
            section.AddParagraph(line, "MyParagraphStyle");
            line = string.Format("Rated Value : {0}", jobcard.rated_value);
            section.AddParagraph(line, "MyParagraphStyle");
            line = "Battery Voltage : " + jobcard.battery_voltage;
            section.AddParagraph(line, "MyParagraphStyle");
        }

        /// <summary>
        /// The status comes from each item's statusImage file name. Any "ic_false.png" makes the
        /// caption "Fail". In the rows, only "ic_true.png" gives "Ok", so an item with a null or
        /// other image shows "Not Ok" in its row but does not turn the caption to "Fail".
        /// </summary>
        void AddPreCondTable()
        {
            string[] tblHeaders = new string[] { "Parameter Name", "Value", "Status" };
            // RGB colour used for all table borders.
            Color tableBorderColor = new Color(81, 125, 192);
            Section section = document.LastSection;

            string result = PreConditionResultList.Any(x => x.statusImage == "ic_false.png") ? "Fail" : "Pass";

            section.AddParagraph($"Preconditions : {result}", "MyParagraphStyle");

            // Create the item table
            Table table = section.AddTable();
            table.Style = "MyTableStyle";

            table.Borders.Color = tableBorderColor;
            table.Borders.Visible = true;
            table.Borders.Width = 0.75;
            table.Rows.LeftIndent = 5;
            // The column widths add up to 5 + 11 + 3 = 19cm, plus the 5pt left indent. Columns
            // must be defined before AddRow, because each row gets one cell per existing column.
            table.AddColumn("5cm").Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn("11cm").Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn("3cm").Format.Alignment = ParagraphAlignment.Center;
            // Before you can add a row, you must define the columns

            table.Rows.HeightRule = RowHeightRule.Exactly;
            // Every row is exactly 1cm tall, so long text does not make a row taller.
            table.Rows.Height = "1cm";
            Row row1 = table.AddRow();
            // Marks the first row as a heading row, so MigraDoc repeats it at the top of each page
            // the table runs onto.
            row1.HeadingFormat = true;
            row1.Format.Alignment = ParagraphAlignment.Center;
            row1.Format.Font.Bold = true;

            for (int i = 0; i < tblHeaders.Length; i++)
            {
                row1.Cells[i].AddParagraph(tblHeaders[i]);
                row1.Cells[1].Format.Alignment = ParagraphAlignment.Center;
                row1.Cells[i].VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Center;
                row1.Shading.Color = Colors.PaleGoldenrod;
                row1.Borders.Width = 1;
            }

            foreach (var item in PreConditionResultList)
            {
                Row row = table.AddRow();
                row.TopPadding = 1.5;
                row.Borders.Left.Width = 0.25;
                row.Cells[0].AddParagraph(item.description);
                // The unit is joined with no space: a current_value of 12.6 with unit "V" gives
                // "12.6V", and a null unit adds nothing.
                row.Cells[1].AddParagraph(item.current_value + (item.unit ?? String.Empty));
                var statusImage = item.statusImage == "ic_true.png" ? "Ok" : "Not Ok";
                row.Cells[2].AddParagraph(statusImage);
            }

            // A final empty row with hidden borders adds space under the table, before the next
            // caption.
            table.AddRow().Borders.Visible = false;
        }

        /// <summary>
        /// Same layout and pass/fail rules as AddPreCondTable, applied to PidInfoList under a "PID
        /// Information" caption.
        /// </summary>
        void AddPidInfoTable()
        {
            string[] tblHeaders = new string[] { "Parameter Name", "Value", "Status" };
            Color tableBorderColor = new Color(81, 125, 192);
            Section section = document.LastSection;

            string result = PidInfoList.Any(x => x.statusImage == "ic_false.png") ? "Fail" : "Pass";

            section.AddParagraph($"PID Information : {result}", "MyParagraphStyle");

            // Create the item table
            Table table = section.AddTable();
            table.Style = "MyTableStyle";

            table.Borders.Color = tableBorderColor;
            table.Borders.Visible = true;
            table.Borders.Width = 0.75;
            table.Rows.LeftIndent = 5;
            table.AddColumn("5cm").Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn("11cm").Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn("3cm").Format.Alignment = ParagraphAlignment.Center;
            // Before you can add a row, you must define the columns

            table.Rows.HeightRule = RowHeightRule.Exactly;
            table.Rows.Height = "1cm";
            Row row1 = table.AddRow();
            row1.HeadingFormat = true;
            row1.Format.Alignment = ParagraphAlignment.Center;
            row1.Format.Font.Bold = true;

            for (int i = 0; i < tblHeaders.Length; i++)
            {
                row1.Cells[i].AddParagraph(tblHeaders[i]);
                row1.Cells[1].Format.Alignment = ParagraphAlignment.Center;
                row1.Cells[i].VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Center;
                row1.Shading.Color = Colors.PaleGoldenrod;
                row1.Borders.Width = 1;
            }

            foreach (var item in PidInfoList)
            {
                Row row = table.AddRow();
                row.TopPadding = 1.5;
                row.Borders.Left.Width = 0.25;
                row.Cells[0].AddParagraph(item.description);
                row.Cells[1].AddParagraph(item.current_value + (item.unit ?? String.Empty));
                var statusImage = item.statusImage == "ic_true.png" ? "Ok" : "Not Ok";
                row.Cells[2].AddParagraph(statusImage);
            }

            table.AddRow().Borders.Visible = false;
        }

        void AddResultTable()
        {
            string[] tblHeaders = new string[] { "Parameter Name", "Value" };
            Color tableBorderColor = new Color(81, 125, 192);
            Section section = document.LastSection;

            // The "Test Status" entry gives the caption. If there is no such entry, result is null
            // and the caption ends after "Result : ".
            string result = SelectedHistory.battery_analyzer.FirstOrDefault(x => x.parameter == "Test Status")?.vehicle_value;

            string text = "Result : " + result;
            section.AddParagraph(text, "MyParagraphStyle");

            // Create the item table
            Table table = section.AddTable();
            table.Style = "MyTableStyle";

            table.Borders.Color = tableBorderColor;
            table.Borders.Visible = true;
            table.Borders.Width = 0.75;
            table.Rows.LeftIndent = 5;

            // Two columns of 7cm and 12cm, the same 19cm total width as the other tables.
            table.AddColumn("7cm").Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn("12cm").Format.Alignment = ParagraphAlignment.Center;
            // Before you can add a row, you must define the columns

            table.Rows.HeightRule = RowHeightRule.Exactly;
            table.Rows.Height = "1cm";
            Row row1 = table.AddRow();
            row1.HeadingFormat = true;
            row1.Format.Alignment = ParagraphAlignment.Center;
            row1.Format.Font.Bold = true;

            for (int i = 0; i < tblHeaders.Length; i++)
            {
                row1.Cells[i].AddParagraph(tblHeaders[i]);
                row1.Cells[1].Format.Alignment = ParagraphAlignment.Center;
                row1.Cells[i].VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Center;
                row1.Shading.Color = Colors.PaleGoldenrod;
                row1.Borders.Width = 1;
            }

            foreach (var parameter in SelectedHistory.battery_analyzer)
            {
                // The "Test Status" entry is skipped because its value is already in the caption
                // above the table.
                if (parameter.parameter != "Test Status")
                {
                    Row row = table.AddRow();
                    row.TopPadding = 1.5;
                    row.Borders.Left.Width = 0.25;
                    row.Cells[0].AddParagraph(parameter.parameter);
                    row.Cells[1].AddParagraph(parameter.vehicle_value);
                }
            }
        }

        // Save and Show PDF
        async Task SaveShowPDF()
        {
            // The IFile platform service gives the path to save to. A null or empty path is
            // treated as access not granted: the user gets an alert and nothing is rendered.
            IFile fileHelper = Xamarin.Forms.DependencyService.Get<IFile>();
            // The name has the form "<analyzer_type> Report yyyyMMdd_HHmmss.pdf", down to the
            // second, so two reports made in the same second get the same name.
            string filename = string.Format("{0} Report {1:yyyyMMdd_HHmmss}.pdf", SelectedHistory.analyzer_type, DateTime.Now);
            var filePath = await fileHelper.GetLocalPath(filename);

            if (string.IsNullOrEmpty(filePath))
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Access to path not granted", "Alert!");
                return;
            }

            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer
            {
                Document =
               document
            };
            // Layout and rendering happen here, using the font resolver set in the constructor;
            // the finished PDF is then written to filePath.
            pdfRenderer.RenderDocument();
            pdfRenderer.PdfDocument.Save(filePath);

            // Xamarin.Essentials hands the saved file to the platform, which opens it in an app
            // that can show PDFs.
            await Launcher.OpenAsync(new OpenFileRequest()
            {
                File = new ReadOnlyFile(filePath)
            });
        }
    }
}
