/*
 * Tests TALDEZO end to end against one MesServer running in this process on a port the system
 * picks. The tests check returned values and, where useful, read the server's Units and DownTimes
 * directly. Each test gets its own connected client, but all tests share the server's state, so
 * most work on serial numbers the server has just issued. Some tests open their own listeners to
 * provoke refused, occupied or silent connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SelvoTo.Stubs;
using Xunit;

namespace SelvoTo.Tests
{
    public class TALDEZOTests : IDisposable
    {
        // 所有测试共用一个进程内的 MES 替身, 只通过 TALDEZO 访问
        private static readonly MesServer Server = StartServer();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own client and
        /// connection while Server stays shared.
        /// </summary>
        private readonly TALDEZO mes = new TALDEZO();

        /// <summary>
        /// LINE1 and its two models are what GetProductModel_GivesTheLinesModels expects. Port 0
        /// lets the system choose a free port, which Start reads back into Server.Port.
        /// </summary>
        private static MesServer StartServer()
        {
            MesServer server = new MesServer(new Dictionary<string, string[]> { { "LINE1", new[] { "A100", "A200" } } });
            server.Start(0);
            return server;
        }

        public TALDEZOTests()
        {
            Assert.True(mes.Connect("127.0.0.1", Server.Port, "127.0.0.1", 0));
        }

        public void Dispose()
        {
            // Exceptions from DisConnect are swallowed because Connect_IsConnected_DisConnect has
            // already disconnected mes before Dispose runs.
            try { mes.DisConnect(); } catch (Exception) { }
        }

        [Fact]
        public void Connect_IsConnected_DisConnect()
        {
            Assert.True(mes.IsConnected());
            mes.DisConnect();
            // After DisConnect, IsConnected is expected to throw rather than return false.
            Exception ex = Assert.Throws<Exception>(() => mes.IsConnected());
            Assert.StartsWith("检查MES服务器是否连接失败", ex.Message);

            // Starting and stopping a listener on port 0 yields a port where nothing listens, so
            // Connect is expected to return false.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int iPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Assert.False(new TALDEZO().Connect("127.0.0.1", iPort, "127.0.0.1", 0));

            // 服务器不应答时, 试满 30 次后返回 false, 不会一直阻塞
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            // This listener accepts the connection but never writes, so Connect succeeds while
            // IsConnected gets no answer.
            silent.Start();
            TALDEZO client = new TALDEZO();
            Assert.True(client.Connect("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port, "127.0.0.1", 0));
            Socket accepted = silent.AcceptSocket();
            try
            {
                // IsConnected runs on another task, so a hang shows up as a failed 20 second wait
                // instead of blocking the test run.
                Task<bool> call = Task.Run(() => client.IsConnected());
                Assert.True(call.Wait(TimeSpan.FromSeconds(20)));
                Assert.False(call.Result);
            }
            finally
            {
                accepted.Close();
                silent.Stop();
            }
        }

        [Fact]
        public void Connect_BindsLocalAddress()
        {
            TcpListener held = new TcpListener(IPAddress.Loopback, 0);
            held.Start();
            try
            {
                // The held listener occupies a loopback port, and the test expects Connect to fail
                // when asked to use that same port as its last argument.
                Assert.False(new TALDEZO().Connect("127.0.0.1", Server.Port, "127.0.0.1", ((IPEndPoint)held.LocalEndpoint).Port));
            }
            finally
            {
                held.Stop();
            }
        }

        [Fact]
        public void Connect_RaisesOnConnect()
        {
            TALDEZO client = new TALDEZO();
            List<EndPoint> calls = new List<EndPoint>();
            // The handler checks the sender and records each endpoint. Assert.Single then requires
            // exactly one raise, with the loopback address and the server's port.
            client.OnConnect += (sender, e) => { Assert.Same(client, sender); calls.Add(e.RemoteEndPoint); };
            Assert.True(client.Connect("127.0.0.1", Server.Port, "127.0.0.1", 0));
            client.DisConnect();
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, Server.Port), Assert.Single(calls));
        }

        [Fact]
        public void Connect2_BindsLocalIPv4Address()
        {
            TALDEZO client = new TALDEZO();
            Assert.True(client.Connect2("127.0.0.1", Server.Port, 0));
            Assert.True(client.IsConnected());
            client.DisConnect();
        }

        [Fact]
        public void SerialNumbers_AreNewAndRegistered()
        {
            // The three serial numbers must be distinct, and CheckDUTState passing for each shows
            // that the server has registered it.
            string[] szSNs = { mes.GetNewSerialNumber(), mes.GetNewSN_http("PN1"), mes.GetNewSN("A100", "P1") };
            Assert.Equal(3, szSNs.Distinct().Count());
            foreach (string SN in szSNs)
            {
                Assert.True(mes.CheckDUTState(SN, out string ErrMsg), SN + ErrMsg);
            }
        }

        [Fact]
        public void Booking_RegistersUnits()
        {
            // These fixed order numbers stay in the shared server after the test. ProcessID is
            // checked on Server.Units because the booking only returns OK.
            Assert.True(mes.BookDUTSerialNumber2Order("ORD-1", "PN1", "A100"));
            Assert.True(mes.BookPartNo("ORD-2", "PN2", "P10", "A100"));
            Assert.True(mes.BookDUTSerialNumber("ORD-3", "A200"));
            Assert.True(mes.QueryPartNo());
            Assert.Equal("P10", Server.Units["ORD-2"].ProcessID);
            foreach (string SN in new[] { "ORD-1", "ORD-2", "ORD-3" })
            {
                Assert.True(mes.CheckDUTState(SN, out string ErrMsg), SN + ErrMsg);
            }
            Assert.False(mes.BookDUTSerialNumber("", "A100"));
        }

        [Fact]
        public void UnitState_GoodUnknownAndFailed()
        {
            string ErrMsg;
            string SN = mes.GetNewSerialNumber();
            Assert.True(mes.BookMaterial(SN, "PCB", SN + "-M"));
            Assert.True(mes.CheckDUTState(SN, out ErrMsg));
            Assert.True(mes.CheckDUTState_http(SN, "ST1", out ErrMsg));
            Assert.True(mes.CheckDUTStateWithoutMaterial_http(SN, "ST1", out ErrMsg));

            Assert.False(mes.CheckDUTState("NOSUCH", out ErrMsg));
            Assert.Equal("SN未登记", ErrMsg);
            Assert.False(mes.CheckDUTState_http("NOSUCH", "ST1", out ErrMsg));
            Assert.Equal("SN未登记", ErrMsg);
            Assert.False(mes.CheckDUTStateWithoutMaterial_http("NOSUCH", "ST1", out ErrMsg));
            Assert.Equal("SN未登记", ErrMsg);

            string Bare = mes.GetNewSerialNumber();
            Assert.False(mes.CheckDUTState_http(Bare, "ST1", out ErrMsg));
            Assert.Equal("未绑定物料", ErrMsg);
            Assert.True(mes.CheckDUTStateWithoutMaterial_http(Bare, "ST1", out ErrMsg));

            Assert.True(mes.BookDUTResult(SN, "FAIL"));
            Assert.False(mes.CheckDUTState(SN, out ErrMsg));
            Assert.Equal("SN已判定不良", ErrMsg);
            // The lowercase "ng" still counts as failed because the server's Failed upper-cases
            // the last result before comparing it.
            Assert.True(mes.BookResult_Log("ST1", SN, "ng"));
            Assert.False(mes.CheckDUTStateWithoutMaterial_http(SN, "ST1", out ErrMsg));
            Assert.Equal("SN已判定不良", ErrMsg);
            Assert.False(mes.BookDUTResult("NOSUCH", "PASS"));
        }

        [Fact]
        public void RecordCraftData_SendsEveryValue()
        {
            string SN = mes.GetNewSerialNumber();
            // The 3x2 array is expected to arrive flattened row by row, as the six-value sequence
            // shows.
            Assert.True(mes.RecordCraftData(SN, new string[,] { { "1.1", "1.2" }, { "2.1", "2.2" }, { "3.1", "3.2" } }));
            Assert.Equal(new[] { "1.1", "1.2", "2.1", "2.2", "3.1", "3.2" }, Server.Units[SN].CraftData);
            Assert.False(mes.RecordCraftData("NOSUCH", new string[,] { { "1" } }));
        }

        [Fact]
        public void RecordProcessData_SendsEveryRow()
        {
            string SN = mes.GetNewSerialNumber();
            Assert.True(mes.RecordProcessData(SN, new string[,] { { "Torque", "1.5" }, { "Angle", "90" } }));
            Assert.Equal(new[] { "Torque=1.5", "Angle=90" }, Server.Units[SN].ProcessData.Select(kv => kv.Key + "=" + kv.Value));
        }

        [Fact]
        public void GetCustSN_AsksForTheUnitsMaterial()
        {
            string SN = mes.GetNewSerialNumber();
            Assert.True(mes.BookMaterial(SN, "PCB", SN + "-M"));
            // The first call creates a customer SN starting with C. The second call returns the
            // same SN because the server keeps CustSN once it is set. A material not bound to the
            // unit returns the refusal reason itself.
            string CustSN = mes.GetCustSN(SN, SN + "-M");
            Assert.StartsWith("C", CustSN);
            Assert.Equal(CustSN, mes.GetCustSN(SN, SN + "-M"));
            Assert.Equal("物料未绑定", mes.GetCustSN(SN, "OTHER"));
        }

        [Fact]
        public void Materials_BookedOnOneUnitAreRefusedForAnother()
        {
            string ErrMsg;
            // MSN is derived from SN1, which was just issued, so no earlier test can have bound
            // it.
            string SN1 = mes.GetNewSerialNumber(), SN2 = mes.GetNewSerialNumber(), MSN = SN1 + "-M";
            Assert.True(mes.CheckMatrial_Loader_http("R1", MSN, out ErrMsg));
            Assert.True(mes.MaterialCheck(SN1, MSN, out ErrMsg));
            Assert.True(mes.CheckMatrial_http(SN1, MSN, out ErrMsg));
            Assert.True(mes.CheckBookMaterial(SN1, "PCB", MSN, out ErrMsg));
            Assert.Equal("PCB", Server.Units[SN1].Materials[MSN]);

            // Once MSN is bound to SN1, every check from SN2 and the loader check are refused.
            // MaterialCheck's message is checked only by its prefix.
            Assert.False(mes.CheckMatrial_Loader_http("R1", MSN, out ErrMsg));
            Assert.Equal("物料已绑定其他SN", ErrMsg);
            Assert.False(mes.MaterialCheck(SN2, MSN, out ErrMsg));
            Assert.StartsWith("物料已绑定其他SN", ErrMsg);
            Assert.False(mes.CheckMatrial_http(SN2, MSN, out ErrMsg));
            Assert.Equal("物料已绑定其他SN", ErrMsg);
            Assert.False(mes.CheckBookMaterial(SN2, "PCB", MSN, out ErrMsg));
            Assert.Equal("物料已绑定其他SN", ErrMsg);
            Assert.False(mes.CheckBookMaterialWithState(SN2, "PCB", MSN, out ErrMsg));
            Assert.Equal("物料已绑定其他SN", ErrMsg);
            Assert.False(mes.BookMaterial(SN2, "PCB", MSN));
            Assert.False(mes.CheckMatrial_http(SN2, "", out ErrMsg));
            Assert.Equal("参数错误", ErrMsg);

            // Unbinding succeeds once. The second attempt fails because nothing is bound, and
            // after that SN2 may bind the freed material.
            Assert.True(mes.UnBookMaterial(SN1, "PCB", MSN));
            Assert.False(mes.UnBookMaterial(SN1, "PCB", MSN));
            Assert.True(mes.BookMaterial(SN2, "PCB", MSN));
        }

        [Fact]
        public void PreAssembly_FailedUnitIsRefusedAsMaterial()
        {
            string ErrMsg;
            // Good and Bad serve as material serial numbers. The server looks them up as units and
            // refuses one whose last result failed.
            string SN = mes.GetNewSerialNumber(), Good = mes.GetNewSerialNumber(), Bad = mes.GetNewSerialNumber();
            Assert.True(mes.BookDUTResult(Good, "PASS"));
            Assert.True(mes.BookDUTResult(Bad, "FAIL"));
            Assert.False(mes.CheckPreAssemblyResult(SN, "Housing", Bad, out ErrMsg));
            Assert.StartsWith("物料状态不良", ErrMsg);
            Assert.False(mes.CheckBookMaterialWithState(SN, "Housing", Bad, out ErrMsg));
            Assert.Equal("物料状态不良", ErrMsg);
            Assert.True(mes.CheckPreAssemblyResult(SN, "Housing", Good, out ErrMsg));
            Assert.True(Server.Units[SN].Materials.ContainsKey(Good));
        }

        [Fact]
        public void StationReports()
        {
            string SN = mes.GetNewSerialNumber();
            Assert.True(mes.MachineState("RUN"));
            Assert.True(mes.AlarmCode("E01"));
            // The server adds downtimes per key. DT-TEST is used only here, so the total equals
            // this single report.
            Assert.True(mes.DownTime(1.5, "DT-TEST"));
            Assert.Equal(1.5, Server.DownTimes["DT-TEST"]);
            Assert.True(mes.CTTime(12.5, SN));
            Assert.Equal(12.5, Server.Units[SN].CT);

            Assert.False(mes.MachineState(""));
            Assert.False(mes.AlarmCode(""));
            Assert.False(mes.DownTime(1, ""));
            Assert.False(mes.CTTime(1, "NOSUCH"));
        }

        [Fact]
        public void GetProductModel_GivesTheLinesModels()
        {
            // LINE1 is the line configured in StartServer. An unknown line is expected to give an
            // empty array, not null.
            mes.GetProductModel("LINE1", out string[] Products);
            Assert.Equal(new[] { "A100", "A200" }, Products);
            mes.GetProductModel("NOLINE", out Products);
            Assert.Empty(Products);
        }
    }
}
