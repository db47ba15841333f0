/*
 * Loads one map screen from the ROM in Program.myROM into a 10x8 grid of block numbers, a 16x4
 * palette, 256 four-tile block definitions and a sprite list, renders them to bitmaps and writes
 * grid and sprite edits back. Init does all the reading; callers then run DrawBlockData to fill
 * blockBmp before DrawMap copies blocks out of it. Map holds the shared reading, drawing and
 * sprite-selection logic, while OutdoorMap and IndoorMap supply table offsets and tile layouts,
 * IndoorMap going through ZeldaRom.Decompress for its grid. DungeonMap separately reads and draws
 * an 8x8 overview grid of one dungeon.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
namespace ZeldaEditCSharp {
//Base class, derived from indoor/outdoor maps.
abstract class Map
{
    /// <summary>
    /// Stays -1 until a constructor sets it; every ROM table lookup below is indexed by it.
    /// </summary>
    protected int mapId = -1;
    /// <summary>
    /// Only OutdoorMap reads this, to give six listed map ids fixed grid and collision locations.
    /// </summary>
    protected bool special;

    /// <summary>
    /// Indexed [x, y]: 10 columns by 8 rows, each byte a block number 0-255 into blockdata and
    /// blockBmp.
    /// </summary>
    protected byte[,] map = new byte[10, 8];
    /// <summary>
    /// 16 palettes of 4 colors; a tile's palette comes from the low nibble of its block's flipPal
    /// byte, so every nibble value has a row.
    /// </summary>
    public Color[,] mapPal = new Color[16, 4];

    /// <summary>
    /// Each block is 2x2 tiles: four tile numbers plus four bytes with palette in the low nibble
    /// and flip bits in the high nibble.
    /// </summary>
    protected Block[] blockdata = new Block[256];
	
    /// <summary>
    /// 256 blocks of 16x16 pixels laid out four per row: 4 × 16 = 64 wide, 64 rows × 16 = 1024
    /// high.
    /// </summary>
    public Bitmap blockBmp = new Bitmap(64, 1024);
    /// <summary>
    /// The 10x8 grid drawn at double size, 32 pixels per block: 320 by 256.
    /// </summary>
    public Bitmap mapBmp = new Bitmap(320, 256);

    /// <summary>
    /// List order is the stored order, and the last sprite in a cell is the one labelled and
    /// selected.
    /// </summary>
    public List<Sprite> spriteList = new List<Sprite>();
    /// <summary>
    /// Both arrays are null until ReadBlockData allocates them.
    /// </summary>
    protected struct Block
    {
        public byte[] tile;
        public byte[] flipPal;
    }
    /// <summary>
    /// x and y are block cells taken from the two nibbles of the stored position byte, so each lies
    /// in 0-15.
    /// </summary>
    public struct Sprite
    {
        public int x, y;
        public byte value;
    }
	
	/// <summary>
	/// -1 means nothing is selected; otherwise an index into spriteList.
	/// </summary>
	private int selectedSpriteId = -1;
    /// <summary>
    /// A struct copy of spriteList[selectedSpriteId], so every change has to be written back into
    /// the list as the setters below do.
    /// </summary>
    public Sprite selectedSprite;
	
    /// <summary>
    /// Reads nothing from the ROM; Init must be called before the map is drawn or edited.
    /// </summary>
    public Map(int id, bool _special)
    {
        mapId = id;
        special = _special;
    }

    protected Map() {
    }
	//Initialize map data.
    public void Init()
    {
        // Fills everything from the ROM and draws nothing; blockBmp and mapBmp stay blank until
        // DrawBlockData and DrawMap run.
        ReadMapPal();
        ReadMapTiles();
        ReadBlockData();
        ReadCollisionData();
        ReadSpriteData();
        ReadMap();
    }

    //Save the changes to the map to the ROM.
    public void SaveTotalMap()
    {
        // Only the grid and sprites are written back into the ROM buffer; the file on disk changes
        // only when Rom.Save runs.
        SaveMap();
        SaveSpriteData();
    }

    //Get/Set the blocks at (x,y).
    public byte GetBlock(int x, int y)
    {
        // No checks beyond the array's own: x must be 0-9 and y 0-7.
        return map[x, y];
    }
    public void SetBlock(int x, int y, byte block)
    {
        map[x, y] = block;
    }

    //Utility functions.
    public abstract void ReadMap();
    public abstract void SaveMap();
    public abstract int GetPalOffset();
    public void ReadMapPal()
    {
        // Eight palettes of four two-byte colors take 64 bytes, so palettes 14-15 are read from
        // the bytes just after the map's first eight.
        int palOff = GetPalOffset();
        Program.myROM.ReadPal(palOff, ref mapPal, 0, 8);
        // Palettes 8-13 are the same for every map, found through the pointer at this fixed
        // location.
        Program.myROM.ReadPal(Program.myROM.GetOffset2b(541157), ref mapPal, 8, 6);
        Program.myROM.ReadPal(palOff + 64, ref mapPal, 14, 2);
    }

    public abstract void ReadMapTiles();
    public abstract int GetBlockFlipOffset();
    public abstract int GetBlockTileOffset();
    public void ReadBlockData()
    {
        int blockFlipOff = GetBlockFlipOffset();
        int blockTileOff = GetBlockTileOffset();

        // Four bytes per block from two parallel tables, so block i uses bytes base + i × 4 to
        // base + i × 4 + 3 of each.
        for (int i = 0; i < 256; i++)
        {
            blockdata[i].tile = new byte[4];
            blockdata[i].flipPal = new byte[4];

            for (int j = 0; j < 4; j++)
            {
                blockdata[i].tile[j] = Program.myROM.GetByte(blockTileOff++);
                blockdata[i].flipPal[j] = Program.myROM.GetByte(blockFlipOff++);
            }
        }
    }
    public abstract void DrawBlockData();
    public void DrawMap()
    {
        // Block b is copied from column b % 4 and row b / 4 of blockBmp; for example block 21
        // comes from (16, 80) and is scaled from 16 to 32 pixels.
        Graphics g = Graphics.FromImage(mapBmp);
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                int inTileX = map[x, y] % 4;
                int inTileY = map[x, y] / 4;
                Rectangle inTile = new Rectangle(inTileX * 16, inTileY * 16, 16, 16);
                Rectangle outTile = new Rectangle(x * 32, y * 32, 32, 32);
                g.DrawImage(blockBmp, outTile, inTile, GraphicsUnit.Pixel);
            }
        }
        g.Dispose();
    }

    /// <summary>
    /// Does nothing by default; OutdoorMap overrides this pair.
    /// </summary>
    public virtual void ReadCollisionData()
    {
    }
    public virtual void DrawCollisionData(ref Bitmap bmp)
    {
    }

    public abstract int GetSpriteOffset();
    public abstract byte GetChestData();
    public void ReadSpriteData()
    {
        // Records are two bytes: position (high nibble y, low nibble x), then value; for example
        // 0x35 gives y = 3, x = 5. A position byte of 0xFF ends the list.
        int offset = GetSpriteOffset();
        spriteList.Clear();
        while (Program.myROM.GetByte(offset) != 255)
        {
            Sprite s = new Sprite();
            byte posByte = Program.myROM.GetByte(offset++);
            s.y = (posByte & 0xF0) >> 4;
            s.x = (posByte & 0x0F);
            s.value = Program.myROM.GetByte(offset++);
            spriteList.Add(s);
        }
    }
    public void SaveSpriteData()
    {
        // Writes in place from the same start offset, using 2 × count + 1 bytes including the
        // closing 0xFF.
        int offset = GetSpriteOffset();
        foreach(Sprite s in spriteList)
        {
            // Inverse of ReadSpriteData's packing; x and y must stay within 0-15 to fit their
            // nibbles.
            Program.myROM.SetByte(offset++, (byte)((s.y << 4) + s.x));
            Program.myROM.SetByte(offset++, s.value);
        }
        Program.myROM.SetByte(offset++, 255);
    }
    public void DrawSprites(ref Bitmap spriteBmp)
    {
        Graphics g = Graphics.FromImage(spriteBmp);
        SolidBrush sb = new SolidBrush(Color.FromArgb(160, Color.Yellow));
        // Marks cells already labelled so each cell shows one value.
        bool[,] isDrawn = new bool[10, 8];
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                isDrawn[x, y] = false;
            }
        }
        Font f = new Font("Courier New", 16, FontStyle.Bold);
        SolidBrush white = new SolidBrush(Color.White);
        // Reversed so the last sprite in a cell is labelled first and wins; reversed back at the
        // end so the saved order stays unchanged.
        spriteList.Reverse();
        foreach (Sprite s in spriteList)
        {
            // Cells with a coordinate of 15 are not drawn.
            if (s.x != 15 && s.y != 15)
            {
                if (!isDrawn[s.x, s.y])
                {
                    g.FillRectangle(sb, s.x * 32, s.y * 32, 32, 32);
                    g.DrawString(String.Format("{0:X02}", s.value), f, white, s.x * 32, s.y * 32);
                }
                isDrawn[s.x, s.y] = true;
            }
        }
        spriteList.Reverse();
        g.Dispose();
        sb.Dispose();
        f.Dispose();
        white.Dispose();
    }
	
    /// <summary>
    /// The cell from the last SetSelectedSprite call, read by IsSearched and AddNewSprite.
    /// </summary>
    int searchedX, searchedY;
    public void SetSelectedSprite(int x, int y)
    {
        // Pixels to cells at 32 pixels per block; for example (100, 70) gives cell (3, 2).
        searchedX = x / 32;
        searchedY = y / 32;
        // FindLastIndex picks the last sprite in the cell, the same one DrawSprites labels.
        selectedSpriteId = spriteList.FindLastIndex(IsSearched);
        // With no match the id becomes -1 while selectedSprite keeps its old value.
        if(selectedSpriteId >= 0)
            selectedSprite = spriteList[selectedSpriteId];
    }
    public bool HasSelectedSprite()
    {
        return selectedSpriteId >= 0;
    }
    private bool IsSearched(Sprite s)
    {
        if (s.x == searchedX && s.y == searchedY)
            return true;
        return false;
    }
    public void MoveSelectedSprite(int x, int y)
    {
        // Takes cell coordinates, not pixels, and needs a selection; with id -1 the list indexer
        // throws.
        Sprite temp = selectedSprite;
        temp.x = x;
        temp.y = y;
        spriteList[selectedSpriteId] = temp;
        selectedSprite = temp;
    }
    public void SetSelectedSpriteValue(byte value)
    {
        Sprite temp = selectedSprite;
        temp.value = value;
        spriteList[selectedSpriteId] = temp;
        selectedSprite = temp;
    }
    public void AddNewSprite(byte value)
    {
        // Uses the cell of the last SetSelectedSprite call; appending makes it the sprite that
        // cell shows and selects.
        Sprite temp = new Sprite();
        temp.x = searchedX;
        temp.y = searchedY;
        temp.value = value;
        spriteList.Add(temp);
    }

}

//Maps are split up into indoor (dungeon) maps and outdoor maps.
class OutdoorMap : Map
{
    /// <summary>
    /// Tile numbers 0x00-0x1F use the first sheet, 0x20-0x7F the second, except 0x6C-0x6F which use
    /// the third, and 0x80 and up the fourth by low nibble.
    /// </summary>
    private byte[,,] mapTiles1 = new byte[32, 8, 8];
    private byte[,,] mapTiles2 = new byte[96, 8, 8];
    private byte[,,] mapTiles3 = new byte[4, 8, 8];
    private byte[,,] mapTiles4 = new byte[16, 8, 8];
    /// <summary>
    /// Same [x, y] layout as map; filled by ReadCollisionData.
    /// </summary>
    private byte[,] collision = new byte[10, 8];
    
    private OutdoorMap() { }
    public OutdoorMap(int id, bool _special): base(id, _special) { }

    private int GetMapOffset() 
    {
        // Each grid is 80 bytes (10 × 8); ids not in the switch keep -1 and fall through to the
        // regular layout.
        if (special)
        {
            int offset = -1;
            switch (mapId)
            {
                case 0x06: offset = 0x5040; break;
                case 0x0E: offset = 0x5090; break;
                case 0x1B: offset = 0x50E0; break;
                case 0x2B: offset = 0x5130; break;
                case 0x79: offset = 0x5180; break;
                case 0x8C: offset = 0x51D0; break;
            }
            if(offset > 0)
                return 0x98000 + offset;
        }
        // Ids below 0xCC sit back to back from 0x98000, the rest from 0x9C000; for example id 0x10
        // is at 0x98000 + 0x500 = 0x98500.
        if (mapId < 0xCC)
            return 0x98000 + mapId * 0x50;
        else
            return 0x9C000 + (mapId - 0xCC) * 0x50;
    }
    public override void ReadMap()
    {
        int mapOff = GetMapOffset();
        // Row by row, ten bytes per row.
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 10; x++)
                map[x, y] = Program.myROM.GetByte(mapOff++);
    }
    public override void SaveMap()
    {
        int mapOff = GetMapOffset();
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 10; x++)
                Program.myROM.SetByte(mapOff++, map[x, y]);
    }
    public override int GetPalOffset()
    {
        // A per-map index byte picks a two-byte pointer in bank 0x21.
        int palId = Program.myROM.GetByte(541423 + mapId);
        return Program.myROM.GetOffset2b(541361+palId*2, 0x21);
    }
    public override void ReadMapTiles()
    {
        // The first sheet is picked by table entry blockSet × 8 + (mapId % 16) / 2; for map 0x45
        // that is 2 × 8 + 5 / 2 = 18. Two rows of 16 tiles take 512 bytes at 16 bytes per tile.
        int blockSet = mapId / 32;
        Program.myROM.ReadTiles(0x10, 0x2, 0xBC000 + Program.myROM.GetByte(536196 + (blockSet * 8 + (mapId % 0x10) / 2)) * 0x100, ref mapTiles1);
        Program.myROM.ReadTiles(0x10, 0x6,   0xB1200, ref mapTiles2);
        int bank;
        // Same bank split as the regular branch of GetCollisionOffset.
        if (mapId < 0x80)
            bank = 9;
        else
            bank = 0x1A;
        // A chain of three lookups: the map's pointer, a byte there indexing a table in bank 1,
        // then that entry's second byte selecting a 256-byte block from 0x2C000.
        int bankOff = Program.myROM.GetOffset2b(147456 + mapId * 2, bank);
        bankOff = Program.myROM.GetOffset2b(7108 + Program.myROM.GetByte(bankOff) * 2, 1);
        bankOff = 0x2C000 + Program.myROM.GetByte(bankOff + 1) * 0x100;
        Program.myROM.ReadTiles(0x4, 0x1, bankOff, ref mapTiles3);
        Program.myROM.ReadTiles(0x10, 0x1, 0xB0F00, ref mapTiles4);
    }

    public override int GetBlockFlipOffset()
    {
        // Pointer per map, with its bank taken from a second per-map byte table.
        return Program.myROM.GetOffset2b(433782 + mapId * 2, Program.myROM.GetByte(435318 + mapId));
    }
    public override int GetBlockTileOffset()
    {
        // One block tile table serves every outdoor map.
        return 437021;
    }
    public override void DrawBlockData()
    {
        for (int block = 0; block < 256; block++)
        {
            //Draw the whole metatile.
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    // Tile index y × 2 + x orders the four tiles top-left, top-right, bottom-left,
                    // bottom-right.
                    byte tile = blockdata[block].tile[y * 2 + x];
                    byte pal = (byte)(blockdata[block].flipPal[y * 2 + x] & 0x0F);
                    byte flip = (byte)(blockdata[block].flipPal[y * 2 + x] & 0xF0);
                    int blockX = block % 4;
                    int blockY = block / 4;
                    for (int tileY = 0; tileY < 8; tileY++)
                    {
                        for (int tileX = 0; tileX < 8; tileX++)
                        {
                            int inTileX = tileX;
                            int inTileY = tileY;
                            // Flip bit 0x20 mirrors horizontally, 0x40 vertically, by reading the
                            // source tile from the opposite side.
                            if ((flip & 0x20) != 0)
                                inTileX = 7 - inTileX;
                            if ((flip & 0x40) != 0)
                                inTileY = 7 - inTileY;
                            // For example tile 0x6D draws mapTiles3[1], and 0x85 and 0x95 both
                            // draw mapTiles4[5].
                            if (tile < 0x20)
                                blockBmp.SetPixel(blockX * 16 + x * 8 + tileX, blockY * 16 + y * 8 + tileY, mapPal[pal, mapTiles1[tile, inTileX, inTileY]]);
                            else if (tile < 0x80)
                            {
                                if (tile < 0x6C || tile > 0x6F)
                                    blockBmp.SetPixel(blockX * 16 + x * 8 + tileX, blockY * 16 + y * 8 + tileY, mapPal[pal, mapTiles2[tile - 0x20, inTileX, inTileY]]);
                                else
                                    blockBmp.SetPixel(blockX * 16 + x * 8 + tileX, blockY * 16 + y * 8 + tileY, mapPal[pal, mapTiles3[tile - 0x6C, inTileX, inTileY]]);
                            }
                            else
                                blockBmp.SetPixel(blockX * 16 + x * 8 + tileX, blockY * 16 + y * 8 + tileY, mapPal[pal, mapTiles4[tile & 0xF, inTileX, inTileY]]);
                        }
                    }
                }
            }
        }
    }

    private int GetCollisionOffset()
    {
        if (special)
        {
            int offset = -1;
            switch (mapId)
            {
                case 0x06: offset = 0x4496; break;
                case 0x0E: offset = 0x47EC; break;
                case 0x1B: offset = 0x4C0F; break;
                case 0x2B: offset = 0x509A; break;
                case 0x79: offset = 0x6513; break;
                case 0x8C: offset = 0x434E; break;
            }
            // Turns the bank-local value into a file offset the way GetOffset2b does: bank 9 ×
            // 0x4000 = 0x24000 and 0x1A × 0x4000 = 0x68000, minus 0x4000.
            if (offset > 0)
                return (mapId < 0x80 ? 0x24000 : 0x68000) + offset - 0x4000;
        }
        // Same pointer table that ReadMapTiles starts its chain from.
        return Program.myROM.GetOffset2b(147456 + mapId * 2, mapId < 0x80 ? 9 : 0x1A);
    }
    public override void ReadCollisionData()
    {
        // In collision mode the whole grid starts as the stream's start byte and values from 0xF5
        // expand into several cells.
        Program.myROM.Decompress(GetCollisionOffset(), ref collision, true);
    }
    public override void DrawCollisionData(ref Bitmap bmp) 
    {
        // Draws each cell's value as two hex digits onto the caller's bitmap, which the caller
        // keeps and disposes.
        Graphics g = Graphics.FromImage(bmp);
        Font f = new Font("Courier New", 16, FontStyle.Bold);
        SolidBrush white = new SolidBrush(Color.White);
        for(int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 8; y++)
                g.DrawString(String.Format("{0:X02}", collision[x, y]), f, white, x * 32, y * 32);
        }
        g.Dispose();
        f.Dispose();
        white.Dispose();

    }


    public override int GetSpriteOffset()
    {
        // The one-argument form takes the bank from where the pointer itself sits.
        return Program.myROM.GetOffset2b(360448 + mapId * 2);
    }

    public override byte GetChestData()
    {
        return Program.myROM.GetByte(0x50560 + mapId);
    }
}
class IndoorMap : Map
{
    /// <summary>
    /// 0xFF selects the separate tables and fixed offsets used throughout this class.
    /// </summary>
    private int dungeon;
    private bool sideview;
    /// <summary>
    /// One sheet holds all 256 tile numbers, read in ranges by ReadMapTiles.
    /// </summary>
    private byte[,,] mapTiles = new byte[256, 8, 8];

    public IndoorMap(int id, bool _special, int _dungeon, bool _sideview) : base(id, _special)
    {
        dungeon = _dungeon;
        sideview = _sideview;
    }

    /// <summary>
    /// The table group: 0 Indoors A, 1 Indoors B (maps 0x06-0x19), 2 Color Dungeon (map 0xFF).
    /// </summary>
    private int GetGroup()
    {
        if (dungeon == 0xFF)
            return 2;
        if (dungeon >= 0x06 && dungeon <= 0x19)
            return 1;
        return 0;
    }
    private int GetMapOffset()
    {
        // One pointer table per group, two bytes per map id.
        int[] tables = { 0x28000, 0x2C000, 0x2BB77 };
        return Program.myROM.GetOffset2b(tables[GetGroup()] + mapId * 2);
    }
    public override void ReadMap()
    {
        Program.myROM.Decompress(GetMapOffset(), ref map, false);
    }
    /// <summary>
    /// Rooms are stored compressed: each cell that differs from the stored room is appended as a
    /// single object at the end marker, followed by a new 0xFE.
    /// </summary>
    public override void SaveMap()
    {
        // Decoding the stored room gives both the values to compare against and the offset of its
        // end marker.
        byte[,] stored = new byte[10, 8];
        int offset = Program.myROM.Decompress(GetMapOffset(), ref stored, false);
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                if (map[x, y] != stored[x, y])
                {
                    // Position byte y × 16 + x stays below 0x80 because y is at most 7, so
                    // Decompress reads it as a single object; cell (3, 2) becomes 0x23.
                    Program.myROM.SetByte(offset++, (byte)(y * 16 + x));
                    Program.myROM.SetByte(offset++, map[x, y]);
                }
            }
        }
        // Each save adds two bytes per changed cell after the old marker, so the room's data grows
        // with every save that finds changes.
        Program.myROM.SetByte(offset, 0xFE);
    }
    public override int GetPalOffset()
    {
        // Dungeons below 0x0A take their palette pointer from one of two tables, chosen by
        // sideview and indexed by dungeon × 2.
        if (dungeon == 0xFF)
            return 0x867D0;
        if (dungeon < 0x0A)
            return Program.myROM.GetOffset2b((sideview ? 0x84401 : 0x843EF) + dungeon * 2);
        // Later maps pick the palette per room through a table of index bytes.
        int index = Program.myROM.GetByte(Program.myROM.GetOffset2b(0x84413 + (dungeon - 0x0A) * 2) + mapId);
        return Program.myROM.GetOffset2b(0x8443F + index * 2);
    }
    public override void ReadMapTiles()
    {
        // The sheet is 16 rows of 16 tiles, so a read with y-offset 8 and 4 rows fills tiles
        // 0x80-0xBF.
        bool color = dungeon == 0xFF;
        // Each range is read into its rows of the sheet (row = first tile / 0x10). The table bytes
        // are bank-local high bytes, so 0x40 is the start of the bank.
        if (sideview)
            Program.myROM.ReadTiles(0x10, 8, 0, dungeon == 0x06 || dungeon >= 0x0A ? 0xB7000 : 0xB7800, ref mapTiles);
        else
        {
            byte tileset = Program.myROM.GetByte(0x82EC4 + GetGroup() * 0x100 + mapId);
            // When the byte is 0xFF, row 0 is left as it was, zero on a new map.
            if (tileset != 0xFF)
                Program.myROM.ReadTiles(0x10, 1, 0, 0xB5000 + tileset * 0x100, ref mapTiles);
            Program.myROM.ReadTiles(0x10, 1, 1, color ? 0xD6000 : 0xB4000 + (Program.myROM.GetByte(0x80589 + dungeon) - 0x40) * 0x100, ref mapTiles);
            Program.myROM.ReadTiles(0x10, 2, 2, 0xB4000 + (Program.myROM.GetByte(color ? 0x805C9 : 0x805A9 + dungeon) - 0x40) * 0x100, ref mapTiles);
            Program.myROM.ReadTiles(0x10, 4, 4, 0xB4200, ref mapTiles);
        }
        Program.myROM.ReadTiles(0x10, 4, 8, 0xB0800, ref mapTiles);
        Program.myROM.ReadTiles(0x10, 3, 0xC, color || dungeon < 0x0A ? 0xCBD00 : 0xB0C00, ref mapTiles);
        Program.myROM.ReadTiles(0x10, 1, 0xF, color ? 0xD6100 : 0xC8000 + (Program.myROM.GetByte(0x805CA + dungeon) - 0x40) * 0x100, ref mapTiles);
    }

    public override int GetBlockFlipOffset()
    {
        // Dungeons up to 0x08 use the table in bank 0x23, later ones the table in bank 0x24.
        if (dungeon == 0xFF)
            return 0x8E000;
        if (dungeon <= 0x08)
            return Program.myROM.GetOffset2b(0x6A076 + dungeon * 2, 0x23);
        return Program.myROM.GetOffset2b(0x6A276 + dungeon * 2, 0x24);
    }
    public override int GetBlockTileOffset()
    {
        // All dungeons share one block tile table except dungeon 0xFF.
        return dungeon == 0xFF ? 0x20760 : 0x203B0;
    }
    public override void DrawBlockData()
    {
        for (int block = 0; block < 256; block++)
        {
            // The four tiles in the order top-left, top-right, bottom-left, bottom-right.
            for (int i = 0; i < 4; i++)
            {
                byte tile = blockdata[block].tile[i];
                byte pal = (byte)(blockdata[block].flipPal[i] & 0x0F);
                byte flip = (byte)(blockdata[block].flipPal[i] & 0xF0);
                for (int tileY = 0; tileY < 8; tileY++)
                {
                    for (int tileX = 0; tileX < 8; tileX++)
                    {
                        int inTileX = (flip & 0x20) != 0 ? 7 - tileX : tileX;
                        int inTileY = (flip & 0x40) != 0 ? 7 - tileY : tileY;
                        // Tile i goes to column i % 2 and row i / 2 within its block; for block 5
                        // and i = 3 the tile starts at pixel (24, 24).
                        blockBmp.SetPixel(block % 4 * 16 + i % 2 * 8 + tileX, block / 4 * 16 + i / 2 * 8 + tileY, mapPal[pal, mapTiles[tile, inTileX, inTileY]]);
                    }
                }
            }
        }
    }

    public override int GetSpriteOffset()
    {
        // 0x200 bytes of two-byte pointers per group, one per possible map id.
        return Program.myROM.GetOffset2b(0x58200 + GetGroup() * 0x200 + mapId * 2);
    }

    public override byte GetChestData()
    {
        // One byte per map, 0x100 bytes per group.
        return Program.myROM.GetByte(0x50660 + GetGroup() * 0x100 + mapId);
    }
}
/// <summary>
/// Draws and queries an 8x8 grid of one dungeon's rooms, one 8-pixel cell per room, straight from
/// ROM bytes except the palette and three tiles, which are read into fields first.
/// </summary>
class DungeonMap
{
    public readonly int dungeonId;
    
    /// <summary>
    /// Palette 1 colors the grey cells and plain tiles, palette 6 tile 0xED; mapTiles holds the
    /// tiles for values 0xED-0xEF.
    /// </summary>
    private Color[,] mapPal = new Color[8, 4];
    private byte[,,] mapTiles = new byte[3, 8, 8];
    public DungeonMap(int id) { dungeonId = id; }
    private DungeonMap() { }

    public void ReadPal()
    {
        Program.myROM.ReadPal(0x81D6D, ref mapPal, 0, 8);
    }
    public void ReadTiles()
    {
        Program.myROM.ReadTiles(3, 1, 0xCBFD0, ref mapTiles);
    }

    /// <summary>
    /// Needs ReadPal and ReadTiles first and a target of at least 64x64 pixels; cells are read row
    /// by row from GetTileOffset.
    /// </summary>
    public void DrawMap(Bitmap target)
    {
        int tileOffset = GetTileOffset();
        Graphics g = Graphics.FromImage(target);
        SolidBrush grey = new SolidBrush(mapPal[1, 2]);
        SolidBrush overlay = new SolidBrush(Color.FromArgb(90, Color.Orange));
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 8; x++) 
            {
                byte tile = Program.myROM.GetByte(tileOffset++);
                byte pal = (byte)(tile == 0xED ? 6 : 1);
                // Values 0xED-0xEF draw their tile; anything else becomes a grey square, tinted
                // orange where GetMap is non-zero.
                if (tile > 0xEC && tile < 0xF0)
                {
                    for (int tileY = 0; tileY < 8; tileY++)
                    {
                        for (int tileX = 0; tileX < 8; tileX++)
                        {
                            target.SetPixel(x * 8 + tileX, y * 8 + tileY, mapPal[pal, mapTiles[tile - 0xED, tileX, tileY]]);
                        }
                    }
                }
                else
                {
                    g.FillRectangle(grey, x * 8, y * 8, 8, 8);
                    if (GetMap(x, y) != 0)
                        g.FillRectangle(overlay, x * 8, y * 8, 8, 8);
                }
            }
        }
        g.Dispose();
        grey.Dispose();
        overlay.Dispose();
    }

    public int GetMap(int x, int y)
    {
        // Dungeons below 11 have their own 64-byte grid; all others share one.
        if (dungeonId < 11)
        {
            return Program.myROM.GetByte(0x50220 + dungeonId * 64 + x + y * 8);
        }
        else
        {
            return Program.myROM.GetByte(0x504E0 + x + y * 8);
        }
    }

    private int GetTileOffset() 
    {
        if (dungeonId == 255)
            return 0xA6DA;
        return 0xA49A + dungeonId * 64;
    }

    public int GetTile(int x, int y)
    {
        return Program.myROM.GetByte(GetTileOffset() + y * 8 + x);
    }

    /// <summary>
    /// False for cells with a GetMap value of zero or a tile above 0xEC, true on the grid's border;
    /// inside, false only when all four neighbours are above 0xEC. The border test comes first so
    /// neighbour coordinates stay within 0-7.
    /// </summary>
    public bool UseSideView(int x, int y)
    {
        if (GetMap(x, y) == 0)
            return false;
        if (GetTile(x, y) > 0xEC)
            return false;
        if (x == 0 || x == 7 || y == 0 || y == 7)
            return true;
        if (GetTile(x - 1, y) > 0xEC && GetTile(x, y - 1) > 0xEC && GetTile(x + 1, y) > 0xEC && GetTile(x, y + 1) > 0xEC)
            return false;
        else
            return true;
    }
}
}
