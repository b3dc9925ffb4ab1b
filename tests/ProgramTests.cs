/*
 * Runs the VALNETOR assembly's entry point in-process with chosen arguments, capturing what it
 * prints by redirecting the Console streams to StringWriters. The tests then check the exit code,
 * the captured text, and the PDF it wrote, which is read back with PdfPig. Each test writes its
 * HTML source into a temporary directory first. The cases cover the usage text for too few
 * arguments, the default A4 portrait output with page numbers, the size and orientation options,
 * and failures that exit with 2.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UglyToad.PdfPig;
using Xunit;

namespace VALNETOR.Tests
{
    // Runs the program through its own Main; all in one class, since it swaps the console streams.
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes its page.html and
        /// page.pdf into its own fresh temporary directory.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        private (int code, string output, string error) Run(params string[] args)
        {
            StringWriter output = new StringWriter(), error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            // The cast needs an entry point that takes string[] and returns int; an exception
            // thrown inside Main reaches the test wrapped in a TargetInvocationException.
            int code = (int)Assembly.Load("VALNETOR").EntryPoint.Invoke(null, new object[] { args });
            return (code, output.ToString(), error.ToString());
        }

        private string Page(string body)
        {
            string html = Path.Combine(dir, "page.html");
            File.WriteAllText(html, "<html><body>" + body + "</body></html>");
            return html;
        }

        [Fact]
        public void FewerThanTwoArgumentsPrintsUsage()
        {
            var (code, output, _) = Run("page.html");
            Assert.Equal(1, code);
            // The usage text must be exactly four non-empty lines; blank lines are not counted.
            Assert.Equal(4, output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Contains("VALNETOR.exe source destination [-L] [-S size]", output);
        }

        [Fact]
        public void ConvertsToA4PortraitWithPageNumbers()
        {
            string pdf = Path.Combine(dir, "page.pdf");
            var (code, output, _) = Run(Page("<p>Hello VALNETOR</p><p style='page-break-before:always'>Second</p>"), pdf);
            Assert.Equal(0, code);
            Assert.Contains("Converting", output);
            Assert.Contains("Starting...", output);
            Assert.Contains("Completed.", output);
            using PdfDocument doc = PdfDocument.Open(pdf);
            Assert.Equal(2, doc.NumberOfPages);
            Assert.Contains("Hello VALNETOR", doc.GetPage(1).Text);
            foreach (var page in doc.GetPages())
            {
                // A4 is 595 by 842 points (210 by 297 mm at 72 points per inch), and the tolerance
                // of 1.0 absorbs rounding.
                Assert.Equal(595, page.Width, 1.0);
                Assert.Equal(842, page.Height, 1.0);
                // The page number must appear as a word of its own on each page, so the first page
                // must contain "1" and the second "2".
                Assert.Contains(page.Number.ToString(), page.GetWords().Select(w => w.Text));
            }
        }

        /// <summary>
        /// In the first case -S comes twice and the page is Letter, 612 by 792, so the later value
        /// wins. In the second, a bare -S leaves the default A4. In the third, Tabloid's 792 by
        /// 1224 is swapped by -L, and the unknown -X does not cause a failure.
        /// </summary>
        [Theory]
        [InlineData(612, 792, "-S", "Legal", "-S", "Letter")]
        [InlineData(595, 842, "-S")]
        [InlineData(1224, 792, "-L", "-S", "Tabloid", "-X")]
        public void OptionsSetPageSizeAndOrientation(int width, int height, params string[] options)
        {
            string pdf = Path.Combine(dir, "page.pdf");
            var (code, _, _) = Run(new[] { Page("<p>Hi</p>"), pdf }.Concat(options).ToArray());
            Assert.Equal(0, code);
            using PdfDocument doc = PdfDocument.Open(pdf);
            Assert.Equal(width, doc.GetPage(1).Width, 1.0);
            Assert.Equal(height, doc.GetPage(1).Height, 1.0);
        }

        /// <summary>
        /// The first case uses a source that exists but passes the lowercase size "a4", which must
        /// fail. The second has no options, and its source file does not exist.
        /// </summary>
        [Theory]
        [InlineData(true, "-S", "a4")]
        [InlineData(false)]
        public void FailuresExitTwoOnBothStreamsWithoutFile(bool sourceExists, params string[] options)
        {
            string src = sourceExists ? Page("<p>Hi</p>") : Path.Combine(dir, "missing.html");
            string pdf = Path.Combine(dir, "page.pdf");
            var (code, output, error) = Run(new[] { src, pdf }.Concat(options).ToArray());
            Assert.Equal(2, code);
            Assert.StartsWith("Exception occured: ", error);
            // The error message, trimmed, must also appear in standard output.
            Assert.Contains(error.Trim(), output);
            Assert.False(File.Exists(pdf));
        }
    }
}
