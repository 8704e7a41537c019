/*
 * Gives ToolStrip, MenuStrip and StatusStrip controls a flat light look and supplies their icons.
 * ZenmezoColorTable maps a small fixed palette onto the professional renderer's color slots, and
 * ZenmezoModernLook wraps it in one shared renderer that Apply attaches to a strip. The icon
 * helpers load PNGs embedded in the assembly by name and size, and BuildImageList falls back to
 * the old magenta-keyed images where no PNG exists. Host embeds an ordinary control into a strip
 * at a fixed size.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace DormeVex.Controls
{
    /// <summary>
    /// Backgrounds are white, bars and overflow buttons a near-white gray, lines and separators a
    /// light gray; HoverBorder and Pressed hold the same value, so pressed buttons fill with the
    /// hover border color.
    /// </summary>
    public class ZenmezoColorTable : ProfessionalColorTable
    {
        private static readonly Color Back      = Color.White;
        private static readonly Color Bar       = Color.FromArgb(249, 249, 249);
        private static readonly Color Line      = Color.FromArgb(225, 225, 225);
        private static readonly Color Hover     = Color.FromArgb(229, 241, 251);
        private static readonly Color HoverBorder = Color.FromArgb(204, 228, 247);
        private static readonly Color Pressed   = Color.FromArgb(204, 228, 247);
        private static readonly Color Margin    = Color.FromArgb(247, 247, 247);

        public ZenmezoColorTable()
        {
            // This affects only the colors this table does not override; the overridden ones are
            // returned as fixed here regardless.
            UseSystemColors = false;
        }

        public override Color MenuStripGradientBegin        { get { return Back; } }
        public override Color MenuStripGradientEnd          { get { return Back; } }
        public override Color ToolStripGradientBegin        { get { return Bar; } }
        public override Color ToolStripGradientMiddle       { get { return Bar; } }
        public override Color ToolStripGradientEnd          { get { return Bar; } }
        public override Color ToolStripBorder               { get { return Line; } }
        public override Color ToolStripDropDownBackground   { get { return Back; } }
        public override Color ToolStripContentPanelGradientBegin { get { return Bar; } }
        public override Color ToolStripContentPanelGradientEnd   { get { return Bar; } }
        public override Color StatusStripGradientBegin      { get { return Bar; } }
        public override Color StatusStripGradientEnd        { get { return Bar; } }

        public override Color MenuBorder                    { get { return Line; } }
        public override Color MenuItemBorder                { get { return HoverBorder; } }
        public override Color MenuItemSelected              { get { return Hover; } }
        public override Color MenuItemSelectedGradientBegin { get { return Hover; } }
        public override Color MenuItemSelectedGradientEnd   { get { return Hover; } }
        /// <summary>
        /// Pressed menu items use the margin gray, not the blue Pressed color used for buttons.
        /// </summary>
        public override Color MenuItemPressedGradientBegin  { get { return Margin; } }
        public override Color MenuItemPressedGradientMiddle { get { return Margin; } }
        public override Color MenuItemPressedGradientEnd    { get { return Margin; } }
        public override Color ImageMarginGradientBegin      { get { return Margin; } }
        public override Color ImageMarginGradientMiddle     { get { return Margin; } }
        public override Color ImageMarginGradientEnd        { get { return Margin; } }

        public override Color ButtonSelectedBorder          { get { return HoverBorder; } }
        public override Color ButtonSelectedHighlight       { get { return Hover; } }
        public override Color ButtonSelectedHighlightBorder { get { return HoverBorder; } }
        public override Color ButtonSelectedGradientBegin   { get { return Hover; } }
        public override Color ButtonSelectedGradientMiddle  { get { return Hover; } }
        public override Color ButtonSelectedGradientEnd     { get { return Hover; } }
        public override Color ButtonPressedBorder           { get { return HoverBorder; } }
        public override Color ButtonPressedHighlight        { get { return Pressed; } }
        public override Color ButtonPressedHighlightBorder  { get { return HoverBorder; } }
        public override Color ButtonPressedGradientBegin    { get { return Pressed; } }
        public override Color ButtonPressedGradientMiddle   { get { return Pressed; } }
        public override Color ButtonPressedGradientEnd      { get { return Pressed; } }
        public override Color ButtonCheckedGradientBegin    { get { return Pressed; } }
        public override Color ButtonCheckedGradientMiddle   { get { return Pressed; } }
        public override Color ButtonCheckedGradientEnd      { get { return Pressed; } }

        /// <summary>
        /// Checked items show the hover color; selected or pressed checks switch to Pressed.
        /// </summary>
        public override Color CheckBackground               { get { return Hover; } }
        public override Color CheckSelectedBackground       { get { return Pressed; } }
        public override Color CheckPressedBackground        { get { return Pressed; } }

        public override Color SeparatorDark                 { get { return Line; } }
        public override Color SeparatorLight                { get { return Back; } }
        public override Color GripDark                      { get { return Line; } }
        public override Color GripLight                     { get { return Back; } }

        public override Color OverflowButtonGradientBegin   { get { return Bar; } }
        public override Color OverflowButtonGradientMiddle  { get { return Bar; } }
        public override Color OverflowButtonGradientEnd     { get { return Bar; } }
    }

    public static class ZenmezoModernLook
    {
        /// <summary>
        /// Created on first access to Renderer and then shared by every strip passed to Apply.
        /// </summary>
        private static ToolStripProfessionalRenderer renderer;

        public static ToolStripRenderer Renderer
        {
            get
            {
                if (renderer == null)
                {
                    renderer = new ToolStripProfessionalRenderer(new ZenmezoColorTable());
                    // Square corners instead of the renderer's default rounded ones.
                    renderer.RoundedEdges = false;
                }
                return renderer;
            }
        }

        /// <summary>
        /// Does nothing for null; otherwise switches the strip to the shared renderer.
        /// </summary>
        public static void Apply(ToolStrip strip)
        {
            if (strip == null) return;
            strip.RenderMode = ToolStripRenderMode.ManagerRenderMode;
            strip.Renderer = Renderer;
        }

        /// <summary>
        /// Returns a new bitmap for the embedded PNG, or null when no resource has that exact name;
        /// the caller owns the returned image.
        /// </summary>
        public static Image Icon(string name, int size)
        {
            // Embedded resources must follow this naming, e.g. name "save" and size 16 give
            // "DormeVex.Ressourcen.Icons.save_16.png".
            string res = "DormeVex.Ressourcen.Icons." + name + "_" + size + ".png";
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(res);
            if (s == null) return null;
            // The image decoded from the stream is copied into a fresh Bitmap, so the result stays
            // usable after the stream and the decoded image are disposed here.
            using (s)
            using (Image i = Image.FromStream(s))
                return new Bitmap(i);
        }

        // baut eine NEUE ImageList in der gewuenschten Groesse aus den Namen
        public static ImageList BuildImageList(ImageList old, string[] names, int size)
        {
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth32Bit;
            list.ImageSize = new Size(size, size);

            // One output image per image in the old list, matched by index to names; a name past
            // the array's end, a null name or a missing resource takes the fallback.
            for (int i = 0; i < old.Images.Count; i++)
            {
                Image img = null;
                if (i < names.Length && names[i] != null)
                    img = Icon(names[i], size);

                if (img == null)
                {
                    // Fallback: alte (magenta-keyed) Grafik, transparent zentriert
                    Bitmap src = new Bitmap(old.Images[i]);
                    // Magenta pixels become transparent before the old image is centered on a
                    // clear canvas.
                    src.MakeTransparent(Color.Magenta);
                    Bitmap b = new Bitmap(size, size);
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.Clear(Color.Transparent);
                        // Centering offsets: a 16-pixel image on a 24-pixel canvas starts at (24 -
                        // 16) / 2 = 4; a larger source gets negative offsets and is clipped.
                        g.DrawImage(src, (size - src.Width) / 2, (size - src.Height) / 2,
                                    src.Width, src.Height);
                    }
                    // Only the temporary copy is disposed; the bitmap b is handed to the list.
                    src.Dispose();
                    img = b;
                }
                list.Images.Add(img);
            }
            return list;
        }

        /// <summary>
        /// Looks up the 16-pixel variant; when none exists the item keeps its current image.
        /// </summary>
        public static void SetIcon(ToolStripItem item, string name)
        {
            Image i = Icon(name, 16);
            if (i != null) item.Image = i;
        }

        // Control sauber in die ToolStrip einbetten (Schriftart/Groesse bleiben korrekt)
        public static ToolStripControlHost Host(ToolStrip strip, Control ctrl, bool right, int marginLeft)
        {
            // Size and font are read before hosting so they can be applied to the host itself with
            // AutoSize off.
            Size sz = ctrl.Size;
            Font f = ctrl.Font;
            ToolStripControlHost host = new ToolStripControlHost(ctrl);
            host.Font = f;
            host.AutoSize = false;
            host.Size = sz;
            // Left margin from the caller, 1 above and below, 2 on the right.
            host.Margin = new Padding(marginLeft, 1, 2, 1);
            if (right) host.Alignment = ToolStripItemAlignment.Right;
            strip.Items.Add(host);
            // The size is set again after Add, so the captured size is the one that stands once
            // the strip has taken the item.
            host.Size = sz;
            return host;
        }
    }
}
