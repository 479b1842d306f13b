// Stand-in for imdisk.exe, the virtual disk tool: `imdisk.exe -a ... -m M: -u 5 -f 127.0.0.1:32123` makes drive
// M: (a folder named "M:\" in the working folder) holding the file served at that address and notes unit 5 as
// that drive; `imdisk.exe -d -u 5` removes it. Other options are ignored.
using System;
using System.IO;
using System.Net.Sockets;

class ImDisk
{
    static int Main(string[] args)
    {
        string unitNote = "imdisk.unit" + Option(args, "-u");
        if (Array.IndexOf(args, "-d") >= 0)
        {
            if (!File.Exists(unitNote))
            {
                Console.Error.WriteLine("imdisk: no unit {0}", Option(args, "-u"));
                return 1;
            }
            Directory.Delete(File.ReadAllText(unitNote), true);
            File.Delete(unitNote);
            return 0;
        }

        string[] address = Option(args, "-f").Split(':');
        TcpClient client;
        try
        {
            client = new TcpClient(address[0], int.Parse(address[1]));
        }
        catch (SocketException e)
        {
            Console.Error.WriteLine("imdisk: cannot connect to {0}: {1}", Option(args, "-f"), e.Message);
            return 1;
        }

        string root = Option(args, "-m") + "\\";
        using (client)
        using (BinaryReader reader = new BinaryReader(client.GetStream()))
        {
            Directory.CreateDirectory(root);
            File.WriteAllText(unitNote, root);
            string name = reader.ReadString();
            if (name.Length > 0)
            {
                using (FileStream file = File.Create(Path.Combine(root, name)))
                {
                    reader.BaseStream.CopyTo(file);
                }
            }
        }
        return 0;
    }

    static string Option(string[] args, string option)
    {
        return args[Array.IndexOf(args, option) + 1];
    }
}
