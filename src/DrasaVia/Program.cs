/*
 * Chooses the program's role from its command-line arguments. With none it opens the protocol
 * registration dialog unless this executable is already registered; with seven it runs the update
 * form directly. A single odsrun: URL, as the shell delivers it, restarts this executable with
 * "update" in front, elevated when needed, and that restarted two-argument call decodes the URL
 * payload into the same seven fields. Any other count shows an error and exits.
 */
using System;
using System.Diagnostics;


using System.Text;

using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

using Microsoft.Win32;
using System.Security.Principal;

namespace DrasaVia
{
    static class Program
    {
        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static void Main( String[] args )
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            try            
            {
                MainFrame main_frame = new MainFrame();
                if (args.Length == 0)
                {
                    //설치시 등록
                    RegistryKey rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("ODSRun");
                    
                    if( rk != null && rk.GetValue("URL Protocol") != null && rk.GetValue("CustomUrlApplication") != null)
                    {
                        // Registration is judged by exact path equality with this executable; one
                        // pointing at another folder falls through to the dialog.
                        if (rk.GetValue("CustomUrlApplication").ToString() == AppDomain.CurrentDomain.BaseDirectory + "DrasaVia.exe")
                        {
                            MessageBox.Show("등록되어 있습니다.");
                            return;
                        }
                    }

                    DlgRegister dlg = new DlgRegister();
                    Application.Run(dlg);
                    return;
                }
                else if (args.Length == 7)
                {

                    // Field order is start mode, update server, connect address, port, user id,
                    // password, language id; the encoded form below uses the same order.
                    main_frame._start_mode = args[0];
                    main_frame._update_server_url = args[1];

                    main_frame._connect_server_address = args[2];
                    main_frame._connect_server_port = args[3];

                    main_frame._user_id = args[4];
                    main_frame._password = args[5];
                    main_frame._lang_id = args[6];

                    Application.Run(main_frame);
                }
                else if (args.Length == 2)
                {
                    if ( args[0] != "update" ) return;

                    // Removes seven characters without checking them; the single-argument branch
                    // has already required the odsrun: prefix, in any letter case, before
                    // relaunching.
                    String new_args_buf = args[1].Substring("odsrun:".Length);

                    // Invalid Base64 throws FormatException, which the outer catch shows in a
                    // message box.
                    new_args_buf = Encoding.UTF8.GetString(Convert.FromBase64String(new_args_buf));

                    // Fields are split on '$', so no value can contain that character, and exactly
                    // seven are required.
                    String[] new_args = new_args_buf.Split('$');

                    if (new_args.Length != 7)
                    {
                        MessageBox.Show("파라미터 개수가 일치하지 않습니다.");
                        return;
                    }


                    // Any non-empty value makes MainFrame write under Program Files, which
                    // normally needs the administrator rights requested by the elevated restart.
                    main_frame._update_target_path = "update";

                    main_frame._start_mode = new_args[0]; 
                    main_frame._update_server_url = new_args[1];

                    main_frame._connect_server_address = new_args[2];
                    main_frame._connect_server_port = new_args[3];

                    main_frame._user_id = new_args[4];
                    main_frame._password = new_args[5];

                    main_frame._lang_id = new_args[6];

                    Application.Run(main_frame);




                }
                else if (args.Length == 1)
                {
                    // Only arguments starting with odsrun:, compared in lower case, are accepted;
                    // anything else exits silently.
                    if (args[0].ToLower().IndexOf("odsrun:") != 0) return;

                    //Update시엔 관리자 재 로그온
                    WindowsIdentity identity = WindowsIdentity.GetCurrent();
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    bool elevated = principal.IsInRole(WindowsBuiltInRole.Administrator);

                    ProcessStartInfo proc = new ProcessStartInfo();
                    proc.FileName = Application.ExecutablePath;
                    proc.Arguments = "update " + args[0];
                    // The runas verb makes Windows show an elevation prompt; an already elevated
                    // process starts the copy directly.
                    if(!elevated) proc.Verb = "runas";

                    try
                    {
                        // Exceptions are swallowed, so declining the elevation prompt simply ends
                        // the program.
                        Process.Start(proc);
                    }
                    catch
                    {
                    }

                    return;
                }
                else
                {
                    MessageBox.Show("파라미터 개수가 일치하지 않습니다.");
                    return;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show( ex.ToString() );
            }
        }




    }
}
