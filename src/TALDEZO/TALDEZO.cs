/*
 * Talks to a remote server over one TCP socket with a text request/reply protocol. Connect or
 * Connect2 creates ClientSocket, which every later call shares, so request methods used before a
 * successful connect throw. Each request method passes a code string and its ordered parameters to
 * Commond.BuildCmd, sends the result through SendSocketMessage and reads the reply. Boolean
 * results depend only on whether the reply contains the case-sensitive substring "OK", and string
 * results pick one ';'-separated field. Exceptions inside requests reach callers as a plain
 * Exception carrying only the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SelvoTo
{
    public class  TALDEZO
    {
        /// <summary>
        /// Binds the socket to the given local address and port before a blocking connect, so the
        /// server sees a fixed source endpoint; LocalPort 0 lets the OS choose. Any failure, such
        /// as an unparsable IP string, a local port already in use or a refused connection, returns
        /// false instead of throwing. OnConnect fires only after the connect succeeds.
        /// </summary>
        public bool Connect(string IP, int Port,string LocalIP ,int LocalPort)
        {
            try
            {
                ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ip = IPAddress.Parse(IP);
                IPEndPoint localIP = new IPEndPoint(IPAddress.Parse(LocalIP), LocalPort);
                IPEndPoint PointIP = new IPEndPoint(ip, Port);
                ClientSocket.Bind(localIP);
                ClientSocket.Connect(PointIP);
                // SocketAsyncEventArgs only carries the target endpoint to subscribers here; no
                // asynchronous operation uses it.
                if (OnConnect != null) OnConnect(this, new SocketAsyncEventArgs() { RemoteEndPoint = PointIP });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Raised synchronously on the connecting thread by Connect and Connect2, so a slow handler
        /// delays their return.
        /// </summary>
        public event EventHandler<SocketAsyncEventArgs> OnConnect = null;

        public String getLocalIP()
        {
            string ipStr = null;

            //获取本机名称
            String Name = Dns.GetHostName();
            //得到本机的IP地址结构
            IPHostEntry ipEntry = Dns.GetHostByName(Name);

            foreach (IPAddress curAdd in ipEntry.AddressList)
            {
                // IPv6 entries are skipped so that only dotted IPv4 text reaches the prefix check.
                if (curAdd.AddressFamily != AddressFamily.InterNetwork) continue;
                ipStr = Convert.ToString(curAdd);
                // The match uses only the first five characters of the address text.
                if (ipStr.Substring(0, 5) == "10.10")
                {//公司的局域网必须是10.10.X.X

                    break;
                }
            }
            return ipStr;
        }

        /// <summary>
        /// Same as Connect, but the local address comes from getLocalIP. That lookup runs outside
        /// the try, so a DNS exception reaches the caller, while a null result makes
        /// IPAddress.Parse throw inside the try and the method returns false.
        /// </summary>
        public bool Connect2(string IP, int Port,int LocalPort)
        {
            string LocalIP = getLocalIP();

            try
            {
                ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ip = IPAddress.Parse(IP);
                IPEndPoint localIP = new IPEndPoint(IPAddress.Parse(LocalIP), LocalPort);
                ClientSocket.Bind(localIP);
                ClientSocket.Connect(ip,Port);
                // Reports the endpoint the connected socket actually holds, rather than one built
                // from the arguments.
                if (OnConnect != null) OnConnect(this, new SocketAsyncEventArgs() { RemoteEndPoint = ClientSocket.RemoteEndPoint });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shuts down both directions before closing, so pending sends are flushed first. A
        /// failure, including calling this before any connect while ClientSocket is still null, is
        /// rethrown with a prefixed message.
        /// </summary>
        public void DisConnect()
        {
            try
            {
                ClientSocket.Shutdown(SocketShutdown.Both);
                ClientSocket.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("断开MES服务器失败:" + ex.Message);
            }
        }

        /// <summary>
        /// Sends code "1000" with no parameters as a liveness probe. An empty reply means nothing
        /// arrived within SendSocketMessage's wait and gives false. Otherwise the result is true
        /// only if the reply contains "OK". Socket errors are not turned into false; they are
        /// rethrown with a prefixed message.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                List<string> para = new List<string>();
                string szCmd = Commond.BuildCmd("1000", para);
                string szRecMsg= SendSocketMessage(szCmd);
                if (szRecMsg == "") return false;
                else 
                {
                    if (szRecMsg.Contains("OK")) return true; else return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("检查MES服务器是否连接失败:"+ex.Message);
            }
        }

        /// <summary>
        /// Blocking request/reply exchange that every request method goes through. It sends the
        /// command as UTF-8, then polls up to 31 times (iTime 0 to 30). Each round waits up to 100
        /// ms for data, appends what arrived, stops once CRLF appears, and otherwise sleeps another
        /// 100 ms. With no reply the worst case is about 31 × 200 ms ≈ 6.2 s, and the caller then
        /// gets an empty or partial string rather than an exception.
        /// </summary>
        private string SendSocketMessage(string Cmd)
        {
            try
            {
                string Result = "";
                // Each read takes at most 1024 bytes; longer replies arrive over several rounds
                // and are concatenated.
                byte[] bArray = new byte[1024];
                byte[] buffer = Encoding.UTF8.GetBytes(Cmd);
                ClientSocket.Send(buffer);
                int iTime = 0;
                while (iTime <= 30)
                {
                    // Poll's timeout is in microseconds, so 100000 is 100 ms. When Poll reports
                    // nothing readable, iCnt is 0 and an empty string is appended. If the peer has
                    // closed, Poll reports readable and Receive returns 0, so rounds keep passing
                    // until the limit.
                    int iCnt = ClientSocket.Poll(100000, SelectMode.SelectRead) ? ClientSocket.Receive(bArray) : 0;
                    Result += Encoding.UTF8.GetString(bArray, 0, iCnt);
                    // The check runs on the accumulated text, so a CRLF split across two reads is
                    // still found. Any bytes after it that came in the same read stay in the
                    // returned string.
                    if (Result.Contains("\r\n")) break;
                    Thread.Sleep(100);
                    iTime++;
                }
                return Result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Created or replaced by each Connect or Connect2 call and used by every request; null
        /// until the first connect attempt.
        /// </summary>
        private Socket ClientSocket = null;

        /// <summary>
        /// Sends code "1001" with no parameters; the reply's content beyond "OK" is ignored.
        /// </summary>
        public bool QueryPartNo()
        {
            try
            {
                string szCode = "1001";
                List<string> szParas = new List<string>();
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Sends code "1009" with the part number and returns the second ';' field of the reply.
        /// For a reply such as "X;SN123;\r\n", Split gives ["X", "SN123", "\r\n"] and the method
        /// returns "SN123". A reply with no ';', including the empty string left after a timeout,
        /// makes index 1 throw, and that exception is rethrown.
        /// </summary>
        public string GetNewSN_http( string PartNo)
        {
            try
            {
                string szCode = "1009";
                List<string> szParas = new List<string>();
                szParas.Add(PartNo);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                string[] szRet = szRecMsg.Split(';');
                return szRet[1];
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends code "1014" with the process ID followed by the barcode. On a non-OK reply, ErrMsg
        /// is the text before the first ';'. For example, "E12;detail\r\n" gives "E12", and a reply
        /// without ';' is returned whole, CRLF included.
        /// </summary>
        public bool CheckMatrial_Loader_http(string ProcessResisionID, string barcode, out string ErrMsg)
        {
            try
            {
                string szCode = "1014";
                List<string> szParas = new List<string>();
                szParas.Add(ProcessResisionID);
                szParas.Add(barcode);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg.Split(';')[0];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2101"; the server receives station name, SN and result in that order.
        /// </summary>
        public bool BookResult_Log(string StationName, string SN, string Result)
        {
            try
            {
                string szCode = "2101";
                List<string> szParas = new List<string>();
                szParas.Add(StationName);
                szParas.Add(SN);
                szParas.Add(Result);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends code "2111" with SN followed by every cell of Data, row by row. For
        /// {{"T","25"},{"P","3"}} the parameters are SN;T;25;P;3. Any column count is accepted, and
        /// an array with zero rows sends SN alone. A null cell becomes an empty field, because
        /// BuildCmd concatenates it with ";". Values are not escaped, so a ';' inside a cell adds
        /// extra fields on the wire.
        /// </summary>
        public bool RecordCraftData(string SN, string[,] Data)
        {
            try
            {
                int i=0;
                string szCode = "2111";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                for (i = 0; i < Data.GetLength(0); i++)
                {
                    for (int j = 0; j < Data.GetLength(1); j++ )
                    {
                        szParas.Add(Data[i,j]);
                    }
                }
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Code "1020" with SN only; the failure text is the first ';' field, as in
        /// CheckMatrial_Loader_http.
        /// </summary>
        public bool CheckDUTState(string SN, out string ErrMsg)
        {
            try
            {
                string szCode = "1020";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) 
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg.Split(';')[0];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "1021"; SN is sent before the station name.
        /// </summary>
        public bool CheckDUTState_http(string SN,string StationName, out string ErrMsg)
        {
            try
            {
                string szCode = "1021";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(StationName);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg.Split(';')[0];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same parameters and reply handling as CheckDUTState_http, but with code "1022".
        /// </summary>
        public bool CheckDUTStateWithoutMaterial_http(string SN,string StationName, out string ErrMsg)
        {
            try
            {
                string szCode = "1022";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(StationName);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg.Split(';')[0];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2100" with SN then result.
        /// </summary>
        public bool BookDUTResult(string SN,string Result)
        {
            try
            {
                string szCode = "2100";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(Result);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "1010"; the parameter order SN, part number, model is the order on the wire.
        /// </summary>
        public bool BookDUTSerialNumber2Order(string SN, string Part_No, string Model)
        {
            try
            {
                string szCode = "1010";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(Part_No);
                szParas.Add(Model);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "1012" with four parameters in argument order: SN, part number, process ID, model.
        /// </summary>
        public bool BookPartNo( string SN, string Part_No, string  ProcessionID, string Model)
        {
            try
            {
                string szCode = "1012";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(Part_No);
                szParas.Add(ProcessionID);
                szParas.Add(Model);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /*--------------------例外处理----------------*/

        public string GetNewSN(string Model, string PalletID)
        {
            // Unlike GetNewSN_http, this returns the first ';' field. Split always yields at least
            // one element, so an empty or ';'-free reply is returned as-is instead of throwing.
            try
            {
                string szCode = "1031";
                List<string> szParas = new List<string>();
                szParas.Add(Model);
                szParas.Add(PalletID);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                string[] szRet = szRecMsg.Split(';');
                return szRet[0];
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "1060" with SN then model.
        /// </summary>
        public bool BookDUTSerialNumber(string SN, string Model)
        {
            try
            {
                string szCode = "1060";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(Model);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "1030" with no parameters; like GetNewSN_http it takes the second field, so a reply
        /// without ';' throws.
        /// </summary>
        public string GetNewSerialNumber()
        {
            try
            {
                string szCode = "1030";
                List<string> szParas = new List<string>();
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                string[] szRet = szRecMsg.Split(';');
                return szRet[1];
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2115". Unlike RecordCraftData, only columns 0 and 1 of each row are sent.
        /// {{"A","1","x"}} sends SN;A;1 and drops "x", and an array with fewer than two columns
        /// throws an index exception.
        /// </summary>
        public bool RecordProcessData(string SN, string[,] Data)
        {
            try
            {
                int i = 0;
                string szCode = "2115";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                for (i=0;i<Data.GetLength(0);i++)
                {
                    szParas.Add(Data[i,0]);
                    szParas.Add(Data[i,1]);
                }
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /*--------------------物料追溯----------------*/
        public bool MaterialCheck(string SN, string MaterialSN, out string ErrMsg)
        {
            // Code "2160". On failure ErrMsg holds the whole raw reply, CRLF included, not just
            // its first field.
            try
            {
                string szCode = "2160";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(MaterialSN);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg;
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Uses the same code "1030" as GetNewSerialNumber but sends SN and material SN, and
        /// returns the first ';' field instead of the second.
        /// </summary>
        public string GetCustSN(string SN,string MaterialSN)
        {
            try
            {
                string szCode = "1030";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(MaterialSN);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                string[] szRet = szRecMsg.Split(';');
                return szRet[0];
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2161" with SN, material part number and material SN; failure text is the first ';'
        /// field.
        /// </summary>
        public bool CheckBookMaterial(string SN, string MaterialPN, string MaterialSN, out string ErrMsg)
        {
            try
            {
                string szCode = "2161";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(MaterialPN);
                szParas.Add(MaterialSN);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg.Split(';')[0];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2162", same parameter layout as CheckBookMaterial.
        /// </summary>
        public bool CheckBookMaterialWithState(string SN, string MaterialPN, string MaterialSN, out string ErrMsg)
        {
            try
            {
                string szCode = "2162";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(MaterialPN);
                szParas.Add(MaterialSN);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg.Split(';')[0];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends code "2162", the same code as CheckBookMaterialWithState, with material name and
        /// barcode in the second and third positions. On failure ErrMsg is the whole raw reply.
        /// </summary>
        public bool CheckPreAssemblyResult(string SN, string MaterialName, string barcode, out string ErrMsg)
        {
            try
            {
                string szCode = "2162";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(MaterialName);
                szParas.Add(barcode);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else
                {
                    ErrMsg = szRecMsg;
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2163" with SN then barcode; failure text is the first ';' field.
        /// </summary>
        public bool CheckMatrial_http(string SN, string barcode, out string ErrMsg)
        {
            try
            {
                string szCode = "2163";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(barcode);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK"))
                {
                    ErrMsg = "";
                    return true;
                }
                else 
                {
                    ErrMsg =szRecMsg.Split(';')[0];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2164"; the three parameters are sent in argument order.
        /// </summary>
        public bool BookMaterial(string SN, string MaterialPN, string MaterialSN)
        {
            try
            {
                string szCode = "2164";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(MaterialPN);
                szParas.Add(MaterialSN);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Code "2165"; the parameter layout matches BookMaterial.
        /// </summary>
        public bool UnBookMaterial(string SN, string MaterialPN, string MaterialSN)
        {
            try
            {
                string szCode = "2165";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(MaterialPN);
                szParas.Add(MaterialSN);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /*--------------------工站状态报告----------------*/
        public bool MachineState(string StateCode)
        {
            // Code "3010" with the state code as the only parameter.
            try
            {
                string szCode = "3010";
                List<string> szParas = new List<string>();
                szParas.Add(StateCode);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public bool AlarmCode(string AlarmCode)
        {
            // Code "3020" with the alarm code as the only parameter.
            try
            {
                string szCode = "3020";
                List<string> szParas = new List<string>();
                szParas.Add(AlarmCode);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Code "2140" with the duration first and the downtime code second.
        /// </summary>
        public bool DownTime(double DownTime, string DownTimeCode)
        {
            try
            {
                string szCode = "2140";
                List<string> szParas = new List<string>();
                // double.ToString() follows the current culture, so 1.5 may be sent as "1,5" on a
                // machine whose decimal separator is a comma.
                szParas.Add(DownTime.ToString());
                szParas.Add(DownTimeCode);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Code "2150". SN goes on the wire first and the cycle time second, the reverse of the
        /// argument order.
        /// </summary>
        public bool CTTime(double CTTime,string SN)
        {
            try
            {
                string szCode = "2150";
                List<string> szParas = new List<string>();
                szParas.Add(SN);
                szParas.Add(CTTime.ToString());
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                if (szRecMsg.Contains("OK")) return true; else return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /*-----------------产线产品型号变换---------*/
        public void GetProductModel(string LineName,out string[] Products)
        {
            // Code "4000" with the line name. The first ';' field is split on ':' and its first
            // element is dropped. A reply "LIST:A:B;\r\n" yields Products = ["A", "B"], and an
            // empty reply yields an empty array.
            try
            {
                string szCode = "4000";
                List<string> szParas = new List<string>();
                szParas.Add(LineName);
                string szCmd = Commond.BuildCmd(szCode, szParas);
                string szRecMsg = SendSocketMessage(szCmd);
                string[] szArray = szRecMsg.Split(';');
                string[] szProducts = szArray[0].Split(':');
                List<string> strProducts = szProducts.ToList<string>();
                strProducts.RemoveAt(0);
                Products = strProducts.ToArray<string>();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
