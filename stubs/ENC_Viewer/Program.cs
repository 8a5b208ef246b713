// Stand-in for ENC_Viewer.exe, the viewer of .enc reports, a separate program that can't be had here.
// It prints the path it is handed and that file's size; it decodes nothing.
using System;
using System.IO;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("ENC_Viewer stand-in: " + args[0] + " (" + new FileInfo(args[0]).Length + " bytes)");
    }
}
