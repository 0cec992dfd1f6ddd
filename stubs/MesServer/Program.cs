// 工厂 MES 服务器的替身 (stand-in) 的启动程序, 不是真的 MES:
// dotnet run --project stubs/MesServer -- <port> [<line>=<model>:<model>... ...]
using System;
using System.Linq;
using System.Threading;
using SelvoTo.Stubs;

MesServer server = new MesServer(args.Skip(1).Select(szArg => szArg.Split('=')).ToDictionary(szKV => szKV[0], szKV => szKV[1].Split(':')));
server.Start(int.Parse(args[0]));
Console.WriteLine("MES 替身监听端口 " + server.Port);
Thread.Sleep(Timeout.Infinite);
