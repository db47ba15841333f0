/*
 * Checks the Rom object on plain 1 MiB images. The tests cover byte and 32-bit access across save
 * and reopen, SaveAs writing exactly the image's size over a longer file, and Save with no file
 * open. They also cover colour and pointer conversion, 2-bit tile decoding and filling palette
 * rows.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace ZeldaEditCSharp.Tests
{
    public class RomTests
    {
        [Fact]
        public void OpenChangeSaveAndReopen()
        {
            byte[] rom = new byte[0x100000];
            rom[0x100] = 0x12;
            string path = TestRom.Open(rom);
            Assert.Equal(0x12, Program.myROM.GetByte(0x100));
            Program.myROM.SetByte(0x100, 0x34);
            Program.myROM.SetUInt32(0x200, 0x12345678);
            Program.myROM.Save();
            // Reopening reads the saved file, so these asserts show that Save wrote both changes.
            Program.myROM.Open(path);
            Assert.Equal(0x34, Program.myROM.GetByte(0x100));
            Assert.Equal(0x12345678u, Program.myROM.GetUInt32(0x200));
        }

        [Fact]
        public void SaveAsOverLongerFileGivesExactlyTheRom()
        {
            byte[] rom = new byte[0x100000];
            rom[0xFFFFF] = 0x56;
            TestRom.Open(rom);
            string other = Path.GetTempFileName();
            File.WriteAllBytes(other, new byte[0x200000]);
            Program.myROM.SaveAs(other);
            // The 2 MiB file ends up exactly 1 MiB, so SaveAs truncates what was there before.
            Assert.Equal(rom, File.ReadAllBytes(other));
        }

        [Fact]
        public void SaveWithNothingOpenWritesNothing()
        {
            Rom rom = new Rom();
            Assert.False(rom.hasOpenFile());
            // Save on a Rom with no open file returns without throwing.
            rom.Save();
        }

        [Fact]
        public void ColorsAndPointers()
        {
            byte[] rom = new byte[0x100000];
            // Red 1, green 2, blue 3 in the low, middle and high five bits.
            TestRom.Word(rom, 0x10, 1 | 2 << 5 | 3 << 10);
            TestRom.Word(rom, 0x20, 0x4496);
            TestRom.Word(rom, 0x58000, 0x4100);
            TestRom.Open(rom);
            // Each 5-bit channel is multiplied by 8, so 1, 2 and 3 become 8, 16 and 24.
            Assert.Equal(Color.FromArgb(8, 16, 24), Program.myROM.GetColor(0x10));
            // With bank 9 the pointer 0x4496 gives 9*0x4000 + (0x4496 - 0x4000) = 0x24496.
            Assert.Equal(0x24496, Program.myROM.GetOffset2b(0x20, 9));
            // With no bank given, the pointer's own bank is used: the word at 0x58000 gives
            // 0x58000 + 0x100.
            Assert.Equal(0x58100, Program.myROM.GetOffset2b(0x58000));
        }

        [Fact]
        public void TilesReadBitPlanesAndWrapRows()
        {
            byte[] rom = new byte[0x100000];
            // Tile 0, row 0: low plane sets the leftmost pixel, high plane the rightmost.
            TestRom.Put(rom, 0x1000, 0x80, 0x01);
            // 0x1010 is 16 bytes on, the start of the next 8x8 tile at two bytes a pixel row.
            TestRom.Put(rom, 0x1010, 0xFF, 0xFF);
            TestRom.Open(rom);
            byte[,,] tiles = new byte[16, 8, 8];
            Program.myROM.ReadTiles(1, 2, 0xF, 0x1000, ref tiles);
            // The first row lands on row 0xF, the second wraps to row 0.
            Assert.Equal(1, tiles[15, 0, 0]);
            // The index order is tile, x, y: bit 7 is the leftmost pixel, and the high plane adds
            // 2.
            Assert.Equal(2, tiles[15, 7, 0]);
            Assert.Equal(0, tiles[15, 3, 0]);
            // Both planes set give colour 3 on every pixel of the second tile.
            Assert.Equal(3, tiles[0, 4, 0]);
        }

        [Fact]
        public void PalettesFillTheirRows()
        {
            byte[] rom = new byte[0x100000];
            TestRom.Word(rom, 0x100 + 8 + 2, 0x7FFF);
            TestRom.Open(rom);
            Color[,] pal = new Color[16, 4];
            // Rows 2 and 3 are filled at 8 bytes each from 0x100, so row 3's colour 1 is the word
            // at 0x100 + 8 + 2, and row 4 stays empty.
            Program.myROM.ReadPal(0x100, ref pal, 2, 2);
            Assert.Equal(Color.FromArgb(248, 248, 248), pal[3, 1]);
            Assert.True(pal[4, 1].IsEmpty);
        }
    }
}
