/*
 * Checks outdoor rooms: a room's block grid, sprite list, chest byte and drawn colours. It also
 * checks that special and late rooms take other grid tables, and that block and sprite edits are
 * stored into the ROM and saved to the file. Room10 builds a ROM for room 0x10 whose sprite bytes,
 * ending in 0xFF, sit at 0x59800.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace ZeldaEditCSharp.Tests
{
    public class OutdoorMapTests
    {
        // Room 0x10: grid cell x,y holds y * 10 + x, sprites from 0x59800, chest 0x2C.
        private static byte[] Room10(params byte[] sprites)
        {
            byte[] rom = TestRom.Rooms();
            for (int i = 0; i < 80; i++)
                rom[0x98500 + i] = (byte)i;
            // The word at 0x58000 + 0x10*2 is room 0x10's sprite pointer; 0x5800 lands 0x1800 into
            // that bank, at 0x59800.
            TestRom.Word(rom, 0x58020, 0x5800);
            TestRom.Put(rom, 0x59800, sprites);
            rom[0x50570] = 0x2C;
            return rom;
        }
        // The sprite list as "x,y,value" entries.
        private static string Sprites(Map map)
        {
            return string.Join(" ", map.spriteList.ConvertAll(s => string.Format("{0},{1},{2:X2}", s.x, s.y, s.value)));
        }

        [Fact]
        public void LoadedRoomGivesGridSpritesChestAndDrawing()
        {
            // Sprite byte 0x23 is cell 3,2 (low nibble x, high nibble y) with value 0x41; 0x57 is
            // cell 7,5 with value 0x12; 0xFF ends the list.
            byte[] rom = Room10(0x23, 0x41, 0x57, 0x12, 0xFF);
            // Palette 0 colour 0 is white, palette 1 colour 0 red; block 23 uses palette 1.
            TestRom.Word(rom, 0x80000, 0x7FFF);
            // Each palette is four two-byte colours, so palette 1 starts 8 bytes on.
            TestRom.Word(rom, 0x80008, 0x001F);
            // Four attribute bytes per block, all set to 1 here.
            TestRom.Put(rom, 0x88000 + 23 * 4, 1, 1, 1, 1);
            TestRom.Open(rom);
            Program.myROM.LoadMap(0x10, MapType.MAP_OUTDOOR, false);
            Map map = Program.currentMap;
            Assert.Equal(23, map.GetBlock(3, 2));
            Assert.Equal("3,2,41 7,5,12", Sprites(map));
            Assert.Equal(0x2C, map.GetChestData());
            map.DrawBlockData();
            map.DrawMap();
            // Cell 3,2 holds block 23 and its centre at 112,80 is red; cell 2,2 holds block 22,
            // whose attributes are zero, and is white.
            Assert.Equal(Color.FromArgb(248, 0, 0).ToArgb(), map.mapBmp.GetPixel(3 * 32 + 16, 2 * 32 + 16).ToArgb());
            Assert.Equal(Color.FromArgb(248, 248, 248).ToArgb(), map.mapBmp.GetPixel(2 * 32 + 16, 2 * 32 + 16).ToArgb());
        }

        [Fact]
        public void SpecialAndLateRoomsHaveTheirOwnGrids()
        {
            byte[] rom = TestRom.Rooms();
            // Offset 12 is cell 2,1 in each grid ten cells wide.
            rom[0x9D040 + 12] = 0x61;                 // room 0x06, special
            rom[0x98500 + 12] = 0x62;                 // room 0x10: no special grid
            rom[0x9C050 + 12] = 0x63;                 // room 0xCD
            TestRom.Put(rom, 0x24496, 0x00, 0x00, 0xFE);
            TestRom.Open(rom);
            Program.myROM.LoadMap(0x06, MapType.MAP_OUTDOOR, true);
            Assert.Equal(0x61, Program.currentMap.GetBlock(2, 1));
            Program.myROM.LoadMap(0x10, MapType.MAP_OUTDOOR, true);
            // Room 0x10 with Special checked falls back to its normal grid.
            Assert.Equal(0x62, Program.currentMap.GetBlock(2, 1));
            Program.myROM.LoadMap(0xCD, MapType.MAP_OUTDOOR, false);
            Assert.Equal(0x63, Program.currentMap.GetBlock(2, 1));
        }

        [Fact]
        public void EditedRoomIsStoredAndSaved()
        {
            // Open returns the temp path so that the saved file can be reopened.
            string path = TestRom.Open(Room10(0x23, 0x41, 0xFF));
            Program.myROM.LoadMap(0x10, MapType.MAP_OUTDOOR, false);
            Map map = Program.currentMap;
            map.SetBlock(2, 3, 0x55);
            // Pixel 100,70 is cell 3,2, where the first sprite is; it moves to 5,4 and is stored
            // as byte 0x45.
            map.SetSelectedSprite(100, 70);
            map.MoveSelectedSprite(5, 4);
            // Cell 1,1 has no sprite, so the selection is cleared.
            map.SetSelectedSprite(40, 40);
            Assert.False(map.HasSelectedSprite());
            // The new sprite lands on 1,1, the last cell passed to SetSelectedSprite, and is
            // stored as 0x11 0x12.
            map.AddNewSprite(0x12);
            Bitmap bmp = new Bitmap(map.mapBmp);
            map.DrawSprites(ref bmp);
            map.SaveTotalMap();
            Program.myROM.Save();
            Program.myROM.Open(path);
            Assert.Equal(new byte[] { 0x45, 0x41, 0x11, 0x12, 0xFF }, new[] { 0, 1, 2, 3, 4 }.Select(i => Program.myROM.GetByte(0x59800 + i)).ToArray());
            Program.myROM.LoadMap(0x10, MapType.MAP_OUTDOOR, false);
            Assert.Equal(0x55, Program.currentMap.GetBlock(2, 3));
        }

        [Fact]
        public void SelectedSpriteKeepsBothMoveAndValue()
        {
            TestRom.Open(Room10(0x23, 0x41, 0x23, 0x42, 0xFF));
            Program.myROM.LoadMap(0x10, MapType.MAP_OUTDOOR, false);
            Map map = Program.currentMap;
            // Of two sprites on a cell, the last one is selected.
            map.SetSelectedSprite(100, 70);
            map.MoveSelectedSprite(5, 4);
            // The value goes to the sprite that was moved, and a later move keeps a changed value.
            map.SetSelectedSpriteValue(0x77);
            Assert.Equal("3,2,41 5,4,77", Sprites(map));
            map.SetSelectedSpriteValue(0x66);
            map.MoveSelectedSprite(6, 6);
            Assert.Equal("3,2,41 6,6,66", Sprites(map));
        }
    }
}
