/*
 * Builds the editor window and routes its clicks to the shared ROM and the room kept in Program.
 * Loading a room, or clicking a minimap cell, has ROM.LoadMap set Program.currentMap, and ShowMap
 * then draws that room's block sheet and room image. Room clicks use a 10x8 grid of 32 px cells,
 * block-sheet clicks use 16 px blocks four to a row, and minimap clicks use 16 px cells. Saving
 * first writes the current room back into the ROM data with SaveTotalMap, then writes the file.
 * Opening a file drops the current room so it is not stored into the new one.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
namespace ZeldaEditCSharp
{
//The editor's main window: room view, block sheet, overworld and dungeon pickers, sprite tools.
class MainForm : Form
{
    private PictureBox mapBox, blockBox, dungeonBox;
    private TextBox roomNum, dungeonNum, spriteValue;
    private CheckBox specialCheck, codesCheck, spritesCheck;
    private Label chestLabel, blockLabel;
    /// <summary>
    /// The last dungeon loaded; minimap clicks read their room number and side-view flag from it.
    /// </summary>
    private DungeonMap dungeon;
    /// <summary>
    /// Block painted by a left click on the room; it is 0 until one is picked.
    /// </summary>
    private byte selectedBlock;
    /// <summary>
    /// Grid cell of the last press on the room, so MapMouseUp can ignore a release on that same
    /// cell.
    /// </summary>
    private int pressedX, pressedY;
    private const string romFilter = "GBC ROM (*.gbc)|*.gbc|All files|*.*";

    public MainForm()
    {
        Text = "ZeldaEditCSharp";
        ClientSize = new Size(580, 360);
        MenuStrip menu = new MenuStrip();
        ToolStripMenuItem file = new ToolStripMenuItem("&File");
        file.DropDownItems.Add("&Open...", null, OpenRom);
        file.DropDownItems.Add("&Save", null, SaveRom);
        file.DropDownItems.Add("Save &As...", null, SaveRomAs);
        menu.Items.Add(file);
        MainMenuStrip = menu;

        // 322x258 holds the 320x256 room (10x8 cells at 32 px) plus the single-pixel border.
        mapBox = Place(new PictureBox { BorderStyle = BorderStyle.FixedSingle }, 8, 32, 322, 258);
        mapBox.MouseDown += MapMouseDown;
        mapBox.MouseUp += MapMouseUp;
        // The block sheet is 64x1024, so it scrolls.
        Panel blockPanel = Place(new Panel { AutoScroll = true }, 338, 32, 84, 258);
        blockBox = new PictureBox { Size = new Size(64, 1024) };
        blockBox.MouseDown += BlockMouseDown;
        blockPanel.Controls.Add(blockBox);

        Place(new Label { Text = "Room" }, 430, 35, 40, 20);
        roomNum = HexBox(470, 32);
        specialCheck = Place(new CheckBox { Text = "Special" }, 430, 58, 70, 23);
        Place(new Button { Text = "Load room" }, 500, 57, 72, 25).Click += LoadRoom;
        Place(new Label { Text = "Dungeon" }, 430, 97, 55, 20);
        dungeonNum = HexBox(485, 94);
        Place(new Button { Text = "Load dungeon" }, 430, 120, 142, 25).Click += LoadDungeon;
        // The 64x64 minimap is shown at twice its size, 16 px a cell.
        dungeonBox = Place(new PictureBox { SizeMode = PictureBoxSizeMode.StretchImage }, 430, 152, 128, 128);
        dungeonBox.MouseDown += DungeonMouseDown;

        codesCheck = Place(new CheckBox { Text = "Object codes" }, 8, 296, 100, 23);
        // Either overlay box redraws from the stored room image, so unchecking a box removes its
        // layer.
        codesCheck.CheckedChanged += delegate { RedrawMap(); };
        spritesCheck = Place(new CheckBox { Text = "Sprites" }, 110, 296, 70, 23);
        spritesCheck.CheckedChanged += delegate { RedrawMap(); };
        chestLabel = Place(new Label(), 190, 299, 80, 20);
        blockLabel = Place(new Label(), 280, 299, 80, 20);
        Place(new Label { Text = "Sprite" }, 8, 331, 45, 20);
        spriteValue = HexBox(55, 328);
        Place(new Button { Text = "Set value" }, 115, 327, 80, 25).Click += SetSpriteValue;
        Place(new Button { Text = "Add sprite" }, 200, 327, 80, 25).Click += AddSprite;
        Controls.Add(menu);
    }

    /// <summary>
    /// Sets position and size, adds the control to the form and returns it typed, so callers can
    /// chain an event such as Click.
    /// </summary>
    private T Place<T>(T control, int x, int y, int width, int height) where T : Control
    {
        control.SetBounds(x, y, width, height);
        Controls.Add(control);
        return control;
    }
    private TextBox HexBox(int x, int y)
    {
        // Two characters starting at "00", so ReadHex never sees more than FF.
        return Place(new TextBox { Text = "00", MaxLength = 2 }, x, y, 30, 23);
    }
    //A hex number from 00 to FF; false when the box holds none.
    private bool ReadHex(TextBox box, out byte value)
    {
        // HexNumber takes digits of either case with no 0x prefix, so "1a" gives 0x1A; an empty
        // box fails.
        return byte.TryParse(box.Text, NumberStyles.HexNumber, null, out value);
    }

    private void OpenRom(object sender, EventArgs e)
    {
        OpenFileDialog dialog = new OpenFileDialog { Filter = romFilter };
        if (dialog.ShowDialog() != DialogResult.OK)
            return;
        Program.myROM.Open(dialog.FileName);
        // A room of the previous file is not stored into this one.
        Program.currentMap = null;
        // blockBox only shows the map's blockBmp, so that image is cleared without being disposed.
        mapBox.Image?.Dispose();
        dungeonBox.Image?.Dispose();
        mapBox.Image = blockBox.Image = dungeonBox.Image = null;
    }
    private void SaveRom(object sender, EventArgs e)
    {
        if (!Program.myROM.hasOpenFile())
            return;
        // The room's edits go into the ROM data before Save writes the file; in the other order
        // they would be left out.
        StoreMap();
        Program.myROM.Save();
    }
    private void SaveRomAs(object sender, EventArgs e)
    {
        if (!Program.myROM.hasOpenFile())
            return;
        SaveFileDialog dialog = new SaveFileDialog { Filter = romFilter };
        if (dialog.ShowDialog() != DialogResult.OK)
            return;
        StoreMap();
        Program.myROM.SaveAs(dialog.FileName);
    }
    private void StoreMap()
    {
        // With no room loaded there is nothing to write back.
        if (Program.currentMap != null)
            Program.currentMap.SaveTotalMap();
    }

    private void LoadRoom(object sender, EventArgs e)
    {
        byte room;
        // Text that isn't hex is ignored, with no message.
        if (!Program.myROM.hasOpenFile() || !ReadHex(roomNum, out room))
            return;
        // LoadMap sets Program.currentMap, which ShowMap then draws.
        Program.myROM.LoadMap(room, MapType.MAP_OUTDOOR, specialCheck.Checked);
        ShowMap();
    }
    private void LoadDungeon(object sender, EventArgs e)
    {
        byte n;
        if (!Program.myROM.hasOpenFile() || !ReadHex(dungeonNum, out n))
            return;
        // Palette and tiles are read before DrawMap paints the 64x64 minimap from them.
        dungeon = new DungeonMap(n);
        dungeon.ReadPal();
        dungeon.ReadTiles();
        Bitmap bmp = new Bitmap(64, 64);
        dungeon.DrawMap(bmp);
        dungeonBox.Image?.Dispose();
        dungeonBox.Image = bmp;
    }
    private void DungeonMouseDown(object sender, MouseEventArgs e)
    {
        // Needs a dungeon whose minimap is shown, so a click made after opening another file does
        // nothing.
        if (dungeon == null || dungeonBox.Image == null)
            return;
        // A click at 50,20 falls in cell 3,1; that cell gives the room number and the side-view
        // flag.
        int x = e.X / 16, y = e.Y / 16;
        Program.myROM.LoadMap(dungeon.GetMap(x, y), MapType.MAP_INDOOR, specialCheck.Checked, dungeon.dungeonId, dungeon.UseSideView(x, y));
        ShowMap();
    }

    private void ShowMap()
    {
        // The block sheet is drawn before the room, and both are drawn before RedrawMap copies
        // mapBmp.
        Program.currentMap.DrawBlockData();
        Program.currentMap.DrawMap();
        blockBox.Image = Program.currentMap.blockBmp;
        // X02 gives two hex digits, as in "Chest: 2C".
        chestLabel.Text = String.Format("Chest: {0:X02}", Program.currentMap.GetChestData());
        RedrawMap();
    }
    //The room with the checked layers, each drawn on a copy of mapBmp.
    private void RedrawMap()
    {
        if (Program.currentMap == null)
            return;
        // mapBmp stays bare, so switching a layer off only needs a fresh copy.
        Bitmap bmp = new Bitmap(Program.currentMap.mapBmp);
        if (codesCheck.Checked)
            Program.currentMap.DrawCollisionData(ref bmp);
        // Sprites go on after the codes, so they appear on top.
        if (spritesCheck.Checked)
            Program.currentMap.DrawSprites(ref bmp);
        // Each redraw makes a new bitmap, so the previous one is disposed here.
        mapBox.Image?.Dispose();
        mapBox.Image = bmp;
    }

    private void BlockMouseDown(object sender, MouseEventArgs e)
    {
        if (blockBox.Image != null)
            SelectBlock((byte)((e.Y / 16) * 4 + e.X / 16));
    }
    private void SelectBlock(byte block)
    {
        selectedBlock = block;
        blockLabel.Text = String.Format("Block: {0:X02}", block);
    }
    private void MapMouseDown(object sender, MouseEventArgs e)
    {
        if (Program.currentMap == null)
            return;
        // A press at 100,70 is cell 3,2.
        pressedX = e.X / 32;
        pressedY = e.Y / 32;
        // With sprites shown, a press only selects the sprite under the pointer and never edits
        // blocks.
        if (spritesCheck.Checked)
            Program.currentMap.SetSelectedSprite(e.X, e.Y);
        else if (e.Button == MouseButtons.Right)
            SelectBlock(Program.currentMap.GetBlock(pressedX, pressedY));
        else if (e.Button == MouseButtons.Left)
        {
            Program.currentMap.SetBlock(pressedX, pressedY, selectedBlock);
            // mapBmp is redrawn with the new block, then the overlays go onto a copy.
            Program.currentMap.DrawMap();
            RedrawMap();
        }
    }
    private void MapMouseUp(object sender, MouseEventArgs e)
    {
        if (Program.currentMap == null || !spritesCheck.Checked || !Program.currentMap.HasSelectedSprite())
            return;
        // Division truncates toward zero, so a release at X = -5 still gives x = 0; the sign tests
        // below keep such a release off the grid.
        int x = e.X / 32, y = e.Y / 32;
        // Only a release on another cell of the 10x8 grid moves the sprite.
        if (e.X < 0 || e.Y < 0 || x >= 10 || y >= 8 || (x == pressedX && y == pressedY))
            return;
        Program.currentMap.MoveSelectedSprite(x, y);
        RedrawMap();
    }
    private void SetSpriteValue(object sender, EventArgs e)
    {
        byte value;
        // Changing a value needs a selected sprite, which AddSprite does not.
        if (Program.currentMap == null || !Program.currentMap.HasSelectedSprite() || !ReadHex(spriteValue, out value))
            return;
        Program.currentMap.SetSelectedSpriteValue(value);
        RedrawMap();
    }
    private void AddSprite(object sender, EventArgs e)
    {
        byte value;
        if (Program.currentMap == null || !ReadHex(spriteValue, out value))
            return;
        Program.currentMap.AddNewSprite(value);
        RedrawMap();
    }
}
}
