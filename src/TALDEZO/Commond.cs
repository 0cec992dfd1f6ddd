/*
 * Builds the semicolon-separated, CRLF-terminated command strings that TALDEZO sends over its
 * socket.
 */
using System.Collections.Generic;

namespace SelvoTo
{
    static class Commond
    {
        private const string Cmd_STX = "02h";
        private const string Cmd_End = "\r\n";
        /// <summary>
        /// For code "1009" and parameters ["A1"] the result is "02h;1009;A1;\r\n"; an empty list
        /// gives "02h;1009;\r\n".
        /// </summary>
        public static string BuildCmd(string Code, List<string> Parameters)
        {
            string szCmd = Cmd_STX + ";" + Code + ";";
            foreach (string szPara in Parameters)
            {
                szCmd += szPara + ";";
            }
            szCmd += Cmd_End;
            return szCmd;
        }
    }
}
