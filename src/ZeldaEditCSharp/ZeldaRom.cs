/*
 * Adds map loading and a grid decoder to Rom. LoadMap builds an OutdoorMap or IndoorMap into
 * Program.currentMap and runs its Init. Decompress fills a 10x8 grid from an object stream: a fill
 * value, a base layout chosen by the start byte's high nibble for rooms, then objects until 0xFE,
 * each written by Set, which expands larger objects recursively. It returns the end marker's
 * offset, where IndoorMap.SaveMap appends.
 */
namespace ZeldaEditCSharp {
    class ZeldaRom : Rom
    {
        public void LoadMap(int id, MapType type, bool special)
        {
            // Dungeon 0 and no side view; only IndoorMap uses these.
            LoadMap(id, type, special, 0, false);
        }

        public void LoadMap(int id, MapType type, bool special, int dungeon, bool sideview)
        {
            // Any other type leaves Program.currentMap unchanged, and Init reruns on it.
            switch (type)
            {
                case MapType.MAP_OUTDOOR:
                    Program.currentMap = new OutdoorMap(id, special);
                    break;
                case MapType.MAP_INDOOR:
                    Program.currentMap = new IndoorMap(id, special, dungeon, sideview);
                    break;
            }
            Program.currentMap.Init();
        }


        //Load a collision chart/map into target.
        

        public int Decompress(int offset, ref byte[,] target, bool collision)
        {
            //Decode the hacked data first since that fills everything.
            offset++;
            // The byte before it is skipped. In collision mode it fills the whole grid; for rooms
            // its low nibble is the fill value and its high nibble picks a base layout.
            byte startPos = GetByte(offset++);
            if (collision)
            {
                for (int y = 0; y < 8; y++)
                {
                    for (int x = 0; x < 10; x++)
                        target[x, y] = startPos;
                }
            }
            else
            {
                for (int y = 0; y < 8; y++)
                {
                    for (int x = 0; x < 10; x++)
                        target[x, y] = (byte)(startPos & 0xF);
                }
                int palette = startPos >> 4;
                int ptrTable = GetOffset2b(0x50881 + palette * 2);
                // The pointers at +5 and +8 give parallel position and value lists ending at 0xFF,
                // each position with x in the low nibble and y in the high.
                if (GetByte(ptrTable) != 0xC9)
                {
                    int metaTiles = GetOffset2b(ptrTable + 5);
                    int rests = GetOffset2b(ptrTable + 8);
                    while (GetByte(metaTiles) != 255)
                    {
                        byte pos = GetByte(metaTiles++);
                        Set(pos & 0xF, (pos & 0xF0) >> 4, ref target, GetByte(rests++), collision);
                    }
                }
            }
            while (GetByte(offset) != 0xFE)
            {
                byte hexByte = GetByte(offset++);
                // Bytes 0xE0-0xEF skip four data bytes and write nothing.
                if (hexByte >= 0xE0 && hexByte < 0xF0)
                {
                    offset += 4;
                }
                else if ((hexByte & 0x80) == 0 || hexByte >= 0xF0)
                {
                    //Single.  Wheeee.
                    Set(hexByte & 0xF, (hexByte & 0xF0) >> 4, ref target, GetByte(offset++), collision);
                }
                else
                {
                    //Multiple.  Boooo.
                    byte xy = GetByte(offset++);
                    // 0x80-0xDF are runs: low five bits give the count, bit 0x40 makes it
                    // vertical. For example 0xC3 0x12 0x40 sets (2, 1), (2, 2) and (2, 3) to 0x40.
                    byte value = GetByte(offset++);
                    int x = xy & 0xF;
                    int y = (xy & 0xF0) >> 4;
                    // A nibble of 15 starts the run one cell outside the grid; Set drops the cells
                    // that fall outside.
                    if (x == 0xF)
                        x = -1;
                    if (y == 0xF)
                        y = -1;
                    for(int i = 0; i < (hexByte & 0x1F); i++)
                    {
                        Set(x, y, ref target, value, collision);
                        if((hexByte & 0x40) == 0)
                        {
                            x++;
                            // Collision value 0xF5 covers 2x2 cells, so the run steps by two.
                            if (collision && value == 0xF5)
                                x++;
                        }
                        else
                        {
                            y++;
                            if (collision && value == 0xF5)
                                y++;
                        }
                    }
                }

            }
            // The offset of the 0xFE end marker, where IndoorMap.SaveMap appends.
            return offset;
        }
        /// <summary>
        /// Writes only cells within 0-9 and 0-7. Larger values are objects: the code scans forward
        /// for a byte 1 with 0x11 three bytes later, then uses pointers at +1 and +4 as position
        /// and value lists relative to (x, y).
        /// </summary>
        private void Set(int x, int y, ref byte[,] target, byte value, bool collision)
        {
            //Not sure why this is the case, but whatever...
            if (x == 0xF)
                x = -1;
            // A computed 15 also becomes -1, so such cells are dropped.
            if (y == 0xF)
                y = -1;
            if (!collision)
            {
                if (value < 0xEC)
                {
                    if (x >= 0 && x < 10 && y >= 0 && y < 8)
                        target[x, y] = value;
                }
                else
                {
                    int ptr = GetOffset2b((value - 0xEC) * 2 + 0x32DE, 1);
                    while (GetByte(ptr) != 1 || GetByte(ptr + 3) != 0x11)
                        ptr++;
                    int metaTiles = GetOffset2b(ptr + 1, 1);
                    int rests = GetOffset2b(ptr + 4, 1);
                    while (GetByte(metaTiles) != 255)
                    {
                        byte pos = GetByte(metaTiles++);
                        Set(x + (pos & 0xF), y + ((pos & 0xF0) >> 4), ref target, GetByte(rests++), false);
                    }
                }
            }
            else
            {
                if (value < 0xF5)
                {
                    if (x >= 0 && x < 10 && y >= 0 && y < 8)
                        target[x, y] = value;
                }
                else
                {
                    // 0xF5 writes 0x25-0x28 into a 2x2 square, clipped like any other cell.
                    if (value == 0xF5)
                    {
                        Set(x, y, ref target, 0x25, true);
                        Set(x + 1, y, ref target, 0x26, true);
                        Set(x, y + 1, ref target, 0x27, true);
                        Set(x + 1, y + 1, ref target, 0x28, true);
                        return;
                    }
                    // Values from 0xF6 use the table at 0x93577 in bank 0x24, with the same scan
                    // as the room case.
                    int ptr = GetOffset2b((value - 0xF5) * 2 + 0x93577, 0x24);
                    while (GetByte(ptr) != 1 || GetByte(ptr + 3) != 0x11)
                        ptr++;
                    int metaTiles = GetOffset2b(ptr + 1, 0x24);
                    int rests = GetOffset2b(ptr + 4, 0x24);
                    while (GetByte(metaTiles) != 255)
                    {
                        byte pos = GetByte(metaTiles++);
                        Set(x + (pos & 0xF), y + ((pos & 0xF0) >> 4), ref target, GetByte(rests++), true);
                    }
                }
            }
        }
    };
}
