// 工厂 MES 服务器的替身 (stand-in), 不是真的 MES: 按 TALDEZO 发送的指令计算应答, 状态只保存在内存中.
// 请求帧: 02h;<code>;<p1>;...;<pn>;\r\n   应答帧: 字段以 ; 连接, 以 ;\r\n 结束; 拒绝为 <原因>;NG;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SelvoTo.Stubs
{
    public class Unit
    {
        public string PartNo = "", Model = "", ProcessID = "", CustSN = "";
        public double CT;
        public List<string[]> Results = new List<string[]>();   // {Station, Result}
        public List<string> CraftData = new List<string>();
        public List<KeyValuePair<string, string>> ProcessData = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> Materials = new Dictionary<string, string>();   // MaterialSN -> PN
    }

    public class MesServer
    {
        public readonly Dictionary<string, Unit> Units = new Dictionary<string, Unit>();
        private readonly List<string> MachineStates = new List<string>(), Alarms = new List<string>();
        public readonly Dictionary<string, double> DownTimes = new Dictionary<string, double>();
        private readonly Dictionary<string, string[]> Lines;
        private int iCounter = 0;

        public int Port { get; private set; }

        public MesServer(Dictionary<string, string[]> Lines)
        {
            this.Lines = Lines;
        }

        public void Start(int Port)
        {
            TcpListener Listener = new TcpListener(IPAddress.Any, Port);
            Listener.Start();
            this.Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    string szFrame;
                    while ((szFrame = reader.ReadLine()) != null)
                    {
                        string[] szFields = szFrame.Split(';');
                        string szCode = szFields.Length > 1 ? szFields[1] : "";
                        string[] szParas = szFields.Skip(2).Take(szFields.Length - 3).ToArray();
                        string szReply;
                        lock (this) szReply = Handle(szCode, szParas);
                        Console.WriteLine(szCode + " [" + string.Join(",", szParas) + "] -> " + szReply);
                        byte[] buffer = Encoding.UTF8.GetBytes(szReply + "\r\n");
                        stream.Write(buffer, 0, buffer.Length);
                    }
                }
            }
            catch (IOException)
            {
                //客户端断开
            }
        }

        private static string NG(string Reason)
        {
            return Reason + ";NG;";
        }

        private string NewUnit(string Prefix, string PartNo, string Model)
        {
            string SN = Prefix + (++iCounter).ToString("D6");
            Units[SN] = new Unit { PartNo = PartNo, Model = Model };
            return SN;
        }

        private Unit Register(string SN)
        {
            return Units.TryGetValue(SN, out Unit unit) ? unit : Units[SN] = new Unit();
        }

        private static bool Failed(Unit unit)
        {
            if (unit == null || unit.Results.Count == 0) return false;
            string szResult = unit.Results.Last()[1].ToUpperInvariant();
            return szResult == "FAIL" || szResult == "NG";
        }

        private string Owner(string MaterialSN)
        {
            return Units.FirstOrDefault(kv => kv.Value.Materials.ContainsKey(MaterialSN)).Key;
        }

        private string Handle(string szCode, string[] szParas)
        {
            string P(int i) => i < szParas.Length ? szParas[i] : "";
            Unit unit = null;
            bool bKnown = szParas.Length > 0 && Units.TryGetValue(szCode == "2101" ? P(1) : P(0), out unit);
            switch (szCode)
            {
                case "1000":
                    return "OK;";
                case "1001":
                    return Units.Values.Any(u => u.PartNo != "") ? "OK;" : NG("无料号");
                case "1009":
                    if (P(0) == "") return NG("参数错误");
                    return "OK;" + NewUnit(P(0), P(0), "") + ";";
                case "1030":
                    if (szParas.Length == 0) return "OK;" + NewUnit("SN", "", "") + ";";
                    if (!bKnown) return NG("SN未登记");
                    if (!unit.Materials.ContainsKey(P(1))) return NG("物料未绑定");
                    if (unit.CustSN == "") unit.CustSN = "C" + (++iCounter).ToString("D6");
                    return unit.CustSN + ";OK;";
                case "1031":
                    if (P(0) == "") return NG("参数错误");
                    return NewUnit(P(0), "", P(0)) + ";OK;";
                case "1010":
                case "1012":
                case "1060":
                    if (P(0) == "") return NG("SN为空");
                    unit = Register(P(0));
                    if (szCode == "1060") unit.Model = P(1);
                    else
                    {
                        unit.PartNo = P(1);
                        unit.Model = szCode == "1010" ? P(2) : P(3);
                        if (szCode == "1012") unit.ProcessID = P(2);
                    }
                    return "OK;";
                case "1014":
                    if (P(1) == "") return NG("参数错误");
                    if (Owner(P(1)) != null) return NG("物料已绑定其他SN");
                    return "OK;";
                case "1020":
                case "1021":
                case "1022":
                    if (!bKnown) return NG("SN未登记");
                    if (Failed(unit)) return NG("SN已判定不良");
                    if (szCode == "1021" && unit.Materials.Count == 0) return NG("未绑定物料");
                    return "OK;";
                case "2100":
                case "2101":
                    if (!bKnown) return NG("SN未登记");
                    unit.Results.Add(szCode == "2100" ? new[] { "", P(1) } : new[] { P(0), P(2) });
                    return "OK;";
                case "2111":
                    if (!bKnown) return NG("SN未登记");
                    unit.CraftData.AddRange(szParas.Skip(1));
                    return "OK;";
                case "2115":
                    if (!bKnown) return NG("SN未登记");
                    if (szParas.Length % 2 == 0) return NG("参数错误");
                    for (int i = 1; i < szParas.Length; i += 2)
                    {
                        unit.ProcessData.Add(new KeyValuePair<string, string>(szParas[i], szParas[i + 1]));
                    }
                    return "OK;";
                case "2140":
                    if (!double.TryParse(P(0), out double dDownTime) || P(1) == "") return NG("参数错误");
                    DownTimes[P(1)] = DownTimes.GetValueOrDefault(P(1)) + dDownTime;
                    return "OK;";
                case "2150":
                    if (!bKnown) return NG("SN未登记");
                    if (!double.TryParse(P(1), out unit.CT)) return NG("参数错误");
                    return "OK;";
                case "2160":
                case "2161":
                case "2162":
                case "2163":
                case "2164":
                    string szMaterialSN = szCode == "2160" || szCode == "2163" ? P(1) : P(2);
                    if (!bKnown) return NG("SN未登记");
                    if (szMaterialSN == "" && szCode != "2164") return NG("参数错误");
                    string szOwner = Owner(szMaterialSN);
                    if (szOwner != null && szOwner != P(0)) return NG("物料已绑定其他SN");
                    if (szCode == "2162" && Failed(Units.GetValueOrDefault(szMaterialSN))) return NG("物料状态不良");
                    if (szCode != "2160" && szCode != "2163") unit.Materials[szMaterialSN] = P(1);
                    return "OK;";
                case "2165":
                    if (!bKnown || !unit.Materials.Remove(P(2))) return NG("物料未绑定");
                    return "OK;";
                case "3010":
                case "3020":
                    if (P(0) == "") return NG("参数错误");
                    (szCode == "3010" ? MachineStates : Alarms).Add(P(0));
                    return "OK;";
                case "4000":
                    if (!Lines.TryGetValue(P(0), out string[] szModels)) return NG("产线不存在");
                    return "OK:" + string.Join(":", szModels) + ";";
                default:
                    return NG("未知指令");
            }
        }
    }
}
