/*
 * Space kept clear on each side of an image placed on a page.
 */
namespace Sysavo.PDF {
    public class Margins {
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
    }
}
