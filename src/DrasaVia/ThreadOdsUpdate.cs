/*
 * Brings a local folder up to the server's deployment catalog on a background thread. OnRunThread
 * reads the catalog version from the local version.xml, downloads the server's version.xml and
 * ends early when both versions match; otherwise it downloads each entry of the server file list
 * as a zip, extracts it under the target folder, and only then overwrites the local version.xml,
 * so an interrupted run repeats the whole update next time. CallServer fetches one file over HTTP
 * and cuts the payload out of its delimiter framing using Decode_FindPos. The UI reads _progress,
 * _is_complete, _stop and _error_str, and may set _stop to cancel.
 */
using System;
using System.IO;

using System.Threading;
using System.Collections.Generic;


using System.Data;
using System.Text;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;


namespace DrasaVia
{
    public class ThreadOdsUpdate
    {

        public String _update_server_url = "";

        public String _user_id = "";
        public String _password = "";

        /// <summary>
        /// Must end with a path separator, since file names are appended directly; MainFrame always
        /// adds a trailing backslash.
        /// </summary>
        public String _update_target_dir = "";

        /// <summary>
        /// Set on every exit from OnRunThread; _stop and _error_str are final only once this is
        /// true.
        /// </summary>
        public bool _is_complete = false;

        /// <summary>
        /// Set by the worker on failure and by the UI on cancel; the update succeeded only if this
        /// is still false when _is_complete turns true.
        /// </summary>
        public bool _stop = false;
        public int _progress = 0;

        public String _error_str = "";

        /// <summary>
        /// state is ignored; all input comes from this instance's fields. No exception escapes: the
        /// catch records the text, sets _stop and marks completion.
        /// </summary>
        public void OnRunThread(object state)
        {
            try
            {
                // The two defaults differ, so a missing local version.xml or a server document
                // without a catalog element never compares equal and forces a full update.
                String local_catalog_ver = "0000";
                String server_catalog_ver = "1111";

                //로컬의 버전 파일이 존재하는지 검사
                String local_version_file = _update_target_dir + "version.xml";

                if (File.Exists(local_version_file))
                {
                    //로컬 버전 파일 가져옴
                    fenvolix.lang.xml.OdXmlDocument local_xml_doc = new fenvolix.lang.xml.OdXmlDocument();
                    // The path overload parses the file because it exists and is short; see
                    // OdXmlDocument.LoadXml(String).
                    local_xml_doc.LoadXml(local_version_file);
                    fenvolix.lang.xml.OdXmlElement local_xml_catalog = local_xml_doc.SelectSingleNode("/fenvolix_os_deploy/catalog");

                    if (local_xml_catalog != null) local_catalog_ver = local_xml_catalog.GetAttribute("ver");
                }
               
                //상태 확인
                //단순하게 버전을 체크한다.
                //버전이 같으면 동일한 프로그램
                Byte[] version_buf = DownloadVersion(ref _error_str);
                // Null means the request or the framing failed; CallServer has already written the
                // reason into _error_str.
                if (version_buf == null)
                {
                    _stop = true;
                    _is_complete = true;
                    return;
                }
                // This is the first point where a cancel from the UI takes effect.
                if (_stop)
                {
                    _is_complete = true;
                    return;
                }

                fenvolix.lang.xml.OdXmlDocument server_xml_doc = new fenvolix.lang.xml.OdXmlDocument();
                server_xml_doc.LoadXml(version_buf, 0, version_buf.Length);
                fenvolix.lang.xml.OdXmlElement server_xml_catalog = server_xml_doc.SelectSingleNode("/fenvolix_os_deploy/catalog");
                if( server_xml_catalog != null) server_catalog_ver = server_xml_catalog.GetAttribute("ver");

                // Plain string equality is the only test, so any difference, newer or older,
                // triggers the full download.
                if (local_catalog_ver == server_catalog_ver)
                {
                    _is_complete = true;
                    return;
                }


                //서버의 파일 목록을 돌면서 파일을 다운 받아서 덮어 씌운다.
                //단 version.xml 은 마지막에 덮어씌운다.

                fenvolix.lang.xml.OdXmlElement xml_list_file = server_xml_doc.SelectSingleNode("/fenvolix_os_deploy/list_file");
                // Without a list_file element nothing is extracted, yet version.xml is still
                // replaced below.
                if (xml_list_file != null)
                {
                    // Counts all child nodes of list_file, including any text or comment nodes
                    // between entries.
                    int file_cnt = xml_list_file.Count;
                    for (int i = 0; i < file_cnt; i++)
                    {
                        if (_stop)
                        {
                            _is_complete = true;
                            return;
                        }

                        fenvolix.lang.xml.OdXmlElement xml_file = xml_list_file.GetItem(i);

                        // Missing attributes read as empty strings; an empty sub_fold_name
                        // extracts straight into the target folder, and forward slashes in it are
                        // turned into backslashes before use.
                        String file_name = xml_file.GetAttribute("file_name");
                        String sub_fold_name = xml_file.GetAttribute("sub_fold_name");


                        //파일 다운로드와 경로 만들기
                        if (!this.DownloadAndPath(file_name, sub_fold_name.Replace("/", "\\"), ref  _error_str))
                        {
                            // Files extracted before this failure stay overwritten while the old
                            // version.xml remains, so the next run downloads everything again.
                            _stop = true;
                            _is_complete = true;
                            return;
                        }

                        // Multiplying first keeps small counts from rounding to zero: 3 files give
                        // 33, 66, then 100.
                        _progress = (i + 1) * 100 / file_cnt;
                    }
                }

                // A final cancel check keeps the old version.xml if the user stopped after the
                // last file.
                if (_stop)
                {
                    _is_complete = true;
                    return;
                }


                //마지막으로 버전 xml 에 덮어씌운다.

                using (FileStream xml = File.Open(local_version_file, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // FileMode.Create truncated any existing file, so the saved file is exactly
                    // the payload downloaded at the start.
                    xml.Write(version_buf, 0, version_buf.Length);
                    xml.Close();
                }
                _is_complete = true;
            }
            catch (Exception ex)
            {
                _error_str = ex.ToString();
                _stop = true;
                _is_complete = true;
            }
        }

        public Byte[] DownloadVersion(ref String error_str)
        {
            // The returned bytes are the payload with framing already removed, or null with
            // error_str set.
            return this.CallServer("version.xml", ref error_str);
        }

        /// <summary>
        /// sub_fold is relative to _update_target_dir and already uses backslashes. Returns false
        /// with error_str set when the download fails or a path resolves outside the target folder;
        /// entries processed before that stay written.
        /// </summary>
        public bool DownloadAndPath( String file_name, String sub_fold, ref String error_str)
        {
            Byte[] recv_data = this.CallServer(file_name, ref error_str);
            if (recv_data == null)
            {
                // Replaces whatever detail CallServer put into error_str with a message naming the
                // file.
                error_str = String.Format("{0} 이 존재 하지 않습니다.", file_name);
                return false;
            }

            //다운받은건 ZIP 파일이기때문에 압축을 풀어 파일을 생성해주어야 한다.

            byte[] data = new byte[1024];


            MemoryStream ms_zip = new MemoryStream(recv_data);


            // Entries come in archive order; each Read below returns only the current entry's data
            // and reaches 0 at its end.
            ZipInputStream zip_in = new ZipInputStream(ms_zip);

            ZipEntry entry_zip = zip_in.GetNextEntry();

            while (entry_zip != null)
            {

                String new_file_path = _update_target_dir + entry_zip.Name;

                if (sub_fold.Length > 0)
                {
                    // The same sub_fold is tested for every entry, so one whose .. segments reach
                    // outside the target folder rejects the first entry.
                    if (!IsInsideFolder(_update_target_dir, _update_target_dir + sub_fold + "\\"))
                    {
                        zip_in.Close();
                        ms_zip.Close();
                        error_str = String.Format("{0} 경로가 올바르지 않습니다.", sub_fold);
                        return false;
                    }

                    if (!Directory.Exists(_update_target_dir + sub_fold))
                        Directory.CreateDirectory(_update_target_dir + sub_fold);

                    new_file_path = _update_target_dir + sub_fold + "\\" + entry_zip.Name;
                }

                // Example: target C:\T\ with entry name ..\x.dll resolves to C:\x.dll, fails this
                // test and stops the whole file.
                if (!IsInsideFolder(_update_target_dir, new_file_path))
                {
                    zip_in.Close();
                    ms_zip.Close();
                    error_str = String.Format("{0} 경로가 올바르지 않습니다.", entry_zip.Name);
                    return false;
                }

                // Existing files are replaced; FileShare.None makes the open throw if another
                // process holds the file, and that exception ends the update through OnRunThread's
                // catch.
                using (FileStream fsOut = File.Open(new_file_path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    int size = zip_in.Read(data, 0, data.Length);
                    while (size > 0)
                    {
                        fsOut.Write(data, 0, size);
                        size = zip_in.Read(data, 0, data.Length);
                    }

                    fsOut.Close();
                }

                entry_zip = zip_in.GetNextEntry();
            }

            zip_in.Close();
            ms_zip.Close();


            return true;

        }

        private static bool IsInsideFolder(String base_dir, String path)
        {
            // Both paths go through GetFullPath, collapsing . and .. before the prefix test; an
            // empty base means the current directory.
            String base_full = Path.GetFullPath(base_dir.Length == 0 ? "." : base_dir);
            // The trailing separator makes C:\T\ match C:\T\a.dll but not C:\Tx\a.dll.
            if (!base_full.EndsWith(Path.DirectorySeparatorChar.ToString()))
                base_full += Path.DirectorySeparatorChar;

            String full = Path.GetFullPath(path);
            // Case is ignored, matching how Windows compares paths.
            return full.StartsWith(base_full, StringComparison.OrdinalIgnoreCase);
        }


        public Byte[] CallServer( String file_name, ref String error_str)
        {
            // Every file, version.xml included, is fetched from the same handler with the name in
            // the query string.
            String url = "http://" + _update_server_url + "/drasavia.aspx?deploy_type=ods&file_name="
                + file_name;

            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);

            req.Method = "GET";
            req.ContentType = "multipart/form-data";
            req.Accept = "text, */*";
            req.UserAgent = "FenvolixApplication";
            // Milliseconds, so one hour.
            req.Timeout = 3600000;

            System.Net.WebResponse res = null;
            Stream res_stream = null;
            try
            {
                res = req.GetResponse();
                res_stream = res.GetResponseStream();
            }
            catch (Exception ex)
            {
                // Connection errors, timeouts and HTTP error statuses all arrive as exceptions
                // from GetResponse and become a null result.
                error_str = ex.ToString();
                return null;
            }

            //파일 수신
            int buf_size = 4096;
            int this_read = 0;
            int total_read = 0;

            List<byte[]> list_buf = new List<byte[]>();
            List<int> list_size = new List<int>();

            byte[] buf = new byte[buf_size];
            int recv_space = buf_size;

            // The length is unknown in advance, so data is read into 4096-byte chunks, each stored
            // with the count of bytes it holds.
            while (true)
            {
                int read_len = res_stream.Read(buf, this_read, recv_space);
                this_read += read_len;
                recv_space -= read_len;
                total_read += read_len;

                // A chunk is stored when full or when a read returns 0. Example: 5000 bytes give a
                // full first chunk, then 904 bytes; the next read returns 0, and since 904 < 3192
                // that chunk is stored and the loop ends.
                if (read_len == 0 || recv_space == 0)
                {
                    list_buf.Add(buf);
                    list_size.Add(this_read);

                    // Stopping needs the chunk under half full; after a 0 read on a fuller chunk,
                    // a new empty chunk is started, the next 0 read stores it with size 0, and the
                    // loop ends.
                    if (this_read < recv_space) break;

                    //공간 초기화
                    buf = new byte[buf_size];

                    //현재 위치 초기화
                    this_read = 0;

                    //공간 크기 초기화
                    recv_space = buf_size;

                    continue;
                }
            }
            res.Close();


            //수신된 버퍼 리졸브 구성
            byte[] recv_data = new byte[total_read];

            // Joins the chunks into one array of total_read bytes, copying only the filled part of
            // each.
            int c = 0;
            for (int i = 0; i < list_buf.Count; i++)
            {
                buf = list_buf[i];
                this_read = list_size[i];

                Array.Copy(buf, 0, recv_data, c, this_read);
                c += this_read;
            }
            list_buf.Clear();
            list_size.Clear();


            //@@ 에러 발생
            if (recv_data.Length > 1)
            {
                // A body starting with "@@" is an error report from the server; its whole text
                // becomes error_str.
                if (recv_data[0] == '@' && recv_data[1] == '@')
                {
                    error_str = Encoding.ASCII.GetString(recv_data);
                    return null;
                }
            }

            
            
            //데이터 복구
            Byte[] real_data = null;
            try
            {
                String delimiter_tag = "fenvolix_delemeter_protocol_delemeter";
                int delimiter_tag_len = delimiter_tag.Length;

                // The payload lies between the first and last occurrence of the tag. Example: the
                // 37-byte tag at 0 and again at 137 gives 137 − (0 + 37) = 100 payload bytes.
                int start_pos = this.Decode_FindPos(ref recv_data, 0, delimiter_tag, true);
                int end_pos = this.Decode_FindPos(ref recv_data, recv_data.Length - 1, delimiter_tag, false);

                
                // With only one occurrence start and end are equal, so the data is rejected.
                if (start_pos >= 0 && end_pos > 0 && end_pos > start_pos)
                {
                    int real_data_len = end_pos - ( start_pos + delimiter_tag_len ) ;

                    real_data = new byte[real_data_len];
                    Buffer.BlockCopy(recv_data, start_pos + delimiter_tag_len, real_data, 0, real_data_len);
                }
                else
                {
                    error_str = "Receive data error.";
                    return null;
                }


            }
            catch (Exception ex)
            {
                error_str = ex.ToString();
                return null;
            }

            return real_data;
        }


        /// <summary>
        /// Returns the index of the match's first byte, or -1. Forward mode scans up from start and
        /// returns the first match; backward mode scans down from start, anchors on the tag's last
        /// byte and compares the earlier ones, returning the last match. The tag bytes come from
        /// Encoding.Default.
        /// </summary>
        public int Decode_FindPos(ref byte[] recv_data, int start, String str_checker, bool is_asc)
        {
            byte[] chk_char = System.Text.Encoding.Default.GetBytes(str_checker);
            int len = recv_data.Length;


            if (is_asc)
            {
                for (int i = start; i < len; i++)
                {
                    if (recv_data[i] == chk_char[0])
                    {
                        int res = i;
                        for (int j = 1; j < chk_char.Length; j++)
                        {
                            if (recv_data[i + j] != chk_char[j])
                            {
                                res = -1;
                                break;
                            }
                        }
                        if (res != -1) return res;
                    }
                }
            }
            else
            {
                for (int i = start; i >= 0; i--)
                {
                    if (recv_data[i] == chk_char[chk_char.Length - 1])
                    {

                        int res = i;
                        // j walks backward through the buffer while k walks backward through the
                        // tag, comparing recv_data[i−1] with the tag's second-to-last byte, and so
                        // on.
                        for (int j = 1, k = 0; k < chk_char.Length - 1; j++, k++)
                        {
                            if (recv_data[i - j] != chk_char[chk_char.Length - 2 - k])
                            {
                                res = -1;
                                break;
                            }
                        }

                        // i points at the tag's last byte, so subtracting its length minus one
                        // gives the first byte, the same convention as the forward scan.
                        if (res != -1) return res - (chk_char.Length - 1);
                    }
                }

            }
            return -1;

        }


    }
}
