/*
 * Checks dungeon data. The first tests cover the 8x8 minimap drawn from each dungeon's tables of
 * tile codes and room numbers, and the room and side-view answers it gives for a cell. The rest
 * cover indoor room loads through each group's object, sprite and chest tables, the second palette
 * taken by a side-view room, and storing an edit so that its new object is written into the
 * stream.
 */
using System.Drawing;
using Xunit;

namespace ZeldaEditCSharp.Tests
{
    public class IndoorMapTests
    {
        [Fact]
        public void MinimapDrawsRoomsAndGraphicTiles()
        {
            byte[] rom = new byte[0x100000];
            for (int i = 0; i < 64; i++)
                rom[0xA4DA + i] = 0x7D;
            rom[0xA4DA + 1 * 8 + 2] = 0xED;            // dungeon 1, cell 2,1: graphic tile
            rom[0x50260 + 1 * 8 + 1] = 0x05;           // dungeon 1, cell 1,1: room 5
            TestRom.Word(rom, 0x81D6D + 1 * 8 + 2 * 2, 0x4210);
            // 0x001F is red 31, which GetColor scales by 8 to 248,0,0.
            TestRom.Word(rom, 0x81D6D + 6 * 8 + 3 * 2, 0x001F);
            for (int i = 0; i < 16; i++)
                rom[0xCBFD0 + i] = 0xFF;
            TestRom.Open(rom);
            DungeonMap dungeon = new DungeonMap(1);
            dungeon.ReadPal();
            dungeon.ReadTiles();
            Bitmap bmp = new Bitmap(64, 64);
            dungeon.DrawMap(bmp);
            Color grey = Color.FromArgb(128, 128, 128);
            // Minimap cells are 8 px. Pixel 4,4 is cell 0,0, which has no room and is grey; 12,12
            // is room 5 on cell 1,1; 20,12 is the graphic tile on cell 2,1, drawn in red.
            Assert.Equal(grey.ToArgb(), bmp.GetPixel(4, 4).ToArgb());
            Assert.NotEqual(grey.ToArgb(), bmp.GetPixel(12, 12).ToArgb());
            Assert.Equal(Color.FromArgb(248, 0, 0).ToArgb(), bmp.GetPixel(20, 12).ToArgb());
        }

        [Fact]
        public void MinimapRoomsAndSideViewRules()
        {
            byte[] rom = new byte[0x100000];
            rom[0x504E0 + 3] = 0x44;                    // the table of maps from 11 on
            for (int i = 0; i < 64; i++)
                rom[0x502A0 + i] = 0x01;                // dungeon 2: a room on every cell
            rom[0xA51A + 1 * 8 + 1] = 0xEE;
            rom[0xA51A + 4 * 8 + 3] = 0xEE;
            rom[0xA51A + 4 * 8 + 5] = 0xEE;
            rom[0xA51A + 3 * 8 + 4] = 0xEE;
            rom[0xA51A + 5 * 8 + 4] = 0xEE;
            rom[0x502A0 + 2 * 8 + 6] = 0x00;            // cell 6,2: no room
            TestRom.Open(rom);
            // 0x504E0 lies ten tables of 0x40 past dungeon 1's, and dungeons 0x20 and 0xFF both
            // read room 0x44 from it at cell 3,0.
            Assert.Equal(0x44, new DungeonMap(0x20).GetMap(3, 0));
            Assert.Equal(0x44, new DungeonMap(0xFF).GetMap(3, 0));
            DungeonMap dungeon = new DungeonMap(2);
            Assert.Equal(0x01, dungeon.GetMap(3, 0));
            // Cell 6,2 has no room and cell 1,1 is itself 0xEE, so neither is side view; 4,4 has
            // 0xEE on all four sides and is not either, while 0,3 and 2,2 are.
            Assert.False(dungeon.UseSideView(6, 2));
            Assert.False(dungeon.UseSideView(1, 1));
            Assert.True(dungeon.UseSideView(0, 3));
            Assert.False(dungeon.UseSideView(4, 4));
            Assert.True(dungeon.UseSideView(2, 2));
        }

        [Theory]
        [InlineData(0x01, 0x28000, 0x58200, 0x50660)]  // Indoors A
        [InlineData(0x06, 0x2C000, 0x58400, 0x50760)]  // Indoors B
        [InlineData(0xFF, 0x2BB77, 0x58600, 0x50860)]  // Color Dungeon
        public void RoomLoadsFromItsGroupsTables(int dungeon, int objects, int sprites, int chests)
        {
            byte[] rom = TestRom.Rooms();
            // Room 5's pointer is the word at 5*2 into the group's table. 0x7000 lands 0x3000 into
            // the pointer's own 0x4000-byte bank, so 0x2800A gives 0x2B000.
            TestRom.Word(rom, objects + 5 * 2, 0x7000);
            // Fill 0x03, block 0x10 at 4,4, a run of two 0x11 from 1,6 and a skipped entry; cell
            // 3,6 keeps the fill.
            TestRom.Put(rom, (objects + 5 * 2) / 0x4000 * 0x4000 + 0x3000, 0x00, 0x03, 0x44, 0x10, 0x82, 0x61, 0x11, 0xE1, 1, 2, 3, 4, 0xFE);
            // All three sprite tables lie in the bank at 0x58000, so pointer 0x6000 gives 0x5A000.
            TestRom.Word(rom, sprites + 5 * 2, 0x6000);
            TestRom.Put(rom, 0x5A000, 0x33, 0x50, 0xFF);
            rom[chests + 5] = 0x3A;
            TestRom.Open(rom);
            Program.myROM.LoadMap(5, MapType.MAP_INDOOR, false, dungeon, false);
            Map map = Program.currentMap;
            map.DrawBlockData();
            map.DrawMap();
            Assert.Equal(new byte[] { 0x03, 0x10, 0x11, 0x11, 0x03 }, new[] { map.GetBlock(0, 0), map.GetBlock(4, 4), map.GetBlock(1, 6), map.GetBlock(2, 6), map.GetBlock(3, 6) });
            Map.Sprite sprite = Assert.Single(map.spriteList);
            // Sprite byte 0x33 gives cell 3,3, 0x50 is its value, and 0xFF ends the list.
            Assert.Equal(new[] { 3, 3, 0x50 }, new[] { sprite.x, sprite.y, sprite.value });
            Assert.Equal(0x3A, map.GetChestData());
        }

        [Fact]
        public void SideViewRoomTakesTheOtherPalette()
        {
            byte[] rom = TestRom.Rooms();
            // Room 7 of dungeon 1 has its pointer at 0x28000 + 7*2 and an empty stream with fill
            // 0.
            TestRom.Word(rom, 0x2800E, 0x7000);
            TestRom.Put(rom, 0x2B000, 0x00, 0x00, 0xFE);
            // Palette pointers in the bank at 0x84000: 0x5200 leads to 0x85200 and 0x5300 to
            // 0x85300, and the word two bytes in is colour 1 of palette 0.
            TestRom.Word(rom, 0x843F1, 0x5200);
            TestRom.Word(rom, 0x84403, 0x5300);
            TestRom.Word(rom, 0x85202, 0x7FFF);
            TestRom.Word(rom, 0x85302, 0x001F);
            TestRom.Open(rom);
            Program.myROM.LoadMap(7, MapType.MAP_INDOOR, false, 1, false);
            // The normal load gets 0x7FFF, which is white; the side-view load below gets 0x001F,
            // which is red.
            Assert.Equal(Color.FromArgb(248, 248, 248), Program.currentMap.mapPal[0, 1]);
            Program.myROM.LoadMap(7, MapType.MAP_INDOOR, false, 1, true);
            Assert.Equal(Color.FromArgb(248, 0, 0), Program.currentMap.mapPal[0, 1]);
        }

        [Fact]
        public void StoringAnEditAddsOneObject()
        {
            byte[] rom = TestRom.Rooms();
            TestRom.Word(rom, 0x2800A, 0x7000);
            byte[] stream = { 0x00, 0x03, 0x44, 0x10, 0xE1, 1, 2, 3, 4, 0xFE, 0x77, 0x77 };
            TestRom.Put(rom, 0x2B000, stream);
            TestRom.Open(rom);
            Program.myROM.LoadMap(5, MapType.MAP_INDOOR, false, 1, false);
            // Storing an unedited room writes the same bytes and leaves the two 0x77 after the end
            // untouched.
            Program.currentMap.SaveTotalMap();
            Assert.Equal(stream, Bytes(0x2B000, stream.Length));
            Program.currentMap.SetBlock(2, 3, 0x55);
            Program.currentMap.SaveTotalMap();
            // The edit at 2,3 adds the entry 0x32 0x55 before 0xFE, with the cell byte as y*16+x;
            // the stream grows by two bytes and covers both 0x77.
            Assert.Equal(new byte[] { 0x00, 0x03, 0x44, 0x10, 0xE1, 1, 2, 3, 4, 0x32, 0x55, 0xFE }, Bytes(0x2B000, stream.Length));
            Program.myROM.LoadMap(5, MapType.MAP_INDOOR, false, 1, false);
            Assert.Equal(0x55, Program.currentMap.GetBlock(2, 3));
            // After the reload the old object at 4,4 is still there beside the new one.
            Assert.Equal(0x10, Program.currentMap.GetBlock(4, 4));
        }

        /// <summary>
        /// Reads back from the open ROM, because the test's array is only what was written to the
        /// file.
        /// </summary>
        private static byte[] Bytes(int offset, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
                bytes[i] = Program.myROM.GetByte(offset + i);
            return bytes;
        }
    }
}
