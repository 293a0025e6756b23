// Stand-in for the outside animated GIF encoder (Gif.AnimatedGifEncoder) that 006 Skin.cs uses to write
// mirrored animated GIFs: GIF89a frames, each frame quantised to a palette of its own colours, LZW-coded.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Gif
{
    public class AnimatedGifEncoder
    {
        private Stream _out;
        private int _delay;
        private int _repeat = -1;
        private int _dispose = -1;
        private Color _transparent = Color.Empty;
        private bool _first = true;

        /// <summary>
        /// The library's encoder catches an IOException from opening the file and returns false.
        /// This stub lets any FileStream failure throw, and otherwise always returns true.
        /// </summary>
        public bool Start(string file)
        {
            _out = new FileStream(file, FileMode.Create, FileAccess.Write);
            Write("GIF89a");
            return true;
        }

        /// <summary>Delay of the next frames in 1/100 s.</summary>
        public void SetDelay(int delay) { _delay = delay; }
        public void SetRepeat(int repeat) { _repeat = repeat; }
        public void SetDispose(int code) { _dispose = code; }
        public void SetTransparent(Color color) { _transparent = color; }

        public bool AddFrame(Image image)
        {
            Bitmap bitmap = new Bitmap(image);
            int width = bitmap.Width, height = bitmap.Height;
            // palette: the frame's colours, reduced to 5 bits a channel when there are more than 256
            Dictionary<int, int> index = new Dictionary<int, int>();
            List<Color> palette = new List<Color>();
            int shift = 0;
            byte[] pixels = new byte[width * height];
            for (int pass = 0; pass < 4; pass++, shift++)
            {
                index.Clear();
                palette.Clear();
                bool fits = true;
                for (int y = 0; y < height && fits; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        // The library's encoder reduces each frame to 256 colours by quantising
                        // and ignores alpha. This stub keeps exact colours and drops up to three
                        // low bits per channel only while more than 256 remain. It also treats any
                        // pixel with alpha 0 as transparent.
                        int key = c == _transparent || c.A == 0 ? -1 : ((c.R >> shift) << 16) | ((c.G >> shift) << 8) | (c.B >> shift);
                        int i;
                        if (!index.TryGetValue(key, out i))
                        {
                            if (palette.Count == 256) { fits = false; break; }
                            i = palette.Count;
                            index[key] = i;
                            palette.Add(key == -1 ? Color.Black : Color.FromArgb((c.R >> shift) << shift, (c.G >> shift) << shift, (c.B >> shift) << shift));
                        }
                        pixels[y * width + x] = (byte)i;
                    }
                }
                if (fits) break;
            }
            int bits = 1;
            while ((1 << bits) < palette.Count) bits++;
            if (_first)
            {
                WriteShort(width); WriteShort(height);
                _out.WriteByte(0); _out.WriteByte(0); _out.WriteByte(0);
                if (_repeat >= 0)
                {
                    _out.WriteByte(0x21); _out.WriteByte(0xff); _out.WriteByte(11);
                    Write("NETSCAPE2.0");
                    _out.WriteByte(3); _out.WriteByte(1); WriteShort(_repeat); _out.WriteByte(0);
                }
                _first = false;
            }
            int transparent;
            bool hasTransparent = index.TryGetValue(-1, out transparent);
            _out.WriteByte(0x21); _out.WriteByte(0xf9); _out.WriteByte(4);
            // With a transparent colour and no SetDispose call, the library's encoder writes
            // disposal code 2. This stub writes 0 in that case.
            _out.WriteByte((byte)(((_dispose < 0 ? 0 : _dispose & 7) << 2) | (hasTransparent ? 1 : 0)));
            WriteShort(_delay); _out.WriteByte((byte)(hasTransparent ? transparent : 0)); _out.WriteByte(0);
            _out.WriteByte(0x2c); WriteShort(0); WriteShort(0); WriteShort(width); WriteShort(height);
            _out.WriteByte((byte)(0x80 | (bits - 1)));
            for (int i = 0; i < (1 << bits); i++)
            {
                Color c = i < palette.Count ? palette[i] : Color.Black;
                _out.WriteByte(c.R); _out.WriteByte(c.G); _out.WriteByte(c.B);
            }
            Lzw(pixels, Math.Max(2, bits));
            return true;
        }

        public bool Finish()
        {
            _out.WriteByte(0x3b);
            _out.Close();
            return true;
        }

        private void Lzw(byte[] pixels, int minCode)
        {
            _out.WriteByte((byte)minCode);
            List<byte> block = new List<byte>();
            int clear = 1 << minCode, end = clear + 1, next = end + 1, size = minCode + 1;
            int buffer = 0, count = 0;
            Action<int> emit = delegate(int code)
            {
                buffer |= code << count;
                count += size;
                while (count >= 8)
                {
                    block.Add((byte)buffer);
                    buffer >>= 8;
                    count -= 8;
                    if (block.Count == 255) { _out.WriteByte(255); _out.Write(block.ToArray(), 0, 255); block.Clear(); }
                }
            };
            Dictionary<int, int> table = new Dictionary<int, int>();
            emit(clear);
            int prefix = -1;
            foreach (byte p in pixels)
            {
                if (prefix == -1) { prefix = p; continue; }
                int key = (prefix << 8) | p, code;
                if (table.TryGetValue(key, out code)) { prefix = code; continue; }
                emit(prefix);
                if (next == 4096)
                {
                    emit(clear);
                    table.Clear();
                    next = end + 1;
                    size = minCode + 1;
                }
                else
                {
                    table[key] = next++;
                    if (next > (1 << size) && size < 12) size++;
                }
                prefix = p;
            }
            if (prefix != -1) emit(prefix);
            emit(end);
            if (count > 0) block.Add((byte)buffer);
            if (block.Count > 0) { _out.WriteByte((byte)block.Count); _out.Write(block.ToArray(), 0, block.Count); }
            _out.WriteByte(0);
        }

        private void WriteShort(int value) { _out.WriteByte((byte)value); _out.WriteByte((byte)(value >> 8)); }
        private void Write(string s) { foreach (char c in s) _out.WriteByte((byte)c); }
    }
}
