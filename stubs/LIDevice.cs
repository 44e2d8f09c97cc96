// Stand-in for the LI device (hardware these machines lack): speaks the device's line protocol on
// stdin/stdout with "\r\n" line ends. Its settings live in the file named as argument (its memory),
// factory values when that file is missing.
using System;
using System.IO;
using System.Linq;

class LIDevice
{
    static void Main(string[] args)
    {
        //SIAP, SIArt, psd, nk, nw, na, nb
        int[] settings = File.Exists(args[0])
            ? File.ReadAllText(args[0]).Split(',').Select(int.Parse).ToArray()
            : new[] { 100, 2, 5, 14, 143, 106, 69 };
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line == "?")
            {
                Console.Write("Version 1.0 Stand-in\r\nDatum: 01.08.2026\r\nS:" + string.Join(",", settings) + "\r\n");
            }
            else if (line.StartsWith("W:"))
            {
                //keeps the seven values only when the eighth is their sum
                int[] values = line.Substring(2).Split(',').Select(s => int.TryParse(s, out int v) ? v : -1).ToArray();
                bool ok = values.Length == 8 && values.All(v => v >= 0) && values.Take(7).Sum() == values[7];
                if (ok)
                {
                    settings = values.Take(7).ToArray();
                    File.WriteAllText(args[0], string.Join(",", settings));
                }
                Console.Write(ok ? "OK\r\n" : "ERR\r\n");
            }
        }
    }
}
