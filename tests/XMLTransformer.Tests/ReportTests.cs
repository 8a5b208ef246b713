/*
 * End-to-end checks of the report tool. Most tests write a fresh XSL and DCR into a temporary
 * folder. Some then start the built exe with the six arguments and inspect the files it leaves.
 * Others build Form1 or Form2 in this process and pump its message loop until the expected state
 * appears. The static constructor must have run before any form is created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using XMLTransformer;
using Xunit;

// One test per job. The command-line runs start the built XMLTransformer.exe as the user
// does; the window checks drive Form1 and Form2 in this process, which loads Interop.MSXML2 from the
// exe's resources as Program.Main does.
public class ReportTests
{
    /// <summary>
    /// For Dcr(3) this yields "Report of Plot 7: 3 items". Other tests edit the stylesheet by
    /// string replacement, so these substrings must stay.
    /// </summary>
    const string Xsl = "<?xml version=\"1.0\"?>\n<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">\n<xsl:output method=\"html\"/>\n"
        + "<xsl:template match=\"/\"><html><head><title>T</title></head><body><p>Report of <xsl:value-of select=\"//NAME\"/>: <xsl:value-of select=\"count(//ITEM)\"/> items</p></body></html></xsl:template>\n</xsl:stylesheet>";

    static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XMLTransformer.exe");

    static ReportTests()
    {
        // The resolver hands the runtime the interop assembly read from the exe's resources, which
        // the forms created in this process need.
        EmbeddedAssembly.Load("XMLTransformer.lib.Interop.MSXML2.dll", "Interop.MSXML2.dll");
        AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => EmbeddedAssembly.Get(e.Name);
    }

    // Writes the XSL and a DCR of the given body in a new folder; returns the paths of XSL, DCR and OUT.html.
    static string[] Files(string dcr)
    {
        // A GUID-named folder keeps every call's output apart, so a stale out.html can never pass
        // a check. The returned order (XSL, DCR, OUT) matches the first three program arguments.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "r.xsl"), Xsl);
        File.WriteAllText(Path.Combine(dir, "d.dcr"), dcr);
        return new[] { Path.Combine(dir, "r.xsl"), Path.Combine(dir, "d.dcr"), Path.Combine(dir, "out.html") };
    }

    static string Dcr(int items)
    {
        // StringBuilder.Insert with a count repeats the text: Dcr(3) puts three <ITEM/> elements
        // under the root.
        return "<?xml version=\"1.0\"?>\n<RALNETEC_DOCUMENT>\n<NAME>Plot 7</NAME>\n" + new StringBuilder().Insert(0, "<ITEM/>", items) + "\n</RALNETEC_DOCUMENT>";
    }

    // Runs the exe on the files with DEVELOPER and FROMAUTODCR; true when it ended by itself.
    static bool Run(string exe, string[] f, string developer, string fromAutoDcr)
    {
        // The arguments are the three quoted paths, then the report name Plot, then the two flags,
        // in Form1's order. A process still running after 30 seconds is killed, so a window
        // waiting for a click fails the test instead of hanging it.
        using (Process p = Process.Start(new ProcessStartInfo(exe, string.Join(" ", f.Select(a => "\"" + a + "\"")) + " Plot " + developer + " " + fromAutoDcr) { UseShellExecute = false }))
        {
            if (p.WaitForExit(30000))
                return true;
            p.Kill();
            return false;
        }
    }

    static void Pump(Func<bool> done)
    {
        // Timers and events fire only while messages are dispatched on this thread. After 20
        // seconds the loop gives up without failing, and the asserts that follow decide the
        // result.
        DateTime end = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    // Closes each modal box that opens while a click or Close runs; returns how many it closed.
    static int WithDialogsClosed(Form owner, Action act)
    {
        int closed = 0;
        // This timer ticks on this thread, and a modal box runs its own message loop. The tick
        // therefore still fires while act is blocked, and closing the box lets act return.
        System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 200 };
        t.Tick += (s, e) =>
        {
            // The list is copied first because closing a form changes Application.OpenForms. The
            // owner and non-modal windows are left open.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x != owner && x.Modal).ToList())
            {
                box.Close();
                closed++;
            }
        };
        t.Start();
        act();
        t.Stop();
        return closed;
    }

    [Fact]
    public void DeveloperReportIsTheTransformRewrittenAsUtf8()
    {
        string[] f = Files(Dcr(3));
        Assert.True(Run(Exe, f, "1", "0"));
        byte[] html = File.ReadAllBytes(f[2]);
        // The file must start with the UTF-8 byte order mark and hold no charset declaration, and
        // no .enc copy may exist.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, html.Take(3).ToArray());
        string text = Encoding.UTF8.GetString(html);
        Assert.Contains("Report of Plot 7: 3 items", text);
        Assert.DoesNotContain("charset", text);
        Assert.False(File.Exists(Path.ChangeExtension(f[2], ".enc")));
    }

    [Fact]
    public void UserReportIsEncryptedAndHandedToTheViewer()
    {
        string[] f = Files(Dcr(3));
        Assert.True(Run(Exe, f, "0", "0"));
        string enc = Path.ChangeExtension(f[2], ".enc");
        Assert.True(File.Exists(enc));
        // Only the .enc file may remain, and it must not hold the report text in the clear.
        Assert.DoesNotContain("Report of", File.ReadAllText(enc));
        Assert.False(File.Exists(f[2]));
    }

    [Fact]
    public void FromAutoDcrWritesTheReportOnceUnencrypted()
    {
        string[] f = Files(Dcr(3));
        Assert.True(Run(Exe, f, "0", "1"));
        string text = File.ReadAllText(f[2]);
        // ReadAllText drops a byte order mark, so this check does not show whether one was
        // written.
        Assert.StartsWith("<html>", text);
        Assert.Contains("Report of Plot 7: 3 items", text);
        Assert.False(File.Exists(Path.ChangeExtension(f[2], ".enc")));
    }

    [Fact]
    public void LargeDcrGoesThroughXslCompiledTransform()
    {
        string[] f = Files(Dcr(105000));
        Assert.True(Run(Exe, f, "1", "0"));
        string text = File.ReadAllText(f[2]);
        Assert.Contains("Report of Plot 7: 105000 items", text);
        // XslCompiledTransform writes to a StringWriter, so its META names utf-16, which is not dropped.
        Assert.Contains("charset=utf-16", text);
    }

    [Fact]
    public void ErrorKeepsTheWindowWithOkOrRedText()
    {
        // This DCR parses but has OTHER as its root, and the test expects it to be refused.
        string[] f = Files("<?xml version=\"1.0\"?><OTHER><NAME/></OTHER>");
        Form1 user = new Form1(new[] { f[0], f[1], f[2], "Plot", "0", "0" });
        user.Show();
        Button ok = (Button)user.Controls["btnOk"];
        // In user mode the error appears with OK visible, and clicking OK closes the form.
        Pump(() => ok.Visible);
        Assert.False(user.IsDisposed);
        Assert.StartsWith("Scrutiny can not be perform", user.Controls["lblMsg"].Text);
        ok.PerformClick();
        Assert.True(user.IsDisposed || !user.Visible);

        Form1 developer = new Form1(new[] { f[0], f[1], f[2], "Plot", "1", "0" });
        developer.Show();
        Label msg = (Label)developer.Controls["lblMsg"];
        // In developer mode the text turns red and OK stays hidden, so nothing closes the form and
        // the test disposes it.
        Pump(() => msg.Text.StartsWith("There is an Error"));
        Assert.Equal(System.Drawing.Color.Red, msg.ForeColor);
        Assert.False(developer.Controls["btnOk"].Visible);
        Assert.False(developer.IsDisposed);
        developer.Dispose();
        Assert.False(File.Exists(f[2]));

        // A stylesheet that does not parse, or does not compile, is an error too, not an empty report.
        foreach (string xsl in new[] { Xsl.Replace("</xsl:stylesheet>", ""), Xsl.Replace("Report of", "<xsl:bogus/>") })
        {
            // The first stylesheet lacks its closing tag, so it does not parse. The second holds
            // an element that is not XSLT, so it parses but does not compile.
            string[] g = Files(Dcr(3));
            File.WriteAllText(g[0], xsl);
            Form1 form = new Form1(new[] { g[0], g[1], g[2], "Plot", "1", "0" });
            form.Show();
            Label text = (Label)form.Controls["lblMsg"];
            Pump(() => form.IsDisposed || text.Text.StartsWith("There is an Error"));
            Assert.False(form.IsDisposed);
            Assert.False(File.Exists(g[2]));
            form.Dispose();
        }
    }

    [Fact]
    public void AutoScrutinyClosesTheErrorWindow()
    {
        string[] f = Files("not xml");
        // The exe is copied so that it reads its own .config, with AutoScrutiny set to 1, and the
        // shared exe stays unchanged.
        string exe = Path.Combine(Path.GetDirectoryName(f[0]), "XMLTransformer.exe");
        File.Copy(Exe, exe);
        File.WriteAllText(exe + ".config", "<configuration><appSettings><add key=\"AutoScrutiny\" value=\"1\"/></appSettings></configuration>");
        // True means the process exited by itself, so the error window must have closed without a
        // click.
        Assert.True(Run(exe, f, "0", "0"));
        Assert.False(File.Exists(f[2]));
    }

    [Fact]
    public void TransformMergesIncludesThenWritesTheReport()
    {
        string[] f = Files(Dcr(3));
        string dir = Path.GetDirectoryName(f[0]);
        string main = Path.Combine(dir, "main.xsl");
        // The include names part.xsl although the file is in sub. The call uses FSI_Head while the
        // template is Fsi_Head, and XSLT names are case-sensitive, so the report appears only if
        // merging unifies them.
        File.WriteAllText(main, Xsl.Replace("<xsl:template match=\"/\">", "<xsl:include href=\"part.xsl\"/><xsl:template match=\"/\">").Replace("Report of", "<xsl:call-template name=\"FSI_Head\"/>"));
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllText(Path.Combine(dir, "sub", "part.xsl"), "<?xml version=\"1.0\"?>\n<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">\n<!-- head -->\n"
            + "<xsl:include href=\"inner.xsl\"/><xsl:template name=\"Fsi_Head\"><xsl:call-template name=\"fsi_Word\"/></xsl:template>\n</xsl:stylesheet>");
        File.WriteAllText(Path.Combine(dir, "sub", "inner.xsl"), "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template name=\"fsi_Word\">Area of </xsl:template></xsl:stylesheet>");

        Form2 form = new Form2();
        form.Show();
        form.Controls["txtDCR"].Text = f[1];
        form.Controls["txtXSL"].Text = main;
        // No message box may open. The report lands beside the stylesheet as main.html.
        Assert.Equal(0, WithDialogsClosed(form, ((Button)form.Controls["btnTransform"]).PerformClick));
        string report = Path.Combine(dir, "main.html");
        Pump(() => File.Exists(report) && Application.OpenForms.OfType<Form1>().Count() == 0);

        // XSL.xsl is the merged stylesheet. Includes and comments must be gone, and every si_, in
        // any case, must be rewritten: fsi_Word becomes FAR_Word.
        string merged = File.ReadAllText(Path.Combine(dir, "XSL.xsl"));
        Assert.DoesNotContain("xsl:include", merged);
        Assert.DoesNotContain("<!--", merged);
        Assert.DoesNotContain("si_", merged.ToLower());
        Assert.Contains("<xsl:template name=\"FAR_Word\">", merged);
        Assert.Contains("Area of Plot 7: 3 items", File.ReadAllText(report));

        // An include by a subfolder path is not merged: the pass ends, and the XSLT processor resolves it.
        File.Delete(report);
        // The name Word contains no si_, so the call matches its template without any renaming.
        File.WriteAllText(Path.Combine(dir, "sub", "word.xsl"), "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template name=\"Word\">Sub of </xsl:template></xsl:stylesheet>");
        File.WriteAllText(main, Xsl.Replace("<xsl:template match=\"/\">", "<xsl:include href=\"sub/word.xsl\"/><xsl:template match=\"/\">").Replace("Report of", "<xsl:call-template name=\"Word\"/>"));
        Assert.Equal(0, WithDialogsClosed(form, ((Button)form.Controls["btnTransform"]).PerformClick));
        Pump(() => File.Exists(report) && Application.OpenForms.OfType<Form1>().Count() == 0);
        Assert.Contains("Sub of Plot 7: 3 items", File.ReadAllText(report));
        form.Dispose();
    }

    [Fact]
    public void ErrorsAndClosingShowAMessageBox()
    {
        Form2 form = new Form2();
        form.Show();
        // With both path boxes empty, the click must show exactly one box and leave the form open.
        Assert.Equal(1, WithDialogsClosed(form, ((Button)form.Controls["btnTransform"]).PerformClick));
        Assert.True(form.Visible);

        // A private field is set by reflection to fake a running job, so renaming that field
        // breaks this test. Close must then show one box and the form must stay open.
        typeof(Form2).GetField("bIsOperationRunning", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, true);
        Assert.Equal(1, WithDialogsClosed(form, form.Close));
        Assert.False(form.IsDisposed);
        Assert.True(form.Visible);
        form.Dispose();
    }
}
