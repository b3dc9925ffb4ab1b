// Stand-in for the ExpertPdf.HtmlToPdf library, which no registry here serves. It holds the options
// that VALNETOR sets and hands the rendering on to PuppeteerSharp driving Debian's Chromium.
// It takes no licence key as valid, so every PDF it writes says in its footer that it is unlicensed.
using System;
using System.IO;
using System.Threading.Tasks;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace ExpertPdf.HtmlToPdf
{
    public enum PdfPageSize { A4, Letter, Legal, Tabloid, Ledger, A0, A1, A2, A3, A5, A6 }

    public enum PDFPageOrientation { Portrait, Landscape }

    public enum PdfCompressionLevel { Normal }

    public class PdfDocumentOptions
    {
        // Chromium always embeds fonts, keeps text selectable, compresses and fits the content to the page width.
        public bool EmbedFonts { get; set; }
        public PdfPageSize PdfPageSize { get; set; }
        public PDFPageOrientation PdfPageOrientation { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        // margins in points
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }
        public PdfCompressionLevel PdfCompressionLevel { get; set; }
        public bool GenerateSelectablePdf { get; set; }
        public bool FitWidth { get; set; }
        public bool AutoSizePdfPage { get; set; }
    }

    public class PdfFooterOptions
    {
        public string FooterText { get; set; }
        public bool DrawFooterLine { get; set; }
        public string PageNumberText { get; set; }
        public bool ShowPageNumber { get; set; }
    }

    public class PdfConverter
    {
        public string LicenseKey { get; set; }
        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();
        public PdfFooterOptions PdfFooterOptions { get; } = new PdfFooterOptions();
        // in seconds
        public int NavigationTimeout { get; set; }
        public bool RenderOnTimeout { get; set; }

        public void SavePdfFromHtmlFileToFile(string htmlFile, string pdfFile)
        {
            SaveAsync(htmlFile, pdfFile).GetAwaiter().GetResult();
        }

        private async Task SaveAsync(string htmlFile, string pdfFile)
        {
            await using IBrowser browser = await Puppeteer.LaunchAsync(new LaunchOptions
            {
                ExecutablePath = "/usr/bin/chromium",
                Args = new[] { "--no-sandbox" }
            });
            IPage page = await browser.NewPageAsync();
            try
            {
                await page.GoToAsync(new Uri(Path.GetFullPath(htmlFile)).AbsoluteUri, NavigationTimeout * 1000);
            }
            catch (NavigationException e) when (RenderOnTimeout && e.InnerException is TimeoutException)
            {
                // print what has loaded so far
            }

            PdfDocumentOptions doc = PdfDocumentOptions;
            PdfFooterOptions foot = PdfFooterOptions;
            string footer = "", line = "";
            if (doc.ShowFooter)
            {
                footer = foot.FooterText + " " + (foot.ShowPageNumber ? foot.PageNumberText + "<span class=pageNumber></span> " : "");
                line = foot.DrawFooterLine ? ";border-top:1px solid" : "";
            }
            await page.PdfAsync(pdfFile, new PdfOptions
            {
                Format = (PaperFormat)typeof(PaperFormat).GetProperty(doc.PdfPageSize.ToString()).GetValue(null),
                Landscape = PDFPageOrientation.Landscape == doc.PdfPageOrientation,
                MarginOptions = new MarginOptions
                {
                    Left = Inches(doc.LeftMargin),
                    Right = Inches(doc.RightMargin),
                    Top = Inches(doc.TopMargin),
                    Bottom = Inches(doc.BottomMargin)
                },
                DisplayHeaderFooter = true,
                HeaderTemplate = "<div style='font-size:8px;width:100%;text-align:center'>" + (doc.ShowHeader ? "<span class=title></span>" : "") + "</div>",
                FooterTemplate = "<div style='font-size:8px;width:100%;text-align:center" + line + "'>" + footer + "(unlicensed)</div>"
            });
        }

        private static string Inches(int points)
        {
            return FormattableString.Invariant($"{points / 72.0}in");
        }
    }
}
