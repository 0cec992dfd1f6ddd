// 工站程序示例: dotnet run --project examples/Station -- <mes-ip> <mes-port> <line> <material-barcode>
using System;
using SelvoTo;

// Drives one unit through a station's MES calls in order: connect with Connect2, read the line's
// product models, take a new serial number, book it under the first model, check and bind the
// scanned material, check the unit's state, record two process values, book PASS and disconnect,
// printing each result.
string ErrMsg;
TALDEZO mes = new TALDEZO();
Console.WriteLine("Connect2: " + mes.Connect2(args[0], int.Parse(args[1]), 0));
Console.WriteLine("IsConnected: " + mes.IsConnected());
mes.GetProductModel(args[2], out string[] Products);
Console.WriteLine("GetProductModel: " + string.Join(",", Products));
string SN = mes.GetNewSerialNumber();
Console.WriteLine("GetNewSerialNumber: " + SN);
Console.WriteLine("BookDUTSerialNumber: " + mes.BookDUTSerialNumber(SN, Products[0]));
Console.WriteLine("CheckBookMaterial: " + mes.CheckBookMaterial(SN, "MATERIAL", args[3], out ErrMsg) + " " + ErrMsg);
Console.WriteLine("CheckDUTState: " + mes.CheckDUTState(SN, out ErrMsg) + " " + ErrMsg);
Console.WriteLine("RecordProcessData: " + mes.RecordProcessData(SN, new string[,] { { "Torque", "1.5" }, { "Angle", "90" } }));
Console.WriteLine("BookDUTResult: " + mes.BookDUTResult(SN, "PASS"));
mes.DisConnect();
