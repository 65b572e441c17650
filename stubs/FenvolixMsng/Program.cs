// FenvolixMsng.exe 의 대역 : MainFrame 이 업데이트 후 실행하는 메신저 프로그램 대신, 받은 인자를 한 줄로 출력만 한다.
using System;

namespace FenvolixMsng
{
    static class Program
    {
        static void Main(String[] args)
        {
            Console.WriteLine(String.Join(" ", args));
        }
    }
}
