/*
 * These tests build a small NAND-style dump of titles, tickets, a certificate and a shared content
 * in a per-test temporary folder, then drive frmMain over it. Open and Browse preset the form's
 * private file dialog through reflection. Run then pumps the real message loop, while a timer
 * answers each dialog and message box and feeds the test's steps in order. Items and Field read
 * the form's private controls back for the asserts. The shown flag is set only inside a step, so
 * it stays false when no step ran because the window closed before becoming visible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace WaadMaker.Tests {
    // Drives frmMain as the program does, on a small NAND dump written into a temporary folder.
    // All tests are in this one class, so they share one collection and never run in parallel.
    public class FrmMainTests : IDisposable {
        /// <summary>
        /// A GUID makes the folder unique to each test; xUnit builds a new instance per test, so
        /// the constructor and Dispose run around every test.
        /// </summary>
        readonly string Root = Path.Combine(Path.GetTempPath(), "waadmaker-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These bytes are both SHARED1/00000001.app and TitleA's third content, which the Pack
        /// test compares with 00000002.APP.
        /// </summary>
        readonly byte[] Shared = Encoding.ASCII.GetBytes("shared content");
        readonly string TitleA, TitleB, NoTicket;
        bool shown;

        public FrmMainTests() {
            Write(Path.Combine(Root, "SYS", "CERT.SYS"), Encoding.ASCII.GetBytes("certificate chain"));
            Write(Path.Combine(Root, "SHARED1", "00000001.app"), Shared);
            // TitleA's records get content ids 0x10, 0x11 and 0x12, with indexes 0 to 2; the load
            // test expects index 2 to be listed as SHARED1's 00000001.app.
            TitleA = Title("48414141", "CONTENT", true, 0x10, Shared, Encoding.ASCII.GetBytes("own 0"), Encoding.ASCII.GetBytes("own 1"));
            // This file sits beside TitleA's contents but has no TMD record, and the load test
            // expects it not to appear in any list.
            Write(Path.Combine(Root, "TITLE", "00010001", "48414141", "CONTENT", "00000099.app"), Encoding.ASCII.GetBytes("not in the TMD"));
            TitleB = Title("48414142", "CONTENT", true, 0x20, null, Encoding.ASCII.GetBytes("title B"));
            // No ticket is written for this title, which produces the "ticket file doesn't exist"
            // message.
            NoTicket = Title("48414143", "CONTENT", false, 0x30, null, Encoding.ASCII.GetBytes("title C"));
            // A title whose TMD is under DATA rather than CONTENT, used for the path-parsing error
            // case.
            Title("48414144", "DATA", true, 0x40, null, Encoding.ASCII.GetBytes("title D"));
        }

        public void Dispose() {
            Directory.Delete(Root, true);
        }

        [Fact]
        public void Start_Cancel_ClosesWithNothingLoaded() {
            frmMain form = new frmMain();
            // With cancel set, the timer presses Cancel on the start-up file dialog, so the window
            // closes without loading anything.
            List<string> messages = Run(form, true, () => shown = true);
            Assert.Empty(messages);
            Assert.False(shown);
            Assert.Equal("", form.TmdFile);
        }

        [Fact]
        public void Load_ListsOwnSharedAndOtherFiles() {
            frmMain form = Open(TitleA);
            Assert.Empty(Run(form, false));
            // Each entry is the file name, then the record's index as four hex digits.
            Assert.Equal(new[] { "00000010.app 0000", "00000011.app 0001" }, Items(form, "lbApps"));
            Assert.Equal(new[] { "00000001.app 0002" }, Items(form, "lbSharedApps"));
            Assert.Equal(new[] {
                "TITLE.TIK " + Path.Combine(Root, "TICKET", "00010001", "48414141.TIK"),
                "TITLE.CERT " + Path.Combine(Root, "SYS", "CERT.SYS") }, Items(form, "lbOther"));
        }

        [Theory]
        [InlineData("48414143", "CONTENT", "The ticket file doesn't exist!")]
        [InlineData("48414144", "DATA", "Couldn't parse the title folder and key from the path!")]
        public void Start_BadDump_ShowsItsMessageAndCloses(string id, string folder, string message) {
            frmMain form = Open(Path.Combine(Root, "TITLE", "00010001", id, folder, "title.tmd"));
            List<string> messages = Run(form, false, () => shown = true);
            Assert.StartsWith(message, Assert.Single(messages));
            Assert.False(shown);
        }

        [Fact]
        public void Browse_AfterAFailedTmd_ListsTheNewTitle() {
            frmMain form = Open(TitleA);
            // The steps run in order after the window shows: the NoTicket browse raises one
            // message box, then TitleB replaces all of TitleA's entries.
            List<string> messages = Run(form, false, () => Browse(form, NoTicket), () => Browse(form, TitleB));
            Assert.StartsWith("The ticket file doesn't exist!", Assert.Single(messages));
            Assert.Equal(new[] { "00000020.app 0000" }, Items(form, "lbApps"));
            Assert.Empty(Items(form, "lbSharedApps"));
            Assert.Equal("TITLE.TIK " + Path.Combine(Root, "TICKET", "00010001", "48414142.TIK"), Items(form, "lbOther")[0]);
        }

        [Fact]
        public void Pack_CopiesTheFilesRenamedAndRunsWadpacker() {
            string outDir = Path.Combine(Root, "OUT");
            Directory.CreateDirectory(outDir);
            // The common key goes into ToOutDir beside Application.ExecutablePath, because
            // wadpacker fails without common-key.bin. The finally block removes it again so other
            // tests never see it.
            string commonKey = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ToOutDir", "common-key.bin");
            File.WriteAllBytes(commonKey, Encoding.ASCII.GetBytes("made-up test key"));
            frmMain form = Open(TitleA);
            List<string> messages;
            try {
                messages = Run(form, false, () => {
                    Field<FolderBrowserDialog>(form, "folderDialog").SelectedPath = outDir;
                    Field<Button>(form, "btnPack").PerformClick();
                });
            }
            finally {
                File.Delete(commonKey);
            }
            // Contents are copied under the name 0000<index>.APP, which is how wadpacker looks
            // them up, not under their content ids.
            Assert.Equal("own 0", File.ReadAllText(Path.Combine(outDir, "00000000.APP")));
            Assert.Equal("own 1", File.ReadAllText(Path.Combine(outDir, "00000001.APP")));
            Assert.Equal(Shared, File.ReadAllBytes(Path.Combine(outDir, "00000002.APP")));
            Assert.Equal(File.ReadAllBytes(TitleA), File.ReadAllBytes(Path.Combine(outDir, "TITLE.TMD")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "TICKET", "00010001", "48414141.TIK")), File.ReadAllBytes(Path.Combine(outDir, "TITLE.TIK")));
            Assert.Equal("certificate chain", File.ReadAllText(Path.Combine(outDir, "TITLE.CERT")));
            Assert.True(File.Exists(Path.Combine(outDir, "title.wad")));
            // The one message box carries wadpacker's console output, whose last line reports
            // title.wad.
            Assert.Contains("Created title.wad", Assert.Single(messages));
        }

        // Writes a title of the dump: its TMD in TITLE/00010001/<id>/<folder>, naming its own contents (files named by
        // content id from cid on) and then the shared one, its own .app files, and its ticket; returns the TMD's path
        string Title(string id, string folder, bool ticket, int cid, byte[] shared, params byte[][] own) {
            string dir = Path.Combine(Root, "TITLE", "00010001", id, folder);
            List<byte[]> contents = own.ToList();
            if (shared != null)
                contents.Add(shared);
            byte[] tmd = new byte[0x1E4 + contents.Count * 36];
            // Only the low byte of the big-endian count at 0x1DE is set, so a title holds fewer
            // than 256 contents.
            tmd[0x1DF] = (byte)contents.Count;
            for (int i = 0; i < contents.Count; i++) {
                int pos = 0x1E4 + i * 36;
                // This is the low byte of the 4-byte content id; for example, cid 0x10 with i = 1
                // gives 0x11 and the file 00000011.app.
                tmd[pos + 3] = (byte)(cid + i);
                tmd[pos + 5] = (byte)i;
                // Only the low byte of the 8-byte size is written, so each content must be under
                // 256 bytes.
                tmd[pos + 15] = (byte)contents[i].Length;
                SHA1.Create().ComputeHash(contents[i]).CopyTo(tmd, pos + 16);
                // The shared content gets a record but no file in the title folder, since it lives
                // only in SHARED1.
                if (i < own.Length)
                    Write(Path.Combine(dir, (cid + i).ToString("x8") + ".app"), own[i]);
            }
            if (ticket)
                Write(Path.Combine(Root, "TICKET", "00010001", id + ".TIK"), new byte[0x2A4]);
            Write(Path.Combine(dir, "title.tmd"), tmd);
            return Path.Combine(dir, "title.tmd");
        }

        static void Write(string path, byte[] data) {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        static T Field<T>(object owner, string name) {
            // This looks up a non-public instance field by exact name; a wrong name leaves
            // GetField null and the call throws.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        // A frmMain whose "Select TMD file" dialog will open the TMD at start
        static frmMain Open(string tmd) {
            frmMain form = new frmMain();
            // When the timer accepts the start-up dialog, it returns this preset path as the
            // chosen TMD.
            Field<OpenFileDialog>(form, "fileDialog").FileName = tmd;
            return form;
        }

        static void Browse(frmMain form, string tmd) {
            Field<OpenFileDialog>(form, "fileDialog").FileName = tmd;
            Field<Button>(form, "btnBrowse").PerformClick();
        }

        static string[] Items(frmMain form, string list) {
            return Field<ListBox>(form, list).Items.Cast<KeyValuePair<string, string>>()
                .Select(item => item.Key + " " + (item.Key.StartsWith("TITLE.") ? Path.GetFullPath(item.Value) : item.Value)).ToArray();
        }

        // Runs the program's window; a timer answers each dialog it opens (Cancel where cancel is set, else its
        // AcceptButton) and each message box, whose text is kept. Once the window is shown and no dialog is open,
        // it posts the next step, and closes the window when none is left.
        static List<string> Run(frmMain form, bool cancel, params Action[] steps) {
            List<string> messages = new List<string>();
            Queue<Action> queue = new Queue<Action>(steps);
            bool busy = false;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate {
                // Any other visible open form counts as the dialog being shown.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form && open.Visible);
                if (dialog == null) {
                    // Busy blocks a second step while one is still running, including while its
                    // message box is modal.
                    if (busy || !form.Visible)
                        return;
                    if (queue.Count == 0) {
                        form.Close();
                        return;
                    }
                    busy = true;
                    Action step = queue.Dequeue();
                    // BeginInvoke runs the step outside the tick handler. Busy clears only once
                    // the step returns, after any dialogs it opened have closed.
                    form.BeginInvoke((Action)(() => { step(); busy = false; }));
                }
                else if (dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance) is FieldInfo text) {
                    messages.Add((string)text.GetValue(dialog));
                    // Setting DialogResult closes the modal box and lets the code that opened it
                    // continue.
                    dialog.DialogResult = DialogResult.OK;
                }
                else
                    (cancel ? dialog.CancelButton : dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            // This blocks until form.Close from the tick handler, or the program itself, ends the
            // window.
            Application.Run(form);
            timer.Dispose();
            return messages;
        }
    }
}
