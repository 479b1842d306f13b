// Stand-in for RarMount2.exe, which serves a RAR archive to imdisk: `RarMount2.exe /silent "<archive>"` serves
// the archive's first file, named UNPACKED plus its extension, to the one client that connects to 127.0.0.1:32123.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;

class RarMount2
{
    static int Main(string[] args)
    {
        string archivePath = args.Last();
        IArchiveEntry entry;
        try
        {
            entry = RarArchive.Open(archivePath).Entries.FirstOrDefault(e => !e.IsDirectory);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("RarMount2: cannot read {0}: {1}", archivePath, e.Message);
            return 1;
        }

        TcpListener listener = new TcpListener(IPAddress.Loopback, 32123);
        listener.Start();
        using (TcpClient client = listener.AcceptTcpClient())
        using (BinaryWriter writer = new BinaryWriter(client.GetStream()))
        {
            // An empty name tells that the archive holds no file.
            writer.Write(entry == null ? "" : "UNPACKED" + Path.GetExtension(entry.Key));
            if (entry != null)
            {
                entry.OpenEntryStream().CopyTo(writer.BaseStream);
            }
        }
        listener.Stop();
        return 0;
    }
}
