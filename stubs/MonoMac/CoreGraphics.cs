// STAND-IN for MonoMac.CoreGraphics and MonoMac.CoreAnimation, which only a Mac has: the colour
// and the layer that this project's Mac code sets.
namespace MonoMac.CoreGraphics
{
    public class CGColor
    {
        public CGColor(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public float Red { get; }
        public float Green { get; }
        public float Blue { get; }
    }
}

namespace MonoMac.CoreAnimation
{
    public class CALayer
    {
        public MonoMac.CoreGraphics.CGColor BackgroundColor { get; set; }
    }
}
