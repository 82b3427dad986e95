/*
 * Describes a span of indices, from StartIndex to EndIndex, with a brush for its text. The default
 * constructor sets both ends to -1 and leaves the brush null.
 */
using System.Windows.Media;

namespace Syvadex.Controls
{
    /// <summary>
    /// DataSection
    /// </summary>
    public class DataSection
    {
        public DataSection() : this(-1, -1, null)
        {
        }

        public DataSection(int startIndex, int endIndex, Brush color)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.Color = color;
        }
        /// <summary>
        /// 开始数据
        /// </summary>
        public int StartIndex { get; set; }
        /// <summary>
        /// 结束数据
        /// </summary>
        public int EndIndex { get; set; }
        /// <summary>
        /// 字体颜色
        /// </summary>
        public Brush Color { get; set; }
    }
}
