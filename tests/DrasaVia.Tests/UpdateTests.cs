/*
 * Runs the updater against the UpdateServer stub, which each Deploy starts under mono and which
 * serves a temporary folder. The tests either run ThreadOdsUpdate.OnRunThread on a thread of their
 * own, with its fields set directly, or run DrasaVia.exe as a process and read what it prints.
 * They check which files land in the target folder, that version.xml appears only after every
 * package is in place, and which error text a missing package, an escaping path, a dead server or
 * a preset stop leaves. Each Deploy owns its server process and folder until Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DrasaVia.Tests
{
    // 임시 폴더의 배포본(<root>/ods/...)과 그것을 내려주는 UpdateServer 대역
    public class Deploy : IDisposable
    {
        /// <summary>
        /// UpdateServer.exe, DrasaVia.exe and FenvolixMsng.zip are all taken from the test output
        /// folder.
        /// </summary>
        public static readonly String BinDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A GUID in "N" format gives each Deploy its own folder, so tests can run side by side.
        /// </summary>
        public readonly String Root = Path.Combine(Path.GetTempPath(), "drasavia_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The port is chosen once, here; the constructor hands it to the server by splitting it
        /// back off this string.
        /// </summary>
        public readonly String Host = "127.0.0.1:" + FreePort();
        Process _server;

        public Deploy(String version_xml)
        {
            Directory.CreateDirectory(Path.Combine(Root, "ods"));
            File.WriteAllText(Path.Combine(Root, "ods", "version.xml"), version_xml);

            _server = Process.Start(new ProcessStartInfo("mono",
                String.Format("\"{0}\" {1} \"{2}\"", Path.Combine(BinDir, "UpdateServer.exe"), Host.Split(':')[1], Root))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // The stub prints its first line only after listener.Start(), so waiting for that line
            // means requests made after the constructor returns find the listener ready.
            _server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused port, which is read and then released;
        /// the test at 301 also uses it to get a port with nothing listening.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Files under &lt;Root&gt;/ods are what the stub serves for deploy_type "ods"; disposing
        /// the ZipOutputStream finishes the archive and closes the file.
        /// </summary>
        public void AddZip(String zip_name, String entry_name, String text)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(Root, "ods", zip_name))))
            {
                zip.PutNextEntry(new ZipEntry(entry_name));
                Byte[] data = Encoding.UTF8.GetBytes(text);
                zip.Write(data, 0, data.Length);
            }
        }

        public void Dispose()
        {
            // The server is stopped before the folder it serves is deleted.
            _server.Kill();
            Directory.Delete(Root, true);
        }
    }

    public class UpdateTests
    {
        /// <summary>
        /// Setting _stop and _error_str before the thread starts makes the update see a stop from
        /// its first step.
        /// </summary>
        static ThreadOdsUpdate RunThread(String host, String target_dir, bool user_stop)
        {
            Directory.CreateDirectory(target_dir);
            ThreadOdsUpdate update = new ThreadOdsUpdate();
            update._update_server_url = host;
            update._update_target_dir = target_dir;
            if (user_stop)
            {
                update._error_str = "사용자 중지";
                update._stop = true;
            }
            Thread thread = new Thread(update.OnRunThread);
            thread.Start(update);
            // Within 60 seconds the thread must end with both _is_complete and _stop set, whether
            // the run succeeded or failed.
            Assert.True(thread.Join(60000) && update._is_complete && update._stop);
            return update;
        }

        /// <summary>
        /// The arguments are joined with spaces, so callers quote values themselves; stdout is read
        /// asynchronously before waiting, so a full pipe cannot keep the child from exiting.
        /// </summary>
        static String Run(params String[] args)
        {
            Process p = Process.Start(new ProcessStartInfo("mono",
                String.Format("\"{0}\" {1}", Path.Combine(Deploy.BinDir, "DrasaVia.exe"), String.Join(" ", args)))
                { UseShellExecute = false, RedirectStandardOutput = true });
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(60000)) p.Kill();
            return output.Result;
        }

        [Fact]
        public void UpdatesThenStartsMessenger()
        {
            String version_xml = "<fenvolix_os_deploy><catalog ver=\"3\" /><list_file>"
                + "<file file_name=\"FenvolixMsng.zip\" sub_fold_name=\"\" />"
                + "<file file_name=\"res.zip\" sub_fold_name=\"res/img\" />"
                + "</list_file></fenvolix_os_deploy>";
            using (Deploy deploy = new Deploy(version_xml))
            {
                File.Copy(Path.Combine(Deploy.BinDir, "FenvolixMsng.zip"), Path.Combine(deploy.Root, "ods", "FenvolixMsng.zip"));
                // 4096 바이트가 넘는 패키지
                String img = String.Concat(Enumerable.Range(0, 400).Select(i => Guid.NewGuid().ToString()));
                // 400 GUIDs of 36 characters give 14,400 bytes of text.
                deploy.AddZip("res.zip", "b.txt", img);
                String target = Path.Combine(Deploy.BinDir, deploy.Host.Replace(":", "_"));
                try
                {
                    String output = Run("normal", deploy.Host, "127.0.0.1", "9000", "alice", "secret", "ko");
                    // The line is what the FenvolixMsng stub prints, showing that DrasaVia started
                    // the messenger after the update.
                    Assert.Contains("normal logon 127.0.0.1 9000 alice secret ko", output);
                    Assert.True(File.Exists(Path.Combine(target, "FenvolixMsng.exe")));
                    Assert.Equal(img, File.ReadAllText(Path.Combine(target, "res", "img", "b.txt")));
                    // The stored version.xml must match the served one byte for byte, which is
                    // what the next run compares against.
                    Assert.Equal(version_xml, File.ReadAllText(Path.Combine(target, "version.xml")));

                    // 같은 버전이면 아무것도 받지 않는다
                    File.Delete(Path.Combine(target, "res", "img", "b.txt"));
                    output = Run("normal", deploy.Host, "127.0.0.1", "9000", "ods_empty_user_id", "secret", "ko");
                    Assert.Contains("normal logon_not_auto 127.0.0.1 9000 ods_empty_user_id secret ko", output);
                    // b.txt was deleted before this run, so its absence shows res.zip was not
                    // extracted again.
                    Assert.False(File.Exists(Path.Combine(target, "res", "img", "b.txt")));

                    // 공백과 따옴표가 든 값도 인자 하나로 넘어간다
                    output = Run("normal", deploy.Host, "127.0.0.1", "9000", "\"kim min\"", "\"pa\\\"ss\"", "ko");
                    // The C# literal reaches the command line as "pa\"ss", which must arrive as
                    // pa"ss.
                    Assert.Contains("normal logon 127.0.0.1 9000 kim min pa\"ss ko", output);

                    // 주소의 역슬래시는 폴더를 나누지 않는다
                    output = Run("normal", "\"" + deploy.Host + "/deploy\\fenvolix\"", "127.0.0.1", "9000", "alice", "secret", "ko");
                    Assert.Contains("normal logon 127.0.0.1 9000 alice secret ko", output);
                    Assert.True(File.Exists(Path.Combine(target + "_deploy_fenvolix", "FenvolixMsng.exe")));
                }
                finally
                {
                    // These folders lie under BinDir, outside Root, so Deploy.Dispose would not
                    // remove them.
                    if (Directory.Exists(target)) Directory.Delete(target, true);
                    if (Directory.Exists(target + "_deploy_fenvolix")) Directory.Delete(target + "_deploy_fenvolix", true);
                }
            }
        }

        [Fact]
        public void MissingPackageStopsBeforeVersionIsWritten()
        {
            using (Deploy deploy = new Deploy("<fenvolix_os_deploy><catalog ver=\"2\" /><list_file>"
                + "<file file_name=\"a.zip\" sub_fold_name=\"\" /><file file_name=\"gone.zip\" sub_fold_name=\"\" />"
                + "</list_file></fenvolix_os_deploy>"))
            {
                deploy.AddZip("a.zip", "a.txt", "a");
                String target = Path.Combine(deploy.Root, "target") + "\\";

                ThreadOdsUpdate update = RunThread(deploy.Host, target, false);
                Assert.Equal("gone.zip 이 존재 하지 않습니다.", update._error_str);
                // 50 is the value left after the first of the two listed packages.
                Assert.Equal(50, update._progress);
                Assert.True(File.Exists(Path.Combine(deploy.Root, "target", "a.txt")));
                // a.txt is kept, but without version.xml the next run does not count as up to
                // date.
                Assert.False(File.Exists(Path.Combine(deploy.Root, "target", "version.xml")));
            }
        }

        [Theory]
        [InlineData("../evil.txt", "", "../evil.txt")]
        [InlineData("evil.txt", "../evil", "..\\evil")]
        public void PathOutOfTargetIsRejected(String entry_name, String sub_fold_name, String named)
        {
            // In the first case the entry name leaves the target, in the second the sub folder
            // does; named is the path as the error text should show it.
            using (Deploy deploy = new Deploy("<fenvolix_os_deploy><catalog ver=\"2\" /><list_file>"
                + "<file file_name=\"evil.zip\" sub_fold_name=\"" + sub_fold_name + "\" />"
                + "</list_file></fenvolix_os_deploy>"))
            {
                deploy.AddZip("evil.zip", entry_name, "evil");
                String target = Path.Combine(deploy.Root, "ods", "target") + "\\";

                ThreadOdsUpdate update = RunThread(deploy.Host, target, false);
                Assert.Equal(named + " 경로가 올바르지 않습니다.", update._error_str);
                // The target is <Root>/ods/target, so "../evil.txt" would resolve to
                // <Root>/ods/evil.txt and "../evil" to <Root>/ods/evil.
                Assert.False(File.Exists(Path.Combine(deploy.Root, "ods", "evil.txt")));
                Assert.False(Directory.Exists(Path.Combine(deploy.Root, "ods", "evil")));
                Assert.False(File.Exists(target + "version.xml"));
            }
        }

        [Fact]
        public void ServerThatDoesNotAnswerOrUserStopWritesNothing()
        {
            using (Deploy deploy = new Deploy("<fenvolix_os_deploy><catalog ver=\"2\" /><list_file>"
                + "<file file_name=\"a.zip\" sub_fold_name=\"\" /></list_file></fenvolix_os_deploy>"))
            {
                deploy.AddZip("a.zip", "a.txt", "a");
                String target = Path.Combine(deploy.Root, "target") + "\\";

                // Nothing listens on a freshly freed port, so the request fails and the error text
                // must name WebException.
                Assert.Contains("WebException", RunThread("127.0.0.1:" + Deploy.FreePort(), target, false)._error_str);
                Assert.Equal("사용자 중지", RunThread(deploy.Host, target, true)._error_str);
                // RunThread created the target folder, so it exists, and both runs must leave it
                // empty.
                Assert.Empty(Directory.GetFileSystemEntries(target));
            }
        }
    }
}
