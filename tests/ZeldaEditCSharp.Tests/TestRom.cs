using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZeldaEditCSharp.Tests
{
    //Small 1 MiB ROM images with just the bytes a test needs, opened as the program opens a file.
    static class TestRom
    {
        // What every room load reads besides its own data: no template objects, empty sprite
        // lists and object codes behind zero pointers, and a bank for each room's block attributes.
        public static byte[] Rooms()
        {
            byte[] rom = new byte[0x100000];
            rom[0x4C000] = 0xC9;
            rom[0x54000] = 0xFF;
            Put(rom, 0x20000, 0x00, 0x00, 0xFE);
            Put(rom, 0x64000, 0x00, 0x00, 0xFE);
            for (int i = 0; i < 256; i++)
                rom[0x6A476 + i] = 0x23;
            return rom;
        }
        public static void Put(byte[] rom, int offset, params byte[] data)
        {
            data.CopyTo(rom, offset);
        }
        public static void Word(byte[] rom, int offset, int value)
        {
            Put(rom, offset, (byte)value, (byte)(value >> 8));
        }
        public static string Open(byte[] rom)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, rom);
            Program.myROM.Open(path);
            return path;
        }
    }
}
