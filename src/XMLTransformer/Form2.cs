/*
 * Builds one self-contained XSL stylesheet from a selected stylesheet and the files it includes,
 * then opens a Form1 report over it for a selected DCR file. The Transform click reads the chosen
 * stylesheet and repeatedly replaces each exact include tag with the cleaned body of the matching
 * .xsl file found under the stylesheet's folder. MergeAndCacheInclude does the cleaning through
 * the Remove helpers and keeps the result in cachedIncludes. The merged text is written next to
 * the source as XSL.xsl and handed to Form1 with the DCR and HTML paths. EncryptReport and
 * DecryptReport XOR a report's characters with a repeating key and rewrite image paths to the
 * report's folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using MSXML2;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;


namespace XMLTransformer
{
    public partial class Form2 : Form
    {
        /// <summary>
        /// Set for the length of a Transform click; while it is true, Form2_FormClosing cancels any
        /// attempt to close the form.
        /// </summary>
        private bool bIsOperationRunning;
        public Form2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Maps an include file's full path to its text after header, stylesheet tags and comments
        /// are stripped and whitespace is collapsed, so a file found again within one pass is not
        /// read again.
        /// </summary>
        private Dictionary<string, string> cachedIncludes = new Dictionary<string, string>();

        private void btnDCR_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "DCR Files|*.dcr;*.DCR";

            DialogResult dlgresult = dlg.ShowDialog();
            if (dlgresult == DialogResult.OK)
            {
                txtDCR.Text = dlg.FileName;
            }
        }

        private void btnXSL_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "XSL Files|*.xsl;*.XSL";

            DialogResult dlgresult = dlg.ShowDialog();
            if (dlgresult == DialogResult.OK)
            {
                txtXSL.Text = dlg.FileName;
            }
        }

        private void btnTransform_Click(object sender, EventArgs e)
        {
            try
            {
                bIsOperationRunning = true;
                FileInfo fi = new FileInfo(this.txtXSL.Text);
                string sDir = fi.DirectoryName;
                string sXSL = File.ReadAllText(this.txtXSL.Text);
                // Every .xsl file under the selected stylesheet's folder, subfolders included, is
                // a candidate include.
                string[] files = Directory.GetFiles(sDir, "*.xsl", SearchOption.AllDirectories);
                int nLength = files.Length;
                bool bFound = false;
                bool bMerged;
                // Each pass merges every included file it can find in the folder tree, and the
                // loop repeats while any include tag still remains and the pass merged a file, so
                // files included from within included files get merged on later passes.
                do
                {
                    bMerged = false;
                    for (int j = 0; j < nLength; j++)
                    {
                        string sPath = files[j];
                        // The selected stylesheet is skipped by comparing full paths, so it is
                        // never merged into itself.
                        if (sPath != this.txtXSL.Text)
                        {
                            FileInfo fi1 = new FileInfo(sPath);
                            // A match needs this exact self-closing form with the bare file name,
                            // so a file named Common.xsl matches only the tag that names
                            // Common.xsl.
                            string hRefStr = "<xsl:include href=\"" + fi1.Name + "\"/>";
                            bFound = FindIncludeString(sXSL, hRefStr);
                            if (bFound)
                            {
                                MergeAndCacheInclude(ref sXSL, sPath, hRefStr);
                                bMerged = true;
                            }
                        }
                    }
                    string hNewRefStr = "<xsl:include href=\"";
                    // Any include tag left after the pass means a merged file carried its own
                    // includes; the cache is cleared so the next pass reads files from disk again.
                    bFound = FindIncludeString(sXSL, hNewRefStr);
                    if (bFound)
                    {
                        cachedIncludes.Clear();
                    }
                } while (bFound && bMerged);

                // Every occurrence of the three casings is replaced with FAR; each loop rechecks
                // with IndexOf until no occurrence is found past the first character.
                int j1 = 0;
                j1 = sXSL.IndexOf("Fsi");
                while (j1 > 0)
                {
                    sXSL = sXSL.Replace("Fsi", "FAR");
                    j1 = sXSL.IndexOf("Fsi");
                }
                j1 = sXSL.IndexOf("FSI");
                while (j1 > 0)
                {
                    sXSL = sXSL.Replace("FSI", "FAR");
                    j1 = sXSL.IndexOf("FSI");
                }
                j1 = sXSL.IndexOf("fsi");
                while (j1 > 0)
                {
                    sXSL = sXSL.Replace("fsi", "FAR");
                    j1 = sXSL.IndexOf("fsi");
                }

                // The merged stylesheet is written as XSL.xsl in the selected stylesheet's folder,
                // replacing any earlier one.
                string sXSLTFile = sDir + "\\XSL.xsl";
                using (FileStream fsNew = new FileStream(sXSLTFile, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter swNew = new StreamWriter(fsNew, Encoding.UTF8))
                    {
                        swNew.WriteLine(sXSL);
                        swNew.Flush();
                        swNew.Close();
                    }
                }
                // The HTML output path reuses the stylesheet's folder and name, so C:\R\Main.xsl
                // gives C:\R\Main.html and a display name of Main.
                string sHTML = fi.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(this.txtXSL.Text) + ".html";
                FileInfo fiHTML = new FileInfo(sHTML);


                string sDCR = this.txtDCR.Text;
                string sDisplayXSLT = fiHTML.Name;
                sDisplayXSLT = sDisplayXSLT.Replace(".html", "");
                Int32 nDeveloper = 1;
                Int32 nFromAutoDCR = 0;

                // These six strings reach Form1's constructor by position: merged stylesheet, DCR
                // path, HTML path, display name, then 1 and 0 as text.
                string[] args =
                {
                    sXSLTFile, sDCR, sHTML,sDisplayXSLT,nDeveloper.ToString(),nFromAutoDCR.ToString()
                };


                Form1 frmReport = new Form1(args);
                frmReport.Show();
            }
            catch (Exception exp)
            {
                String msg;
                // The inner exception's message is appended when present, so the user sees the
                // underlying cause too.
                if (exp.InnerException != null)
                {
                    msg = exp.Message + " \n " + exp.InnerException.Message;
                }
                else
                {
                    msg = exp.Message;
                }
                bIsOperationRunning = false;
                // When CheckSingleRunEnable returns true the error is not shown; the form waits
                // three seconds and then closes itself.
                if (clsConfigReader.CheckSingleRunEnable())
                {
                    Thread.Sleep(3000);
                    Close();
                    Dispose();
                }
                else
                {
                    MessageBox.Show(msg);
                }
            }
            finally
            {
                bIsOperationRunning = false;
            }
        }
        /// <summary>
        /// On a cache miss the include is read and cleaned before being spliced in; on a hit the
        /// stored text is spliced directly. GetIncludeString picks the first tag starting with
        /// hRef, and Replace then swaps every identical copy of that tag for the text. Returns the
        /// cleaned include text.
        /// </summary>
        private string MergeAndCacheInclude(ref string sMainXSL,string sIncludePath,string hRef)
        {
            string strRef;
            if (!cachedIncludes.TryGetValue(sIncludePath, out strRef))
            {
                string sXSLText = File.ReadAllText(sIncludePath);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                RemoveHeadStringsFromXsl(ref sXSLText);
                RemoveBlankSpacesFromXSL(ref sXSLText);
                RemoveCommentFromXSL(ref sXSLText);
                // Whitespace is collapsed again because comment removal can leave text that was
                // split across lines joined without the earlier spacing.
                RemoveBlankSpacesFromXSL(ref sXSLText);

                MergeStringsFromFiles(ref sMainXSL, sXSLText,GetIncludeString(sMainXSL, hRef));
                strRef = sXSLText;
                cachedIncludes.Add(sIncludePath, strRef);
            }
            else
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                MergeStringsFromFiles(ref sMainXSL, strRef, GetIncludeString(sMainXSL, hRef));
            }


            
            return strRef;
        }

        private void EncryptReport(string OutPut)
        {
            FileInfo fi = new FileInfo(OutPut);
            string DirPath = fi.DirectoryName;

            try
            {
                //read source file text
                string strCopyPath = OutPut;
                strCopyPath = strCopyPath.Replace(".html", ".enc");
                string sHTML = File.ReadAllText((OutPut));

                byte[] Bytes = Encoding.Default.GetBytes(sHTML);
                byte[] AsciiBytes = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, Bytes);
                sHTML = Encoding.ASCII.GetString(AsciiBytes);
                sHTML = Encoding.Default.GetString(AsciiBytes, 0, AsciiBytes.Length);

                RemoveBlankSpacesFromXSL(ref sHTML);
                RemoveCommentFromXSL(ref sHTML);

                string XORKey = "XOR_KEY_PLACEHOLDER";

                // Relative image sources are prefixed with the report folder, so <img src="a.png"
                // in folder C:\R becomes <img src="C:\R\a.png".
                string sData = "<img src=\"" + DirPath + "\\";
                sHTML = sHTML.Replace("<img src=\"", sData);

                // Here the folder is inserted with no separator after it.
                sData = "background-image:url(" + DirPath;
                sHTML = sHTML.Replace("background-image:url(", sData);

                char[] HTML = sHTML.ToCharArray();
                long lsHTML = (sHTML.Length);

                char[] key = XORKey.ToCharArray();
                int key_len = key.Length;
                int j = 0;

                byte[] rgbResult = new byte[lsHTML];
                // Each character is XORed with the key character at the same position modulo the
                // key length, so with a five-character key the sixth character reuses the first
                // key character; the cast to byte keeps only the low eight bits.
                for (int i = 0; i < lsHTML; i++)
                {
                    char cCurrent = HTML[i];
                    // apply xor encryption
                    cCurrent = Convert.ToChar(cCurrent ^ key[j++]);

                    // copy crypted bytes
                    rgbResult[i] = (byte)cCurrent;

                    // if j exceeds our key-length, just set back to 0
                    if (j >= key_len)
                    {
                        j = 0;
                    }
                }
                // The result goes to the .enc path made by swapping .html for .enc, and an
                // external viewer is then started with that path.
                File.WriteAllBytes(strCopyPath, rgbResult);
                System.Diagnostics.Process.Start(@"F:\CORPORATIONS\HMDA\AUTODCR\SOURCECODE\RES\Report_PlotArea\ENC_Viewer.exe", strCopyPath);
            }
            catch (Exception ex)
            {
                if (clsConfigReader.CheckSingleRunEnable())
                {
                    Thread.Sleep(3000);
                    Close();
                    Dispose();
                }
                else
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reverses EncryptReport's XOR using the same key, resetting the key index before it would
        /// run past the key's end, and writes each resulting character to the path made by swapping
        /// .enc for .html.
        /// </summary>
        private void DecryptReport(string OutPut)
        {
            FileInfo fi = new FileInfo(OutPut);
            string DirPath = fi.DirectoryName;

            try
            {
                //read source file text
                string strCopyPath = OutPut;
                strCopyPath = strCopyPath.Replace(".enc", ".html");
                string HTML = File.ReadAllText((OutPut));


                string sData = "<img src=\"" + DirPath + "\\";
                HTML = HTML.Replace("<img src=\"", sData);

                sData = "background-image:url(" + DirPath;
                HTML = HTML.Replace("background-image:url(", sData);

                char[] key = "XOR_KEY_PLACEHOLDER".ToCharArray();
                int key_len = key.Length;
                int j = 0;

                char[] rgbResult = new char[HTML.Length + 1];
                StreamWriter sw = new StreamWriter(strCopyPath);
                for (int i = 0; i < HTML.Length; i++)
                {
                    // if j exceeds our key-length, just set back to 0
                    if (j == key_len)
                    {
                        j = 0;
                    }
                    // apply xor encryption
                    char c = Convert.ToChar(HTML[i] ^ key[j]);
                    j++;
                    // copy crypted bytes
                    rgbResult[i] = Convert.ToChar(c);
                    sw.Write(c);
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                if (clsConfigReader.CheckSingleRunEnable())
                {
                    Thread.Sleep(3000);
                    Close();
                    Dispose();
                }
                else
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Returns the text from the first match of sToFind through the next &gt;, inclusive; for
        /// "ab&lt;x/&gt;c" and "&lt;x" the match is at 2, &gt; at 5, length 5 - 1 = 4, giving
        /// "&lt;x/&gt;". Without a match the input is returned unchanged.
        /// </summary>
        private string GetIncludeString(string sStr, string sToFind)
        {
            int j = sStr.IndexOf(sToFind);
            if (j >= 0)
            {
                int j1 = sStr.IndexOf(">",j + 1);
                if (j1 > 0)
                {
                    return sStr.Substring(j, (j1 - (j - 1)));
                }
            }
            return sStr;
        }
        /// <summary>
        /// True only when sToFind occurs and a &gt; follows it, the same test GetIncludeString uses
        /// before cutting out a tag.
        /// </summary>
        private bool FindIncludeString(string sStr, string sToFind)
        {
            int j = sStr.IndexOf(sToFind);
            if (j >= 0 )
            {
                int j1 = sStr.IndexOf(">", j + 1);
                if (j1 > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Every occurrence of sToReplace is replaced, not only the first.
        /// </summary>
        private void MergeStringsFromFiles(ref string sStr, string sToMerge, string sToReplace)
        { 
            sStr = sStr.Replace(sToReplace, sToMerge);
        }
        /// <summary>
        /// Strips the wrappers an include carries on its own so only its template body is spliced
        /// into the main stylesheet.
        /// </summary>
        private void RemoveHeadStringsFromXsl(ref string sStr)
        {
            int j = -1;
            // Every <?xml declaration is removed, up to and including its first >.
            j = sStr.IndexOf("<?xml");
            while (j >= 0)
            {
                int j1 = sStr.IndexOf(">", j + 1);
                if (j1 > 0)
                {
                    sStr = sStr.Replace(sStr.Substring(j, (j1 - (j - 1))), "");
                }
                j = sStr.IndexOf("<?xml");
            }
            // Only the first opening and first closing stylesheet tags are looked for, though
            // Replace removes any identical copies as well.
            j = sStr.IndexOf("<xsl:stylesheet");
            if (j >= 0)
            {
                int j1 = sStr.IndexOf(">", j + 1);
                if (j1 > 0)
                {
                    sStr = sStr.Replace(sStr.Substring(j, (j1 - (j - 1))), "");
                }
            }
            j = sStr.IndexOf("</xsl:stylesheet");
            if (j >= 0)
            {
                int j1 = sStr.IndexOf(">", j + 1);
                if (j1 > 0)
                {
                    sStr = sStr.Replace(sStr.Substring(j, (j1 - (j - 1))), "");
                }
            }
        }
        private void RemoveCommentFromXSL(ref string sStr)
        {
            // Matches from <!-- to the nearest --> together with surrounding whitespace; the
            // lookahead stops a match from running across two comments, so "a <!-- x --> b"
            // becomes "ab".
            sStr = Regex.Replace(sStr, "\\s*\\<\\!\\-\\-((?!\\-\\-\\>)[\\s\\S])*\\-\\-\\>\\s*", "");
        }
        private void RemoveBlankSpacesFromXSL(ref string sStr)
        {
            // Every run of whitespace, line breaks included, becomes one space, so "a\r\n  b"
            // becomes "a b".
            sStr = Regex.Replace(sStr, "\\s+", " ");
        }
        /// <summary>
        /// Refuses to close while a Transform click is still in progress.
        /// </summary>
        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (bIsOperationRunning)
                {
                    MessageBox.Show("Unable to close.");
                    e.Cancel = true;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
    }
}
