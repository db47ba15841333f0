/*
 * Checks ROM.Decompress on small object streams written into a blank 1 MiB image. The first test
 * decodes them as a grid of codes; the second decodes a room grid that takes in template objects
 * and expands a large object into blocks.
 */
using Xunit;

namespace ZeldaEditCSharp.Tests
{
    public class DecompressTests
    {
        [Fact]
        public void ObjectCodesFillSinglesRunsAndSkippedEntries()
        {
            byte[] rom = new byte[0x100000];
            TestRom.Put(rom, 0x26000, 0x00, 0x04,   // header, fill code 0x04
                0x23, 0x0A,                          // single on cell 3,2
                0x83, 0x50, 0x0B,                    // run of 3 from cell 0,5
                0xC2, 0x09, 0x0C,                    // downward run of 2 from cell 9,0
                0x66, 0xF5,                          // 2x2 from cell 6,6
                0xE0, 0x01, 0x02, 0x03, 0x04,        // skipped entry
                0x82, 0x30, 0xF5,                    // run of two 2x2 from cell 0,3
                0x71, 0x0D, 0xFE);
            TestRom.Open(rom);
            byte[,] codes = new byte[10, 8];
            // 0x26016 is the offset of the closing 0xFE, 22 bytes past the start, so Decompress
            // returns where the stream ends.
            Assert.Equal(0x26016, Program.myROM.Decompress(0x26000, ref codes, true));
            Assert.Equal(0x04, codes[0, 0]);
            Assert.Equal(0x0A, codes[3, 2]);
            // The run stops after three cells, which leaves 3,5 at the fill code 0x04.
            Assert.Equal(new byte[] { 0x0B, 0x0B, 0x0B, 0x04 }, new[] { codes[0, 5], codes[1, 5], codes[2, 5], codes[3, 5] });
            Assert.Equal(new byte[] { 0x0C, 0x0C, 0x04 }, new[] { codes[9, 0], codes[9, 1], codes[9, 2] });
            Assert.Equal(new byte[] { 0x25, 0x26, 0x27, 0x28 }, new[] { codes[6, 6], codes[7, 6], codes[6, 7], codes[7, 7] });
            // Each copy of the 2x2 group takes two cells, so the second copy starts at 2,3 and its
            // last code lands on 3,4.
            Assert.Equal(new byte[] { 0x25, 0x26, 0x25, 0x28 }, new[] { codes[0, 3], codes[1, 3], codes[2, 3], codes[3, 4] });
            Assert.Equal(0x0D, codes[1, 7]);
            // Cells that no entry touched keep the fill code.
            Assert.Equal(0x04, codes[1, 0]);
        }

        [Fact]
        public void RoomsLayTemplateObjectsAndExpandLargeObjects()
        {
            byte[] rom = new byte[0x100000];
            // Template 1: its objects at cells 0,0 and 9,7.
            TestRom.Word(rom, 0x50883, 0x4900);
            TestRom.Word(rom, 0x50905, 0x4A00);
            TestRom.Word(rom, 0x50908, 0x4A10);
            TestRom.Put(rom, 0x50A00, 0x00, 0x79, 0xFF);
            TestRom.Put(rom, 0x50A10, 0x20, 0x21);
            // Object 0xEC: two blocks, found past a byte that does not start its entry.
            TestRom.Word(rom, 0x32DE, 0x3500);
            TestRom.Put(rom, 0x3500, 0x01, 0x01, 0x00, 0x36, 0x11, 0x10, 0x36);
            TestRom.Put(rom, 0x3600, 0x00, 0x01, 0xFF);
            TestRom.Put(rom, 0x3610, 0x30, 0x31);
            TestRom.Put(rom, 0x29000, 0x00, 0x13, 0x44, 0xEC, 0xFE);
            TestRom.Open(rom);
            byte[,] map = new byte[10, 8];
            // With false the grid holds blocks. The fill comes out as 0x03 from header byte 0x13,
            // template 1 overwrites 0,0 and 9,7, and object 0xEC at cell 4,4 expands to 0x30 and
            // 0x31 on 4,4 and 5,4.
            Program.myROM.Decompress(0x29000, ref map, false);
            Assert.Equal(0x03, map[1, 0]);
            Assert.Equal(0x20, map[0, 0]);
            Assert.Equal(0x21, map[9, 7]);
            Assert.Equal(0x30, map[4, 4]);
            Assert.Equal(0x31, map[5, 4]);
        }
    }
}
