/*
 * Builds the input set for a WAD package from a NAND file-system dump. The user picks a TMD file,
 * then LoadTMD runs external tools (tmd-dump.exe, then sha1.exe in two folders), parses their text
 * output with regular expressions, and binds the results to the three list boxes. Matching goes by
 * SHA1: each content listed in the TMD is paired with a same-directory or SHARED1 .app file of
 * equal hash. Each step sets the shared DoClose flag on failure, and later steps run only while it
 * is false. btnPack_Click then copies everything into an output folder under packer-ready names
 * and runs wadpacker.exe there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace WaadMaker {
    public partial class frmMain : Form {
        /// <summary>
        /// Pairs of (content index, SHA1) from the TMD; matched entries are removed, so after
        /// loading it holds only contents with no .app file found.
        /// </summary>
        public List<KeyValuePair<string, string>> TmdFiles;
        /// <summary>
        /// Pairs of (.app file name, SHA1) from the TMD directory, as reported by sha1.exe.
        /// </summary>
        public List<KeyValuePair<string, string>> SameDirApps;
        public List<KeyValuePair<string, string>> SharedApps;

        public string TmdDir = "";
        public string TmdFile = "";
        public string SharedDir = "";
        public string TitleFolder = "";
        public string TitleKey = "";
        public string FSRootDir = "";

        /// <summary>
        /// Set by any loading step that hits an error; checked before each following step and by
        /// frmMain_Load to close the form.
        /// </summary>
        public bool DoClose = false;


        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // The TMD is chosen before the form is shown; cancelling closes the application.
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                LoadTMD(fileDialog.FileName);
                if (DoClose)
                    Close();
                else
                {
                    // Windows forms apps won't activate the window on startup properly
                    // Do it manually
                    Show();
                    Activate();
                }
                
            }
            else
                Close();
        }

        private void LoadTMD(string FileName)
        {
            DoClose = false;
            // Steps run in order because each one reads what the previous one left:
            // FindSameDirApps and FindSharedApps need TmdFiles, and the unmatched count is only
            // meaningful after both have removed their matches.
            txtTMD.Text = FileName;
            TmdDir = Path.GetDirectoryName(FileName);
            TmdFile = Path.GetFileName(FileName);
            ProcessTMD();
            if (!DoClose)
                FindSameDirApps();
            if (!DoClose)
                FindSharedApps();
            // A non-zero count here means some TMD contents matched no .app file in either folder;
            // this only warns and loading goes on.
            if (!DoClose && TmdFiles.Count > 0)
                MessageBox.Show("Some APP files could not be found, WAD will probably not work!");
            if (!DoClose)
                FindOtherFiles();
        }

        private void ProcessTMD()
        {
            TmdFiles = new List<KeyValuePair<string, string>>();
            // tmd-dump.exe is expected next to this executable and gets the full TMD path, quoted
            // so spaces survive.
            String exe = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "tmd-dump.exe");
            string args = "\"" + Path.Combine(TmdDir, TmdFile) + "\"";
            string ret = ExecAndFetch(TmdDir, exe, args);
            // Each match captures cid, index, type, size and SHA1 as hex-like word runs; only the
            // 4-char index (group 2) and 40-char SHA1 (group 5) are kept, e.g. "index 0001 ...
            // sha1 <40 chars>" becomes ("0001", "<40 chars>").
            String re = @"cid (\w{8})\s*index (\w{4})\s*type (\w{4})\s*size (\w{8})\s*sha1 (\w{40})";
            Match match = Regex.Match(ret, re, RegexOptions.Multiline);
            while (match.Success)
            {
                string key = match.Groups[2].Value;
                string value = match.Groups[5].Value;
                KeyValuePair<string, string> item = new KeyValuePair<string, string>(key, value);
                TmdFiles.Add(item);
                match = match.NextMatch();
            }
            // No match at all, including when the tool failed, shows the raw combined output so
            // the user can see what tmd-dump printed.
            if (TmdFiles.Count == 0) {
                MessageBox.Show("TMD parsing error!\nThe output of tmd-dump is:\n" + ret);
                DoClose = true;
            }
        }

        private void FindSameDirApps()
        {
            SameDirApps = new List<KeyValuePair<string, string>>();
            String exe = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "sha1.exe");
            // The wildcard is passed as-is, with the TMD directory as working directory, so
            // sha1.exe resolves it relative to that folder.
            String args = "*.app";
            string ret = ExecAndFetch(TmdDir, exe, args);
            // Each hit is a 40-char hash followed by an .app file name, matched
            // case-insensitively.
            String re = @"(\w{40})\s*(\w+\.app)";
            Match match = Regex.Match(ret, re, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            while (match.Success)
            {
                string sha1 = match.Groups[1].Value;
                string file = match.Groups[2].Value;
                KeyValuePair<string, string> item = new KeyValuePair<string, string>(file, sha1);
                SameDirApps.Add(item);
                match = match.NextMatch();
            }

            if (SameDirApps.Count == 0)
            {
                MessageBox.Show("No APP files were found in the TMD directory!\nProbably a bad NAND FS dump...");
                DoClose = true;
            }
            else
            {
                ArrayList used = new ArrayList();
                ArrayList matched = new ArrayList();

                // For each TMD content, the first .app with an equal hash (case-insensitive,
                // trimmed) is taken, giving a (file name, content index) pair; later .app files
                // with the same hash are ignored.
                foreach (KeyValuePair<string, string> TmdFile in TmdFiles)
                {
                    foreach (KeyValuePair<string, string> App in SameDirApps)
                    {
                        if (TmdFile.Value.ToLower().Trim() == App.Value.ToLower().Trim()) {
                            KeyValuePair<string, string> item = new KeyValuePair<string, string>(App.Key, TmdFile.Key);
                            matched.Add(item);
                            used.Add(TmdFile);
                            break;
                        }
                    }
                }

                // With no hash match the method returns before removing anything, so TmdFiles
                // stays complete but DoClose stops further loading.
                if (matched.Count > 0)
                    lbApps.DataSource = matched;
                else
                {
                    MessageBox.Show("No APP files with matching SHA1 were found in the TMD directory!" +
                        "Probably a bad NAND FS dump...");
                    DoClose = true;
                    return;
                }

                // Removal is by KeyValuePair value equality, so the entries equal to the matched
                // (index, SHA1) pairs are dropped, leaving only unmatched contents for
                // FindSharedApps.
                foreach (KeyValuePair<string, string> item in used)
                    TmdFiles.Remove(item);
            }
            
        }

        private void FindSharedApps()
        {
            SharedApps = new List<KeyValuePair<string, string>>();
            // Four levels up from the TMD directory (CONTENT, title key, title folder, TITLE) is
            // the dump root, where SHARED1 is expected.
            SharedDir = Path.Combine(TmdDir, "..", "..", "..", "..", "SHARED1");
            if (!Directory.Exists(SharedDir))
            {
                MessageBox.Show("Can't find the SHARED1 directory!\nProbably a bad NAND FS dump...\n" + SharedDir + " doesn't exist!");
                DoClose = true;
            }
            else
            {
                String exe = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "sha1.exe");
                String args = "*.app";
                string ret = ExecAndFetch(SharedDir, exe, args);
                String re = @"(\w{40})\s*(\w+\.app)";
                Match match = Regex.Match(ret, re, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                while (match.Success)
                {
                    string sha1 = match.Groups[1].Value;
                    string file = match.Groups[2].Value;
                    KeyValuePair<string, string> item = new KeyValuePair<string, string>(file, sha1);
                    SharedApps.Add(item);
                    match = match.NextMatch();
                }

                // Only an empty SHARED1 listing is an error; finding no hash match there is not,
                // and the list box is bound to an empty list.
                if (SharedApps.Count == 0)
                {
                    MessageBox.Show("No shared APP files were found in the SHARED1 directory!" +
                        "Probably a bad NAND FS dump...\n" + SharedDir);
                    DoClose = true;
                }
                else
                {
                    ArrayList used = new ArrayList();
                    ArrayList matched = new ArrayList();

                    foreach (KeyValuePair<string, string> TmdFile in TmdFiles)
                    {
                        foreach (KeyValuePair<string, string> App in SharedApps)
                        {
                            if (TmdFile.Value.ToLower().Trim() == App.Value.ToLower().Trim())
                            {
                                KeyValuePair<string, string> item = new KeyValuePair<string, string>(App.Key, TmdFile.Key);
                                matched.Add(item);
                                used.Add(TmdFile);
                                break;
                            }
                        }
                    }

                    lbSharedApps.DataSource = matched;

                    foreach (KeyValuePair<string, string> item in used)
                        TmdFiles.Remove(item);
                }
            }
        }

        private void FindOtherFiles() {
            // Extracts the two 8-character folder names from a path like
            // \TITLE\aaaaaaaa\bbbbbbbb\CONTENT, giving TitleFolder "aaaaaaaa" and TitleKey
            // "bbbbbbbb".
            Match match = Regex.Match(TmdDir, @"[\\/]TITLE[\\/](\w{8})[\\/](\w{8})[\\/]CONTENT", RegexOptions.IgnoreCase);
            if (match.Success) {
                TitleFolder = match.Groups[1].Value;
                TitleKey = match.Groups[2].Value;
            }
            else {
                MessageBox.Show("Couldn't parse the title folder and key from the path!\n" +
                    "This error means that your TMD is not in a folder like \\TITLE\\012345678\\90123456\\CONTENT\n" +
                    "Probably a bad NAND FS dump...");
                DoClose = true;
                return;
            }

            // Same four-level climb as for SHARED1; the ".." segments are left in the path for the
            // file system to resolve.
            FSRootDir = Path.Combine(TmdDir, "..", "..", "..", "..");
            // For the example above this is <root>\TICKET\aaaaaaaa\bbbbbbbb.TIK.
            string TicketFile = Path.Combine(FSRootDir,
                 "TICKET", TitleFolder, TitleKey + ".TIK");

            if (!File.Exists(TicketFile))
            {
                MessageBox.Show("The ticket file doesn't exist!\n" +
                    "Either a bad NAND FS dump, or not properly installed title...\nTicket file: " + TicketFile);
                DoClose = true;
                return;
            }

            string CertFile = Path.Combine(FSRootDir, "SYS", "CERT.SYS");
            if (!File.Exists(CertFile))
            {
                MessageBox.Show("The CERT.SYS file doesn't exist!\n" +
                    "Probably a bad NAND FS dump...\nCert file: " + CertFile);
                DoClose = true;
                return;
            }

            // Entries are (name in the output folder, full source path), which btnPack_Click
            // copies directly.
            ArrayList othArr = new ArrayList();
            KeyValuePair<string, string> item = new KeyValuePair<string, string>("TITLE.TIK", TicketFile);
            othArr.Add(item);
            item = new KeyValuePair<string, string>("TITLE.CERT", CertFile);
            othArr.Add(item);
            lbOther.DataSource = othArr;
        }

        /// <summary>
        /// Runs a console program hidden and returns its trimmed standard output followed directly
        /// by its trimmed standard error, with no separator, so callers' regexes scan both.
        /// </summary>
        public static string ExecAndFetch(string workingdir, string cmdline, string args)
        {
            ProcessStartInfo pInfo = new ProcessStartInfo(cmdline, args);
            pInfo.WorkingDirectory = workingdir;
            pInfo.UseShellExecute = false;
            pInfo.CreateNoWindow = true;
            pInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pInfo.RedirectStandardInput = false;
            pInfo.RedirectStandardOutput = true;
            pInfo.RedirectStandardError = true;

            Process proc = new Process();
            proc.StartInfo = pInfo;
            proc.Start();
            StreamReader mySR = proc.StandardOutput;
            StreamReader mySRErr = proc.StandardError;

            // Standard error is drained asynchronously while standard output is read to the end,
            // so a child that fills the error pipe cannot block while this thread waits on output.
            System.Threading.Tasks.Task<string> errRead = mySRErr.ReadToEndAsync();
            string output = mySR.ReadToEnd().Trim();
            string errors = errRead.Result.Trim();
            proc.WaitForExit();
            mySR.Close();
            mySRErr.Close();
            proc.Close();
            return output + errors;
        }

        /// <summary>
        /// Starts a program through the shell and returns at once without waiting for it or reading
        /// its output.
        /// </summary>
        public static void ShellExec(string workingdir, string cmdline, string args)
        {
            ProcessStartInfo pInfo = new ProcessStartInfo(cmdline, args);
            pInfo.WorkingDirectory = workingdir;
            pInfo.UseShellExecute = true;

            Process proc = new Process();
            proc.StartInfo = pInfo;
            proc.Start();
        }

        private void btnPack_Click(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                // The trailing separator lets the destination paths below be built by plain string
                // concatenation.
                string OutDir = folderDialog.SelectedPath + Path.DirectorySeparatorChar;

                // Copy tools
                string ToolDir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ToOutDir");
                // Every file in the ToOutDir folder beside this executable is copied into the
                // output folder, overwriting existing copies.
                string[] tools = Directory.GetFiles(ToolDir);
                for (int i = 0; i < tools.Length; ++i)
                {
                    string curTool = tools[i];
                    File.Copy(curTool, OutDir + Path.GetFileName(curTool), true);
                }

                // Copy files
                foreach (KeyValuePair<string, string> item in lbApps.Items)
                    File.Copy(Path.Combine(TmdDir, item.Key), OutDir + @"0000" + item.Value + ".APP", true);
                // Each content is renamed to "0000" plus its 4-char index, e.g. index "0001"
                // becomes 00000001.APP, for same-directory and shared files alike.
                foreach (KeyValuePair<string, string> item in lbSharedApps.Items)
                    File.Copy(Path.Combine(SharedDir, item.Key), OutDir + @"0000" + item.Value + ".APP", true);
                // The TMD, ticket and certificate get the fixed names listed in the list boxes,
                // TITLE.TMD, TITLE.TIK and TITLE.CERT.
                File.Copy(Path.Combine(TmdDir, TmdFile), OutDir + @"TITLE.TMD", true);
                foreach (KeyValuePair<string, string> item in lbOther.Items)
                    File.Copy(item.Value, OutDir + item.Key, true);

                // Pack
                string resp = ExecAndFetch(OutDir, OutDir + @"wadpacker.exe", "");

                // Show result
                MessageBox.Show("WAD should be created successfully! Check bellow for any warnings or erros...\r\n\r\n"
                    + resp);

                // Select the created file in Explorer
                ShellExec(Environment.SystemDirectory, "explorer.exe", "/select,\"" + OutDir + "title.wad\"");
            }
        }

        /// <summary>
        /// A newly chosen TMD reruns the whole load and rebinds the list boxes; unlike at startup,
        /// DoClose is not checked here, so a failed load leaves the form open.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                LoadTMD(fileDialog.FileName);
            }
        }
    }
}
