/*
 * Runs the example host program once under xvfb-run with mono, captures all of its standard
 * output, and checks that text for expected lines. The Lazy field starts the process on first use
 * and shares the captured text across every test in the class, so the program runs at most once
 * per test run. The -a option has xvfb-run pick a free display number.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Telsalin.Tests
{
    /// <summary>
    /// The host-side services of the callback table (J18), through the README's example host run
    /// under Xvfb (xvfb-run starts and stops its own X server).
    /// </summary>
    public class HostServicesTests
    {
        static readonly Lazy<string> output = new Lazy<string>(() =>
        {
            ProcessStartInfo psi = new ProcessStartInfo("xvfb-run", "-a mono " + Path.Combine(Programs.Root, "out", "hostservices.exe"));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot stall
                // the child while the parent waits.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        });

        [Fact]
        public void MemberListsDescriptionsAndMetadata()
        {
            Assert.Contains("String members To*: ToLower ToLowerInvariant ToUpper ToUpperInvariant ToCharArray ToString", output.Value);
            Assert.Contains("Display form: String Join(Char separator, String[] value)", output.Value);
            Assert.Contains("Metadata installed for StringBuilder: True", output.Value);
            // 65 is 0x40 plus 0x1, the static and public flags named in the printed line.
            Assert.Contains("Member flags of String.Join (0x40 static, 0x1 public): 65", output.Value);
            // The pattern requires the ArrayList level to list IList among its entries, followed
            // by a separate Object level.
            Assert.Matches(@"Class tree of ArrayList, 2 levels: \(System\.Collections\.ArrayList [^)]*System\.Collections\.IList[^)]*\) \(System\.Object\)", output.Value);
        }

        [Fact]
        public void AutocompleteFindsTheNamespace()
        {
            Assert.Matches("Autocomplete: [1-9][0-9]* names, first System.Collections.Generic", output.Value);
            // The backreference \1 requires the count with no namespace list to equal the first
            // count.
            Assert.Matches(@"Autocomplete: (\d+) names.*\nAutocomplete with no namespace list: \1 names", output.Value);
        }

        [Fact]
        public void DataTableRoundTripAndWrongShapeRefused()
        {
            Assert.Contains("DataTable rows: 2; back as a matrix: Oslo ¯3.5; Rome 14", output.Value);
            // The row with the wrong shape is refused with error 90, and the table keeps its two
            // rows.
            Assert.Contains("Three items for two columns: error 90, rows kept: 2", output.Value);
        }

        [Fact]
        public void OperatorsCastsAndEnumeration()
        {
            Assert.Contains("DateTime + TimeSpan: 2026-12-14 12:00", output.Value);
            Assert.Contains("DateTime = DateTime: 1", output.Value);
            // The product keeps the decimal's two places, so 2 × 2.75 prints as 5.50.
            Assert.Contains("2 × (Decimal)2.75: 5.50", output.Value);
            Assert.Contains("Object ≠ Object: 1", output.Value);
            Assert.Contains("Enumerated: alpha beta gamma", output.Value);
        }

        [Fact]
        public void WinFormsControlIsHostedInTheContainer()
        {
            Assert.Contains("TextBox in TelsalinControlContainer: window created, inner width 120", output.Value);
        }

        [Fact]
        public void ThreadIsCreatedAndAborted()
        {
            Assert.Contains("Thread alive: 1, other than this one: True; after abort alive: 0", output.Value);
        }
    }
}
