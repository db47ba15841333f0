using System.IO;
using System;
using System.Drawing;

class Rom
{
    private byte[] storage;
    private string myPath = "";
    //Generic load/save functions.
    public void Open(string path)
    {
        BinaryReader r = new BinaryReader(File.OpenRead(path));
        storage = r.ReadBytes((int)(r.BaseStream.Length));
        r.Close();
        myPath = path;
    }
    public bool hasOpenFile()
    {
        // An empty path means nothing is open, and Save then does nothing.
        return !(myPath.Length == 0);
    }
    public void Save()
    {
        if (!hasOpenFile())
            return;
        // File.Create empties an existing file, so it holds exactly the buffer.
        BinaryWriter w = new BinaryWriter(File.Create(myPath));
        w.Write(storage);
        w.Close();
    }
    public void SaveAs(string path)
    {
        myPath = path;
        Save();
    }

    /// <summary>
    /// Getters
    /// </summary>
    /// <param name="offset">Offset to start reading from.</param>
    /// <returns>The value at offset (as an appropriate data type).</returns>
    public byte GetByte(int offset)
    {
        return storage[offset];
    }
    public unsafe UInt16 GetUInt16(int offset)
    {
        fixed (byte* p = &storage[0])
        {
            // Reads in the machine's byte order, which is low byte first on little-endian hosts.
            return *(UInt16*)(p + offset);
        }
    }
    public unsafe UInt32 GetUInt32(int offset)
    {
        fixed (byte* p = &storage[0])
        {
            return *(UInt32*)(p + offset);
        }
    }

    /// <summary>
    /// Get a generic type (e.g. a struct).
    /// </summary>
    /// <typeparam name="T">The type to read.</typeparam>
    /// <param name="offset">Offset to start reading from.</param>
    /// <returns>The value at offset.</returns>
    public unsafe T Get<T>(int offset)
    {
        fixed (byte* p = &storage[0])
        {
            return (T)System.Runtime.InteropServices.Marshal.PtrToStructure((System.IntPtr)(p + offset), typeof(T));
        }
    }

    /// <summary>
    /// Setters, essentially the reverse of the get functions.
    /// </summary>
    /// <param name="offset">Offset to write to.</param>
    /// <param name="value">Value to write.</param>
    public void SetByte(int offset, byte value)
    {
        storage[offset] = value;
    }
    public unsafe void SetUInt16(int offset, UInt16 value)
    {
        fixed (byte* p = &storage[0])
        {
            *(UInt16*)(p + offset) = value;
        }
    }
    public unsafe void SetUInt32(int offset, UInt32 value)
    {
        fixed (byte* p = &storage[0])
        {
            *(UInt32*)(p + offset) = value;
        }
    }
    public void Set<T>(int offset, T value)
    {
        System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(value, 
            System.Runtime.InteropServices.GCHandleType.Pinned);
        System.Runtime.InteropServices.Marshal.Copy(handle.AddrOfPinnedObject(), storage, offset, 
            System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)));
        handle.Free();
    }
    /// <summary>
    /// Reads SNES 16bit color format into a nice .NET Framework 24 bit color format.
    /// </summary>
    /// <param name="offset">Color is at offset</param>
    /// <returns>A color represented in the 24-bit framework format.</returns>
    public Color GetColor(int offset)
    {
        // Red is in bits 0-4, green in 5-9 and blue in 10-14, each times 8 to give 0-248; 0x7FFF
        // becomes (248, 248, 248).
        UInt16 colorval = GetUInt16(offset);
        int r = (colorval & 0x1F) << 3;
        colorval >>= 5;
        int g = (colorval & 0x1F) << 3;
        colorval >>= 5;
        int b = (colorval & 0x1F) << 3;
        return Color.FromArgb(r, g, b);
    }


    /// <summary>
    /// Get an offset from xxxx in ROM.
    /// </summary>
    /// <param name="offset">Assuming the function is fed ADC($xx, xxxx),
    /// this is the offset of xxxx.</param>
    /// <returns>The new (4-byte offset).</returns>
    public int GetOffset3B(int offset) 
    {
        int bank = GetByte(offset++);
        return GetOffset2b(offset, bank);
    }
    /// <summary>
    /// Get an offset from the first two bytes read (little-endian).
    /// </summary>
    /// <param name="offset">offset to read from</param>
    /// <param name="bank">bank being read from, normally read
    /// from ROM</param>
    /// <returns>The new (4-byte) offset.</returns>
    public int GetOffset2b(int offset, int bank)
    {
        // Bank-local pointers are 0x4000-0x7FFF; bank 9 with 0x4496 gives 0x24496.
        return bank * 0x4000 + GetUInt16(offset) - 0x4000;
    }
    /// <summary>
    /// Gets an offset from the first two bytes read,  assumes
    /// bank of current (well, the start) offset.
    /// </summary>
    /// <param name="offset">offset to read from.</param>
    /// <returns>The new (4-byte) offset.</returns>
    public int GetOffset2b(int offset)
    {
        // The bank containing offset itself is used: at 0x58000, 0x4100 gives 0x58100.
        return GetUInt16(offset) + (offset / 0x4000) * 0x4000 - 0x4000;
    }

    /// <summary>
    /// Reads tiles in 2bpp tile-line format.
    /// </summary>
    /// <param name="width">Tile width of tilesheet.</param>
    /// <param name="height">Tile height of tilesheet.</param>
    /// <param name="offset">Offset to start reading from.</param>
    /// <param name="target">Target array to store tiles.</param>
    public void ReadTiles(int width, int height, int offset, ref byte[,,] target)
    {
        ReadTiles(width, height, 0, offset, ref target);
    }
    /// <summary>
    /// Reads tiles in 2bpp tile-line format w/ y-offset (e.g. for start at 1F).
    /// </summary>
    /// <param name="width">Tile width of tilesheet.</param>
    /// <param name="height">Tile height of tilesheet.</param>
    /// <param name="yOff">Y-offset to start drawing tiles. Wraps around</param>
    /// <param name="offset">Offset to start reading from.</param>
    /// <param name="target">Target array to store tiles.</param>
    public void ReadTiles(int width, int height, int yOff, int offset, ref byte[,,] target) 
    {
        // Each tile is 16 bytes: per row, a low-plane byte then a high-plane byte, with bit 7 as
        // the leftmost pixel. The result is stored at [tileX + tileY * width, x, y].
        for (int tileY = 0; tileY < height; tileY++)
        {
            // Rows past 0xF wrap back to the top of a 16-row sheet.
            if (tileY + yOff > 0xF)
                yOff -= 0x10;
            for (int tileX = 0; tileX < width; tileX++)
            {
                for (int pixY = 0; pixY < 8; pixY++)
                {
                    byte nextlow = GetByte(offset++);
                    byte nexthigh = GetByte(offset++);
                    for (int pixX = 7; pixX >= 0; pixX--)
                    {
                        target[tileX + (tileY + yOff) * width, pixX, pixY] = (byte)((nextlow & 0x01) + ((nexthigh & 0x01) << 1));
                        nextlow >>= 1;
                        nexthigh >>= 1;
                    }
                }
            }
        }
    }

    public void ReadPal(int offset, ref Color[,] target, int start, int count) 
    {
        // Each palette is 4 colours of 2 bytes, so 8 bytes per palette, written to rows start
        // through start + count - 1.
        for (int pal = 0; pal < count; pal++)
        {
            for (int color = 0; color < 4; color++)
            {
                target[pal + start, color] = GetColor(offset);
                offset += 2;
            }
        }
    }
}
