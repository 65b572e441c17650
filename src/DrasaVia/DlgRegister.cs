/*
 * Registers the ODSRun URL protocol so that Windows starts this executable when such a link is
 * opened. The single button calls Register with the LocalMachine hive, this program's base
 * directory and the argument text "run". Register checks for an existing registration through
 * HKEY_CLASSES_ROOT, then writes the protocol key, its icon key and its open command under
 * SOFTWARE\Classes of the given hive, and repeats them under Wow6432Node when that branch exists.
 */
using System;

using System.Data;
using System.Windows.Forms;

using Microsoft.Win32;

namespace DrasaVia
{
    public partial class DlgRegister : Form
    {
        public DlgRegister()
        {
            InitializeComponent();
        }

        private void _btn_regist_Click(object sender, EventArgs e)
        {
            // The boolean result is not used; Register already tells the user about success or
            // failure through a message box.
            Register("ODSRun", AppDomain.CurrentDomain.BaseDirectory + "DrasaVia.exe", "run", Registry.LocalMachine);
        }


        /// <summary>
        /// Returns false when the user declines to overwrite or access is denied, true once every
        /// key is written. application should be a full path, because it is stored both as the icon
        /// source and inside the open command.
        /// </summary>
        private bool Register(string protocol, string application, string arguments, RegistryKey registry)
        {
            #region * 등록여부 체크 *
            // HKEY_CLASSES_ROOT merges machine and user class keys, so this sees a registration
            // written earlier under HKLM\SOFTWARE\Classes.
            RegistryKey protocol_reg = Registry.ClassesRoot.OpenSubKey(protocol);
            RegistryKey rk;
            // A key counts as registered only when both the "URL Protocol" marker and
            // CustomUrlApplication exist; a bare key without them is overwritten without asking.
            if (protocol_reg != null && protocol_reg.GetValue("URL Protocol") != null && protocol_reg.GetValue("CustomUrlApplication") != null)
            {
                // 지정된 프로토콜명으로 같은 경로의 application 이 등록되어 있는 경우 덮어쓸지 확인
                if (protocol_reg.GetValue("CustomUrlApplication").ToString() == application)
                {
                    // The prompt appears only when the stored path equals the new one; a
                    // registration naming a different executable is replaced without a prompt.
                    if (MessageBox.Show(
                        "Protocol '" + protocol + "'은 이미 등록되어 있습니다. 정보를 덮어 쓰시겠습니까?",
                        "Fenvolix URL",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning
                        ) == DialogResult.No)
                    {
                        return false;
                    }
                }

            }
            #endregion




            try
            {
                // Opening for write and creating only when missing reuses an existing key, so
                // values under it that are not set below are kept.
                rk = registry.OpenSubKey(
                    @"SOFTWARE\Classes\" + protocol, true);
                if (rk == null) rk = registry.CreateSubKey(
                    @"SOFTWARE\Classes\" + protocol);

                rk.SetValue("", "URL: Protocol handled by CustomURL");
                // An empty "URL Protocol" value is what makes the Windows shell treat this key as
                // a URL scheme.
                rk.SetValue("URL Protocol", "");
                rk.SetValue("CustomUrlApplication", application);
                rk.SetValue("CustomUrlArguments", arguments);

                rk = registry.OpenSubKey(
                    @"SOFTWARE\Classes\" + protocol + @"\DefaultIcon", true);
                if (rk == null) rk = registry.CreateSubKey(
                    @"SOFTWARE\Classes\" + protocol + @"\DefaultIcon");

                // 실행파일에 포함된 아이콘을 사용
                rk.SetValue("", application);

                rk = registry.OpenSubKey(
                    @"SOFTWARE\Classes\" + protocol + @"\shell\open\command", true);
                if (rk == null) rk = registry.CreateSubKey(
                    @"SOFTWARE\Classes\" + protocol + @"\shell\open\command");

                // 실행 시 전체 File Path가 Argument가 된다. 실행 시 File Path를 넘기지 않으려면 %1을 빼면 된다.
                rk.SetValue("", "\"" + application + "\" \"%1\"");


                // The presence of Wow6432Node\Classes serves as the 64-bit test; the mirrored keys
                // let 32-bit lookups find the same handler.
                if (registry.OpenSubKey(@"SOFTWARE\Wow6432Node\Classes") != null) // x64 인 경우는 아래 레지스트리도 등록 시킴
                {

                    rk = registry.OpenSubKey(
                        @"SOFTWARE\Wow6432Node\Classes\" + protocol, true);
                    if (rk == null) rk = registry.CreateSubKey(
                        @"SOFTWARE\Wow6432Node\Classes\" + protocol);

                    rk.SetValue("", "URL: Protocol handled by CustomURL");
                    rk.SetValue("URL Protocol", "");
                    rk.SetValue("CustomUrlApplication", application);
                    rk.SetValue("CustomUrlArguments", arguments);

                    rk = registry.OpenSubKey(
                        @"SOFTWARE\Wow6432Node\Classes\" + protocol + @"\DefaultIcon", true);
                    if (rk == null) rk = registry.CreateSubKey(
                        @"SOFTWARE\Wow6432Node\Classes\" + protocol + @"\DefaultIcon");

                    // 실행파일에 포함된 아이콘을 사용
                    rk.SetValue("", application);

                    rk = registry.OpenSubKey(
                        @"SOFTWARE\Wow6432Node\Classes\" + protocol + @"\shell\open\command", true);
                    if (rk == null) rk = registry.CreateSubKey(
                        @"SOFTWARE\Wow6432Node\Classes\" + protocol + @"\shell\open\command");

                    // 실행 시 전체 File Path가 Argument가 된다. 실행 시 File Path를 넘기지 않으려면 %1을 빼면 된다.
                    rk.SetValue("", "\"" + application + "\" \"%1\"");
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Only access denial is caught here; other registry exceptions leave the method
                // without this message.
                MessageBox.Show(
                    "레지스트리에 접근할 권한이 없습니다. 관리자 권한으로 실행해 주세요.",
                    "Fenvolix URL",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                    );
                return false;
            }

            MessageBox.Show("등록되었습니다.");
            return true;
        }
    }
}
