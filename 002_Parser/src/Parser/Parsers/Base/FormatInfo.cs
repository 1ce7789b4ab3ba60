/*
 * Holds one downloadable stream's container format, frame size, audio quality and 3D/60 fps flags,
 * as attached to each video link the parsers build. Format, height and width can be changed after
 * construction; audio quality and the two flags are fixed by the constructor.
 */
using Parser.VideoQuality;

namespace Parser.Parsers.Base
{
    public class FormatInfo
    {
        string format;
        int height;
        int width;
        int audioQuality;
        bool is3d;
        bool is60FPS;

        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int AudioQuality
        {
            get { return audioQuality; }
        }

        public bool Is3D
        {
            get { return is3d; }
        }

        public bool Is60FPS
        {
            get { return is60FPS; }
        }
        
        public FormatInfo(string format, int width, int height, int audioQuality, bool is3d = false, bool is60FPS = false)
        {
            this.format = format;
            this.width = width;
            this.height = height;
            this.audioQuality = audioQuality;
            this.is3d = is3d;
            this.is60FPS = is60FPS;
        }

        /// <summary>
        /// Used when only the height is known, so the width has to be derived from it.
        /// </summary>
        public FormatInfo(string format, int height, int audioQuality, bool is3d = false, bool is60FPS = false)
        {
            this.format = format;
            this.height = height;
            this.is3d = is3d;
            // Below 720 a 3:2 ratio is assumed, so 480 gives 720; from 720 up a 16:9 ratio is
            // used, so 1080 gives 1920.
            if (height < 720)
            {
                this.width = (int)(height * 1.5);
            }
            else
            {
                // Multiplying before dividing keeps the integer result exact for common heights:
                // 720 * 16 / 9 = 1280, whereas 720 * (16 / 9) would give 720.
                this.width = height * 16 / 9;
            }
            this.audioQuality = audioQuality;
            this.is60FPS = is60FPS;
        }
    }
}
