// Example server host: does the messenger server's part for the CyteNia plug-in and no more. It runs from the
// server root (the folder that holds DataBase/ and SelnoRexWeb/), prints each OnSendData the plug-in raises,
// and stops the service on Enter or when its standard input ends.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using PriteTix;

class ServerHost
{
    static void Main()
    {
        SelnoRex_Server_Inteface plugin = new CyteNia.CyteNia();
        plugin.OnSendData += delegate(object sender, CysabexSendDataEventArgs e)
        {
            object[] data = (object[])new BinaryFormatter().Deserialize(new MemoryStream(e.SendBytes));
            Console.WriteLine(e.SendToType + " " + string.Join(" ", data));
        };
        plugin.StartService();
        Console.WriteLine("started " + plugin._Product);
        Console.ReadLine();
        plugin.StopService();
        Console.WriteLine("stopped");
        while (Console.ReadLine() != null) { }
    }
}
