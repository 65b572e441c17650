/*
 * Shows update progress and then starts the messenger program. Program fills the public connection
 * fields before the form runs; on load the form derives a target folder from the server address,
 * hands address and credentials to a ThreadOdsUpdate worker queued on the thread pool, and enables
 * a 200 ms timer. The timer polls the worker's public fields: it mirrors progress while work runs,
 * closes with the error text when the worker stopped, and otherwise starts FenvolixMsng.exe from
 * the target folder with the connection values.
 */
using System;
using System.IO;
using System.Diagnostics;

using System.Threading;
using System.Text.RegularExpressions;



using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;


namespace DrasaVia
{
    public partial class MainFrame : Form
    {
        public String _start_mode = "";
        /// <summary>
        /// Server host and path without a scheme; when empty, load starts no worker and leaves the
        /// timer off.
        /// </summary>
        public String _update_server_url = "";

        public String _connect_server_address = "";
        public String _connect_server_port = "";

        public String _user_id = "";
        public String _password = "";
        public String _lang_id = "";

        /// <summary>
        /// Acts as a mode switch on load: empty picks a folder under the application directory, any
        /// other value picks one under Program Files; either way it is then replaced by the chosen
        /// path.
        /// </summary>
        public String _update_target_path = "";

        /// <summary>
        /// Null until load starts an update; the timer and the stop button both return early while
        /// it is null.
        /// </summary>
        ThreadOdsUpdate _update_thread = null;

        public MainFrame()
        {
            InitializeComponent();
        }

        private void MainFrame_Load(object sender, EventArgs e)
        {
            try
            {
                this.progressBar1.Minimum = 0;
                this.progressBar1.Maximum = 100;

                if (_update_server_url.Length > 0)
                {
                    _update_thread = new ThreadOdsUpdate();

                    this.timer1.Enabled = true;

                    _update_thread._update_server_url = _update_server_url;
                    _update_thread._user_id = _user_id;
                    _update_thread._password = _password;

                    if (_update_target_path == "")
                    {
                        // Example: server "host:8080/ods" with base directory C:\App\ gives
                        // C:\App\host_8080_ods\; slashes, backslashes and colons become
                        // underscores so the address forms a single folder name.
                        _update_target_path = String.Format("{0}{1}\\",
                            AppDomain.CurrentDomain.BaseDirectory,
                            _update_server_url.Replace("/", "_").Replace("\\", "_").Replace(":", "_")
                            );
                    }
                    else
                    {
                        String program_file_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\FenvolixSystem\\";
                        _update_target_path = String.Format("{0}{1}\\",
                            program_file_path,
                            _update_server_url.Replace("/", "_").Replace("\\", "_").Replace(":", "_")
                            );
                    }



                    // The folder must exist before the worker runs, since it reads version.xml and
                    // writes extracted files directly beneath it.
                    if (!Directory.Exists(_update_target_path))
                        Directory.CreateDirectory(_update_target_path);

                    _update_thread._update_target_dir = _update_target_path;

                    ThreadPool.UnsafeQueueUserWorkItem(_update_thread.OnRunThread, _update_thread);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_update_thread == null)
                    return;

                if (!_update_thread._is_complete)
                {
                    progressBar1.Value = _update_thread._progress;

                    return;
                }

                // _stop is set by worker failures and by the stop button alike; in both cases
                // nothing is launched.
                if (_update_thread._stop)
                {
                    timer1.Enabled = false;

                    if (_update_thread._error_str.Length > 0)
                        MessageBox.Show(_update_thread._error_str);

                    this.Close();
                    return;
                }

                // Reached on success, including when local and server catalog versions matched and
                // nothing was downloaded.
                timer1.Enabled = false;

                progressBar1.Value = 100;

                
                String msng_path = _update_target_path + "FenvolixMsng.exe";
                
                String params_val = String.Format("{0} logon {1} {2} {3} {4} {5}",
                                        QuoteArg(_start_mode), 
                                        QuoteArg(_connect_server_address),
                                        QuoteArg(_connect_server_port),
                                        QuoteArg(_user_id),
                                        QuoteArg(_password),
                                        QuoteArg(_lang_id));
                // The sentinel user id switches the second word from logon to logon_not_auto; the
                // other five values keep the same order.
                if (_user_id == "ods_empty_user_id")
                {
                    params_val = String.Format("{0} logon_not_auto {1} {2} {3} {4} {5}",
                        QuoteArg(_start_mode),
                        QuoteArg(_connect_server_address),
                        QuoteArg(_connect_server_port),
                        QuoteArg(_user_id),
                        QuoteArg(_password),
                        QuoteArg(_lang_id));
                }

                ProcessStartInfo psInfo = new ProcessStartInfo(msng_path, params_val );
                Process.Start(psInfo);

                
                this.Close();

            }
            catch (Exception ex)
            {
                // A failure to start the messenger, such as a missing FenvolixMsng.exe, is shown
                // here and the form stays open with the timer already off.
                MessageBox.Show(ex.ToString());
            }
        }

        // 인자 하나로 넘어가도록 따옴표로 감싸고, 안의 따옴표와 그 앞의 역슬래시는 이스케이프한다.
        private static String QuoteArg(String arg)
        {
            // Backslashes act as escapes only before a quote on a Windows command line, so each
            // run of them before a quote is doubled and the quote becomes \"; for example a\"b
            // turns into a\\\"b.
            arg = Regex.Replace(arg, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled too, because the closing quote follows them:
            // C:\dir\ becomes "C:\dir\\" rather than escaping that quote.
            return "\"" + Regex.Replace(arg, @"(\\+)$", "$1$1") + "\"";
        }

        private void ZipTest()
        {
        }

        private void _btn_stop_Click(object sender, EventArgs e)
        {
            if (_update_thread == null)
                return;

            // The text is what the timer later shows; the worker only checks the flag between
            // files, so the file in progress finishes first.
            _update_thread._error_str = "사용자 중지";
            _update_thread._stop = true;
        }
    }
}
