using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace SelsaLin
{
    /// <summary>
    /// Animated picture for EChatWindow: the frames of a GIF along its time dimension, each shown
    /// for its own delay; a still image is a single frame.
    /// </summary>
    public class EGif
    {
        /// <summary>
        /// Set by EChatWindow while the picture is in the visible band.
        /// </summary>
        public bool b;
        Bitmap[] frames;
        double[] delays;
        int cur;
        double elapsed;

        public EGif(Image img)
        {
            int n = 1;
            if (Array.IndexOf(img.FrameDimensionsList, FrameDimension.Time.Guid) != -1)
            {
                n = img.GetFrameCount(FrameDimension.Time);
            }
            // PropertyTagFrameDelay: one 4-byte delay per frame, in hundredths of a second.
            byte[] d = Array.IndexOf(img.PropertyIdList, 0x5100) != -1 ? img.GetPropertyItem(0x5100).Value : null;
            frames = new Bitmap[n];
            delays = new double[n];
            for (int i = 0; i < n; i++)
            {
                if (n > 1)
                {
                    img.SelectActiveFrame(FrameDimension.Time, i);
                }
                frames[i] = new Bitmap(img);
                int cs = d != null && d.Length >= (i + 1) * 4 ? BitConverter.ToInt32(d, i * 4) : 0;
                // A frame without a delay is shown for 0.1 s.
                delays[i] = cs > 0 ? cs * 10 : 100;
            }
        }

        public int Width { get { return frames[0].Width; } }
        public int Height { get { return frames[0].Height; } }
        public Image ActBmp { get { return frames[cur]; } }

        /// <summary>
        /// Adds ms milliseconds and moves to the frame that is due; true if the frame changed.
        /// </summary>
        public bool Run(double ms)
        {
            int old = cur;
            elapsed += ms;
            while (elapsed >= delays[cur])
            {
                elapsed -= delays[cur];
                cur = (cur + 1) % frames.Length;
            }
            return cur != old;
        }
    }
}
