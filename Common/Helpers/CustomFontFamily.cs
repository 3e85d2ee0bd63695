using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace Common.Helpers
{
    /// <summary>
    /// A font family loaded from font file data (e.g. a TrueType resource). Data that holds no
    /// usable font leaves Valid false and Family the generic sans-serif family.
    /// </summary>
    public class CustomFontFamily : IDisposable
    {
        private readonly PrivateFontCollection collection = new PrivateFontCollection();
        // GDI+ reads the font from this memory while the collection lives.
        private readonly IntPtr memory;

        public CustomFontFamily(byte[] fontData)
        {
            Family = FontFamily.GenericSansSerif;
            if (fontData == null || fontData.Length == 0) return;
            memory = Marshal.AllocCoTaskMem(fontData.Length);
            Marshal.Copy(fontData, 0, memory, fontData.Length);
            try
            {
                collection.AddMemoryFont(memory, fontData.Length);
            }
            catch (Exception)
            {
                return;
            }
            if (collection.Families.Length > 0)
            {
                // libgdiplus draws a private collection's glyphs as boxes, so the text is drawn in
                // the installed family of that name (Mono falls back to its default without one).
                Family = new FontFamily(collection.Families[0].Name);
                Valid = true;
            }
        }

        public FontFamily Family { get; private set; }

        public bool Valid { get; private set; }

        public void Dispose()
        {
            collection.Dispose();
            if (memory != IntPtr.Zero) Marshal.FreeCoTaskMem(memory);
        }
    }
}
