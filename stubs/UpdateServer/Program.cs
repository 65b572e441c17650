// 업데이트 서버(drasavia.aspx 페이지)의 대역 : 제작사의 서버를 구할 수 없어 ThreadOdsUpdate.CallServer 가 읽는 형식대로 답하는 작은 서버.
// 사용법 : UpdateServer.exe <port> <deploy root>
// GET /drasavia.aspx?deploy_type=T&file_name=F 에 <deploy root>/T/F 의 바이트를 구분 태그로 감싸서 보낸다. 없는 파일은 @@ 로 답한다.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UpdateServer
{
    static class Program
    {
        static void Main(String[] args)
        {
            String root = args[1];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("UpdateServer 127.0.0.1:{0} {1}", args[0], Path.GetFullPath(root));

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    String deploy_type = ctx.Request.QueryString["deploy_type"] ?? "";
                    String file_name = ctx.Request.QueryString["file_name"] ?? "";
                    String file_path = Path.Combine(root, deploy_type, file_name);

                    Byte[] answer;
                    if (File.Exists(file_path))
                    {
                        Byte[] tag = Encoding.ASCII.GetBytes("fenvolix_delemeter_protocol_delemeter");
                        Byte[] data = File.ReadAllBytes(file_path);

                        MemoryStream ms = new MemoryStream();
                        ms.Write(tag, 0, tag.Length);
                        ms.Write(data, 0, data.Length);
                        ms.Write(tag, 0, tag.Length);
                        answer = ms.ToArray();
                    }
                    else
                    {
                        answer = Encoding.ASCII.GetBytes("@@ file not found: " + deploy_type + "/" + file_name);
                    }

                    Console.WriteLine("GET {0}/{1} {2}", deploy_type, file_name, answer.Length);
                    ctx.Response.ContentLength64 = answer.Length;
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
